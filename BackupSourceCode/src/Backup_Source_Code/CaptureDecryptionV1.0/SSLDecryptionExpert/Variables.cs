namespace SSLDecryptionExpert
{
    /// <summary>
    /// Outcome of the last decryption, read by the caller after the run.
    /// </summary>
    public static class Variables
    {
        /// <summary>
        /// The certificate could not be opened with the password.
        /// </summary>
        public static bool passwordMismatch;

        /// <summary>
        /// No session in the capture was made with the certificate.
        /// </summary>
        public static bool incorrectCertificate;
    }
}
