/*
 * Keeps one trace source per dot-separated name, arranged as a tree under a source called root.
 * Creating a source first creates all of its ancestors. Each new child copies its parent's
 * listeners and shares its parent's switch unless its configured attributes ask for its own. Every
 * lookup and creation runs under one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TalviMex.Manager.Logging
{
    internal sealed class LoggerTraceSource : TraceSource
    {
        private static readonly object locker = new object();
        private static readonly Dictionary<string, LoggerTraceSource> sources = new Dictionary<string, LoggerTraceSource>();

        private static void CheckLoggerNamePart(string nameOrPart)
        {
            if (string.IsNullOrEmpty(nameOrPart))
            {
                throw new InvalidOperationException("The name of logger is empty or contains an empty part");
            }
        }

        internal static LoggerTraceSource GetSource(string name)
        {
            CheckLoggerNamePart(name);

            // The lock is re-entrant for the same thread, so the recursive calls for ancestors
            // below do not deadlock.
            lock (locker)
            {
                LoggerTraceSource traceSource;
                if (sources.TryGetValue(name, out traceSource))
                {
                    return traceSource;
                }

                if (string.Equals(name, "root"))
                {
                    return sources["root"] = new LoggerTraceSource("root", null);
                }

                LoggerTraceSource lastSource;
                // For "A.B.C" the parent is "A.B", whose parent is "A", whose parent is root; any
                // of these that are missing are created and cached along the way.
                int lastDotPosition = name.LastIndexOf('.');
                if (lastDotPosition == -1)
                {
                    lastSource = GetSource("root");
                }
                else
                {
                    lastSource = GetSource(name.Substring(0, lastDotPosition));
                }
                // This check runs after the parent exists, so a name such as "A." caches "A"
                // before throwing on its empty last part.
                CheckLoggerNamePart(name.Substring(lastDotPosition + 1));

                return sources[name] = new LoggerTraceSource(name, lastSource);
            }
        }

        internal bool HasNewSwitch { get; }

        internal bool HasNewListeners { get; }

        private LoggerTraceSource(string name, LoggerTraceSource parent) : base(name)
        {
            // Attributes come from the source's configuration; a value other than true or false
            // makes bool.Parse throw.
            if (Attributes.ContainsKey("newSwitch"))
            {
                HasNewSwitch = bool.Parse(Attributes["newSwitch"]);
            }

            if (Attributes.ContainsKey("newListeners"))
            {
                HasNewListeners = bool.Parse(Attributes["newListeners"]);
            }

            if (parent != null)
            {
                if (!HasNewListeners)
                {
                    Listeners.Clear();
                    // The listener collection is a copy, so listeners added to the parent later do
                    // not reach this source, whereas the assigned switch is the parent's own
                    // object.
                    Listeners.AddRange(parent.Listeners);
                }

                if (!HasNewSwitch)
                {
                    Switch = parent.Switch;
                }
            }
        }
    }
}
