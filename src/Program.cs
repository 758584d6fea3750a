/*
 * Starts the WinUI application on a single-threaded apartment thread once the WinRT COM wrappers
 * are set up.
 */
using System;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

namespace Stop_Motion_Studio
{
	public static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			WinRT.ComWrappersSupport.InitializeComWrappers();
			Application.Start(p =>
			{
				// With this context in place before App is created, await continuations resume on
				// the UI dispatcher.
				var context = new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread());
				System.Threading.SynchronizationContext.SetSynchronizationContext(context);
				new App();
			});
		}
	}
}
