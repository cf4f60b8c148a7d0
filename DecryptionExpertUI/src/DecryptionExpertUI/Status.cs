namespace NetmonDecryptionExpert
{
    /// <summary>
    /// Indicates working or done (completed) status of the processing
    /// </summary>
    public enum Status
    {
        #region ProcessingStatus enum

        /// <summary>
        /// Processing did not finish (due to completion or errors)
        /// </summary>
        Working,

        /// <summary>
        /// Processing completed without issues (note/question is not an issue, if user declined continuing)
        /// </summary>
        Done
        #endregion
    }
}
