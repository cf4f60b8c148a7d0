namespace NetmonDecryptionExpert
{
    using System.Drawing;
    using System.Windows.Forms;

    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.captureFileLabel = new Label();
            this.captureFileTextBox = new TextBox();
            this.outputFileLabel = new Label();
            this.outputFileTextBox = new TextBox();
            this.certificateLabel = new Label();
            this.certificateTextBox = new TextBox();
            this.passwordLabel = new Label();
            this.passwordTextBox = new TextBox();
            this.logFileLabel = new Label();
            this.logFileTextBox = new TextBox();
            this.filterLabel = new Label();
            this.filterTextBox = new TextBox();
            this.startButton = new Button();
            this.progressBar = new ProgressBar();
            this.statusLabel = new Label();
            this.timer = new Timer(this.components);
            this.SuspendLayout();
            this.captureFileLabel.AutoSize = true;
            this.captureFileLabel.Location = new Point(12, 18);
            this.captureFileLabel.Name = "captureFileLabel";
            this.captureFileLabel.Text = "Capture file:";
            this.captureFileTextBox.Location = new Point(130, 15);
            this.captureFileTextBox.Name = "captureFileTextBox";
            this.captureFileTextBox.Size = new Size(340, 20);
            this.outputFileLabel.AutoSize = true;
            this.outputFileLabel.Location = new Point(12, 48);
            this.outputFileLabel.Name = "outputFileLabel";
            this.outputFileLabel.Text = "Output file:";
            this.outputFileTextBox.Location = new Point(130, 45);
            this.outputFileTextBox.Name = "outputFileTextBox";
            this.outputFileTextBox.Size = new Size(340, 20);
            this.certificateLabel.AutoSize = true;
            this.certificateLabel.Location = new Point(12, 78);
            this.certificateLabel.Name = "certificateLabel";
            this.certificateLabel.Text = "Certificate (.pfx):";
            this.certificateTextBox.Location = new Point(130, 75);
            this.certificateTextBox.Name = "certificateTextBox";
            this.certificateTextBox.Size = new Size(340, 20);
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new Point(12, 108);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Text = "Password:";
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.passwordTextBox.Location = new Point(130, 105);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new Size(340, 20);
            this.logFileLabel.AutoSize = true;
            this.logFileLabel.Location = new Point(12, 138);
            this.logFileLabel.Name = "logFileLabel";
            this.logFileLabel.Text = "Log file:";
            this.logFileTextBox.Location = new Point(130, 135);
            this.logFileTextBox.Name = "logFileTextBox";
            this.logFileTextBox.Size = new Size(340, 20);
            this.filterLabel.AutoSize = true;
            this.filterLabel.Location = new Point(12, 168);
            this.filterLabel.Name = "filterLabel";
            this.filterLabel.Text = "Conversation filter:";
            this.filterTextBox.Location = new Point(130, 165);
            this.filterTextBox.Name = "filterTextBox";
            this.filterTextBox.Size = new Size(340, 20);
            this.startButton.Location = new Point(395, 195);
            this.startButton.Name = "startButton";
            this.startButton.Size = new Size(75, 23);
            this.startButton.Text = "Start";
            this.startButton.Click += new System.EventHandler(this.StartButton_Click);
            this.progressBar.Location = new Point(12, 230);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(458, 20);
            this.statusLabel.AutoEllipsis = true;
            this.statusLabel.Location = new Point(12, 260);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(458, 13);
            this.timer.Tick += new System.EventHandler(this.Timer_Tick);
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(484, 285);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.filterTextBox);
            this.Controls.Add(this.filterLabel);
            this.Controls.Add(this.logFileTextBox);
            this.Controls.Add(this.logFileLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.certificateTextBox);
            this.Controls.Add(this.certificateLabel);
            this.Controls.Add(this.outputFileTextBox);
            this.Controls.Add(this.outputFileLabel);
            this.Controls.Add(this.captureFileTextBox);
            this.Controls.Add(this.captureFileLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "Network Monitor Decryption Expert";
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Label captureFileLabel;
        private TextBox captureFileTextBox;
        private Label outputFileLabel;
        private TextBox outputFileTextBox;
        private Label certificateLabel;
        private TextBox certificateTextBox;
        private Label passwordLabel;
        private TextBox passwordTextBox;
        private Label logFileLabel;
        private TextBox logFileTextBox;
        private Label filterLabel;
        private TextBox filterTextBox;
        private Button startButton;
        private ProgressBar progressBar;
        private Label statusLabel;
        private Timer timer;
    }
}
