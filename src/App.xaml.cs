using System;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

namespace Stop_Motion_Studio
{
	/// <summary>
	/// The application: opens the main window and keeps what the pages need of it.
	/// </summary>
	public partial class App : Application
	{
		public static Window Window { get; private set; }

		public static IntPtr WindowHandle { get; private set; }

		public static DispatcherQueue MainDispatcherQueue { get; private set; }

		public App()
		{
			this.InitializeComponent();
		}

		protected override void OnLaunched(LaunchActivatedEventArgs args)
		{
			MainDispatcherQueue = DispatcherQueue.GetForCurrentThread();
			Window = new MainWindow();
			WindowHandle = WinRT.Interop.WindowNative.GetWindowHandle(Window);
			Window.Activate();
		}
	}
}
