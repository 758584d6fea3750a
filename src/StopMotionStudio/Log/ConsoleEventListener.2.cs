using System.Diagnostics.Tracing;
using System;

namespace StopMotionStudio.Log
{
    /// <summary>
    /// Native.Diagnotics.Logging is only supported to Logging-Events. A temporary solution
    /// to that problem is to create an Event-Listener that formats events.
    /// </summary>
    sealed class ConsoleEventListener : EventListener
    {
        string m_Name;
        /// <summary>
        /// Only arguments 0 and 3 appear: the time, with escaped colons and four fractional-second
        /// digits, and the first payload item. Level and event id are ignored.
        /// </summary>
        string m_Format = "{0:yyyy-MM-dd HH\\:mm\\:ss\\:ffff} - {3}";
        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            var formattedMsg = String.Format(m_Format, DateTime.Now, eventData.Level, eventData.EventId, eventData.Payload[0]);
        }
        protected override void OnEventSourceCreated(EventSource eventSource)
        {
        }
        
        public ConsoleEventListener(String name)
        {
            m_Name = name;
        }
    }                              

}
