namespace DecryptionExpertFramework
{
    public enum Status
    {
        Working,
        Done
    }
}
