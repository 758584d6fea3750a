using System;
using System.Runtime.CompilerServices;
using StopMotionStudio.Log;
using ValdaVio.Metro.Samples.Logging.Log;

namespace calvirix.stopmotionstudio.log
{
	/// <summary>
	/// The program's diagnostic log: writes through MetroEventSource, which the console
	/// listener prints with a time stamp.
	/// </summary>
	public static class DLog
	{
		private static readonly ConsoleEventListener listener = CreateListener();

		private static ConsoleEventListener CreateListener()
		{
			ConsoleEventListener l = new ConsoleEventListener("DLog");
			l.EnableEvents(MetroEventSource.Log, System.Diagnostics.Tracing.EventLevel.Verbose);
			return l;
		}

		public static void Debug(string message, [CallerMemberName] string member = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
		{
			GC.KeepAlive(listener);
			MetroEventSource.Log.Debug(message);
		}

		/// <summary>
		/// Formats the message; arguments that the format does not place are appended.
		/// </summary>
		public static void Error(string format, params object[] args)
		{
			GC.KeepAlive(listener);
			string message = format ?? string.Empty;
			if (args != null && args.Length > 0)
			{
				message = message.Contains("{0") ? string.Format(message, args) : message + " " + string.Join(" ", args);
			}
			MetroEventSource.Log.Error(message);
		}

		public static void Exception(Exception ex)
		{
			GC.KeepAlive(listener);
			MetroEventSource.Log.Error(ex?.ToString());
		}

		/// <summary>
		/// Logs a debug message on behalf of an object, prefixed with its type name.
		/// </summary>
		public static void Log(this object sender, string message)
		{
			Debug(sender?.GetType().Name + ": " + message);
		}
	}
}
