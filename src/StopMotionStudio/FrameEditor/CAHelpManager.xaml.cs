using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Media.Playback;
using Windows.Media.Core;
using StopMotionStudio.Util;
using Microsoft.UI.Xaml;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Store;

namespace StopMotionStudio.FrameEditor
{
    public sealed partial class CAHelpManager : UserControl
    {

        // When set to true, the help manager will show every time

        private static bool SHOW_ALWAYS_DEBUG = false;
        List<string> helpTopics;
        string helpName;

        /// <summary>
        /// Tracks whether a help dialog is currently being shown.
        /// </summary>
        private static bool mIsShowing = false;


        public CAHelpManager()
        {
            this.InitializeComponent();
            helpName = "FrameEditor";
            helpTopics = GetHelpTopics();
            // Branded builds do not offer the remote help topic.
            if (CAActivateViewController.GetBrandID() != null)
            {
                // Removes the entry from this instance's list only; GetHelpTopics returns a new
                // list on every call.
                helpTopics.Remove("remote");
            }
            LoadHelp();
        }

        /// <summary>
        /// Returns the default list of help topic names.
        /// </summary>
        /// <returns>A list of help topic keys.</returns>
        public static List<string> GetHelpTopics()
        {
            return new List<string> { "timeline", "onion", "media", "speed", "hold","sound", "paint", "select", "themes", "effects", "greenscreen", "face", "remote", "timelapse", "rotoscoping", "keypad" };
        }


        public CAHelpManager(string helpName, List<string> helpTopics)
        {
            this.InitializeComponent();
            this.helpName = helpName;
            this.helpTopics = helpTopics;
            LoadHelp();
        }

        /// <summary>
        /// Shows the help dialog if available and not already shown.
        /// </summary>
        public void Show()
        {
            if (mIsShowing)
            {
                return;
            }
            mIsShowing = true;

            var dialog = new ContentDialog
            {
                Content = this,
                PrimaryButtonText = CALocalize.Localize("Done"),
                XamlRoot = Stop_Motion_Studio.App.Window.Content.XamlRoot
            };
            dialog.PrimaryButtonClick += ContentDialog_PrimaryButtonClick;
            // Not awaited, so a dialog that cannot open throws to the caller.
            _ = dialog.ShowAsync();
        }

        /// <summary>
        /// Loads the current help topic content into the help movie player.
        /// </summary>
        private void LoadHelp()
        {
            var helpTopics = this.helpTopics;
            // The saved index counts topics already shown for this help name; at or past the topic
            // count every topic was shown and nothing is loaded.
            var index = CADataManager.IntValueForKey("HELP_MANAGER_INDEX_" + helpName, 0);
            if (index >= helpTopics.Count)
            {
                return;
            }
            var topic = helpTopics[index];
            // Hides Next on the last topic so the stored index cannot step past the list from this
            // panel.
            if (index + 1 >= helpTopics.Count)
            {
                ButtonNext.IsEnabled = false;
                ButtonNext.Visibility = Visibility.Collapsed;
            }
            else
            {
                ButtonNext.IsEnabled = true;
                ButtonNext.Visibility = Visibility.Visible;
            }

            // Load the text
            string textKey = string.Format("help_info_{0}", topic);

            HelpDescription.Text = CALocalize.LocalizedString(textKey);

            // Load the movie
            string movieName = string.Format("help_{0}", topic);
            string movieFile = CAFileManager.GetAssetFile(movieName + ".mp4");
            helpMovie.Source = MediaSource.CreateFromUri(new Uri(movieFile));
            // The tutorial clip loops without sound until another topic is loaded.
            helpMovie.MediaPlayer.IsLoopingEnabled = true;
            helpMovie.MediaPlayer.IsMuted = true;
        }

        /// <summary>
        /// Determines whether help should be shown based on timing and user settings.
        /// </summary>
        public bool IsHelpAvailable()
        {
            // The static flag is shared by all instances, so only one help dialog is shown at a
            // time across the app.
            if (mIsShowing)
            {
                return false;
            }

            // See if there are more help items to show
            List<string> helpTopics = this.helpTopics;
            var index = CADataManager.IntValueForKey("HELP_MANAGER_INDEX_" + helpName, 0);
            // All topics have been shown; help is no longer offered.
            if (index >= helpTopics.Count())
            {
                return false;
            }

            // Check to see if the help manager is enabled
            if (!CADataManager.BoolValueForKey("isHelpManagerEnabled", true))
            {
                return false;
            }

            // Show Always
            if (SHOW_ALWAYS_DEBUG)
            {
                return true;
            }

            long ticks = CADataManager.LongValueForKey("HELP_MANAGER_LAST_SHOWN_DATE_" + helpName, 0L);
            if (ticks == 0L)
            {
                //This is the first time starting
                DLog.Debug("First time start.");
                var date = DateTime.Now;
                //First time starting we want to give the users some time to be creative.
                date = date.AddMinutes(15);
                CADataManager.SetObject(date.Ticks, "HELP_MANAGER_LAST_SHOWN_DATE_" + helpName);
                return false;
            }

            var now = DateTime.Now;
            var lastDateShown = new DateTime(ticks);
            var timeDifference = now.Subtract(lastDateShown);
            var minutesPast = timeDifference.TotalMinutes;

            // Under 20 minutes since the last showing, help is not offered.
            if (minutesPast < 20)
            {
                //It has not been long enough since last showing
                DLog.Debug($"No the time yet. [{minutesPast}]");
                return false;
            }

            return true;

        }


        private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            UpdateIndex();
            mIsShowing = false;
        }

        private void UpdateIndex()
        {
            // Advances to the next topic and records now as the last-shown time, which restarts
            // the 20 minute wait.
            CADataManager.SetObject((CADataManager.IntValueForKey("HELP_MANAGER_INDEX_" + helpName, 0) + 1), "HELP_MANAGER_INDEX_" + helpName);
            CADataManager.SetObject(DateTime.Now.Ticks, "HELP_MANAGER_LAST_SHOWN_DATE_" + helpName);
        }

        /// <summary>
        /// Resets stored help progress and last-shown timestamp for this help manager.
        /// </summary>
        public void Reset()
        {
            // Clearing both keys makes the reads fall back to their defaults of 0, so the next
            // check is treated as a first start.
            CADataManager.SetObject(null, "HELP_MANAGER_INDEX_" + helpName);
            CADataManager.SetObject(null, "HELP_MANAGER_LAST_SHOWN_DATE_" + helpName);
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // Protects against a click arriving while the button is disabled, so the index is not
            // advanced past the last topic.
            if (ButtonNext.IsEnabled == false)
            {
                return;
            }

            UpdateIndex();
            LoadHelp();
        }
    }
}
