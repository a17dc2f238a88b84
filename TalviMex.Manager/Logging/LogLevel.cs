/*
 * Log severities; Off is zero and the other values are distinct powers of two.
 */
namespace TalviMex.Manager.Logging
{
    public enum LogLevel
    {
        Off = 0,
        Fatal = 1,
        Error = 2,
        Warn = 4,
        Info = 8,
        Debug = 16,
    }
}
