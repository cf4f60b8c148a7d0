namespace NetmonDecryptionExpert
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Threading;
    using System.Windows.Forms;
    using DecryptionExpertFramework;
    using Microsoft.NetworkMonitor.Automation;

    /// <summary>
    /// The decryption expert's window.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Names of the config properties, in the order of the fields that hold them.
        /// </summary>
        private static readonly string[] PropertyNames = { "EncryptedCaptureFile", "DecryptedCaptureFile", "CertificatePath", "CertificatePassword", "LogFile", "ConversationFilter" };

        private readonly CommandLineArguments arguments;
        private DecryptNetmonCapture decryption;
        private Status status = Status.Done;

        /// <summary>
        /// Initializes a new instance of the MainForm class, filled from the command line.
        /// </summary>
        /// <param name="arguments">Parsed command line arguments</param>
        public MainForm(CommandLineArguments arguments)
        {
            InitializeComponent();
            this.arguments = arguments;
            captureFileTextBox.Text = arguments.CaptureFileName;
            outputFileTextBox.Text = arguments.OutputPath;
            certificateTextBox.Text = arguments.CertificatePath;
            passwordTextBox.Text = arguments.CertificatePassword;
            logFileTextBox.Text = arguments.LogPath;
            filterTextBox.Text = arguments.ConversationFilter;
        }

        /// <summary>
        /// Makes the folder of a file and moves the file to the temp folder when it can't be created there.
        /// </summary>
        /// <param name="filePath">Path of the file</param>
        /// <returns>Path where the file will be created.</returns>
        private static string PrepareFile(string filePath)
        {
            Utils.CreateDirectoryIfNotExists(filePath);
            return Utils.CheckFileCreation(filePath);
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            if (arguments.IsStartingNow)
            {
                StartButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Writes the config file and runs the decryption on a worker thread.
        /// </summary>
        private void StartButton_Click(object sender, EventArgs e)
        {
            if (captureFileTextBox.Text.Length == 0 || certificateTextBox.Text.Length == 0 || outputFileTextBox.Text.Length == 0)
            {
                ShowError("Enter the capture file, the certificate and the output file.");
                return;
            }

            outputFileTextBox.Text = PrepareFile(outputFileTextBox.Text);
            logFileTextBox.Text = PrepareFile(logFileTextBox.Text);
            TextBox[] fields = { captureFileTextBox, outputFileTextBox, certificateTextBox, passwordTextBox, logFileTextBox, filterTextBox };
            string configFile = Path.Combine(Path.GetTempPath(), "DecryptionExpertConfig.xml");
            File.WriteAllText(configFile, "<config><Protocols><Protocol name=\"SSL\" selected=\"TRUE\" /></Protocols><Properties>" +
                string.Concat(fields.Select((field, i) => "<Property name=\"" + PropertyNames[i] + "\" value=\"" + SecurityElement.Escape(field.Text) + "\" />")) +
                "</Properties></config>");

            decryption = new DecryptNetmonCapture();
            decryption.Log += new DecryptNetmonCapture.LogEventHandler(UpdateStatus);
            status = Status.Working;
            startButton.Enabled = false;
            progressBar.Style = ProgressBarStyle.Marquee;
            Thread thread = new Thread(Decrypt);
            thread.IsBackground = true;
            thread.Start(configFile);
            timer.Start();
        }

        private void Decrypt(object configFile)
        {
            string decryptionResult;
            decryption.DecryptCapture((string)configFile, out decryptionResult);
            status = Status.Done;
        }

        /// <summary>
        /// Shows the decryption's status and, once it is done, its result.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            decryption.UpdateProgressBar();
            if (status == Status.Working)
            {
                return;
            }

            timer.Stop();
            startButton.Enabled = true;
            progressBar.Style = ProgressBarStyle.Blocks;
            if (decryption.DecryptionSuccessful)
            {
                progressBar.Value = progressBar.Maximum;
                statusLabel.Text = "Decryption successful: " + outputFileTextBox.Text;
                if (arguments.IsRunningNetmonAfter)
                {
                    Process.Start("netmon", "\"" + outputFileTextBox.Text + "\"");
                }
            }
            else
            {
                progressBar.Value = 0;
                ShowError(decryption.PasswordMismatch ? "The certificate password is incorrect." :
                    decryption.IncorrectCertificate ? "The certificate was not used by any SSL/TLS session in the capture." : decryption.ErrorText);
            }
        }

        private void UpdateStatus(string statusMessage)
        {
            statusLabel.Text = statusMessage;
        }

        /// <summary>
        /// Shows an error on the status line and, unless errors are suppressed, in a message box.
        /// </summary>
        /// <param name="message">The error</param>
        private void ShowError(string message)
        {
            statusLabel.Text = message;
            if (!arguments.IsSuppressingErrors)
            {
                MessageBox.Show(message, Text);
            }
        }
    }
}
