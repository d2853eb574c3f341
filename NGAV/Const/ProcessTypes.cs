namespace NGAV.Const
{
    /// <summary>
    /// Enum for process tree type
    /// </summary>
    public enum ProcessTypes
    {
        /// <summary>
        /// Root and Child classify a node's position in the process tree.
        /// </summary>
        Unknown = 0,
        Root,
        Child,
    }
}
