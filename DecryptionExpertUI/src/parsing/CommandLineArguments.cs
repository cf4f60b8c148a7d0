/*
 * Turns a command-line string array into settings for a capture-decryption run, which are then
 * read back through read-only properties. ParseCommandLineArguments is the only member here that
 * writes the fields, so the properties hold their defaults until it has run. The first token is
 * taken as the capture file, and the rest are matched as slash switches, some of which consume the
 * next token as their value. On failure the method returns false and leaves a message in
 * LastErrorMessage. GetUsage supplies the matching syntax text.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.NetworkMonitor.Automation
{
    /// <summary>
    /// CommandLineArguments
    /// </summary>
    public class CommandLineArguments
    {
        // Local variables
        private string captureFileName;
        /// <summary>
        /// The string settings start empty rather than null; only captureFileName stays null until
        /// a parse with at least one non-help argument sets it.
        /// </summary>
        private string certificatePath = string.Empty;
        private string certificatePassword = string.Empty;
        private string conversationFilter = string.Empty;
        private string outputPath = string.Empty;
        private string logPath = string.Empty;
        private bool startNow = false;
        /// <summary>
        /// Defaults to true, and only a /n switch clears it, so the parser sets this flag by
        /// turning it off.
        /// </summary>
        private bool runNetmon = true;
        /// <summary>
        /// Null means no error. The parser resets it to null at the start of every call but does
        /// not reset the other fields, so a second parse on the same instance keeps values from the
        /// first.
        /// </summary>
        private string errorMessage = null;
        private bool suppressErrors = false;
        private bool wantHelp = false;
        /// <summary>
        /// Set only when the argument array is empty, which tells "no input" apart from a
        /// successful parse with arguments.
        /// </summary>
        private bool noArguments = false;

        /// <summary>
        /// Initializes a new instance of the CommandLineArguments class.
        /// </summary>
        public CommandLineArguments()
        {
        }

        #region Properties

        /// <summary>
        /// Capture file name.
        /// </summary>
        public string CaptureFileName
        {
            get
            {
                return captureFileName;
            }
        }

        /// <summary>
        /// Certificate path.
        /// </summary>
        public string CertificatePath
        {
            get
            {
                return certificatePath;
            }
        }

        /// <summary>
        /// Certificate password.
        /// </summary>
        public string CertificatePassword
        {
            get
            {
                return certificatePassword;
            }
        }

        /// <summary>
        /// Output path.
        /// </summary>
        public string OutputPath
        {
            get
            {
                return outputPath;
            }
        }

        /// <summary>
        /// Log path.
        /// </summary>
        public string LogPath
        {
            get
            {
                return logPath;
            }
        }

        /// <summary>
        /// Starting now.
        /// </summary>
        public bool IsStartingNow
        {
            get
            {
                return startNow;
            }
        }

        /// <summary>
        /// Running netmon after.
        /// </summary>
        public bool IsRunningNetmonAfter
        {
            get
            {
                return runNetmon;
            }
        }

        /// <summary>
        /// Suppressing errors.
        /// </summary>
        public bool IsSuppressingErrors
        {
            get
            {
                return suppressErrors;
            }
        }

        /// <summary>
        /// Conversation filter.
        /// </summary>
        public string ConversationFilter
        {
            get
            {
                return conversationFilter;
            }
        }

        /// <summary>
        /// Last error message.
        /// </summary>
        public string LastErrorMessage
        {
            get
            {
                return errorMessage;
            }
        }

        /// <summary>
        /// Requesting help.
        /// </summary>
        public bool IsRequestingHelp
        {
            get
            {
                return wantHelp;
            }
        }

        /// <summary>
        /// No Arguments Specified
        /// </summary>
        public bool IsNoArguments
        {
            get
            {
                return noArguments;
            }
        }
        #endregion

        /// <summary>
        /// Get Usage.
        /// </summary>
        /// <param name="applicationName">Application name.</param>
        /// <returns>Usage string</returns>
        public static string GetUsage(string applicationName)
        {
            // Square brackets mark optional switches and braces mark values the user supplies; the
            // letters match the prefixes ParseCommandLineArguments tests.
            return applicationName +
                " {NetmonOpenCaptureFile} [/s] [/n] [/e] [/o DecryptedCaptureOutputFile] [/t CertificatePath] [/p CertificatePassword] [/l LogFileLocation] [/c {NetmonConversationFilter}]";
        }

        /// <summary>
        /// Parse the command line arguments
        /// </summary>
        /// <param name="args">Arguments</param>
        /// <returns>True if success</returns>
        public bool ParseCommandLineArguments(string[] args)
        {
            // Assume success
            errorMessage = null;

            // No arguments specified
            if (args.Length == 0)
            {
                // Succeeds with every setting left at its default.
                noArguments = true;
                return true;
            }
            else if ((args.Length == 1) && (args[0].Contains("/?")))
            {
                // Single help request
                wantHelp = true;
                // Contains is used rather than equality, so a lone token such as "x/?" also counts
                // as help. With two or more tokens, "/?" is not treated as help.
                return true;
            }

            // At least one argument, and it doesn't contain /?
            List<string> argsList = new List<string>(args);

            // First parameter must be the capture file.
            captureFileName = argsList[0].Trim();

            // The first token is taken as the capture file without any check, so even "/s" in
            // first position becomes the capture file name.
            argsList.RemoveAt(0);

            while (argsList.Count > 0)
            {
                // Number of tokens consumed by this pass: 1 for a flag, 2 for a switch plus its
                // value.
                int listRemoveCount = 1;
                string nextParam = argsList[0].Trim();

                // A case-insensitive StartsWith only looks at the leading two characters, so "/S",
                // "/start" and "/sx" all count as /s.
                if (nextParam.StartsWith("/s", StringComparison.CurrentCultureIgnoreCase))
                {
                    startNow = true;
                }
                else if (nextParam.StartsWith("/n", StringComparison.CurrentCultureIgnoreCase))
                {
                    runNetmon = false;
                }
                else if (nextParam.StartsWith("/e", StringComparison.CurrentCultureIgnoreCase))
                {
                    suppressErrors = true;
                }
                else if (nextParam.StartsWith("/o", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The value is simply the next token, even if it starts with a slash; for
                    // example, "/o /s" sets the output path to "/s".
                    if (argsList.Count > 1)
                    {
                        outputPath = argsList[1].Trim();
                        listRemoveCount = 2;
                    }
                    else
                    {
                        // Returns at once, and switches handled in earlier passes stay set on the
                        // instance.
                        errorMessage = "Missing Argument for " + nextParam;
                        return false;
                    }
                }
                else if (nextParam.StartsWith("/t", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (argsList.Count > 1)
                    {
                        certificatePath = argsList[1].Trim();
                        listRemoveCount = 2;
                    }
                    else
                    {
                        errorMessage = "Missing Argument for " + nextParam;
                        return false;
                    }
                }
                else if (nextParam.StartsWith("/p", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (argsList.Count > 1)
                    {
                        certificatePassword = argsList[1].Trim();
                        listRemoveCount = 2;
                    }
                    else
                    {
                        errorMessage = "Missing Argument for " + nextParam;
                        return false;
                    }
                }
                else if (nextParam.StartsWith("/l", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (argsList.Count > 1)
                    {
                        logPath = argsList[1].Trim();
                        listRemoveCount = 2;
                    }
                    else
                    {
                        errorMessage = "Missing Argument for " + nextParam;
                        return false;
                    }
                }
                else if (nextParam.StartsWith("/c", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Check for conversation filter
                    // Have to look for the syntax manually
                    if (argsList.Count > 1)
                    {
                        string parsedString = string.Empty;

                        // Example : "Conversation == {"https":[203.0.113.4,49726], [203.0.113.8,44243]}"
                        // First check whether string contains equal to sign
                        int stoppingIndex = argsList[1].IndexOf("==");
                        if (stoppingIndex != -1)
                        {
                            // Syntax is proper. Now keep all strings till the closing }
                            // For that get the index of the "{" after "=="
                            stoppingIndex += 4;

                            parsedString = argsList[1].Substring(0, stoppingIndex);
                            // Each pass appends the character at stoppingIndex and then advances,
                            // while the test checks the character just before it. The loop
                            // therefore ends right after the first "}" is appended, or at the end
                            // of the token, so nested braces are cut at the first closing brace.
                            for (; argsList[1].Length != (stoppingIndex) && argsList[1].Substring(stoppingIndex - 1, 1) != "}"; stoppingIndex++)
                            {
                                parsedString += argsList[1].Substring(stoppingIndex, 1);
                            }

                            // When the token has no "==", this is skipped and the filter keeps its
                            // earlier value, yet both tokens are still consumed below.
                            conversationFilter = parsedString;
                        }
                        
                        // else do nothing. Command line parameter is invalid.
                        listRemoveCount = 2;
                    }
                }
                else
                {
                    // Anything not matching a known prefix, including a bare value with no switch
                    // before it, ends parsing with false.
                    errorMessage = "Unrecognized parameter: " + nextParam;
                    return false;
                }

                // Removing from the front keeps the current token at index 0 and its value at
                // index 1. A trailing /c with no following token leaves the count at 1, so that /c
                // is dropped without an error.
                argsList.RemoveRange(0, listRemoveCount);
            }

            // Reached once every token is consumed; success only guarantees that a capture file
            // name was read, not that any switch was given.
            return true;
        }
    }
}
