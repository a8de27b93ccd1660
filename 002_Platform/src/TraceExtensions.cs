/*
 * Keeps a registry of trace sources made through CreateSource and of listeners added through
 * AddListener, so each listener is attached to every registered source whichever came first. Each
 * list is guarded by its own lock, and the two locks are never held at once. Extension methods on
 * TraceSource format a message and emit it with a fixed event id, or walk an exception's inner
 * chain and log each message with its stack trace.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;

namespace Platform
{
    /// <remarks>
    /// It sucks that we need this hack class, but the standard library does
    /// not support listening to future sources; it can only attach to an
    /// existing source, not one created after the fact.
    /// </remarks>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class TraceExtensions
    {
        private static List<TraceSource> sources = new List<TraceSource>();
        private static List<TraceListener> listeners = new List<TraceListener>();

        /// <summary>
        /// The listener is stored first so sources created later pick it up, then added to every
        /// existing source.
        /// </summary>
        public static void AddListener(TraceListener listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
            lock (sources)
            {
                foreach (var source in sources)
                {
                    source.Listeners.Add(listener);
                }
            }
        }

        /// <summary>
        /// Detached from every registered source; sources created afterwards no longer receive it.
        /// </summary>
        public static void RemoveListener(TraceListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
            lock (sources)
            {
                foreach (var source in sources)
                {
                    source.Listeners.Remove(listener);
                }
            }
        }

        public static TraceSource CreateSource(string name)
        {
            // SourceLevels.All lets every event through; any filtering is left to the listeners.
            var source = new TraceSource(name, SourceLevels.All);
            lock (sources)
            {
                sources.Add(source);
            }
            lock (listeners)
            {
                foreach (var listener in listeners)
                {
                    source.Listeners.Add(listener);
                }
            }
            return source;
        }

        /// <summary>
        /// The message always goes through string.Format, even with no arguments, so literal braces
        /// must be doubled. Every such helper uses event id 10.
        /// </summary>
        public static void Debug(this TraceSource trace, string message, params object[] args)
        {
            trace.TraceEvent(TraceEventType.Verbose, 10, string.Format(message, args));
        }

        public static void Info(this TraceSource trace, string message, params object[] args)
        {
            trace.TraceEvent(TraceEventType.Information, 10, string.Format(message, args));
        }

        public static void Warning(this TraceSource trace, string message, params object[] args)
        {
            trace.TraceEvent(TraceEventType.Warning, 10, string.Format(message, args));
        }

        public static void Error(this TraceSource trace, string message, params object[] args)
        {
            trace.TraceEvent(TraceEventType.Error, 10, string.Format(message, args));
        }

        internal static void Start(this TraceSource trace, string message, params object[] args)
        {
            trace.TraceEvent(TraceEventType.Start, 10, string.Format(message, args));
        }

        internal static void Stop(this TraceSource trace, string message, params object[] args)
        {
            trace.TraceEvent(TraceEventType.Stop, 10, string.Format(message, args));
        }

        public static void Debug(this TraceSource trace, Exception exception)
        {
            WriteException(trace, exception, TraceEventType.Verbose);
        }

        public static void Error(this TraceSource trace, Exception exception)
        {
            WriteException(trace, exception, TraceEventType.Error);
        }

        private static void WriteException(TraceSource trace, Exception exception, TraceEventType level)
        {
            // first stays false only for the outermost exception; later messages in the chain are
            // labelled as inner exceptions.
            bool first = false;
            while (exception != null)
            {
                if (first)
                {
                    trace.TraceEvent(level, 2, "  Inner exception: " + exception.Message);
                }
                else
                {
                    trace.TraceEvent(level, 2, "Exception: " + exception.Message);
                }
                // Stack trace lines are always written at Verbose with id 2, whatever level the
                // exception itself is logged at.
                if (exception.StackTrace != null)
                    foreach (var line in exception.StackTrace.Split('\n'))
                        trace.TraceEvent(TraceEventType.Verbose, 2, "    " + line.Trim());
                // Loader exceptions from a failed type load are logged recursively at the same
                // level before moving on to the inner exception.
                if (exception is ReflectionTypeLoadException)
                {
                    var loadException = (ReflectionTypeLoadException)exception;
                    foreach (var loaderException in loadException.LoaderExceptions)
                    {
                        WriteException(trace, loaderException, level);
                    }
                }
                exception = exception.InnerException;
                first = true;
            }
        }
    }
}
