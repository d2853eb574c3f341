namespace NGAV.Const
{
    /// <summary>
    /// Enum for Reputation decission
    /// </summary>
    public enum ReputationDecision
    {
        /// <summary>
        /// Not exits yet in reputation db
        /// </summary>
        NoExistYet,
        /// <summary>
        /// No decision on executed process
        /// </summary>
        Unknown,
        /// <summary>
        /// Trusted executed process
        /// </summary>
        Trusted,
        /// <summary>
        /// Suspicious, *not currently in use * - Reserved for future use
        /// </summary>
        Suspicious,
        /// <summary>
        /// Malicious executed process
        /// </summary>
        Malicious,
        /// <summary>
        /// Error type, no connection to reputaiton DB or the file doesn't appear at all in reputation DB
        /// </summary>
        Error,
    }
}
