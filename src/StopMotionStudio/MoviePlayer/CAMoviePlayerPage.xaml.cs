/*
 * Plays a movie whose address arrives as the navigation parameter, either directly as a Uri or
 * under the "movieURL" key of a dictionary. It turns on the subtitle track that matches the
 * current locale as each track appears. When the page is left, it pauses playback and detaches the
 * media.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using StopMotionStudio.Util;
using Windows.Storage;
using StopMotionStudio.Configuration;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace StopMotionStudio.MoviePlayer
{
    public sealed partial class CAMoviePlayerPage : Page
    {
        /// <summary>
        /// Hands the page's own title bar element to the app window, so each navigation here
        /// replaces the window's draggable title area.
        /// </summary>
        public CAMoviePlayerPage()
        {
            this.InitializeComponent();

            // Set the custom title bar
            Stop_Motion_Studio.App.Window.SetTitleBar(AppTitleBar);
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            On_BackRequested();
        }

        /// <summary>
        /// Reports whether a back step happened; Back_Click ignores the result.
        /// </summary>
        private bool On_BackRequested()
        {
            if (base.Frame.CanGoBack)
            {
                base.Frame.GoBack();
                return true;
            }
            return false;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            System.Uri movieUrl = null;
            if (e.Parameter is System.Uri)
            {
                movieUrl = e.Parameter as System.Uri;
            }
            // The dictionary indexer throws KeyNotFoundException if "movieURL" is absent; if the
            // parameter is neither form, the page shows nothing.
            if (e.Parameter is Dictionary<string, System.Uri>)
            {
                movieUrl = (e.Parameter as Dictionary<string,System.Uri>)["movieURL"];
            }
            if (movieUrl == null) { return; }
            
            MediaSource source = MediaSource.CreateFromUri(movieUrl);

            MediaPlaybackItem playbackItem = new MediaPlaybackItem(source);
            // Tracks are reported as they are added, so each event checks only the track at
            // args.Index. The locale code is the localized form of "/en/" with its slashes
            // removed: if it localizes to "/de/", then German tracks are presented by the platform
            // and all others stay hidden.
            playbackItem.TimedMetadataTracksChanged += (MediaPlaybackItem senderS, Windows.Foundation.Collections.IVectorChangedEventArgs args) =>
                {
                    var locale = CALocalize.Localize("/en/").Replace("/", "");
                    uint index = args.Index;
                    if (playbackItem.TimedMetadataTracks[(int)index].Language==locale)
                    {
                       playbackItem.TimedMetadataTracks.SetPresentationMode(index,TimedMetadataTrackPresentationMode.PlatformPresented);
                    }
                };
            this.MoviePlayer.Source = playbackItem;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Pausing first and then clearing Source stops the sound and releases the item, so the
            // movie does not keep playing after the page is left.
            if (this.MoviePlayer!=null)
            {
                this.MoviePlayer.MediaPlayer.Pause();
                this.MoviePlayer.Source = null;
            }
            base.OnNavigatedFrom(e);
        }
    }
}
