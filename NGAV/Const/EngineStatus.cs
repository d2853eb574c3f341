using System;

namespace NGAV.Const
{
    /// <summary>
    /// Enum for engine status
    /// </summary>
    public enum EngineStatus
    {
        /// <summary>
        /// The states are listed in lifecycle order from Off to ShuttingDown.
        /// </summary>
        Unknown = 0,
        Off,
        Initializing,
        Running,
        Paused,
        ShuttingDown,
    }
}
