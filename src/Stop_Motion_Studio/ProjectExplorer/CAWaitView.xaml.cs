/*
 * A modal wait dialog with a progress bar, optional message and image, and a Cancel button.
 * Callers show it with ShowWithDelayAsync, which waits half a second first, and close it with
 * HideIfVisible, so work ending inside that delay never shows the dialog. While loaded it applies
 * progress notifications on the UI thread. Cancel stays disabled until a CancellationTokenSource
 * is supplied, and pressing it cancels that source.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;



namespace Stop_Motion_Studio.ProjectExplorer
{
    public sealed partial class CAWaitView : ContentDialog
    {
        public CAWaitView(string description = null)
        {
            InitializeComponent();

            Title = CALocalize.Localize("Working…");
            PrimaryButtonText = CALocalize.Localize("Cancel");
            // A null description hides the label rather than showing empty text.
            LabelMessage.Visibility = description == null ? Visibility.Collapsed : Visibility.Visible;
            LabelMessage.Text = description;
            IsPrimaryButtonEnabled = false;
        }

        /// <summary>
        /// Token for the pending delayed show, separate from the caller's work token below.
        /// </summary>
        private CancellationTokenSource _cts;

        public bool IsCanceled = false;

        private CancellationTokenSource _cancellationTokenSource;
        public CancellationTokenSource CancellationTokenSource
        {
            set
            {
                _cancellationTokenSource = value;
                IsPrimaryButtonEnabled = true;
            }
        }

        public async Task ShowWithDelayAsync()
        {
            // cancel existing delayed show if any
            if (_cts != null)
            {
                // A second call supersedes the earlier pending show, whose delay then ends with
                // TaskCanceledException.
                _cts.Cancel();
                _cts.Dispose();
            }

            _cts = new CancellationTokenSource();

            try
            {
                await Task.Delay(500, _cts.Token);

                // ShowAsync completes only when the dialog closes, so the returned task spans the
                // whole visible period.
                await this.ShowAsync();
            }
            catch (TaskCanceledException)
            {
                // The task was canceled, do nothing
            }
        }

        public void HideIfVisible()
        {
            _cts?.Cancel();
            try
            {
                // An InvalidOperationException from Hide is ignored so this can be called whether
                // or not the dialog appeared.
                this.Hide();
            }catch(InvalidOperationException){
            }
        }

        private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            _cancellationTokenSource?.Cancel();
        }

        private void NotificationDidUpdateProgress(object sender, Dictionary<String, object> userData)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                if (userData.ContainsKey("message"))
                {
                    String message = (String)userData["message"];
                    LabelMessage.Text = message;
                }
                if (userData.ContainsKey("progress"))
                {
                    ProgressView.IsIndeterminate = false;
                    // Any progress value switches the bar out of indeterminate mode; the value
                    // must be a boxed double or the cast throws.
                    Double progress = (Double)userData["progress"];
                    ProgressView.Value = progress;
                }
                if (userData.ContainsKey("image"))
                {
                    BitmapImage image = (BitmapImage)userData["image"];
                    ImageView.Source = image;
                }
            });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered on Loaded and removed on Unloaded, so progress updates reach the dialog
            // only while it is in the visual tree.
            CANotificationManager.RegisterObserver(this, "NotificationDidUpdateProgress", NotificationDidUpdateProgress);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            CANotificationManager.UnregisterObserver(this, "NotificationDidUpdateProgress");
        }
    }
}
