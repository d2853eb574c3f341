/*
 * Defines four engine lifecycle states, with Off holding the value zero.
 */
namespace RemediationServiceLib.Engine
{
    public enum EngineStatus
    {
        Off = 0,
        Initializing,
        Running,
        ShuttingDown
    }
}
