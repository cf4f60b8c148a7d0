using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Xml;

namespace DecryptionExpertFramework
{
    public class DecryptNetmonCapture : IDecryptCapture
    {
        private string statusMessage = string.Empty;
        private string decryptionResult = string.Empty;
        private bool passwordMismatch = false;
        private bool incorrectCertificate = false;
        private Status status;
        private bool result;
        private string configFile = string.Empty;
        private bool isSSLSelected = false;

        public event LogEventHandler Log;
        public delegate void LogEventHandler(string statusMessage);

        public string ErrorText
        {
            get { return decryptionResult; }
        }

        public bool DecryptionSuccessful
        {
            get { return result; }
        }

        public bool PasswordMismatch
        {
            get { return passwordMismatch; }
        }

        public bool IncorrectCertificate
        {
            get { return incorrectCertificate; }
        }

        public bool DecryptCapture(string configFile, out string decryptionResult)
        {
            decryptionResult = string.Empty;
            passwordMismatch = false;
            incorrectCertificate = false;
            status = Status.Working;
            result = false;
            this.decryptionResult = string.Empty;
            this.configFile = configFile;
            GetSelectedProtocols();
            if (isSSLSelected)
            {
                SSLDecryptionExpert.SSLDecryption ssl = new SSLDecryptionExpert.SSLDecryption();
                ssl.Log += new SSLDecryptionExpert.SSLDecryption.LogEventHandler(this.UpdateStatus);

                ParameterizedThreadStart threadStart = new ParameterizedThreadStart(SslDecrypt);
                Thread thread = new Thread(threadStart);
                thread.Start(ssl);
                while (status == Status.Working)
                {
                    ssl.UpdateStatusInfo();
                }
            }

            decryptionResult = this.decryptionResult;
            passwordMismatch = SSLDecryptionExpert.Variables.passwordMismatch;
            incorrectCertificate = SSLDecryptionExpert.Variables.incorrectCertificate;
            return result;
        }

        public void UpdateStatus(string newMessage)
        {
            statusMessage = newMessage;
        }

        public void UpdateProgressBar()
        {
            if (Log != null)
                Log(statusMessage);
        }

        public void GetSelectedProtocols()
        {
            isSSLSelected = false;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(configFile);
            XmlNodeList protocols = doc.SelectNodes("/config/Protocols/Protocol");
            foreach (XmlNode protocol in protocols)
            {
                if (protocol.Attributes[0].Value.Equals("SSL", StringComparison.OrdinalIgnoreCase) &&
                    protocol.Attributes[1].Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                {
                    isSSLSelected = true;
                }
            }
        }

        private void SslDecrypt(object obj)
        {
            Dictionary<string, string> configProperties = DefUtils.GetConfigProperties(configFile);
            SSLDecryptionExpert.SSLDecryption ssl = (SSLDecryptionExpert.SSLDecryption)obj;
            result = ssl.SslDecryptCapture(configProperties,ref this.decryptionResult);
            status = Status.Done;
        }
    }
}
