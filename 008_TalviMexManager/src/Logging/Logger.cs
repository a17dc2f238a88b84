using System;

namespace TalviMex.Manager.Logging
{
    /// <summary>
    /// Thin ILogger over a LoggerTraceSource; loggers with the same name share one source.
    /// </summary>
    public sealed class Logger : ILogger
    {
        private readonly LoggerTraceSource traceSource;

        public Logger(string name)
        {
            traceSource = LoggerTraceSource.GetSource(name);
        }

        public void Log(LogLevel level, string message)
        {
            // Logging must never throw into the caller, so any failure from the switch or the
            // listeners is swallowed.
            try
            {
                // None is never traced.
                if (level != LogLevel.None)
                {
                    // Each LogLevel member must hold the number of the TraceEventType it stands
                    // for (Error = 2), or events go out at the wrong level.
                    traceSource.TraceEvent((System.Diagnostics.TraceEventType)level, 0, message);
                }
            }
            catch
            {
                //we are lost!
            }
        }

        public void Debug(string message)
        {
            Log(LogLevel.Debug, message);
        }

        public void DebugFormat(string format, object arg0)
        {
            Debug(string.Format(format, arg0));
        }

        public void Error(string message)
        {
            Log(LogLevel.Error, message);
        }

        public void Error(Exception ex)
        {
            Error(ex.ToString());
        }

        public void ErrorFormat(string format, params object[] args)
        {
            Error(string.Format(format, args));
        }
    }
}
