/*
 * Selectors for the connector kind, where two alias names share the values of Real and Cipolla,
 * and the three lifecycle states that NetDAF moves through.
 */
using System.ComponentModel;

namespace EPNetDAF
{
    public enum DAFType
    {
        Dummy,
        Real,
        Cipolla,

        // Names the callers use for the same connectors.
        StandAeloneSBA = Cipolla,
        Lib = Real,
    }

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
