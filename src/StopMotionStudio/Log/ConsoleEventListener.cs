/*
 * Prints each received event to the console as one line, a local timestamp to ten-thousandths of a
 * second followed by the event's first payload value.
 */
using System;
using System.Diagnostics.Tracing;

namespace StopMotionStudio.Log
{
	internal sealed class ConsoleEventListener : EventListener
	{
		private string m_Name;
		/// <summary>
		/// Format receives time, level, event id and first payload, but only indices 0 and 3
		/// appear, so level and id are not printed.
		/// </summary>
		private string m_Format = "{0:yyyy-MM-dd HH\\:mm\\:ss\\:ffff} - {3}";

		public ConsoleEventListener(string name)
			: base()
		{
			m_Name = name;
		}
		protected override void OnEventWritten(EventWrittenEventArgs eventData)
		{
			string message = string.Format(m_Format, DateTime.Now, eventData.Level, eventData.EventId, eventData.Payload[0]);
			Console.WriteLine(message);
		}

		protected override void OnEventSourceCreated(EventSource eventSource)
		{
		}
	}
}
