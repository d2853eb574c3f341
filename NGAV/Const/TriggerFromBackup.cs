namespace NGAV.Const
{
    /// <summary>
    /// Enum for backup trigger type
    /// </summary>
    public enum TriggerFromBackup
    {
        /// <summary>
        /// Unknown backup trigger
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Trigger uid generted by ransom ware ranking
        /// </summary>
        Ranking,
        /// <summary>
        /// Dummy file witch modified
        /// </summary>
        DummyPotFilesModified,
        /// <summary>
        /// Master boot record window detection
        /// </summary>
        MBRDetection,
    }
}
