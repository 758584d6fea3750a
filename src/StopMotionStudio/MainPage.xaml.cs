/*
 * Startup page that shows a progress bar while the application prepares itself, then sends the
 * frame on to the welcome page or the project explorer. On load it subscribes to progress
 * notifications before starting preparation, so updates raised during preparation reach the bar.
 * The subscription is dropped again on unload.
 */
using System.Collections.Generic;
using StopMotionStudio.Util;
using calvirix.stopmotionstudio.log;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace StopMotionStudio
{
	public sealed partial class MainPage : Page
	{
		public MainPage()
		{
			this.InitializeComponent();
			DLog.Debug("MainPage Enter.");
		}

		/// <summary>
		/// The flag defaults to false, so a missing or non-bool setting leads to the welcome page.
		/// </summary>
		private void ShowFirstPage()
		{
			if (!StopMotionStudio.Util.CADataManager.BoolValueForKey("stopmotion_welcome_screen_seen", false))
			{
				DLog.Debug("Showing welcome page.");
				this.Frame.Navigate(typeof(ProjectExplorer.CAWelcomePage));
			}
			else
			{
				DLog.Debug("Showing project explorer");
				this.Frame.Navigate(typeof(ProjectExplorer.CAProjectExplorerPage));
			}
		}

		/// <summary>
		/// Updates only when a "progress" entry exists; the unboxing cast needs a boxed double,
		/// since a boxed int would throw InvalidCastException.
		/// </summary>
		void NotificationDidUpdateProgress(object sender, Dictionary<string, object> userData)
		{
			if (userData.ContainsKey("progress"))
			{
				ProgressView.IsIndeterminate = false;
				double progress = (double)userData["progress"];
				ProgressView.Value = progress;
			}
			
		}

		 /// <summary>
		 /// The bar is made visible only on first start, while preparation is awaited on every load
		 /// before navigating.
		 /// </summary>
		 private async void Grid_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
		{
			CANotificationManager.RegisterObserver(this, "NotificationDidUpdateProgress", NotificationDidUpdateProgress);
			ProjectExplorer.CAAppDelegate appDelegate = new ProjectExplorer.CAAppDelegate();
			if (appDelegate.IsFirstStart())
			{
				ProgressView.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
			}
			await appDelegate.PrepareApplication();
			ShowFirstPage();
		}

		/// <summary>
		/// Unregistering under the same name stops callbacks reaching a page that has left the
		/// tree.
		/// </summary>
		private void Grid_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
		{
			CANotificationManager.UnregisterObserver(this, "NotificationDidUpdateProgress");
		}
	}
}
