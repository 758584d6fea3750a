/*
 * Runs the frame editor's command gating, undo/redo, playhead label formatting, preview sizing and
 * capture flow. CanPerformAction is the single gate: UpdateGUIWithStatus, the edit flyout and the
 * shortcut handlers all ask it before enabling or running anything. Notifications from the frame
 * views drive the playhead label, the edit menu and the preview player. A capture starts either
 * directly or through the timer. DidTakeImage inserts the taken frame at the capture index and,
 * after a one-second delay on the main dispatcher queue, returns to live view and can restart the
 * timelapse timer. Undo cache folders are looked up by ID under the local app data "db" folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using calvirix.stopmotionstudio.log;
using Stop_Motion_Studio;
using Stop_Motion_Studio.Capture;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Capture;
using StopMotionStudio.Util;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using System.Diagnostics;
using EDSDK;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Windowing;
using Microsoft.UI.Composition.SystemBackdrops;
using StopMotionStudio.Configuration;
using Windows.Graphics;
using Windows.Storage.Pickers;
using Windows.Foundation.Metadata;
using Microsoft.Windows.AppLifecycle;
using Windows.Storage;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Dispatching;


namespace StopMotionStudio.FrameEditor
{
    public sealed partial class CAFrameEditorPage : Page, CACaptureView.CACaptureViewListener
    {
        /// <summary>
        /// Completes editor startup after audio muxing: it refreshes the waveform and hands the
        /// same provider to the timeline, hides the wait view, checks help, resumes capture, and
        /// installs the callback used for later playback readiness.
        /// </summary>
        public async void FirstRunAudioMuxerFinishedAndreadyForPlayback()
        {
            DLog.Debug("Finish audio muxing and prepare waveform.");
            await FrameByFrameView.AudioWaveDataProvider.UpdateWaveformData();
            // Once assigned, the timeline and the frame strip share one waveform provider, so a
            // later update on it serves both views.
            TimelineView.AudioWaveDataProvider = FrameByFrameView.AudioWaveDataProvider;
            TimelineView.UpdateView();

            DLog.Debug("FrameByFrameView update audio");
            FrameByFrameView.UpdateAudio();
            HideWaitView();

            // show help, once the wait view is gone and no longer blocks it
            DLog.Debug("CheckHelpManager", "ViewDidLoad", "src\\FrameEditor\\CAFrameEditorPage.xaml.cs");
            CheckHelpManager();

            DLog.Debug("Resume Capture");
            CaptureView.OnResume();

            // Later readiness events only refresh the waveform and redraw both views. Unlike the
            // first run, they don't hide a wait view, check help or resume capture. The lambda is
            // async void, so the controller can't await it.
            mAudioController.ReadyToPlaybackBlock = new Action(async () =>
            {
                await FrameByFrameView.AudioWaveDataProvider.UpdateWaveformData();
                TimelineView.UpdateView();
                FrameByFrameView.UpdateAudio();
            });

            // The parameterless overload turns keyboard control back on before re-evaluating every
            // button.
            UpdateGUIWithStatus();
            DLog.Debug("Frameeditor is ready.");
        }

        /// <summary>
        /// The audio controller owns playback preparation and the readiness callback set at
        /// startup.
        /// </summary>
        private CAAudioController mAudioController = new CAAudioController();
        /// <summary>
        /// The preview player is paused, resumed and scrubbed from the timeline and playhead
        /// notifications.
        /// </summary>
        private CAPreviewPlayer mPreviewPlayer = new CAPreviewPlayer();

        /// <summary>
        /// Copied into the duration of each frame captured in Multi mode; starts at 1.
        /// </summary>
        private int mCaptureMultipleNumberOfImages = 1;
        /// <summary>
        /// Timer interval in milliseconds. UpdateCaptureMode shows 5000 as 5 seconds through the
        /// 0.001 factor. A value of 0 or less stops DidTakeImage from restarting the timelapse
        /// timer.
        /// </summary>
        int mTimerIntervall = 5000;

        List<CAFrame> framesToDelete = new List<CAFrame>();
        public CAFrameEditorPage()
        {

            // Observers are cleared before the page initializes and before it registers anything
            // of its own.
            CANotificationManager.UnregisterAllObservers(null);

            this.InitializeComponent();
            App.Window.SetTitleBar(AppTitleBar);

            CALocalize.Localize(FlyoutEdit);
            CALocalize.Localize(AddMediaFlyOut);

            AddToolsTipsToButtons();

            loopTimer = new DispatcherTimer();
            loopTimer.Tick += LoopTimer_Tick;
            // TimeSpan(days, hours, minutes, seconds, milliseconds) gives a 100 ms tick.
            loopTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            loopTimer.Start();

            // The capture view and the frame strip don't take focus when clicked.
            CaptureView.AllowFocusOnInteraction = false;
            FrameByFrameView.IsTabStop = false;
            FrameByFrameView.AllowFocusOnInteraction = false;

            // Keyboard control starts on; while it is off, CanPerformAction returns false for
            // every action.
            hasKeyboadControl = true;

            // The activation handler only writes a debug log.
            App.Window.Activated += Window_Activated;
        }

        private void Window_Activated(object sender, WindowActivatedEventArgs e)
        {
            DLog.Debug("Window_VisibilityChanged");

        }

        private void EnableKeyboardControl(bool enable)
        {
            hasKeyboadControl = enable;
        }

        /// <summary>
        /// General blockers come first: no keyboard control, an existing wait view, any child in
        /// ConfigurationAnchor, or a visible modal blocker. Each of them rejects every action,
        /// including undo, redo and capture.
        /// </summary>
        public bool CanPerformAction(string action)
        {
            if (!hasKeyboadControl)
                return false;
            // Prefent loading if any view is on screen.
            if (waitView != null)
                return false;
            if (ConfigurationAnchor.Children.Count > 0)
                return false;
            if (ModalBlockView.Visibility == Visibility.Visible)
                return false;

            // playhead_format is checked before the playing test, so it stays available during
            // playback.
            if (action.CompareTo("playhead_format") == 0)
                return true;

            // Playing
            if (_isPlaying && action.CompareTo("play") == 0)
                return true;
            else
            {
                if (_isPlaying && action.CompareTo("play") != 0)
                    return false;
            }
            NSRange selrange;


            switch (action)
            {
                // Cut and delete pass when the playhead frame allows deletion, or when more than
                // one frame is selected whatever that frame's flag says. For example, a selection
                // length of 2 passes even when CanDelete is false.
                case "cut":
                case "delete":
                    selrange = FrameByFrameView.GetSelectionRange();
                    return (mProject.GetFrameList().FrameAtPlayhead.CanDelete || selrange.length > 1);
                case "copy":
                    selrange = FrameByFrameView.GetSelectionRange();
                    return (mProject.GetFrameList().FrameAtPlayhead.CanCopy || selrange.length > 1);
                case "paste":
                    // Paste is allowed only when the clipboard holds this app's own format
                    // identifier.
                    return Clipboard.GetContent().Contains("UIPASTEBOARD_STOPMOTIONSTUDIO");
                case "reverse":
                    selrange = FrameByFrameView.GetSelectionRange();
                    return selrange.length > 1;
                case "insert_capture_here":
                    // Inserting the capture point needs exactly one selected frame.
                    if (FrameByFrameView.GetSelectionRange().length == 1)
                        return true;
                    return false;
                case "go_to_beginning":
                    return true;
                case "go_to_live":
                    return true;
                case "hold":
                    selrange = FrameByFrameView.GetSelectionRange();
                    return (mProject.GetFrameList().FrameAtPlayhead.CanHold || selrange.length > 1);
                case "merge":
                    selrange = FrameByFrameView.GetSelectionRange();
                    // Merge needs CanHold on the playhead frame and a selection of 2 to 5 frames.
                    // A length of 6 fails, and so does a length of 1.
                    return (mProject.GetFrameList().FrameAtPlayhead.CanHold && selrange.length > 1 && selrange.length < 6);
                case "voiceover":
                    {
                        return true;
                    }
                case "add_audio":
                    return (FrameByFrameView.GetSelectionRange().length == 1);
                case "erase":
                case "paint":
                    {
                        // Erase and paint refuse capture-type frames and otherwise need a single
                        // selection.
                        if (mProject.GetFrameList().FrameAtPlayhead.type == CAFrame.FrameType.FrameTypeCapture)
                            return false;

                        return (FrameByFrameView.GetSelectionRange().length == 1);
                    }
                case "audio":
                    {
                        // The audio menu needs audio attached to the playhead frame and a single
                        // selection.
                        if (mProject.GetFrameList().FrameAtPlayhead.Audio == null)
                            return false;

                        return (FrameByFrameView.GetSelectionRange().length == 1);
                    }
                case "play":
                    {

                        // Play and export both need at least 3 frames in the list, so a list of 2
                        // returns false.
                        if (mProject.GetFrameList().Count < 3)
                        {
                            return false;
                        }
                        return true;
                    }
                case "capture":
                    return CaptureView.CanTakeImage;
                case "undo":
                    return CAUndoManager.Instance.CanUndo();
                case "redo":
                    return CAUndoManager.Instance.CanRedo();
                case "help_tips":
                    // Help tips stay blocked while the timer is running.
                    return !isTimerEnabled;
                case "export":
                    {
                        if (mProject.GetFrameList().Count < 3)
                        {
                            return false;
                        }
                        return true;
                    }

            }
            // Any action not listed, such as "timer", "add_media", "go_back" or
            // "capturemode_settings", is allowed once the general checks above pass.
            return true;
        }

        /// <summary>
        /// The player preparation task is stored in mRunningTask without being awaited, so the save
        /// runs without waiting for the preparation to finish.
        /// </summary>
        private void UpdateAudioAndSaveProject()
        {
            mAudioController.UpdatePlayer();
            mRunningTask = mAudioController.PreparePlayerForPlaypack();

            mProject.Save();
        }

        void UpdateGUIWithStatus()
        {
            UpdateGUIWithStatus(true);
        }
        /// <summary>
        /// Passing false turns keyboard control off and stops the timer. Every CanPerformAction
        /// call below then returns false, which disables every listed button.
        /// </summary>
        void UpdateGUIWithStatus(bool status)
        {
            EnableKeyboardControl(status);
            if (!status)
                StopTimer();

            AddVoiceOverButton.IsEnabled = CanPerformAction("voiceover");
            AddMediaButton.IsEnabled = CanPerformAction("add_media");
            ProjectSettingsButton.IsEnabled = CanPerformAction("project_settings");
            PlayButton.IsEnabled = CanPerformAction("play");
            // GoToBeginningButton is gated by the "go_to_live" action, not "go_to_beginning".
            GoToBeginningButton.IsEnabled = CanPerformAction("go_to_live");
            TimerButton.IsEnabled = CanPerformAction("timer");
            BtnCapture.IsEnabled = CanPerformAction("capture");
            CameraSettingsButton.IsEnabled = CanPerformAction("camera_settings");
            GoToLiveButton.IsEnabled = CanPerformAction("go_to_live");
            OnionskinController.IsEnabled = CanPerformAction("onion_skin_settings");
            PlayheadFormatButton.IsEnabled = CanPerformAction("playhead_format");
            AddAudioMenuItem.IsEnabled = CanPerformAction("add_audio");
            FrameEditMenuErase.IsEnabled = CanPerformAction("erase");
            FrameEditMenuEdit.IsEnabled = CanPerformAction("paint");
            SaveButton.IsEnabled = CanPerformAction("export");
            BackButton.IsEnabled = CanPerformAction("go_back");
            CaptureModeButton.IsEnabled = CanPerformAction("capturemode");
        }

        /// <summary>
        /// Help shows only when the timer is off, no blocker is present and the help manager
        /// reports help available. Errors from Show go to analytics instead of the caller.
        /// </summary>
        void CheckHelpManager()
        {
            CAHelpManager helpManager = new CAHelpManager();
            if (CanPerformAction("help_tips") && helpManager.IsHelpAvailable())
            {
                try
                {
                    helpManager.Show();

                }
                catch (Exception exception)
                {
                    CAAnalytics.TrackError(exception);
                }
            }
        }

        /// <summary>
        /// Reads the undo manager directly, not through CanPerformAction, so these buttons follow
        /// the undo stack even while an overlay or playback blocks the shortcuts.
        /// </summary>
        void UpdateUndoRedo()
        {
            UndoButton.IsEnabled = CAUndoManager.Instance.CanUndo();
            RedoButton.IsEnabled = CAUndoManager.Instance.CanRedo();
        }

        private void FrameEditMenuUndo_Click(object sender, RoutedEventArgs e)
        {
            HandleShortcutUndo();
        }
        /// <summary>
        /// Menu and shortcut undo share this path. It does nothing when the gate refuses, and any
        /// exception is shown to the user.
        /// </summary>
        void HandleShortcutUndo()
        {
            if (!CanPerformAction("undo"))
                return;
            try
            {
                CAUndoManager.Instance.Undo();
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex);
            }
        }

        private void FrameEditMenuRedo_Click(object sender, RoutedEventArgs e)
        {
            HandleShortcutRedo();
        }
        /// <summary>
        /// Mirrors undo: it is gated by "redo" and reports errors the same way.
        /// </summary>
        void HandleShortcutRedo()
        {
            if (!CanPerformAction("redo"))
                return;
            try
            {
                CAUndoManager.Instance.Redo();
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex);
            }
        }
        /// <summary>
        /// Clears the undo history first, then deletes unused frames; a failure there is only
        /// logged. CleanUndoCache is async void and is not awaited, so this task finishes without
        /// waiting for the cache lookup.
        /// </summary>
        async Task CleanUndo()
        {
            CAUndoManager.Instance.RemoveAllActions();
            try
            {
                await DeleteFramesNotUsedAsync();
            }
            catch (Exception e)
            {
                DLog.Debug(e.ToString());
            }
            CleanUndoCache();
        }
        /// <summary>
        /// Looks up the folder for the current undo ID with shouldCreate false, so no folder is
        /// created here; failures are logged.
        /// </summary>
        async void CleanUndoCache()
        {
            try
            {
                await GetUndoCacheWithID(CAUndoManager.Instance.CurrentUndoID(), false);
            }
            catch (Exception e)
            {
                DLog.Debug(e.ToString());
            }
        }
        /// <summary>
        /// Creates "db" under local app data if needed, then scans its subfolders for a name equal
        /// to undoID using string.CompareTo, which is culture-sensitive. The result is null when no
        /// folder matches and shouldCreate is false. It is also null when any step throws,
        /// including creation with FailIfExists, because exceptions are logged and not rethrown.
        /// </summary>
        async Task<StorageFolder> GetUndoCacheWithID(string undoID, bool shouldCreate)
        {
            try
            {
                Windows.Storage.StorageFolder folder =
                    await ApplicationData.Current.LocalFolder.CreateFolderAsync("db", CreationCollisionOption.OpenIfExists);
                var files = await folder.GetItemsAsync();
                foreach (var item in files)
                {
                    if (item is StorageFolder)
                    {
                        StorageFolder foundFolder = (StorageFolder)item;
                        if (foundFolder.Name.CompareTo(undoID) == 0)
                            return foundFolder;
                    }
                }
                if (shouldCreate)
                {
                    return await folder.CreateFolderAsync(undoID, CreationCollisionOption.FailIfExists);
                }
            }
            catch (Exception e)
            {
                DLog.Debug(e.ToString());
            }
            return null;
        }

        private void ActionChangeLabelFormat_Click(object sender, RoutedEventArgs e)
        {
            MenuFlyoutItem currentItem = sender as MenuFlyoutItem;
            int number = 0;
            // The menu item's Tag string holds the format index; if it can't be parsed, TryParse
            // leaves number at 0, which is the zero-padded format.
            Int32.TryParse(currentItem.Tag as string, out number);

            CADataManager.SetObject(number, "FRAME_LABEL_FORMAT");

            UpdateFrameLabel();
        }
        void UpdateFrameLabel()
        {
            // Uses the playhead frame's index in the frame list, with -1 as the time so the time
            // gets derived.
            int index = mProject.GetFrameList().GetIndexOfFrame(mProject.GetFrameList().FrameAtPlayhead);

            int timeInMs = -1;
            UpdateFrameLabel(index, timeInMs);
        }
        void UpdateFrameLabel(int index, int timeInMs)
        {
            // A time of -1 means derive it. The frame's position in the expanded list is
            // multiplied by one frame's length: at 12 fps and expandedIndex 6, 1/12*1000*6 = 500
            // ms. A frame missing from the expanded list counts as position 0.
            if (timeInMs == -1)
            {
                List<CAFrame> expandedFrameList = mProject.GetFrameList().GetExpandedFrameList();
                CAFrame frameAtIndex = mProject.GetFrameList().GetFrameAtIndex(index);
                int expandedIndex = expandedFrameList.IndexOf(frameAtIndex);
                if (expandedIndex == -1) expandedIndex = 0;
                int fps = mProject.FPS;
                timeInMs = (int)(1.0 / fps * 1000.0 * expandedIndex);
            }
            // The stored format defaults to 0 when the key is unset.
            int i = CADataManager.IntValueForKey("FRAME_LABEL_FORMAT", 0);
            PlayheadFormatButton.Content = GetFrameLabelStringWithFormat(i, index, timeInMs);
        }

        string GetFrameLabelStringWithFormat(int formatIndex, int index, int timeInMs)
        {
            // Format 0 zero-pads index+1 to five digits (index 4 gives "00005"). Format 3 shows
            // "05 / 12" with the total count. Format 2 is a timecode. Format 1 and any unknown
            // value show the plain number.
            switch (formatIndex)
            {
                case 0:
                    {
                        return String.Format("{0:D5}", index + 1);
                    }
                case 3:
                    {
                        return String.Format("{0:00} / {1:00}", index + 1, mProject.GetFrameList().Count);
                    }

                case 2:
                    {

                        if (timeInMs != -1)
                        {
                            int fps = mProject.FPS;
                            // A known time is used as seconds; for example, 1500 ms becomes 1.5.
                            double framenum = (timeInMs / 1000.0);
                            return FormatDuration(framenum, fps);
                        }
                        else
                        {
                            int fps = mProject.FPS;
                            // Without a time, seconds come from index/fps; for example, index 18
                            // at 12 fps gives 1.5.
                            float framenum = ((float)index / fps);
                            return FormatDuration(framenum, fps);
                        }
                    }
                default:
                    {
                        return String.Format("{0}", index + 1);
                    }
            }
        }

        /// <summary>
        /// Produces hours:minutes:seconds:frames, with frames taken as the sub-second milliseconds
        /// divided by one frame's length and rounded. For 1.5 s at 12 fps: 500 / 83.33 = 6, giving
        /// "00:00:01:06". Hours is the TimeSpan Hours component, so whole days don't appear.
        /// </summary>
        string FormatDuration(double duration, int fps)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(duration);
            int hours = timeSpan.Hours;
            int minutes = timeSpan.Minutes;
            int seconds = timeSpan.Seconds;
            int framenum = (int)Math.Round(timeSpan.Milliseconds / (1000.0 / fps));
            return String.Format("{0:00}:{1:00}:{2:00}:{3:00}", hours, minutes, seconds, framenum);
        }


        /// <summary>
        /// Previews all four formats for the current frame. It passes -1, so the format 2 preview
        /// uses index/fps rather than the expanded-list time the button label may use.
        /// </summary>
        private void PlayheadFormatFlyout_Opened(object sender, object e)
        {
            int index = mProject.GetFrameList().GetIndexOfFrame(mProject.GetFrameList().FrameAtPlayhead);

            int timeInMs = -1;
            FrameLabelType1.Text = GetFrameLabelStringWithFormat(0, index, timeInMs);
            FrameLabelType2.Text = GetFrameLabelStringWithFormat(1, index, timeInMs);
            FrameLabelType3.Text = GetFrameLabelStringWithFormat(2, index, timeInMs);
            FrameLabelType4.Text = GetFrameLabelStringWithFormat(3, index, timeInMs);
        }

        void NotificationUndoChanged(object sender, Dictionary<string, object> userData)
        {
            UpdateUndoRedo();
        }

        void NotificationDidSelectFrame(object sender, Dictionary<string, object> userData)
        {
            // The indexer throws if FRAME is missing. ELEMENT comes back null if it is not a Grid,
            // and the flyout is then shown without that anchor.
            CAFrame frame = (CAFrame)userData["FRAME"];
            Grid element = userData["ELEMENT"] as Grid;

            if (frame.type == CAFrame.FrameType.FrameTypeCapture)
            {
                // A capture-type frame turns the item into "Send Camera to End"; any other frame
                // offers inserting the camera there.
                FrameEditMenuInsertCamera.Text = CALocalize.LocalizedString("Send Camera to End"); ;
            }
            else
            {
                FrameEditMenuInsertCamera.Text = CALocalize.LocalizedString("Insert Camera"); ;
            }

            FrameEditMenuDelete.IsEnabled = CanPerformAction("delete");
            FrameEditMenuCopy.IsEnabled = CanPerformAction("copy");
            // Duplicate reuses the copy permission.
            FrameEditMenuDuplicate.IsEnabled = CanPerformAction("copy");
            FrameEditMenuPaste.IsEnabled = CanPerformAction("paste");
            FrameEditMenuCut.IsEnabled = CanPerformAction("cut");

            FrameEditMenuReverse.IsEnabled = CanPerformAction("reverse");
            FrameEditMenuInsertCamera.IsEnabled = CanPerformAction("insert_capture_here");
            FrameEditMenuHold.IsEnabled = CanPerformAction("hold");
            FrameEditMenuAudio.IsEnabled = CanPerformAction("audio");


            FlyoutEdit.ShowAt(element);
        }



        /// <summary>
        /// Switches the upper view between live and still by frame type. When the notification
        /// carries both TIME_IN_MS and EXPANDED_INDEX, the label uses them; otherwise the time is
        /// derived from the playhead. Both values are unboxed as int, so they must be boxed ints.
        /// </summary>
        void NotificationDidMovePlayhead(object sender, Dictionary<string, object> userData)
        {
            if (((CAFrame)userData["FRAME"]).type == CAFrame.FrameType.FrameTypeCapture)
                ShowLiveView();
            else
                ShowImageView();

            if (userData.ContainsKey("TIME_IN_MS") && userData.ContainsKey("EXPANDED_INDEX"))
            {
                int timeInMs = (int)userData["TIME_IN_MS"];
                int index = (int)userData["EXPANDED_INDEX"];
                UpdateFrameLabel(index, timeInMs);
            }
            else
            {
                UpdateFrameLabel();
            }

            // Scrubbing happens only while the preview player is playing and a time is supplied.
            if (mPreviewPlayer.isPlaying && userData.ContainsKey("TIME_IN_MS"))
            {
                int timeInMs = (int)userData["TIME_IN_MS"];
                mPreviewPlayer.ScrubTo(timeInMs);
            }

            UpdateGUIWithStatus();
        }

        /// <summary>
        /// Playback start stops the timer and disables capture directly instead of going through
        /// the gate; playback stop hands over to Pause.
        /// </summary>
        void NotificationDidStartPlaying(object sender, Dictionary<string, object> userData)
        {
            StopTimer();
            BtnCapture.IsEnabled = false;
        }
        void NotificationDidStopPlaying(object sender, Dictionary<string, object> userData)
        {
            Pause();
        }
        /// <summary>
        /// Dragging the timeline pauses the preview player, and the end of the drag resumes it.
        /// </summary>
        void NotificationDidStartDraggingTimeline(object sender, Dictionary<string, object> userData)
        {
            mPreviewPlayer.Pause();
        }
        void NotificationDidEndDraggingTimeline(object sender, Dictionary<string, object> userData)
        {
            mPreviewPlayer.Resume();
        }

        void NotificationDidInitCaptureDevice(object sender, Dictionary<string, object> userData)
        {
            // Only the capture button is refreshed here, straight from the capture view's own
            // flag.
            BtnCapture.IsEnabled = CaptureView.CanTakeImage;
        }

        void ZoomTo(double zoomLevel)
        {
            // Scales the upper screen's actual size by the zoom and fits the project's mask ratio
            // inside it.
            UpdatePreviewForAspectRatio(new CASize(ViewUpperScreen.ActualWidth * zoomLevel, ViewUpperScreen.ActualHeight * zoomLevel), mProject.MaskRatio);
        }
        /// <summary>
        /// Fits the largest width/height = aspect box inside previewRect. For 1000x500 at 16/9, the
        /// height needed is 562.5 &gt; 500, so width becomes 500*16/9 ≈ 888.9. For 800x800, the
        /// height becomes 450.
        /// </summary>
        void UpdatePreviewForAspectRatio(CASize previewRect, double aspect)
        {

            double displayWidth = previewRect.Width;
            double displayHeight = previewRect.Height;
            if (displayWidth * (1.0f / aspect) > displayHeight)
            {
                displayWidth = displayHeight * aspect;
            }
            else
            {
                displayHeight = displayWidth * (1.0f / aspect);
            }
            ViewPreviewContainer.Width = displayWidth;
            ViewPreviewContainer.Height = displayHeight;
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        void NotificationDidChangeMask(object sender, Dictionary<string, object> userData)
        {
            double maskratio = mProject.MaskRatio;
            object ratio;
            if (userData.TryGetValue("MaskRatio", out ratio))
                maskratio = Convert.ToDouble(ratio);
            double zoomLevel = OnionskinController.ZoomLevel;
            UpdatePreviewForAspectRatio(new CASize(ViewUpperScreen.ActualWidth * zoomLevel, ViewUpperScreen.ActualHeight * zoomLevel), maskratio);
        }

        void HandleShortcutCapture()
        {
            if (!CanPerformAction("capture"))
                return;

            // The gate is checked before capturing, so shortcuts don't capture during playback or
            // behind an overlay.
            CapturePhoto();
        }



        void CapturePhoto()
        {
            CaptureView.CaptureImage();
            // Buttons are refreshed right after the capture request; the taken frame itself is
            // handled by DidTakeImage.
            UpdateGUIWithStatus();
        }
        private async void CameraSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves to live view before camera configuration opens.
            HandleShortcutGotoLive();

            CACameraConfigurationContentView configurationViewControl = new CACameraConfigurationContentView();
            // The view is prepared with the project and the current capture source before it is
            // shown.
            await configurationViewControl.PrepareForCaptureSource(mProject, CaptureView.GetCurrentCaptureSource());

            ShowConfigurationView(configurationViewControl);

            // The Closed handler is attached after showing the view and only hides it.
            configurationViewControl.Closed += (o, a) =>
            {
                HideConfigurationView();
            };

        }

        private void BtnCapture_CaptureButtonTapped(object sender, EventArgs e)
        {
            // In Timer and Timelapse modes the button starts or stops the timer instead of
            // capturing; the other modes capture immediately through the gated shortcut.
            if (mCaptureMode == Stop_Motion_Studio.Capture.CACaptureMode.Timer || mCaptureMode == Stop_Motion_Studio.Capture.CACaptureMode.Timelapse)
            {
                if (isTimerEnabled)
                {
                    StopTimer();
                }
                else
                {
                    StartTimer();
                }
            }
            else
            {
                HandleShortcutCapture();
            }
        }

        void NotificationDidInitCaptureSource(object sender, Dictionary<string, object> userData)
        {
            UpdateGUIWithStatus();
        }


        public async void DidTakeImage(CAFrame frame)
        {
            try
            {
                // A null frame inserts nothing, but the buttons are still refreshed at the end.
                if (frame != null)
                {
                    if (mCaptureMode == CACaptureMode.Multi)
                    {
                        // In Multi mode the configured count becomes the frame's duration before
                        // insertion.
                        frame.duration = mCaptureMultipleNumberOfImages;
                    }
                    // The frame is inserted at the frame list's capture index.
                    AddFrames(new List<CAFrame>() { frame }, mProject.GetFrameList().CaptureIndex);

                    // The continuation runs off the UI thread, so it enqueues onto the main
                    // dispatcher queue before touching any view.
                    await Task.Delay(1000).ContinueWith((t) =>
                    {
                        App.MainDispatcherQueue.TryEnqueue(() =>
                        {
                            HandleShortcutGotoLive();
                            // In Timelapse mode each taken frame restarts the timer while the
                            // interval is positive, which chains captures.
                            if (mTimerIntervall > 0 && mCaptureMode == CACaptureMode.Timelapse)
                            {
                                StartTimer();
                            }

                        });
                    });
                }
            }
            catch (System.Exception ex)
            {
                CAUtil.ShowErrorMessage(ex);
            }
            // This runs once the delay task completes, and it may run before the enqueued return
            // to live view.
            UpdateGUIWithStatus();

        }

        private void HandleShortcutOnionSkinPlus()
        {
            // Both onion skin shortcuts share the "onion_skin" gate, which falls through to true
            // once the general checks pass.
            if (!CanPerformAction("onion_skin"))
                return;

            OnionskinController.IncreaseOnionSkinOpacity();
        }
        private void HandleShortcutOnionSkinMinus()
        {
            if (!CanPerformAction("onion_skin"))
                return;

            OnionskinController.DecreaseOnionSkinOpacity();
        }

        void ShowLiveView()
        {
            OnionskinController.ShowLiveView();
        }
        void ShowImageView()
        {
            OnionskinController.ShowImageView();
        }

        private void CaptureModeButton_Click(object sender, RoutedEventArgs e)
        {
            HandleShortcutCaptureModeSettings();
        }
        private void HandleShortcutCaptureModeSettings()
        {
            // "capturemode_settings" is not in the switch, so only the general blockers can refuse
            // it.
            if (!CanPerformAction("capturemode_settings"))
                return;
            try
            {
                OpenCaptureModeSettings();
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex);
            }
        }

        async void OpenCaptureModeSettings()
        {
            DLog.Debug("Show switch capture mode.");
            HandleShortcutGotoLive();

            List<ICAConfigurationControl> modes = new List<ICAConfigurationControl>();
            // The picker starts from the current mode and is hosted as the only control in a
            // configuration view.
            CACameraCaptureModeSelectionView captureModeSelectionViewControl = new CACameraCaptureModeSelectionView(mCaptureMode);
            modes.Add(captureModeSelectionViewControl);

            CAConfigurationViewControl configurationViewControl = new CAConfigurationViewControl();
            await configurationViewControl.SetConfiguration(modes);

            ShowConfigurationView(configurationViewControl);

            // The picked mode is adopted only when the view closes without cancel; a cancel just
            // hides the view.
            configurationViewControl.Closed += (o, a) =>
            {
                HideConfigurationView();
                Boolean isCanceled = configurationViewControl.IsCanceled;
                if (!isCanceled)
                {
                    mCaptureMode = captureModeSelectionViewControl.mCaptureMode;
                    UpdateCaptureMode();
                }
            };
        }

        void UpdateCaptureMode()
        {
            string label = "Photo";
            // Video sets only the label and leaves the timer and multi buttons as they were.
            switch (mCaptureMode)
            {
                case CACaptureMode.Photo:
                    TimerButton.Visibility = Visibility.Collapsed;
                    MultipleCaptureButton.Visibility = Visibility.Collapsed;
                    break;
                case CACaptureMode.Timelapse:
                    TimerButton.Visibility = Visibility.Visible;
                    MultipleCaptureButton.Visibility = Visibility.Collapsed;
                    BtnCapture.Progress = 10;
                    label = "Timelapse";
                    break;
                case CACaptureMode.Timer:
                    TimerButton.Visibility = Visibility.Visible;
                    MultipleCaptureButton.Visibility = Visibility.Collapsed;
                    label = "Timer";
                    BtnCapture.Progress = 30;
                    break;
                case CACaptureMode.Video:
                    label = "Video";
                    break;
                case CACaptureMode.Multi:
                    TimerButton.Visibility = Visibility.Collapsed;
                    MultipleCaptureButton.Visibility = Visibility.Visible;
                    label = "Multi";
                    break;
            }
            // The mode name is localized and shown in upper case on the mode button.
            CaptureModeButton.Content = CALocalize.Localize(label).ToUpper();
            // The timer button shows the interval in seconds; for example, 5000 ms shows as 5
            // seconds.
            TimerButton.Content = CAFormatterUtil.GetFormatedMinuteSecondDuration(mTimerIntervall * 0.001);
            UpdateMutipleCaptureSettings();
        }

        private void CaptureConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            HandleShortcutCaptureConfigurationSettings();
        }
        private void HandleShortcutCaptureConfigurationSettings()
        {
            // "capture_configuration_settings" also falls through to true once the general checks
            // pass; errors are shown to the user.
            if (!CanPerformAction("capture_configuration_settings"))
                return;
            try
            {
                OpenCaptureConfigurationSettings();
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex);
            }
        }
    }
}
