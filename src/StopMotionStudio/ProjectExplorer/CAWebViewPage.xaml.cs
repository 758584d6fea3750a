/*
 * A page that hosts a WebView2 and opens the Uri passed to it as the navigation parameter. A
 * navigation filter keeps http and https pages on calvirix.com, stopmotionstudio.com and their
 * subdomains inside the view. Other http and https links go to the system's default handler. Any
 * other scheme, or a URI that cannot be parsed, is cancelled. The back button blanks the view and
 * returns to the previous page.
 */
namespace StopMotionStudio.ProjectExplorer
{
    using System;

    using Windows.Foundation;
    using Windows.Graphics;
    using Windows.Media.Playback;
    using Windows.System;
    using Microsoft.UI.Dispatching;
    using Microsoft.UI.Windowing;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Navigation;

    using calvirix.stopmotionstudio.log;
    using Stop_Motion_Studio.Capture;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Input;

    public sealed partial class CAWebViewPage : Page
    {
        Uri mMovieSource;

        public CAWebViewPage()
        {
            this.InitializeComponent();
            // Makes this page's AppTitleBar element the app window's title bar.
            Stop_Motion_Studio.App.Window.SetTitleBar(this.AppTitleBar);
        }
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Blanks the web view before forcing a garbage collection and leaving the page.
            this.WebViewControl.NavigateToString(string.Empty);
            GC.Collect();
            On_BackRequested();
        }
        private bool On_BackRequested()
        {
            if (this.Frame.CanGoBack)
            {
                this.Frame.GoBack();
                return true;
            }
            return false;
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Any other parameter leaves the web view's Source unchanged.
            if (e.Parameter is Uri)
            {
                mMovieSource = e.Parameter as Uri;
                this.WebViewControl.Source = mMovieSource;
            }
            base.OnNavigatedTo(e);
        }
        /// <summary>
        /// Runs before each navigation, including the first load of the Source set in
        /// OnNavigatedTo.
        /// </summary>
        private async void WebViewControl_NavigationStarting(Microsoft.UI.Xaml.Controls.WebView2 sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs args)
        {
            if (string.IsNullOrWhiteSpace(args.Uri))
            {
                return;
            }

            try
            {
                // An invalid URI string throws here, and the catch below cancels the navigation.
                Uri uri = new Uri(args.Uri);
                if (!uri.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase) &&
                    !uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase))
                {
                    args.Cancel = true;
                    return;
                }

                // The leading dot makes only real subdomains match; a host like "xcalvirix.com"
                // does not.
                bool isCalvirixHost = uri.Host == "calvirix.com" || uri.Host.EndsWith(".calvirix.com");
                bool isStopMotionStudioHost = uri.Host == "stopmotionstudio.com" || uri.Host.EndsWith(".stopmotionstudio.com");

                if (isCalvirixHost || isStopMotionStudioHost)
                {
                    return;
                }

                // Cancel has to be set before the await, because the async void handler hands
                // control back to WebView2 at that point.
                args.Cancel = true;
                await Windows.System.Launcher.LaunchUriAsync(uri);
            }
            catch (Exception ex)
            {
                // Every failure ends the same way: the error is logged and the navigation is
                // cancelled.
                DLog.Debug($"NavigationStarting error: {ex}");
                args.Cancel = true;
            }
        }
    }
}
