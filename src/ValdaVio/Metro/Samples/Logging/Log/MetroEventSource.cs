/*
 * Defines an event source with one event per severity level, from Verbose to Critical, each
 * writing its message string as the only payload.
 */
using System.Diagnostics.Tracing;
using System.Diagnostics;

namespace ValdaVio.Metro.Samples.Logging.Log
{
    sealed class MetroEventSource : EventSource
    {
        /// <summary>
        /// Single shared instance, used as MetroEventSource.Log.Info(...) and so on.
        /// </summary>
        public static MetroEventSource Log = new MetroEventSource();

        /// <summary>
        /// Each Event attribute ID must match the ID the same method passes to WriteEvent, or
        /// EventSource reports a mismatch.
        /// </summary>
        [Event(1, Level = EventLevel.Verbose)]
        public void Debug(string message) { WriteEvent(1, message); }

        [Event(2, Level = EventLevel.Informational)]
        public void Info(string message) { WriteEvent(2, message); }

        [Event(3, Level = EventLevel.Warning)]
        public void Warn(string message) { WriteEvent(3, message); }

        [Event(4, Level = EventLevel.Error)]
        public void Error(string message) { WriteEvent(4, message); }

        [Event(5, Level = EventLevel.Critical)]
        public void Critical(string message) { WriteEvent(5, message); }
    }
}
