/*
 * Hosts the live camera preview and connects the selected capture source's controller to the rest
 * of the UI. A source is chosen either by a selection notification, which stores the ID and
 * switches on the main dispatcher queue, or on resume, which waits up to three seconds for local
 * cameras and picks the stored source, then the first real camera, then the first entry. Switching
 * stops the old controller, creates a new one from the source and starts it in the preview panel;
 * the controller reports back through the listener methods for init, failure and captured images.
 * After init, focus taps and metering, delayed tasks with replaceable cancellation tokens lock
 * focus, exposure and white balance. Captured bitmaps are stored as project frames and passed on
 * to this view's own listener.
 */
using Stop_Motion_Studio.UI;
using System;
using StopMotionStudio.Util;
using System.Threading;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Store;
using System.Collections.Generic;
using calvirix.stopmotionstudio.project;
using System.Linq;
using calvirix.stopmotionstudio.frameeditor;
using Windows.Foundation;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace StopMotionStudio.Capture
{
    public sealed partial class CACaptureView : UserControl, CACameraController.CACameraControllerListener
    {
        #region State
        /// <summary>
        /// Controller for the active source; it is null before the first switch and after a pause
        /// or close, and every use checks for that.
        /// </summary>
        CACameraController mCameraController;
        /// <summary>
        /// Set once by FinishUpAndExit; resume and the controller callbacks check it so that
        /// nothing acts after the view closes.
        /// </summary>
        bool mIsClosing;
        /// <summary>
        /// Cleared after each stored frame or store failure in DidTakeImage; while set,
        /// CanTakeImage reports false.
        /// </summary>
        bool _isCapturingPhoto;
        /// <summary>
        /// True only when a controller exists, reports it is ready and no capture is flagged as in
        /// progress.
        /// </summary>
        public bool CanTakeImage
        {
            get
            {
                return (
                    mCameraController != null &&
                    mCameraController.IsReadyToCapture() &&
                    !_isCapturingPhoto);
            }
        }
        #endregion State

        #region Init

        /// <summary>
        /// Project set by PrepareForProject; each new controller receives it and the image producer
        /// writes frames into it.
        /// </summary>
        calvirix.stopmotionstudio.project.CAProject mProject;

        /// <summary>
        /// The observers registered here stay active until FinishUpAndExit unregisters them.
        /// </summary>
        public CACaptureView()
        {
            this.InitializeComponent();
            WarningAmberMessage.Text = CALocalize.Localize("SMART mode couldn't lock camera settings — flicker may occur.");
            CANotificationManager.RegisterObserver(this, @"NotificationDidSelectCaptureSource", NotificationDidSelectCaptureSource);
            CANotificationManager.RegisterObserver(this, @"CAUndoManagerDidUndoChangeNotification", NotificationUndoUpdated);
            CANotificationManager.RegisterObserver(this, @"CAUndoManagerDidRedoChangeNotification", NotificationUndoUpdated);
            CANotificationManager.RegisterObserver(this, @"CAUndoManagerWillCloseUndoGroupNotification", NotificationUndoUpdated);
        }

        /**
         * All or a subset of state changed in the undo manager just update toolbars (undo/redo buttons)
         */
        private void NotificationUndoUpdated(object sender, Dictionary<string, object> userData)
        {
            mCameraController?.UndoUpdateNotification();
        }

        private void NotificationDidSelectCaptureSource(object sender, Dictionary<string, object> userData)
        {
            // The cast and the indexer require a CAPTURESOURCE entry; an unknown or null ID
            // resolves to the first source through GetCaptureSourceWithID.
            String captureSourceID = (String)userData[@"CAPTURESOURCE"];
            var captureSource = CACaptureSources.Instance.GetCaptureSourceWithID(captureSourceID);
            // DEVICE is optional and defaults to 0, the same index the single-argument
            // SwitchCaptureSource uses.
            int device = 0;
            if (userData.ContainsKey(@"DEVICE"))
            {
                device = (int)(userData[@"DEVICE"]);
            }

            // Saving the ID and switching run on the main dispatcher queue because switching
            // changes UI elements. The requested ID is stored even when the lookup fell back.
            Stop_Motion_Studio.App.MainDispatcherQueue.TryEnqueue(() =>
            {
                CADataManager.SetObject(captureSourceID, SelectedCaptureSourceKey);
                SwitchCaptureSource(captureSource, device);
            });
        }
        #endregion Init

        #region FocusOverlayControl events

        private void FocusOverlay_LightButtonTapped(object sender, EventArgs e)
        {
            RetriggerMeter();
        }

        #endregion FocusOverlayControl events

        public void PrepareForProject(calvirix.stopmotionstudio.project.CAProject project)
        {
            mProject = project;
            // Clearing the producer makes StoreImage create a new one for this project; the
            // running controller receives the project only on the next switch.
            _imageProducer = null;
        }

        public CACameraController GetCurrentCaptureSource()
        {
            return mCameraController;
        }

        private const string SelectedCaptureSourceKey = @"LAST_SELECTED_CAPTURESOURCE_ID";
        private const string LegacyCaptureSourceKey = @"LAST_USED_CAPTURESOURCE_ID";
        /// <summary>
        /// Incremented by every resume and every pause. For example, if a resume takes generation 1
        /// and a pause moves it to 2 while the resume is waiting, the resume sees a mismatch and
        /// does not switch.
        /// </summary>
        private int mResumeGeneration;

        /// <summary>
        /// async void, so callers cannot await it and its only cancellation is the generation check
        /// after the wait.
        /// </summary>
        private async void ResumeLastCaptureSource()
        {
            var generation = ++mResumeGeneration;
            var sources = CACaptureSources.Instance;
            await sources.WaitForLocalCamerasAsync();
            if (generation != mResumeGeneration || mIsClosing)
            {
                // A newer resume (or a pause/close) superseded this one.
                return;
            }
            // Copies the list so the selection below works on a snapshot while browsers may keep
            // adding or removing sources.
            var allSources = sources.GetAvailableCaptureSources().ToList();

            var storedID = CADataManager.StringValueForKey(SelectedCaptureSourceKey, null);
            if (storedID == null)
            {
                // One-time migration from the old last-used key
                var legacy = CADataManager.StringValueForKey(LegacyCaptureSourceKey, null);
                if (legacy != "none_camera")
                {
                    storedID = legacy;
                }
            }

            // Prefer explicitly saved camera
            var selectedSource = allSources.FirstOrDefault(s => s.GetID() == storedID);
            if (selectedSource == null)
            {
                // Otherwise prefer a real camera other than the manual remote one, then fall back
                selectedSource =
                    allSources.FirstOrDefault(
                        s => s.GetSourceType() != CaptureSourceType.None && !(s is CARemoteCameraManualCaptureSource))
                    ?? allSources.First();
            }

            CACaptureSource captureSource = selectedSource;

            DLog.Debug($@"Resume capture source {captureSource.GetName()} (stored: {storedID ?? "none"})");

            SwitchCaptureSource(captureSource);
        }

        public void OnResume()
        {
            ResumeLastCaptureSource();
        }

        /// <summary>
        /// Incrementing the generation cancels any resume still waiting. The stop is not awaited
        /// and the field is cleared at once, so callbacks and the lock tasks that check for null do
        /// nothing.
        /// </summary>
        public void OnPause()
        {
            mResumeGeneration++;
            if (mCameraController != null)
            {
                mCameraController.StopCaptureDeviceAsync();
                mCameraController = null;
            }
        }

        public void FinishUpAndExit()
        {
            // Setting the flag before unregistering and pausing means any controller callback
            // arriving during shutdown returns early.
            mIsClosing = true;
            CANotificationManager.UnregisterObserver(this);
            try
            {
                this.OnPause();
                mCameraController = null;
            }
            catch (Exception e)
            {
                DLog.Debug(e.Message);
            }
        }

        #region Camera control
        /// <summary>
        /// The point is normalized to 0..1 of the view. For example, (0.5, 0.5) on an 800x600 view
        /// draws the overlay at (400, 300), while the controller receives the normalized point
        /// unchanged.
        /// </summary>
        public bool FocusAtPoint(calvirix.stopmotionstudio.util.CAPoint point)
        {
            if (mCameraController == null)
            {
                return false;
            }

            var captureViewSize = new Windows.Foundation.Size(ActualWidth, ActualHeight);

            var point2 = new Windows.Foundation.Point(point.X * captureViewSize.Width,
                point.Y * captureViewSize.Height);

            FocusOverlay.ShowFocusAt(point2, captureViewSize);

            // The overlay is shown in every mode, but focus is only driven in Auto (smart) mode. Other
            // modes report false.
            if (mCameraController.CameraMode == CACameraMode.Auto)
            {
                var didFocus = mCameraController.FocusAtPoint(point);
                if (didFocus)
                {
                    // Each successful focus cancels and disposes the pending lock token before
                    // scheduling a new one, so only the latest tap locks focus 1000 ms later.
                    _lockFocusCts?.Cancel();
                    _lockFocusCts?.Dispose();
                    _lockFocusCts = new CancellationTokenSource();
                    LockFocusAsync(_lockFocusCts.Token);
                }
                return didFocus;
            }
            return false;

        }

        /// <summary>
        /// Each field holds the token of the single pending delayed lock of its kind; starting a
        /// new one cancels and replaces the old one.
        /// </summary>
        private CancellationTokenSource _lockFocusCts;
        private CancellationTokenSource _lockSettingsCts;

        /// <summary>
        /// A cancelled delay is swallowed. After 1000 ms focus is locked only if some controller is
        /// present and ready at that moment, which may be a controller created by a later switch.
        /// </summary>
        public async Task LockFocusAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                await Task.Delay(1000, cancellationToken);
                if (mCameraController != null && mCameraController.IsReadyToCapture())
                {
                    mCameraController.SetFocusMode(CAFocusMode.Locked);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Puts exposure and white balance back to automatic, then schedules a full lock 1000 ms
        /// later and replaces any earlier pending one; it returns false only when there is no
        /// controller.
        /// </summary>
        public bool RetriggerMeter()
        {
            if (mCameraController == null)
            {
                return false;
            }

            mCameraController.SetExposureMode(CAExposureMode.AutoExposure);
            mCameraController.SetWhiteBalanceMode(CAWhiteBalanceMode.AutoWhiteBalance);

            _lockSettingsCts?.Cancel();
            _lockSettingsCts?.Dispose();
            _lockSettingsCts = new CancellationTokenSource();
            LockCameraSettingsAsync(_lockSettingsCts.Token);
            return true;
        }

        public async Task LockCameraSettingsAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                await Task.Delay(1000, cancellationToken);
                if (mCameraController != null && mCameraController.IsReadyToCapture())
                {
                    mCameraController.SetFocusMode(CAFocusMode.Locked);
                    mCameraController.SetExposureMode(CAExposureMode.Locked);
                    mCameraController.SetWhiteBalanceMode(CAWhiteBalanceMode.Locked);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
        #endregion Camera control

        #region SwitchCaptureSource
        /// <summary>
        /// Selects device index 0 of the source.
        /// </summary>
        private void SwitchCaptureSource(CACaptureSource captureSource)
        {
            SwitchCaptureSource(captureSource, 0);
        }

        private void SwitchCaptureSource(CACaptureSource captureSource, int device)
        {
            try
            {
                DLog.Debug(@"Switch capture source to: " + captureSource.GetName());

                // The old controller is stopped without being awaited, and its listener is
                // detached so that its late callbacks no longer reach this view.
                CameraWarningBar.Visibility = Visibility.Collapsed;
                if (mCameraController != null)
                {
                    mCameraController.StopCaptureDeviceAsync();
                    mCameraController.SetCACameraControllerListener(null);
                    mCameraController = null;
                }

                // The preview panel is emptied before the new controller is started with the same
                // panel.
                captureView.Children.Clear();
                // switch to other device

                mCameraController = captureSource.Create();
                // The project, listener and device index are set before init, so init results are
                // reported to this view with the right settings.
                mCameraController.PrepareForProject(mProject);
                mCameraController.SetCACameraControllerListener(this);
                mCameraController.SetCurrentDevice(device);
                // The init call is not awaited, so the catch blocks below see only exceptions
                // thrown before this call returns.
                mCameraController.InitCaptureDeviceAsync(captureView);

            }
            catch (UnauthorizedAccessException)
            {
                DLog.Debug(@"No access!");
                CAUtil.ShowMessage(this, string.Format(CALocalize.LocalizedString(@"error_camera_usage_denied"), CALocalize.LocalizedAppName()), @"CACaptureControl");
                NoCameraView.Visibility = Visibility.Visible;

            }
            catch (Exception e)
            {
                CAUtil.ShowErrorMessage(e, @"CACaptureControl", 232);
                NoCameraView.Visibility = Visibility.Visible;
            }
        }
        #endregion SwitchCaptureSource

        #region Interaction

        /// <summary>
        /// The user tapped on the capture button in the user interface.
        /// Setup things up and ask the capture source to capture the image.
        /// </summary>
        public void CaptureImage()
        {
            DLog.Debug(@"Capture button clicked.");
            // Shutter sounds play unless the setting has been stored as false, both here and in
            // DidTakeImage.
            var isShutterSoundEnabled = CADataManager.BoolValueForKey(@"isShutterSoundEnabled", true);
            if (mCameraController != null && mCameraController.IsReadyToCapture())
            {
                if (isShutterSoundEnabled)
                {
                    CAUISoundPlayer.Play(UISound.CameraClick);
                }

                // The progress view is shown only for remote cameras; DidTakeImage hides it under
                // the same condition.
                if (mCameraController.GetCaptureSourceType() == CaptureSourceType.RemoteCamera)
                {
                    // show capture screen
                    CaptureProgressView.Show();
                }

                // The project's image size is requested, and RAW is requested only when the
                // project stores UHDTV4KPlus quality.
                mCameraController.RequestedImageSizeToCapture = mProject.GetProjectImageSize();
                mCameraController.requestedRAWImageToCapture = mProject.StoreImageQuality == CAProject.CAProjectStoreImageQuality.UHDTV4KPlus;

                mCameraController.CaptureImage();
                // Returns very quickly as it just starts the udpate process
            }
            else
            {
                DLog.Debug(@"Camera is not ready to capture yet.");
                if (isShutterSoundEnabled)
                {
                    CAUISoundPlayer.Play(UISound.CameraError);
                }
            }
        }

        /// <summary>
        /// Hides the no-camera view, broadcasts the new controller to the UI, then starts the
        /// delayed restore without awaiting it.
        /// </summary>
        public void DidInitCaptureDeviceWithPositon(int position)
        {
            NoCameraView.Visibility = Visibility.Collapsed;

            // Uupdate UI / send notification so bottom bar buttons get updated of this device:
            // NotificationDidInitCaptureSource is sent because View does not know which capture source was initialized.
            CANotificationManager.PostNotification(this, @"NotificationDidInitCaptureSource", new Dictionary<string, object>
            {
                { @"CAMERACONTROLLER", mCameraController },
            });

            // Delay so camera is ready (first shot sometimes not good):
            RestoreCameraSettingsAsync();

        }


        /// <summary>
        /// After the 1000 ms wait nothing happens if the controller is gone or not ready; the mode
        /// check reads the controller present at that time.
        /// </summary>
        private async Task RestoreCameraSettingsAsync()
        {
            await Task.Delay(1000);

            if (mCameraController != null && mCameraController.IsReadyToCapture())
            {
                if (mCameraController.CameraMode == CACameraMode.Auto)
                {
                    // In Auto (smart) mode it focuses the centre and meters again, so all settings end
                    // up locked about 1000 ms after that. Other modes only lock focus.
                    FocusAtPoint(new calvirix.stopmotionstudio.util.CAPoint(0.5, 0.5));
                    RetriggerMeter();
                }
                else
                {
                    LockFocusAsync();
                }
            }
        }

        /// <inheritdoc/>
        public void DidFailInitWithError(Exception e)
        {
            // Failures reported during shutdown are ignored, so no dialog appears while the view
            // is closing.
            if (mIsClosing)
            {
                return;
            }

            // Access denial is detected by comparing the HResult with that of a new
            // UnauthorizedAccessException, because the reported exception need not be of that
            // type.
            if (e.HResult == new UnauthorizedAccessException().HResult)
            {
                DLog.Debug(@"No access!");
                CAUtil.ShowMessage(this, string.Format(CALocalize.LocalizedString(@"error_camera_usage_denied"), CALocalize.LocalizedAppName()), @"CACaptureControl");
            }
            else
            {
                if (e != null && string.IsNullOrWhiteSpace(e.Message))
                {
                    // An empty message is replaced with a readable one, keeping the HResult and
                    // whether the error counts as expected.
                    e = e is Stop_Motion_Studio.Util.CAExpectedException
                        ? new Stop_Motion_Studio.Util.CAExpectedException("The camera could not be started. It may be in use by another app or disconnected.", e.HResult)
                        : new System.Runtime.InteropServices.COMException("The camera could not be started. It may be in use by another app or disconnected.", e.HResult);
                }
                CAUtil.ShowErrorMessage(e, @"CACaptureControl", 232);
            }

            // The no-camera view is shown in both branches.
            NoCameraView.Visibility = Visibility.Visible;

        }

        #region CameraControllerListener
        /// <summary>
        /// Steps in order: ignore the callback if closing, play the sound, hide remote progress,
        /// handle the error, check the image and RAW data, store the frame, copy the RAW file, then
        /// notify the listener.
        /// </summary>
        public async void DidTakeImage(Windows.Graphics.Imaging.SoftwareBitmap image, Dictionary<string, object> metadata, Exception error)
        {
            if (mIsClosing)
            {
                return;
            }

            var isShutterSoundEnabled = CADataManager.BoolValueForKey(@"isShutterSoundEnabled", true);
            if (isShutterSoundEnabled && image == null)
            {
                CAUISoundPlayer.Play(UISound.CameraError);
            }

            if (isShutterSoundEnabled && image != null)
            {
                CAUISoundPlayer.Play(UISound.CameraShutter);
            }

            if (mCameraController != null &&
                mCameraController.GetCaptureSourceType() == CaptureSourceType.RemoteCamera &&
                CaptureProgressView != null)
            {
                CaptureProgressView.Hide();
            }

            // When the controller reports an error, it is shown and nothing is stored or passed
            // on.
            if (error != null)
            {
                CAUtil.ShowErrorMessage(error, @"CACaptureControl", 337);
                return;
            }

            string rawfile = null;
            if (metadata != null && metadata.ContainsKey(@"rawFileURL"))
            {
                rawfile = metadata[@"rawFileURL"] as string;
            }

            // A RAW file without a decoded image cannot be used, since frames are stored only from
            // the bitmap.
            if (image == null && !string.IsNullOrEmpty(rawfile))
            {
                // RAW conversion not supported
                CAUtil.ShowMessage(this, @"RAW not supported. Set image format to JPEG.");
                return;
            }

            if (image == null)
            {
                CAUtil.ShowMessage(this, @"Something went wrong. We did not get the image from camera.");
                return;
            }

            // A missing RAW file only triggers a message; the decoded image is still stored as a
            // frame below.
            if (mCameraController.requestedRAWImageToCapture)
            {
                if (string.IsNullOrEmpty(rawfile))
                {
                    CAUtil.ShowMessage(this, @"No RAW image data found. Camera may not support RAW image capture. Please disable 4K+ quality in project settings or change image format in application settings.");
                }
            }

            // Read before the await because a pause or switch during storage can clear or replace
            // the controller.
            var requestedRAW = mCameraController.requestedRAWImageToCapture;

            // Throws if storing fails. The error is shown, the listener told and capture state reset.
            CAFrame frame;
            try
            {
                frame = await StoreImage(image);
            }
            catch (Exception e)
            {
                CAUtil.ShowErrorMessage(e, @"CACaptureControl", 337);
                mCACaptureViewListener?.DidTakeImage(null);
                _isCapturingPhoto = false;
                return;
            }

            // Maybe, we get a RAW:
            if (requestedRAW)
            {
                if (!string.IsNullOrEmpty(rawfile))
                {
                    DLog.Debug(@"We did get a RAW image from camera.");
                    // The RAW file is copied into the project under a name built from the new
                    // frame's ID and the file's own extension.
                    await mProject.CopyFileFromExternal(rawfile, $@"raw-{frame.frameID}.{calvirix.stopmotionstudio.util.CAFileManager.GetExtension(rawfile)}");
                }
            }

            // Notify listeners:
            mCACaptureViewListener?.DidTakeImage(frame);
            _isCapturingPhoto = false;
        }

        private CAImageProducer _imageProducer;

        /// <summary>
        /// Returns a new image frame once the producer reports success; a false result becomes an
        /// exception that DidTakeImage catches.
        /// </summary>
        private async Task<CAFrame> StoreImage(Windows.Graphics.Imaging.SoftwareBitmap image)
        {
            var frame = new CAFrame(calvirix.stopmotionstudio.project.CAFrame.FrameType.FrameTypeImage);
            // Created lazily for the project set at that moment. A later PrepareForProject call
            // clears it so it is created again.
            _imageProducer ??= new CAImageProducer(mProject);
            var success = await _imageProducer.StoreImageForFrame(image, frame);
            if (success) { return frame; }
            throw new Exception("Error storing image.");
        }


        #endregion CameraControllerListener

        #region listener
        /// <summary>
        /// Single receiver of stored frames, or null on failure; setting a new one replaces the old
        /// one.
        /// </summary>
        private CACaptureViewListener mCACaptureViewListener;

        public void SetCACaptureViewListener(CACaptureViewListener listener)
        {
            mCACaptureViewListener = listener;
        }

        public interface CACaptureViewListener
        {
            void DidTakeImage(calvirix.stopmotionstudio.project.CAFrame frame);
        }

        #endregion listener

        /// <summary>
        /// Shows the warning bar when the camera still meters automatically. For example, mode
        /// "AF-S" or white balance "AWB" makes isAuto true, while "MF" with "Daylight" leaves it
        /// false.
        /// </summary>
        public void UpdateCameraInformation()
        {
            // Check if white balance / focus mode is in auto.. then we show warning bar.
            if (mCameraController != null && mCameraController.IsReadyToCapture())
            {
                var info = mCameraController.UpdateCameraInformation();
                if (info != null)
                {
                    bool isAuto = false;
                    string focusMode = info["mode"] as String;
                    if (!string.IsNullOrEmpty(focusMode))
                    {
                        isAuto = focusMode.Contains(@"AE") || focusMode.Contains(@"AF");
                    }
                    string whiteBalanceMode = info["wb"] as String;
                    if (!string.IsNullOrEmpty(whiteBalanceMode))
                    {
                        // The non-short-circuit | gives the same result as || here, since both
                        // sides are plain booleans.
                        isAuto = whiteBalanceMode.Contains(@"AWB") | isAuto;
                    }

                    // The bar stays collapsed once the user has hidden it; the information is
                    // posted either way.
                    CameraWarningBar.Visibility = isAuto && !isWarningHidden ? Visibility.Visible : Visibility.Collapsed;


                    CANotificationManager.PostNotification(this, @"UpdateCameraInformationNotification", info);
                }

            }

        }

        #endregion Interaction

        /// <summary>
        /// Converts the tap position to normalized coordinates. For example, a tap at (200, 150) on
        /// an 800x600 view becomes (0.25, 0.25).
        /// </summary>
        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var overlay = sender as CAFocusOverlay;
            var point = e.GetPosition(overlay);
            var point2 = new CAPoint(point.X / ActualWidth, point.Y / ActualHeight);
            FocusAtPoint(point2);
        }

        /// <summary>
        /// Schedules the same full lock that RetriggerMeter uses, without first returning to
        /// automatic exposure and white balance.
        /// </summary>
        private void WarningFixButton_Click(object sender, RoutedEventArgs e)
        {
            _lockSettingsCts?.Cancel();
            _lockSettingsCts?.Dispose();
            _lockSettingsCts = new CancellationTokenSource();
            LockCameraSettingsAsync(_lockSettingsCts.Token);
        }

        private void WarningHelpButton_Click(object sender, RoutedEventArgs e)
        {
            Stop_Motion_Studio.Util.CAHelpUtil.ShowHelpLink(@"5434");
        }

        /// <summary>
        /// Set by the hide button; nothing in this class resets it, so the bar stays hidden for the
        /// life of this view.
        /// </summary>
        bool isWarningHidden;
        private void WarningHideButton_Click(object sender, RoutedEventArgs e)
        {
            CameraWarningBar.Visibility = Visibility.Collapsed;
            isWarningHidden = true;
        }
    }
}
