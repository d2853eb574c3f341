namespace NGAV.Const
{
    /// <summary>
    /// Enum for process op type
    /// </summary>
    public enum ProcessOp
    {
        /// <summary>
        /// Unknown is 0 so that a default value maps to an unset operation.
        /// </summary>
        Unknown = 0,
        Started,
        Stopped,
    }
}
