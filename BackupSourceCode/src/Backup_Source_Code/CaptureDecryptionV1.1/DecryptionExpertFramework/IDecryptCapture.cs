namespace DecryptionExpertFramework
{
    public interface IDecryptCapture
    {
        bool DecryptCapture(string configFile, out string decryptionResult);
    }
}
