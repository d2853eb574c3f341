namespace NGAV.Core.Settings.Types.Specific
{
    /// <summary>
    /// Process operation codes of the native feed.
    /// </summary>
    public enum OperationTypes
    {
        PsCreate = 17
    }
}
