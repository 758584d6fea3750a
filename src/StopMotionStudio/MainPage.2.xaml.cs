/*
 * Hosts the startup page. When its grid loads, it subscribes to progress notifications, shows the
 * progress bar on a first start, waits for the application to be prepared and then sends the frame
 * to the welcome page or the project explorer. The subscription is removed when the grid unloads.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using StopMotionStudio.ProjectExplorer;
using StopMotionStudio.Util;
using calvirix.stopmotionstudio.log;
using System;
using System.Collections.Generic;

namespace StopMotionStudio
{
    public sealed partial class MainPage : Page
    {
        public MainPage()
        {
            this.InitializeComponent();

            DLog.Debug("MainPage Enter.");
        }

        private void ShowFirstPage()
        {
            // The default is false, so a missing key counts as not yet seen and shows the welcome
            // page.
            var showWelcome = !CADataManager.BoolValueForKey("stopmotion_welcome_screen_seen", false);
            if (showWelcome)
            {
                DLog.Debug("Showing welcome page.");
                Frame.Navigate(typeof(CAWelcomePage));
            }
            else
            {
                DLog.Debug("Showing project explorer");
                Frame.Navigate(typeof(CAProjectExplorerPage));
            }
        }

        private void NotificationDidUpdateProgress(object sender, Dictionary<string, object> userData)
        {            
            if (userData.ContainsKey("progress")) 
            {
                ProgressView.IsIndeterminate = false;
                // This is an unboxing cast, so the sender must put a boxed double under
                // "progress". A boxed int or float throws here instead of converting.
                ProgressView.Value = (double)userData["progress"];
            }
        }

        private async void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Register to observe progress.
            CANotificationManager.RegisterObserver(this, "NotificationDidUpdateProgress", NotificationDidUpdateProgress);
            CAAppDelegate app = new CAAppDelegate();
            if (app.IsFirstStart())
            {
                ProgressView.Visibility = Visibility.Visible;   
            }

            // Navigation waits until preparation has finished, so neither target page starts
            // before setup is done.
            await app.PrepareApplication();

            ShowFirstPage();
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            CANotificationManager.UnregisterObserver(this, "NotificationDidUpdateProgress");
        }
    }
}
