using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.NetworkMonitor.Automation;
using NetmonDecryptionExpert;
using Xunit;

namespace DecryptionExpertTests
{
    /// <summary>
    /// The command line, the file checks and the window, as Program starts it.
    /// </summary>
    public class UiTests
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void ParsesEverySwitch()
        {
            CommandLineArguments arguments = new CommandLineArguments();
            Assert.True(arguments.ParseCommandLineArguments(new[] { "in.cap", "/s", "/n", "/e", "/o", "out.cap", "/t", "server.pfx", "/p", "test", "/l", "log.txt",
                "/c", "Conversation == {\"https\":[203.0.113.4,49726], [203.0.113.8,44243]}" }));
            Assert.Equal(new object[] { "in.cap", true, false, true, "out.cap", "server.pfx", "test", "log.txt", "Conversation == {\"https\":[203.0.113.4,49726], [203.0.113.8,44243]}" },
                new object[] { arguments.CaptureFileName, arguments.IsStartingNow, arguments.IsRunningNetmonAfter, arguments.IsSuppressingErrors, arguments.OutputPath,
                    arguments.CertificatePath, arguments.CertificatePassword, arguments.LogPath, arguments.ConversationFilter });
        }

        [Theory]
        [InlineData("/o", "Missing Argument for /o")]
        [InlineData("/x", "Unrecognized parameter: /x")]
        public void RejectsBadSwitches(string switchName, string error)
        {
            CommandLineArguments arguments = new CommandLineArguments();
            Assert.False(arguments.ParseCommandLineArguments(new[] { "in.cap", switchName }));
            Assert.Equal(error, arguments.LastErrorMessage);
        }

        [Fact]
        public void HelpAndNoArguments()
        {
            CommandLineArguments help = new CommandLineArguments();
            CommandLineArguments none = new CommandLineArguments();
            Assert.True(help.ParseCommandLineArguments(new[] { "/?" }) && help.IsRequestingHelp && !help.IsNoArguments);
            Assert.True(none.ParseCommandLineArguments(new string[0]) && none.IsNoArguments && !none.IsRequestingHelp);
        }

        [Fact]
        public void OutputFileLandsInTempFolderOnlyWhenItsFolderCannotBeMade()
        {
            string missing = Path.Combine(folder, "new", "out.cap");
            Assert.True(Utils.CreateDirectoryIfNotExists(missing));
            Assert.Equal(missing, Utils.CheckFileCreation(missing));
            string blocked = Path.Combine(folder, "new", "out.cap", "out.cap");
            File.WriteAllText(missing, string.Empty);
            Assert.False(Utils.CreateDirectoryIfNotExists(blocked));
            Assert.Equal(Path.GetTempPath() + "out.cap", Utils.CheckFileCreation(blocked));
        }

        [Fact]
        public void WindowDecryptsOnStart()
        {
            string output = Path.Combine(folder, "out.cap");
            Thread thread = new Thread(() => Program.Main(new[] { DecryptionTests.TestData("session.cap"), "/s", "/n", "/e", "/o", output, "/t", DecryptionTests.TestData("server.pfx"), "/p", "test" }));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            string status = null;
            for (int i = 0; i < 600 && (status == null || !status.StartsWith("Decryption successful")); i++)
            {
                Thread.Sleep(100);
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                status = form == null ? null : form.Controls.Find("statusLabel", false)[0].Text;
            }
            Application.OpenForms[0].Invoke(new Action(Application.OpenForms[0].Close));
            thread.Join();
            Assert.Equal("Decryption successful: " + output, status);
            Assert.Equal("second request body", DecryptionTests.Payload(DecryptionTests.ReadFrames(output)[22]));
        }
    }
}
