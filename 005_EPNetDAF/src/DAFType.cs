using System.ComponentModel;

namespace EPNetDAF
{
    public enum DAFType
    {
        Dummy,
        Real,
        Cipolla,
    }

    /// <summary>
    /// Finalized is distinct from UnInitialized, and NetDAF's guards treat the two differently.
    /// </summary>
    public enum DAFState
    {
        [Description("UnInitialized")]
        UnInitialized,
        [Description("Initialized")]
        Initialized,
        [Description("Finalized")]
        Finalized,
    }
}
