namespace NetmonDecryptionExpert
{
    using System;
    using System.Windows.Forms;
    using Microsoft.NetworkMonitor.Automation;

    /// <summary>
    /// Start of the decryption expert. Network Monitor runs it with the open capture file.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Parses the command line and opens the window.
        /// </summary>
        /// <param name="args">Command line arguments</param>
        [STAThread]
        public static void Main(string[] args)
        {
            CommandLineArguments arguments = new CommandLineArguments();
            string usage = "Usage: " + CommandLineArguments.GetUsage("DecryptionExpertUI.exe");
            if (!arguments.ParseCommandLineArguments(args))
            {
                MessageBox.Show(arguments.LastErrorMessage + "\n" + usage);
            }
            else if (arguments.IsRequestingHelp)
            {
                MessageBox.Show(usage);
            }
            else
            {
                Application.EnableVisualStyles();
                Application.Run(new MainForm(arguments));
            }
        }
    }
}
