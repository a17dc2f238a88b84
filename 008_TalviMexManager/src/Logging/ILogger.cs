using System;

namespace TalviMex.Manager.Logging
{
    /// <summary>
    /// Only debug and error output is exposed; Fatal, Warn and Info have no methods.
    /// </summary>
    public interface ILogger
    {
        void DebugFormat(String format, Object arg0);
        void Error(String message);
        void Error(Exception ex);
        void ErrorFormat(String format, params Object[] args);
    }
}
