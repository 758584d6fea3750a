/*
 * Runs a local camera through Windows MediaCapture for stop-motion capture. It opens the device
 * named by the capture source, preferring a frame source group whose Id matches it, and picks
 * preview and photo formats. It then starts a frame reader that delivers Bgra8 bitmaps and keeps
 * the newest frame, both for CaptureImage and for the preview. InitCaptureDeviceAsync starts the
 * command processor and then StartPreviewAsync, which reports the outcome through the listener.
 * StopCaptureDeviceAsync stops the processor and releases the reader and device through
 * CleanupCameraAsync. Getters read VideoDeviceController only while streaming, and setters post
 * command objects to the processor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio;
using Stop_Motion_Studio.Capture.Local_Camera;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Capture.LocalCamera;
using StopMotionStudio.Capture.LocalCamera.Commands;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage.Streams;

namespace StopMotionStudio.Capture.LocalCamera
{
    /// <summary>
    /// The capture source goes to the base controller, and StartPreviewAsync later reads its ID
    /// through GetCaptureSourceID to decide which device to open.
    /// </summary>
    internal class CALocalCamera(CACaptureSource captureSource) : CACaptureImageCaptureController(captureSource)
    {
        /// <summary>
        /// Created in StartStreamingAsync and released and set to null in CleanupCameraAsync, so it
        /// is non-null only while a stream has been set up.
        /// </summary>
        MediaFrameReader mFrameReader;
        /// <summary>
        /// Replaced on every StartPreviewAsync and null after cleanup; every getter checks it for
        /// null and for the Streaming state before touching a device control.
        /// </summary>
        MediaCapture mMediaCapture;
        /// <summary>
        /// Read only by CleanupCameraAsync to decide whether StopPreviewAsync is called, and reset
        /// to false by StopCaptureDeviceAsync.
        /// </summary>
        bool isPreviewing = false;
        /// <summary>
        /// Setters post their commands here; it is created and started in InitCaptureDeviceAsync,
        /// stopped and nulled in StopCaptureDeviceAsync, and stopped or restarted by pause and
        /// resume.
        /// </summary>
        protected CACameraCommandProcessor mProcessor;

        /// <summary>
        /// These flags are filled from each control's Supported property only after streaming has
        /// started; within this class they are written and logged.
        /// </summary>
        protected bool wbsupported = false;
        protected bool ecsupported = false;
        protected bool zoomSupported = false;
        protected bool fssupported = false;

        /// <summary>
        /// Holds a private copy of the newest frame for CaptureImage. It is swapped with
        /// Interlocked because OnFrameArrived writes it from the frame reader's thread while
        /// capture reads it from the caller's thread.
        /// </summary>
        SoftwareBitmap _lastFrame;
        /// <summary>
        /// Holds the copy last passed to UpdatePreview; each new frame replaces it, and the
        /// replaced bitmap is disposed through the main dispatcher queue.
        /// </summary>
        SoftwareBitmap _lastPreview;

        /// <summary>
        /// As async void, this cannot be awaited by the caller, so success and failure arrive only
        /// through mCameraControllerListener. The base init runs first, then the processor starts,
        /// then the device opens.
        /// </summary>
        public override async void InitCaptureDeviceAsync(Grid view)
        {
            try
            {
                base.InitCaptureDeviceAsync(view);

                // The processor exists before the camera opens, so IsReadyToCapture can pass its
                // null check as soon as the device is up.
                mProcessor = new CACameraCommandProcessor();
                mProcessor.Start(); 

                await StartPreviewAsync();

                // The callback ignores null images and forwards the rest to the same UpdatePreview
                // used by OnFrameArrived.
                var getPreviewCommand = new CALocalCameraGetPreviewCommand(mMediaCapture, (SoftwareBitmap image) =>
                {
                    if (image != null)
                    {
                        UpdatePreview(image);
                    }
                });
                
            }
            catch (Exception e)
            {
                // This catches exceptions that escape StartPreviewAsync, such as a failing
                // SetMediaStreamPropertiesAsync, and reports them as init failures.
                mCameraControllerListener?.DidFailInitWithError(e);
            }
        }

        // Returns a preference score for a given MF subtype string.
        // Higher score = preferred.
        static int GetSubtypePriority(string subtype)
        {
            // A null subtype becomes an empty string and scores 0. Upper-casing makes the match
            // case-blind, so "nv12" scores 3, "MJPG" scores 1 and "RGB32" scores 0.
            string s = subtype?.ToUpper() ?? "";
            if (s.Contains("NV12")) return 3;
            if (s.Contains("YUY2") || s.Contains("YUV")) return 2;
            if (s.Contains("MJPG")) return 1;
            return 0;
        }

        // Sort predicate shared by preview and photo format selection.
        // Prefer uncompressed formats, then larger resolution, then higher fps.
        static IEnumerable<StreamPropertiesHelper> SortFormats(IEnumerable<StreamPropertiesHelper> formats)
        {
            // Subtype rank is compared before size, so NV12 640x480@30 sorts ahead of MJPG
            // 1920x1080@30. Among two NV12 formats, 1920x1080@15 beats 1280x720@30 because area is
            // compared before frame rate.
            return formats
                .OrderByDescending(x => GetSubtypePriority(x.EncodingProperties.Subtype))
                .ThenByDescending(x => x.Width * x.Height)
                .ThenByDescending(x => x.FrameRate);
        }

        async Task StartPreviewAsync()
        {
            // Any earlier reader and device are released first, so calling this again reopens the
            // camera instead of stacking a second MediaCapture on it.
            await CleanupCameraAsync();
            string deviceId = GetCaptureSourceID();

#pragma warning disable CA1416
            MediaFrameSourceGroup selectedGroup = null;
            try
            {
                // Group Ids are compared with the device id ignoring case. An exception here is
                // only logged and leaves selectedGroup null, which selects the VideoDeviceId path
                // below.
                var allGroups = await MediaFrameSourceGroup.FindAllAsync();
                selectedGroup = allGroups.FirstOrDefault(
                    g => string.Equals(g.Id, deviceId, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                DLog.Debug($"MediaFrameSourceGroup lookup failed: {ex.Message}");
            }
#pragma warning restore CA1416

            // Exclusive control is needed to change formats and camera controls. Cpu memory makes
            // frames carry a SoftwareBitmap, which OnFrameArrived reads, and video-only capture
            // leaves audio out.
            var settings = new MediaCaptureInitializationSettings
            {
                SharingMode = MediaCaptureSharingMode.ExclusiveControl,
                MemoryPreference = MediaCaptureMemoryPreference.Cpu,
                StreamingCaptureMode = StreamingCaptureMode.Video,
            };

            // With a matching group the device opens through SourceGroup; otherwise the raw
            // capture source ID is passed as VideoDeviceId.
            if (selectedGroup != null)
            {
                settings.SourceGroup = selectedGroup;
                DLog.Debug(
                    $"Initializing via SourceGroup '{selectedGroup.DisplayName}' " +
                    $"({selectedGroup.SourceInfos.Count} source(s): " +
                    $"{string.Join(", ", selectedGroup.SourceInfos.Select(si => si.SourceKind.ToString()))})");
            }
            else
            {
                settings.VideoDeviceId = deviceId;
                DLog.Debug("No matching MediaFrameSourceGroup found. Falling back to VideoDeviceId.");
            }

            mMediaCapture = new MediaCapture();

            // Wire Failed before InitializeAsync.
            mMediaCapture.Failed += MediaCapture_Failed;

            try
            {
                // On failure the method returns early without setting mIsReadyToCapture. An access
                // denial is reported as a new UnauthorizedAccessException with a fixed message,
                // while other errors are passed on unchanged.
                await mMediaCapture.InitializeAsync(settings);
            }
            catch (UnauthorizedAccessException)
            {
                DLog.Debug("Camera access denied by OS privacy settings.");
                mCameraControllerListener?.DidFailInitWithError(
                    new UnauthorizedAccessException("Camera access denied by OS privacy settings."));
                return;
            }
            catch (Exception e)
            {
                DLog.Debug($"Camera initialization failed: {e.Message}");
                mCameraControllerListener?.DidFailInitWithError(e);
                return;
            }

            // These handlers are attached only after InitializeAsync succeeds and only log;
            // CleanupCameraAsync detaches them together with Failed.
            mMediaCapture.CameraStreamStateChanged += MMediaCapture_CameraStreamStateChanged;
            mMediaCapture.CaptureDeviceExclusiveControlStatusChanged +=
                MMediaCapture_CaptureDeviceExclusiveControlStatusChanged;

            // Preview format.
            var allProperties = mMediaCapture.VideoDeviceController
                .GetAvailableMediaStreamProperties(MediaStreamType.VideoPreview)
                .Select(x => new StreamPropertiesHelper(x)).ToList();

            // Formats below 20 fps are dropped. If that empties the list, all formats are used, so
            // a camera that only offers 15 fps still gets a format chosen.
            var filteredProperties = allProperties.Where(x => x.FrameRate >= 20).ToList();
            if (!filteredProperties.Any())
            {
                DLog.Debug("No format with fps >= 20 found. Using all formats as fallback.");
                filteredProperties = allProperties;
            }

            var selectedProperty = SortFormats(filteredProperties).FirstOrDefault();

            if (selectedProperty != null)
            {
                // Records the chosen preview size; when no format is found, it keeps whatever
                // value it had before.
                sizeLastCapturedImage = new CASize(
                    selectedProperty.Width, selectedProperty.Height);
                DLog.Debug(
                    $"Selected preview: {selectedProperty.EncodingProperties.Subtype} " +
                    $"{selectedProperty.Width}x{selectedProperty.Height} @ {selectedProperty.FrameRate}fps");
                await mMediaCapture.VideoDeviceController.SetMediaStreamPropertiesAsync(
                    MediaStreamType.VideoPreview, selectedProperty.EncodingProperties);
            }
            else
            {
                DLog.Debug("No preview format found. Using device default.");
            }

            // When the device reports identical streams, no separate photo format is set, and only
            // the preview choice above applies.
            if (CheckIfStreamsAreIdentical())
            {
                DLog.Debug("Preview and photo streams are identical. Skipping photo format selection.");
            }
            else
            {
                var allPhotoProperties = mMediaCapture.VideoDeviceController
                    .GetAvailableMediaStreamProperties(MediaStreamType.Photo)
                    .Select(x => new StreamPropertiesHelper(x)).ToList();

                // Reads back the preview properties actually in effect, so the aspect ratio
                // comparison also works when the device default was kept.
                var appliedPreview = new StreamPropertiesHelper(
                    mMediaCapture.VideoDeviceController.GetMediaStreamProperties(MediaStreamType.VideoPreview));

                // The tolerance is absolute, so AspectRatio values of 1.778 and 1.777 match, while
                // 1.778 and 1.333 do not.
                var previewRatioPhotoProperties = allPhotoProperties
                    .Where(x => Math.Abs(x.AspectRatio - appliedPreview.AspectRatio) < 0.015)
                    .ToList();

                if (!previewRatioPhotoProperties.Any())
                {
                    DLog.Debug(
                        "No photo format matched preview aspect ratio. " +
                        "Falling back to full photo list.");
                }

                // The same ordering as for preview is used, applied to the ratio-matched list or,
                // when it is empty, to every photo format.
                var selectedPhotoProperty = SortFormats(
                    previewRatioPhotoProperties.Any() ? previewRatioPhotoProperties : allPhotoProperties)
                    .FirstOrDefault();

                if (selectedPhotoProperty != null)
                {
                    DLog.Debug(
                        $"Selected photo: {selectedPhotoProperty.EncodingProperties.Subtype} " +
                        $"{selectedPhotoProperty.Width}x{selectedPhotoProperty.Height} @ {selectedPhotoProperty.FrameRate}fps");
                    await mMediaCapture.VideoDeviceController.SetMediaStreamPropertiesAsync(
                        MediaStreamType.Photo, selectedPhotoProperty.EncodingProperties);
                }
                else
                {
                    DLog.Debug("No photo format found. Using device default.");
                }
            }

            try
            {
                // A streaming failure is reported and returns before the support flags are read
                // and before the controller is marked ready.
                await StartStreamingAsync();
            }
            catch (Exception e)
            {
                DLog.Debug($"StartStreamingAsync failed: {e.Message}");
                mCameraControllerListener?.DidFailInitWithError(e);
                return;
            }

            // Control support is queried only after the reader has started, the same state that
            // the getters below require.
            var whiteBalanceControl = mMediaCapture.VideoDeviceController.WhiteBalanceControl;
            wbsupported = whiteBalanceControl.Supported;

            var focusControl = mMediaCapture.VideoDeviceController.FocusControl;
            fssupported = focusControl.Supported;

            var exposureCompensationControl =
                mMediaCapture.VideoDeviceController.ExposureCompensationControl;
            ecsupported = exposureCompensationControl.Supported;

            bool isoSupported = mMediaCapture.VideoDeviceController.IsoSpeedControl.Supported;
            bool exposureSupported = mMediaCapture.VideoDeviceController.ExposureControl.Supported;
            var zoomControl = mMediaCapture.VideoDeviceController.ZoomControl;
            zoomSupported = zoomControl.Supported;

            DLog.Debug(
                $"Camera controls [{GetCaptureSourceName()}]: " +
                $"WB={wbsupported} Focus={fssupported} ExpComp={ecsupported} " +
                $"ISO={isoSupported} Exposure={exposureSupported} Zoom={zoomSupported}");

            // This is the only success path: the ready flag is set and the listener is told, only
            // once every earlier step has completed.
            mIsReadyToCapture = true;
            mCameraControllerListener.DidInitCaptureDeviceWithPositon(GetCurrentDevice());
        }

        /// <summary>
        /// Chooses the first Color source of type VideoPreview or VideoRecord. It throws
        /// InvalidOperationException when there is no such source, when an MJPG source has no
        /// uncompressed fallback, or when the reader fails to start; StartPreviewAsync catches
        /// these and reports them.
        /// </summary>
        public virtual async Task StartStreamingAsync()
        {
            var frameSource = mMediaCapture.FrameSources.Values.FirstOrDefault(s =>
                s.Info.SourceKind == MediaFrameSourceKind.Color &&
                (s.Info.MediaStreamType == MediaStreamType.VideoPreview ||
                 s.Info.MediaStreamType == MediaStreamType.VideoRecord));

            if (frameSource == null)
            {
                DLog.Debug(
                    "No Color source found. Available: " +
                    string.Join(", ", mMediaCapture.FrameSources.Values.Select(
                        s => $"{s.Info.SourceKind}/{s.Info.MediaStreamType}")));
                throw new InvalidOperationException("No Color frame source available.");
            }

            // The current subtype decides whether the MJPG fallback below runs; it is logged again
            // once the reader has started.
            string sourceSubtype = frameSource.CurrentFormat.VideoFormat.MediaFrameFormat.Subtype;
            DLog.Debug($"Frame source subtype: {sourceSubtype}");

            // If the source format is MJPG, switch to an uncompressed fallback format
            // (NV12/YUY2/RGB32), preferring the same resolution.
            if (string.Equals(sourceSubtype, MediaEncodingSubtypes.Mjpg,
                              StringComparison.OrdinalIgnoreCase))
            {
                uint targetWidth = frameSource.CurrentFormat.VideoFormat.Width;
                uint targetHeight = frameSource.CurrentFormat.VideoFormat.Height;

                // The subtypes are tried in this order, and each gets both passes before the next
                // is tried. For an MJPG 1280x720 source offering NV12 only at 640x480 and YUY2 at
                // 1280x720, the NV12 640x480 format wins, because subtype order outranks matching
                // resolution.
                string[] fallbackSubtypes = {
                    MediaEncodingSubtypes.Nv12,
                    MediaEncodingSubtypes.Yuy2,
                    MediaEncodingSubtypes.Rgb32
                };

                MediaFrameFormat fallbackFormat = null;

                // First pass: same resolution
                foreach (var sub in fallbackSubtypes)
                {
                    fallbackFormat = frameSource.SupportedFormats.FirstOrDefault(f =>
                        string.Equals(f.Subtype, sub, StringComparison.OrdinalIgnoreCase) &&
                        f.VideoFormat.Width == targetWidth &&
                        f.VideoFormat.Height == targetHeight);

                    // Second pass: any resolution in this format type
                    fallbackFormat ??= frameSource.SupportedFormats.FirstOrDefault(f =>
                        string.Equals(f.Subtype, sub, StringComparison.OrdinalIgnoreCase));

                    if (fallbackFormat != null) break;
                }

                if (fallbackFormat == null)
                {
                    throw new InvalidOperationException(
                        $"Frame source is MJPG at {targetWidth}x{targetHeight} and no " +
                        $"uncompressed fallback format is available on this device.");
                }

                DLog.Debug(
                    $"MJPG fallback: switching frame source to " +
                    $"{fallbackFormat.Subtype} {fallbackFormat.VideoFormat.Width}x{fallbackFormat.VideoFormat.Height}");

                // The source format changes before the reader is created; sourceSubtype is updated
                // only so the final log shows the format actually in use.
                await frameSource.SetFormatAsync(fallbackFormat);
                sourceSubtype = fallbackFormat.Subtype;
            }

            // Frames are delivered as Bgra8.
            mFrameReader = await mMediaCapture.CreateFrameReaderAsync(
                frameSource,
                MediaEncodingSubtypes.Bgra8);

            // The handler is attached before StartAsync, so frames arriving right after the start
            // are not missed.
            mFrameReader.FrameArrived += OnFrameArrived;

            var startStatus = await mFrameReader.StartAsync();
            // Any status other than Success throws; the reader stays in mFrameReader, so a later
            // CleanupCameraAsync still detaches and disposes it.
            if (startStatus != MediaFrameReaderStartStatus.Success)
            {
                DLog.Debug($"Frame reader failed to start: {startStatus}");
                throw new InvalidOperationException($"MediaFrameReader.StartAsync failed: {startStatus}");
            }

            DLog.Debug($"Frame reader started. Source: {sourceSubtype}, Output: Bgra8");
        }

        /// <summary>
        /// Raised by the frame reader rather than on the UI thread, which is why both bitmap fields
        /// are swapped with Interlocked and the old preview is disposed through the dispatcher
        /// queue.
        /// </summary>
        void OnFrameArrived(MediaFrameReader sender, MediaFrameArrivedEventArgs args)
        {
            // TryAcquireLatestFrame can yield null, which returns early through the null checks.
            // The frame reference is disposed when the using block ends, so its bitmap is copied
            // to outlive it.
            using (var frameRef = sender.TryAcquireLatestFrame())
            {
                var bitmap = frameRef?.VideoMediaFrame?.SoftwareBitmap;
                if (bitmap == null) return;

                // One copy for capture
                var captureCopy = SoftwareBitmap.Copy(bitmap);
                // The replaced capture frame is disposed immediately: once swapped out, only this
                // code holds it, and a frame already taken by CaptureImage is no longer in the
                // field.
                Interlocked.Exchange(ref _lastFrame, captureCopy)?.Dispose();

                // One copy for preview
                var previewCopy = SoftwareBitmap.Copy(bitmap);
                // The replaced preview bitmap is not disposed here. It is queued for disposal on
                // the main dispatcher queue after the new copy has been handed to UpdatePreview.
                var previousPreview = Interlocked.Exchange(ref _lastPreview, previewCopy);

                UpdatePreview(previewCopy);

                if (previousPreview != null)
                {
                    App.MainDispatcherQueue.TryEnqueue(() => previousPreview.Dispose());
                }
            }
        }

        /// <summary>
        /// Returns true for AllStreamsIdentical or PreviewRecordStreamsIdentical; any other
        /// characteristic means the photo stream is configured separately.
        /// </summary>
        bool CheckIfStreamsAreIdentical()
        {
            if (mMediaCapture.MediaCaptureSettings.VideoDeviceCharacteristic ==
                    VideoDeviceCharacteristic.AllStreamsIdentical ||
                mMediaCapture.MediaCaptureSettings.VideoDeviceCharacteristic ==
                    VideoDeviceCharacteristic.PreviewRecordStreamsIdentical)
            {
                return true;
            }
            return false;
        }

        void MMediaCapture_CaptureDeviceExclusiveControlStatusChanged(
            MediaCapture sender, MediaCaptureDeviceExclusiveControlStatusChangedEventArgs args)
        {
            DLog.Debug("MMediaCapture_CaptureDeviceExclusiveControlStatusChanged");
        }

        void MMediaCapture_CameraStreamStateChanged(MediaCapture sender, object args)
        {
            DLog.Debug("MMediaCapture_CameraStreamStateChanged");
        }

        /// <summary>
        /// The error message and the numeric error code are wrapped in a CAExpectedException. The
        /// listener call is queued on the main dispatcher queue, and nothing is queued when no
        /// listener is set.
        /// </summary>
        async void MediaCapture_Failed(MediaCapture sender, MediaCaptureFailedEventArgs errorEventArgs)
        {
            if (mCameraControllerListener != null)
            {
                var exc = new CAExpectedException(errorEventArgs.Message, (int)errorEventArgs.Code);
                App.MainDispatcherQueue.TryEnqueue(
                    () => mCameraControllerListener.DidFailInitWithError(exc));
            }
        }

        /// <summary>
        /// Releases the reader before the device it reads from. Errors from StopAsync and
        /// StopPreviewAsync are only logged, so disposal still happens. When nothing is open, both
        /// blocks are skipped.
        /// </summary>
        async Task CleanupCameraAsync()
        {
            if (mFrameReader != null)
            {
                // The handler is detached first, so later FrameArrived events no longer reach
                // OnFrameArrived while the reader is stopping.
                mFrameReader.FrameArrived -= OnFrameArrived;
                try { await mFrameReader.StopAsync(); }
                catch (Exception ex) { DLog.Debug($"CleanupCameraAsync: FrameReader.StopAsync failed: {ex.Message}"); }
                mFrameReader.Dispose();
                mFrameReader = null;
            }

            if (mMediaCapture != null)
            {
                try { if (isPreviewing) await mMediaCapture.StopPreviewAsync(); }
                catch (Exception ex) { DLog.Debug($"CleanupCameraAsync: StopPreviewAsync failed: {ex.Message}"); }
                mMediaCapture.Failed -= MediaCapture_Failed;
                mMediaCapture.CameraStreamStateChanged -= MMediaCapture_CameraStreamStateChanged;
                mMediaCapture.CaptureDeviceExclusiveControlStatusChanged -=
                    MMediaCapture_CaptureDeviceExclusiveControlStatusChanged;
                mMediaCapture.Dispose();
                mMediaCapture = null;
            }
        }

        // -----------------------------------------------------------------------
         
        /// <summary>
        /// Capture a still image
        /// </summary>
        public override async void CaptureImage()
        {
            // Takes the newest frame and leaves the field null, passing ownership to
            // DidCaptureImage. A second capture before the next frame arrives therefore passes
            // null.
            var bitmap = Interlocked.Exchange(ref _lastFrame, null);
            DidCaptureImage(bitmap, null, null);
        }

        #region Implementation of CACaptureController

        public override bool IsReadyToCapture()
        {
            // Requires both the processor and the device; only then does the base check decide.
            if ((mProcessor == null) || (mMediaCapture == null))
            {
                return false;
            }
            return base.IsReadyToCapture();
        }

        /// <summary>
        /// Stops the processor first, so no queued command runs against the device while it is
        /// being released, and only then cleans up the camera and calls the base stop.
        /// </summary>
        public override async void StopCaptureDeviceAsync()
        {
            if (mProcessor != null)
            {
                mProcessor.Stop();
            }
            mProcessor = null;
            await CleanupCameraAsync();
            mMediaCapture = null;
            isPreviewing = false;

            base.StopCaptureDeviceAsync();
        }
        public override async void PauseCaptureDevice()
        {
            // mProcessor is null before init and after stop; pausing or resuming then does nothing.
            mProcessor?.Stop();  
        }

        public override async void ResumeCaptureDevice()
        {
            mProcessor?.Start();   
        }

        #endregion
        #region Camera commands

        /// <summary>
        /// Focus at a point is left to the base controller; this class adds no device-specific
        /// handling.
        /// </summary>
        public override bool FocusAtPoint(CAPoint point)
        {
            return base.FocusAtPoint(point);
        }

        public override void SetFocusMode(CAFocusMode mode)
        {
        }

        /// <summary>
        /// The lens getters all follow one pattern: they read FocusControl only when a device
        /// exists, is streaming and supports focus, and otherwise fall back to the base value.
        /// </summary>
        public override float GetMinLensPosition()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var test = mMediaCapture.VideoDeviceController.FocusControl;
                if (test.Supported)
                {
                    return test.Min;
                }
            }
            return base.GetMinLensPosition();
        }

        public override float GetMaxLensPosition()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var test = mMediaCapture.VideoDeviceController.FocusControl;
                if (test.Supported)
                {
                    return test.Max;
                }
            }
            return base.GetMaxLensPosition();
        }

        public override float GetCurrentLensPosition()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var test = mMediaCapture.VideoDeviceController.FocusControl;
                if (test.Supported)
                {
                    return test.Value;
                }
            }
            return base.GetCurrentLensPosition();
        }

        public override void SetLensPosition(float value)
        {
            // The float position is truncated to uint, so 12.7 becomes 12. The command is posted
            // to mProcessor, so this must run between init and stop, while the processor is set.
            var command = new CALocalCameraSetLensPositionCommand(mMediaCapture, (uint)value);
            mProcessor.Post(command);
        }

        /// <summary>
        /// Zoom
        /// </summary>
        public override float GetMaxZoomFactor()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var test = mMediaCapture.VideoDeviceController.ZoomControl;
                if (test.Supported)
                {
                    return test.Max;
                }
            }
            return base.GetMaxZoomFactor();
        }

        public override float GetCurrentZoomFactor()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var test = mMediaCapture.VideoDeviceController.ZoomControl;
                if (test.Supported)
                {
                    return test.Value;
                }
            }
            return base.GetMaxZoomFactor();
        }

        public override void SetZoomFactor(float value)
        {
            // Zoom is applied directly on the calling thread, not posted to the processor like the
            // other setters.
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var control = mMediaCapture.VideoDeviceController.ZoomControl;
                if (control.Supported)
                {
                    // Values out of range or off the step grid are ignored without notice. For
                    // example with step 0.5, 1.5 is applied and 1.3 is dropped. The grid test
                    // allows for float rounding, so 2.0 on a step of 0.1 is applied; a step of 0
                    // gives NaN and drops every value.
                    if (control.Min > value) { return; }
                    if (control.Max < value) { return; }
                    if (!(Math.Abs(Math.IEEERemainder(value, control.Step)) <= control.Step / 1000)) { return; }

                    // Smooth transition is chosen when available; otherwise the first mode the
                    // control lists is used.
                    var settings = new ZoomSettings { Value = value };
                    if (control.SupportedModes.Contains(
                            ZoomTransitionMode.Smooth)) { settings.Mode = ZoomTransitionMode.Smooth; }
                    else { settings.Mode = control.SupportedModes.First(); }
                    control.Configure(settings);
                }
            }
        }

        /// <summary>
        /// Exposure
        /// </summary>
        public override int GetExposureValue()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var exposureControl = mMediaCapture.VideoDeviceController.ExposureControl;
                if (exposureControl.Supported)
                {
                    // The exposure time is taken in microseconds, the unit of the listed keys,
                    // and rounded before matching it to the nearest key.
                    double currentExposureTime = exposureControl.Value.TotalMilliseconds * 1000;
                    // Candidates come from GetExposureValues, so only preset durations the device
                    // accepts can be matched; the list is empty when none pass that filter.
                    var possibleValues = new List<int>();
                    foreach (int exp in GetExposureValues().Keys)
                    {
                        possibleValues.Add(exp);
                    }
                    return FindClosestMatch((int)Math.Round(currentExposureTime), possibleValues);
                }
            }
            return base.GetExposureValue();
        }

        public override void SetExposureValue(int value)
        {
            // The mode switches to custom before the duration is posted. Integer division drops
            // the remainder, so 33333 µs becomes 33 ms and 500 µs becomes 0 ms.
            SetExposureMode(CAExposureMode.Custom);
            // The key is in microseconds; the command takes whole milliseconds.
            var command = new CALocalCameraSetExposureDurationCommand(mMediaCapture, (uint)(value / 1000));
            mProcessor.Post(command);
        }

        public override Dictionary<int, string> GetExposureValues()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var exposureControl = mMediaCapture.VideoDeviceController.ExposureControl;
                if (exposureControl.Supported)
                {
                    // Limits are in microseconds, the unit of the list keys. For example a 33.3 ms
                    // maximum gives 33300, so 1/30 (33000) passes the range test and 1/25 does
                    // not.
                    double minExposure = exposureControl.Min.TotalMilliseconds * 1000;
                    double maxExposure = exposureControl.Max.TotalMilliseconds * 1000;
                    // The step is in microseconds too. With a step of 100, a key of 33000 leaves
                    // remainder 0 and is kept, 33333 leaves 33 and is dropped, and a zero step
                    // drops every key.
                    double stepExposure = exposureControl.Step.TotalMilliseconds * 1000;
                    Dictionary<int, string> exposures = base.GetExposureValues();
                    Dictionary<int, string> filteredValues = new Dictionary<int, string>();
                    foreach (int t in exposures.Keys)
                    {
                        string name = exposures[t];
                        if (t >= minExposure && t <= maxExposure &&
                            stepExposure > 0 && (t % stepExposure) == 0)
                        {
                            filteredValues.Add(t, name);
                        }
                    }
                    return filteredValues;
                }
            }
            // When no device is streaming or exposure is unsupported, the base dictionary is
            // returned after being emptied, so callers see no choices.
            var clearValues = base.GetExposureValues();
            clearValues.Clear();
            return clearValues;
        }

        public override int GetMinExposureCompensation()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var control = mMediaCapture.VideoDeviceController.ExposureCompensationControl;
                // The float limits are truncated toward zero, so a minimum of -2.5 becomes -2 and
                // a maximum of 2.5 becomes 2; both getters return 0 when unavailable.
                if (control.Supported) { return (int)control.Min; }
            }
            return 0;
        }

        public override int GetMaxExposureCompensation()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var control = mMediaCapture.VideoDeviceController.ExposureCompensationControl;
                if (control.Supported) { return (int)control.Max; }
            }
            return 0;
        }

        public override float GetCurrentExposureCompensation()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var control = mMediaCapture.VideoDeviceController.ExposureCompensationControl;
                // The current value is truncated to int before being returned as a float, so 1.5
                // is reported as 1.
                if (control.Supported) { return (int)control.Value; }
            }
            return 0;
        }

        public override void SetExposureCompensation(float value)
        {
            // The compensation value is passed to the command unchanged and is applied when the
            // processor runs it.
            var command = new CALocalCameraSetExposureCompensationCommand(mMediaCapture, value);
            mProcessor.Post(command);
        }

        /// <summary>
        /// WhiteBalance
        /// </summary>
        public override int GetWhiteBalanceValue()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var control = mMediaCapture.VideoDeviceController.WhiteBalanceControl;
                if (control.Supported)
                {
                    // The color temperature is matched against the filtered preset keys and not
                    // the full base list; the method returns 0 when the control is unavailable.
                    uint currentWhiteBalance = control.Value;
                    var possibleValues = new List<int>(GetWhiteBalanceValues().Keys);
                    return FindClosestMatch((int)currentWhiteBalance, possibleValues);
                }
            }
            return 0;
        }

        public override void SetWhiteBalanceValue(int value)
        {
            // The int key is cast to uint and posted; the preset keys produced by
            // GetWhiteBalanceValues are the expected inputs.
            var command = new CALocalCameraSetWhiteBalanceCommand(mMediaCapture, (uint)value);
            mProcessor.Post(command);
        }

        public override Dictionary<int, string> GetWhiteBalanceValues()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var control = mMediaCapture.VideoDeviceController.WhiteBalanceControl;
                if (control.Supported)
                {
                    uint minval = control.Min;
                    uint maxval = control.Max;
                    uint step = control.Step;
                    Dictionary<int, string> values = base.GetWhiteBalanceValues();
                    Dictionary<int, string> filteredValues = new Dictionary<int, string>();
                    foreach (int t in values.Keys)
                    {
                        string name = values[t];
                        // With min 2800, max 6500 and step 100, the key 3200 is kept, 3250 fails
                        // the step test and 7500 is above the maximum.
                        if (t >= minval && t <= maxval && (t % step) == 0)
                        {
                            filteredValues.Add(t, name);
                        }
                    }
                    return filteredValues;
                }
            }
            // When unavailable, the base dictionary is returned emptied, which makes
            // GetWhiteBalanceValue match against no keys.
            var cleared = base.GetWhiteBalanceValues();
            cleared.Clear();
            return cleared;
        }

        public override void SetWhiteBalanceMode(CAWhiteBalanceMode mode)
        {
            if (mode > CAWhiteBalanceMode.Custom) { return; }
        }

        /// <summary>
        /// ISO
        /// </summary>
        public override int GetISOValue()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var control = mMediaCapture.VideoDeviceController.IsoSpeedControl;
                if (control.Supported)
                {
                    var possibleValues = new List<int>();
                    foreach (int t in GetISOValues().Keys) { possibleValues.Add(t); }
                    uint currentISO = control.Value;
                    // Matches the device's current ISO to the nearest filtered key; the base value
                    // is returned when not streaming or not supported.
                    return FindClosestMatch((int)currentISO, possibleValues);
                }
            }
            return base.GetISOValue();
        }

        public override Dictionary<int, string> GetISOValues()
        {
            if (mMediaCapture != null &&
                mMediaCapture.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
            {
                var control = mMediaCapture.VideoDeviceController.IsoSpeedControl;
                if (control.Supported)
                {
                    uint minValue = control.Min;
                    uint maxValue = control.Max;
                    uint stepValue = control.Step;
                    Dictionary<int, string> values = base.GetISOValues();
                    Dictionary<int, string> filteredValues = new Dictionary<int, string>();
                    foreach (int t in values.Keys)
                    {
                        string name = values[t];
                        // With min 100, max 1600 and step 100, the value 400 is kept, 150 fails
                        // the step test and 3200 is above the maximum.
                        if (t >= minValue && t <= maxValue && (t % stepValue) == 0)
                        {
                            filteredValues.Add(t, name);
                        }
                    }
                    return filteredValues;
                }
            }
            var cleared = base.GetISOValues();
            cleared.Clear();
            return cleared;
        }

        public override void SetISOValue(int value)
        {
            // As with exposure duration, custom exposure mode is set before the ISO command is
            // posted, so the value is not overridden by automatic exposure.
            SetExposureMode(CAExposureMode.Custom);
            var command = new CALocalCameraSetISOCommand(mMediaCapture, (uint)value);
            mProcessor.Post(command);
        }

        #endregion
    }
}
