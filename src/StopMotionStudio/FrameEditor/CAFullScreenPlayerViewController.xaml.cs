using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Text.Encodings;
using System.Text.Json;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Networking;

namespace StopMotionStudio.FrameEditor
{
    public partial class CAFullScreenPlayerViewController : UserControl
    {
        CAProject mProject;
        List<CAFrame> mExpandedFrameList;
        public Action? CloseAction;
        public Action? PlayAction;
        DispatcherTimer? _autoHideTimer;

        public CAFullScreenPlayerViewController()
        {
            InitializeComponent();
            // Registered with handledEventsToo set to true because the Slider marks pointer events
            // handled, so handlers added in XAML would not run.
            MediaSlider.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler(MediaSlider_PointerPressed), true);
            MediaSlider.AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler(MediaSlider_PointerReleased), true);
        }

        /// <summary>
        /// Initializes the player view controller with a given project.
        /// </summary>
        /// <param name="project">The project containing frames to preview.</param>
        public void PrepareForProject(CAProject project)
        {
            mProject = project;
            mExpandedFrameList = mProject.GetFrameList().GetExpandedFrameList();

            // Integer division: 25 frames at 12 FPS gives 25000 / 12 = 2083 ms. A project FPS of
            // zero would throw here.
            var totalMs = (mExpandedFrameList.Count * 1000) / (mProject.FPS);
            MediaSlider.Minimum = 0;
            MediaSlider.Maximum = totalMs;
            var currentFrame = mProject.GetFrameList().FrameAtPlayhead;
            // If the playhead frame is not in the expanded list, IndexOf returns -1 and the time
            // becomes negative, e.g. -1000 / 12 = -83 ms.
            var timeIndex = (mExpandedFrameList.IndexOf(currentFrame) * 1000) / mProject.FPS;
            UpdateFromTimeIndex(timeIndex);

            // Observers stay registered until CloseButton_Click unregisters them; calling this
            // again registers the same handlers again.
            CANotificationManager.RegisterObserver(this, "NotificationDidMovePlayhead", NotificationDidMovePlayhead);
            CANotificationManager.RegisterObserver(this, "NotificationDidStartPlaying", NotificationDidStartPlaying);
            CANotificationManager.RegisterObserver(this, "NotificationDidStopPlaying", NotificationDidStopPlaying);
            SetupAutoHideTimer();
            HideGUI();
        }

        /// <summary>
        /// Handles the notification that the playhead moved and updates the time index.
        /// </summary>
        /// <param name="sender">The sender of the notification.</param>
        /// <param name="userData">The dictionary containing the time index.</param>
        private void NotificationDidMovePlayhead(object sender, Dictionary<string, object> userData)
        {
            // While the overlay is fully transparent, playhead moves do not update the slider or
            // labels.
            if (this.Opacity == 0)
            {
                return;
            }
            if (userData.ContainsKey("TIME_IN_MS"))
            {
                // The cast requires the value to be a boxed int; any other type throws
                // InvalidCastException.
                var time = (int)userData["TIME_IN_MS"];

                // Setting the slider value raises ValueChanged, which seeks again and posts
                // another NotificationDidMovePlayhead.
                UpdateFromTimeIndex(time);
            }
        }

        /// <summary>
        /// Handles the notification that playback has started and updates the button state.
        /// </summary>
        /// <param name="sender">The sender of the notification.</param>
        /// <param name="userData">The notification data.</param>
        private void NotificationDidStartPlaying(object sender, Dictionary<string, object> userData)
        {
            SetIsPlaying();
        }

        /// <summary>
        /// Handles the notification that playback has stopped and updates the button state.
        /// </summary>
        /// <param name="sender">The sender of the notification.</param>
        /// <param name="userData">The notification data.</param>
        private void NotificationDidStopPlaying(object sender, Dictionary<string, object> userData)
        {
            PlayButton.Content = new CASymbolIcon() { Icon = CAIconProvider.CAIcon.Play };
        }

        /// <summary>
        /// Updates the play button icon to indicate that playback is active.
        /// </summary>
        public void SetIsPlaying()
        {
            PlayButton.Content = new CASymbolIcon() { Icon = CAIconProvider.CAIcon.Pause };
        }

        /// <summary>
        /// Moves the slider to a time index (in milliseconds) and updates the elapsed and remaining time labels.
        /// </summary>
        /// <param name="timeIndexInMS">The time in milliseconds.</param>
        private void UpdateFromTimeIndex(int timeIndexInMS)
        {
            var total = (int)MediaSlider.Maximum;
            MediaSlider.Value = timeIndexInMS;
            // Milliseconds are converted to seconds: 1500 ms becomes 1.5 s.
            CurrentTimeLabel.Text = CAUtil.FormatDurationFromSeconds(timeIndexInMS * 0.001);
            // With a 2083 ms total and 500 ms elapsed, the remaining label shows 1583 ms.
            var remaining = (total - timeIndexInMS);
            TotalTimeLabel.Text = CAUtil.FormatDurationFromSeconds(remaining * 0.001);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CANotificationManager.UnregisterObserver(this);
            // Clearing the project means any later seek through this instance would throw until
            // PrepareForProject is called again.
            mProject = null;
            CloseAction?.Invoke();
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            PlayAction?.Invoke();
            StartHideGUITimer();
        }

        private void StartHideGUITimer()
        {
            // Stopping first restarts the full 2 second countdown instead of letting a running
            // countdown finish early.
            _autoHideTimer.Stop();
            _autoHideTimer.Start();
        }

        private void StopHideGUITimer()
        {
            _autoHideTimer.Stop();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Posts the same start and end drag notifications as a pointer drag, so observers
            // handle a jump to the start like a scrub.
            CANotificationManager.PostNotification(this, "NotificationDidStartDraggingTimeline", null);
            MediaSlider.Value = 0;
            SeekToSliderValue();
            CANotificationManager.PostNotification(this, "NotificationDidEndDraggingTimeline", null);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            CANotificationManager.PostNotification(this, "NotificationDidStartDraggingTimeline", null);
            // Jumping to Maximum maps to an index one past the last frame, which the clamp in
            // SeekToSliderValue pulls back to the final frame.
            MediaSlider.Value = MediaSlider.Maximum;
            SeekToSliderValue();
            CANotificationManager.PostNotification(this, "NotificationDidEndDraggingTimeline", null);
        }

        /// <summary>
        /// Seeks to the frame corresponding to the current slider value and updates the UI.
        /// </summary>
        private void SeekToSliderValue()
        {
            // Converts milliseconds to the last frame index whose truncated start time is not
            // after it: 83 ms at 12 FPS gives index 1.
            var timeValue = ((int)MediaSlider.Value);
            var value = (int)(((timeValue + 1L) * mProject.FPS - 1) / 1000);
            // An empty frame list leaves the playhead and labels unchanged.
            if (mExpandedFrameList.Count == 0)
            {
                return;
            }
            // Keeps the index inside the list when the slider sits at Maximum or the value rounds
            // past the end.
            value = Math.Clamp(value, 0, mExpandedFrameList.Count - 1);
            var frame = mExpandedFrameList[value];
            mProject.GetFrameList().FrameAtPlayhead = frame;

            //Show the frame
            CANotificationManager.PostNotification(this, "NotificationDidMovePlayhead", new Dictionary<string, object>()
            {
                {"FRAME",frame },
                {"EXPANDED_INDEX",value},
                {"EXPANDED_TOTAL_FRAMES",mExpandedFrameList.Count},
                {"TIME_IN_MS",timeValue},
            });
            // The labels show the raw slider time, not the start time of the chosen frame.
            UpdateFromTimeIndex(timeValue);
        }

        private void MediaSlider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            SeekToSliderValue();
        }

        /// <summary>
        /// Handles the pointer-pressed event on the media slider and notifies observers of drag start.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The routed pointer event arguments.</param>
        private void MediaSlider_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            DLog.Debug("Drag Start.");
            CANotificationManager.PostNotification(this, "NotificationDidStartDraggingTimeline", null);
            // The GUI stays visible while dragging; releasing the pointer does not restart the
            // hide timer.
            StopHideGUITimer();
        }

        /// <summary>
        /// Handles the pointer-released event on the media slider and notifies observers of drag end.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The routed pointer event arguments.</param>
        private void MediaSlider_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            DLog.Debug("Drag End.");
            CANotificationManager.PostNotification(this, "NotificationDidEndDraggingTimeline", null);
            
        }

        /// <summary>
        /// Hides the player GUI.
        /// </summary>
        public void HideGUI()
        {
            this.PlayerView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the player GUI.
        /// </summary>
        public void ShowGUI()
        {
            this.PlayerView.Visibility = Visibility.Visible;
        }

        private void ShowHideButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleGUI();
        }

        private void SetupAutoHideTimer()
        {
            _autoHideTimer = new DispatcherTimer();
            _autoHideTimer.Interval = TimeSpan.FromSeconds(2.0);
            _autoHideTimer.Tick += (s, e) =>
            {
                HideGUI();
                // One-shot: the timer stops after hiding the GUI until StartHideGUITimer runs it
                // again.
                _autoHideTimer.Stop();
            };
        }

        private void BackgroundHitArea_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var source = e.OriginalSource as FrameworkElement;
            // Only taps whose original source is a Grid toggle the GUI, so taps on buttons or the
            // slider do not.
            if (source != null && source is Grid)
            {
                ToggleGUI();
            }
        }

        /// <summary>
        /// Toggles the player GUI visibility
        /// </summary>
        private void ToggleGUI()
        {
            if (this.PlayerView.Visibility == Visibility.Visible)
            {
                PlayerView.Visibility = Visibility.Collapsed;
            }
            else
            {
                PlayerView.Visibility = Visibility.Visible;
            }
        }
    }
}
