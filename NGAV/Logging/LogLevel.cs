/*
 * Ranks log levels as consecutive integers, from FlowTest at zero to Crit at five.
 */
namespace NGAV.Logging
{
    public enum LogLevel
    {
        FlowTest = 0,
        Trace,
        Info,
        Warn,
        Error,
        Crit
    }
    
}
