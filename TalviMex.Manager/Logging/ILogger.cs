/*
 * Logging contract with level checks, a generic Log call, and formatted, plain-message or
 * exception overloads for debug, info, error and fatal output.
 */
using System;

namespace TalviMex.Manager.Logging
{
    public interface ILogger
    {
        /// <summary>
        /// Callers can test this before DebugFormat to skip building format arguments.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsEnabledFor(LogLevel level);
        void Log(LogLevel level, String message);
        void DebugFormat(String format, params Object[] args);
        void InfoFormat(String format, params Object[] args);
        void Fatal(Exception ex);
        void Error(String message);
        void Error(Exception ex);
        void ErrorFormat(String format, params Object[] args);
    }
}
