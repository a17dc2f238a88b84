/*
 * Forwards messages to the shared LoggerTraceSource for its name, casting each LogLevel to
 * TraceEventType. The format and exception overloads build a string and pass it to Log.
 */
using System;

namespace TalviMex.Manager.Logging
{
    public sealed class Logger : ILogger
    {
        private readonly LoggerTraceSource traceSource;

        public Logger(string name)
        {
            traceSource = LoggerTraceSource.GetSource(name);
        }

        public void Log(LogLevel level, string message)
        {
            // Failures inside tracing are swallowed, so Log never throws. Errors from
            // string.Format in the Format methods happen before Log is called and are not caught.
            try
            {
                // Off is never traced.
                if (level != LogLevel.Off)
                {
                    traceSource.TraceEvent((System.Diagnostics.TraceEventType)level, 0, message);
                }
            }
            catch
            {
                //we are lost!
            }
        }

        public bool IsDebugEnabled => IsEnabledFor(LogLevel.Debug);

        public bool IsEnabledFor(LogLevel level)
        {
            // Asks the source's switch, which may be the same object as a parent source's switch.
            return traceSource.Switch.ShouldTrace((System.Diagnostics.TraceEventType)level);
        }

        public void Debug(string message)
        {
            Log(LogLevel.Debug, message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            Debug(string.Format(format, args));
        }

        public void InfoFormat(string format, params object[] args)
        {
            Log(LogLevel.Info, string.Format(format, args));
        }

        public void Fatal(Exception ex)
        {
            Log(LogLevel.Fatal, ex.ToString());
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
