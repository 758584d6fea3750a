/*
 * Splash grid shown while the app prepares; once ready, it swaps the window content for a new
 * Frame. On load it subscribes to progress notifications and shows the progress bar only on a
 * first start. It then awaits PrepareApplication and navigates to the welcome page or the project
 * explorer, depending on a stored flag. Progress notifications switch the bar from indeterminate
 * to the reported value. It also follows the system splash image location on resize and records
 * when the system splash is dismissed.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using StopMotionStudio.Util;
using Stop_Motion_Studio;

namespace StopMotionStudio.ProjectExplorer
{
    public partial class CAExtendedSplash : Grid
    {
        internal Windows.Foundation.Rect splashImageRect;
        private SplashScreen splash;
        internal bool dismissed;
        internal Frame rootFrame;

        /// <summary>
        /// The splash may be null; then no dismissal handler or image location is taken, and the
        /// resize handler returns early.
        /// </summary>
        public CAExtendedSplash(SplashScreen splashscreen, bool loadState)
        {
            this.InitializeComponent();
            App.Window.SizeChanged += this.ExtendedSplash_OnResize;
            this.splash = splashscreen;
            if (this.splash != null)
            {
                this.splash.Dismissed += new TypedEventHandler<SplashScreen, object>(this.DismissedEventHandler);
                this.splashImageRect = this.splash.ImageLocation;
                this.PositionImage();
            }
            this.rootFrame = new Frame();
        }

        /// <summary>
        /// A missing "progress" key leaves the bar unchanged. The value must be a boxed double,
        /// because unboxing any other type throws.
        /// </summary>
        private void NotificationDidUpdateProgress(
          object sender,
          Dictionary<string, object> userData)
        {
            if (!userData.ContainsKey("progress"))
                return;
            this.ProgressView.IsIndeterminate = false;
            double num = (double) userData["progress"];
            this.ProgressView.Value = num;
        }

        private void PositionImage()
        {
        }

        private void PositionRing()
        {
        }

        private void DismissedEventHandler(SplashScreen sender, object e) => this.dismissed = true;

        private void ExtendedSplash_OnResize(object sender, WindowSizeChangedEventArgs e)
        {
            if (!(this.splash != null))
                return;
            this.splashImageRect = this.splash.ImageLocation;
            this.PositionImage();
            this.PositionRing();
        }

        private void ShowFirstPage()
        {
            // Replaces this splash grid with the frame created in the constructor before
            // navigating.
            App.Window.Content = this.rootFrame;
            // The default of false means the welcome page opens until the flag is stored as true.
            if (!CADataManager.BoolValueForKey("stopmotion_welcome_screen_seen", false))
                this.rootFrame.Navigate(typeof(CAWelcomePage));
            else
                this.rootFrame.Navigate(typeof(CAProjectExplorerPage));
        }

        private async void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered before PrepareApplication so that progress sent during the first-run
            // import reaches the bar.
            CANotificationManager.RegisterObserver(this, "NotificationDidUpdateProgress", new Action<object, Dictionary<string, object>>(this.NotificationDidUpdateProgress));
            CAAppDelegate caAppDelegate = new CAAppDelegate();
            // Read before PrepareApplication, which sets the first-run flag to false.
            if (caAppDelegate.IsFirstStart())
                this.ProgressView.Visibility = Visibility.Visible;
            await caAppDelegate.PrepareApplication();
            this.ShowFirstPage();
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e) => CANotificationManager.UnregisterObserver(this, "NotificationDidUpdateProgress");
    }
}
