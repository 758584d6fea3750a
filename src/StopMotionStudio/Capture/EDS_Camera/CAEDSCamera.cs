/*
 * Drives a USB-connected camera through the SDK handler: it opens a session on the first camera
 * found, sets the save-to property, loads each setting's allowed values and current value, and
 * runs live view whose frames feed the preview. A capture stops live view, triggers the shutter
 * and then waits up to 30 seconds for a job-status event. It then picks the JPEG and a non-JPEG
 * file from the paths that the download event collected during the wait. The SDK event handlers
 * share state with the capture path: mIsReadyToCapture gates preview frames, and mCaptureTcs and
 * mDownloadedFiles carry each shot's result. InitCaptureDeviceAsync must succeed before capturing
 * or changing settings.
 */
using EDSDK.NET;
using EDSDKLib;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio;
using Stop_Motion_Studio.Util;
using StopMotionStudio;
using StopMotionStudio.Util;
using System.IO;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;

namespace StopMotionStudio.Capture.EDS_Camera
{
    // Capture controller for a Canon DSLR connected via USB on Windows.
    internal class CAEDSCamera : CACaptureImageCaptureController
    {
        // Camera property IDs passed to EdsGetPropertyData / EdsSetPropertyData.
        private readonly uint PropID_ISO       = 0x0402;
        private readonly uint PropID_Aperture  = 0x0405;
        private readonly uint PropID_Exposure  = 0x0406;
        private readonly uint PropID_WB        = 0x0106;

        /// <summary>
        /// Created in InitSDK and set back to null in StopCaptureDeviceAsync; the setters and
        /// StopEVF tolerate null, but the capture and settings-loading code dereference it
        /// directly.
        /// </summary>
        private SDKHandler sdk;

        /// <summary>
        /// Raw camera values last read by RefreshAllSettings or written by a setter; they are not
        /// re-read when the camera is changed by other means.
        /// </summary>
        private int mWhiteBalanceValue;
        private int mISOValue;
        private int mApertureValue;
        private int mExposureValue;

        /// <summary>
        /// Maps each raw value the camera allows to a display label; the setters reject any id that
        /// is not a key here.
        /// </summary>
        private Dictionary<int, string> mWhiteBalanceValues = new();
        private Dictionary<int, string> mISOValues          = new();
        private Dictionary<int, string> mApertureValues     = new();
        private Dictionary<int, string> mExposureValues     = new();

        // Completion source resolved when the job finishes.
        private TaskCompletionSource<bool> mCaptureTcs;

        // File paths delivered by DataDownloaded during a capture job.
        private List<string> mDownloadedFiles = new();

        public CAEDSCamera(CACaptureSource captureSource) : base(captureSource) { }

        // ── Init ─────────────────────────────────────────────────────────────────

        public override void InitCaptureDeviceAsync(Grid view)
        {
            // Any exception from InitSDK, including the no-camera case, is reported to the
            // listener on the main dispatcher queue instead of propagating to the caller.
            base.InitCaptureDeviceAsync(view);
            try { InitSDK(); }
            catch (Exception e)
            {
                DLog.Debug("CAXPCCamera: Init failed: " + e.Message);
                App.MainDispatcherQueue.TryEnqueue(() =>
                {
                    mCameraControllerListener.DidFailInitWithError(e);
                });
            }
        }

        private void InitSDK()
        {
            // A new handler is created on every init, and its events are subscribed below, so init
            // is expected to be paired with StopCaptureDeviceAsync.
            sdk = new SDKHandler();

            var cameras = sdk.GetCameraList();
            // An empty camera list throws before any event is subscribed or session opened;
            // InitCaptureDeviceAsync turns this into DidFailInitWithError.
            if (cameras.Count == 0)
                throw new CAExpectedException("No Canon camera found.");

            // Subscribe to events.
            sdk.JobStatusChanged     += OnJobStatusChanged;
            // JobStatusChanged and DataDownloaded feed the waiting CaptureImage call;
            // LiveViewUpdated feeds the preview.
            sdk.DataDownloadedEvent  += OnDataDownloaded;
            sdk.LiveViewUpdated      += OnLiveViewUpdated;
            sdk.CameraHasShutdown    += OnCameraShutdown;

            // Configure where transferred images are saved.
            try { sdk.ImageSaveDirectory = CAFileManager.GetCacheFolderPath("xpc"); }
            catch (Exception e)
            {
                DLog.Debug("CAXPCCamera: Could not get cache folder: " + e.Message);
                // If the named cache folder cannot be resolved, images go to the system temp
                // directory instead.
                sdk.ImageSaveDirectory = Path.GetTempPath();
            }

            // Restore the user's last saved preference.
            bool saveToLocation = CADataManager.BoolValueForKey("dslrSaveToLocation", true);

            // Only the first camera in the list is used, even when several are connected.
            sdk.OpenSession(cameras.First());

            // Write the save-to property (0x0B) according to the user's preference.
            uint edsSaveTo = saveToLocation ? 2u : 3u;
            // The preference defaults to true when the key was never stored, giving 2; a stored
            // false gives 3.
            sdk.SetSetting(11u, edsSaveTo);

            DLog.Debug("CAXPCCamera: Camera session opened.");

            // The value lists must be loaded here, because the setters ignore any id that is
            // missing from them.
            RefreshAllSettings();

            StartEVF();
            // Set only after live view starts; until then OnLiveViewUpdated drops every frame.
            mIsReadyToCapture     = true;
            imagesTakenThisSession = 0;

            App.MainDispatcherQueue.TryEnqueue(() =>
            {
		// Init success is reported on the main dispatcher with position 0.
		mCameraControllerListener.DidInitCaptureDeviceWithPositon(0);
            });
        }

        // ── Stop ──────────────────────────────────────────────────────────────────

        public override async void StopCaptureDeviceAsync()
        {
            // Each teardown step has its own try, so a failure stopping live view still lets the
            // session close, and base.StopCaptureDeviceAsync always runs.
            try { StopEVF(); }
            catch (Exception e) { DLog.Debug("CAXPCCamera: Stop error: " + e.Message); }
            try
            {
                if (sdk != null){
                    sdk.CloseSession();           // must be before Dispose
                    sdk.Dispose();
                    // Clearing the field makes the null checks in StopEVF and the setters skip SDK
                    // calls after stop.
                    sdk = null;
                }
            }
            catch (Exception e) { DLog.Debug("CAXPCCamera: Stop error: " + e.Message); }
            DLog.Debug($"CAXPCCamera: Stop Capture Device {GetCaptureSourceName()} Images:{imagesTakenThisSession}");
            base.StopCaptureDeviceAsync();
        }

        public override void PauseCaptureDevice() { }
        public override void ResumeCaptureDevice() { }

        // ── Capture ───────────────────────────────────────────────────────────────

        public override async void CaptureImage()
        {
            // Clearing this flag makes OnLiveViewUpdated drop frames for the whole capture, until
            // the finally block sets it again.
            mIsReadyToCapture = false;
            mDownloadedFiles.Clear();
            // A fresh list and completion source for each shot keep paths or completion events
            // from an earlier shot out of this one.
            mCaptureTcs = new TaskCompletionSource<bool>();

            // Set destination directory for this shot.
            string saveDir = "";
            // If the lookup fails, saveDir stays empty and the directory set earlier stays in
            // effect.
            try { saveDir = (await CAFileManager.GetCacheFolderWithNameAsync("xpc")).Path; }
            catch (Exception e) { DLog.Debug("CAXPCCamera: Could not get cache folder: " + e.Message); }

            if (!string.IsNullOrEmpty(saveDir))
                sdk.ImageSaveDirectory = saveDir;

            try
            {
                // Live view is stopped before the shutter and restarted after the wait, whether
                // the wait succeeded or timed out.
                StopEVF();

                sdk.TakePhoto();

                // Wait up to 30 seconds for JobStatusChanged(Completed) or timeout.
                Task timeout = Task.Delay(30_000);
                // WhenAny completes with whichever task finishes first; the delay is not cancelled
                // when the job completes.
                Task winner  = await Task.WhenAny(mCaptureTcs.Task, timeout);

                StartEVF();

                // On timeout the listener gets a "Capture timed out." error; the return still runs
                // the finally block.
                if (winner != mCaptureTcs.Task || !mCaptureTcs.Task.Result)
                {
                    DLog.Debug("CAXPCCamera: Capture timed out or failed.");
                    DidCaptureImage(null, null, new Exception("Capture timed out."));
                    return;
                }

                // DataDownloaded delivers one or two paths: JPEG and/or RAW.
                string jpegPath = mDownloadedFiles.FirstOrDefault(f =>
                    f.EndsWith(".jpg",  StringComparison.OrdinalIgnoreCase) ||
                    f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase));

                // Both matches are case-insensitive and take the first hit, e.g. paths
                // ["shot.raw", "shot.JPG"] give jpegPath "shot.JPG" and rawPath "shot.raw".
                string rawPath = mDownloadedFiles.FirstOrDefault(f =>
                    !f.EndsWith(".jpg",  StringComparison.OrdinalIgnoreCase) &&
                    !f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase));

                // bitmap stays null when no JPEG arrived or decoding failed, and DidCaptureImage
                // is then still called with no error.
                SoftwareBitmap bitmap = null;
                if (jpegPath != null)
                    bitmap = await LoadJpegAsSoftwareBitmap(jpegPath);

                var extraData = new Dictionary<string, object>();
                if (rawPath != null)
                    extraData["rawFileURL"] = rawPath;

                DidCaptureImage(bitmap, extraData, null);
            }
            catch (Exception e)
            {
                DLog.Debug("CAXPCCamera: Capture error: " + e.Message);
                DidCaptureImage(null, null, e);
            }
            finally
            {
                mIsReadyToCapture = true;
                // Runs in finally, so the count includes shots that failed or timed out.
                imagesTakenThisSession++;
            }
        }

        /// <summary>
        /// Returns null on any failure instead of throwing, so callers must check the result.
        /// </summary>
        private async Task<SoftwareBitmap> LoadJpegAsSoftwareBitmap(string path)
        {
            try
            {
                StorageFile file = await StorageFile.GetFileFromPathAsync(path);
                using IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read);
                BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);
                return await decoder.GetSoftwareBitmapAsync();
            }
            catch (Exception e)
            {
                DLog.Debug("CAXPCCamera: Failed to load image: " + e.Message);
                return null;
            }
        }

        private void StartEVF()
        {
            // Requires sdk to be set; starts live view only when it is off, so repeated calls do
            // not restart it.
            if (!sdk.IsLiveViewOn)
                sdk.StartLiveView();
        }
        private void StopEVF()
        {
            // Does nothing when sdk is null or live view is already off.
            if (sdk != null && sdk.IsLiveViewOn)
                sdk.StopLiveView(true);
        }
        // ── Settings ──────────────────────────────────────────────────────────────

        private void RefreshAllSettings()
        {
            // Lists are loaded before current values; each Get*Internal method also stores its own
            // field, so these assignments repeat that.
            mISOValues        = GetISOValuesInternal();
            mApertureValues   = GetApertureValuesInternal();
            mExposureValues   = GetExposureValuesInternal();
            mWhiteBalanceValues = GetWhiteBalanceValuesInternal();

            mISOValue      = (int)sdk.GetSetting(PropID_ISO);
            mApertureValue = (int)sdk.GetSetting(PropID_Aperture);
            mExposureValue = (int)sdk.GetSetting(PropID_Exposure);
            mWhiteBalanceValue = (int)sdk.GetSetting(PropID_WB);
        }

        private Dictionary<int, string> GetISOValuesInternal()
        {
            var result = new Dictionary<int, string>();
            foreach (int raw in sdk.GetSettingsList(PropID_ISO))
            {
                // Strips the ISO prefix in three casings and all spaces, e.g. "ISO 400" becomes
                // "400".
                string label = CameraValues.ISO((uint)raw)
                    .Replace("ISO", "").Replace("iso", "").Replace("Iso", "").Replace(" ", "");
                // A repeated raw value overwrites its earlier entry rather than throwing.
                result[raw] = label;
            }
            mISOValues = result;
            return result;
        }

        private Dictionary<int, string> GetApertureValuesInternal()
        {
            var result = new Dictionary<int, string>();
            foreach (int raw in sdk.GetSettingsList(PropID_Aperture))
                result[raw] = CameraValues.AV((uint)raw);
            mApertureValues = result;
            return result;
        }

        private Dictionary<int, string> GetExposureValuesInternal()
        {
            var result = new Dictionary<int, string>();
            foreach (int raw in sdk.GetSettingsList(PropID_Exposure))
                result[raw] = CameraValues.TV((uint)raw);
            mExposureValues = result;
            return result;
        }

        private Dictionary<int, string> GetWhiteBalanceValuesInternal()
        {
            var result  = new Dictionary<int, string>();
            var desc    = new EDSDKLib.EDSDK.EdsPropertyDesc();
            // White balance values come straight from the property descriptor; only the first
            // NumElements entries of PropDesc are valid.
            EDSDKLib.EDSDK.EdsGetPropertyDesc(sdk.MainCamera.Ref, PropID_WB, ref desc);
            foreach (int raw in desc.PropDesc.Take(desc.NumElements))
                result[raw] = GetWBNameForValue(raw);
            mWhiteBalanceValues = result;
            return result;
        }

        private string GetWBNameForValue(int value)
        {
            var wb = new Dictionary<int, string>
            {
                {  0, "Auto"         },
                {  1, "Daylight"     },
                {  2, "Cloudy"       },
                {  3, "Tungsten"     },
                {  4, "Fluorescent"  },
                {  5, "Flash"        },
                {  6, "Manual 1"     },
                {  8, "Shade"        },
                {  9, "Color temperature" },
                { 10, "PC-1"         },
                { 11, "PC-2"         },
                { 12, "PC-3"         },
                { 15, "Manual 2"     },
                { 16, "Manual 3"     },
                { 18, "Manual 4"     },
                { 19, "Manual"       },
                { 20, "PC-4"         },
                { 21, "PC-5"         },
            };
            // Values with no entry in the table, such as 7, show as "Unknown".
            return wb.TryGetValue(value, out string name) ? name : "Unknown";
        }

        // ── SDK event handlers ────────────────────────────────────────────────────

        private void OnJobStatusChanged(uint status)
        {
            // Only status 0 completes the wait; TrySetResult ignores repeat events, and the null
            // check covers events that arrive before the first capture.
            if (status == 0u)
                mCaptureTcs?.TrySetResult(true);
        }

        private void OnDataDownloaded(string filepath)
        {
            DLog.Debug("CAXPCCamera: Downloaded: " + filepath);
            // Paths are appended without de-duplication; CaptureImage clears the list at the start
            // of each shot.
            mDownloadedFiles.Add(filepath);
        }

        private void OnLiveViewUpdated(Stream streamImage)
        {
            // Frames are dropped before init finishes and during a capture.
            if (!mIsReadyToCapture) return;
            try
            {
                // Rewinding makes the copy start at the beginning of the frame when the stream has
                // already been read.
                if (streamImage.CanSeek)
                    streamImage.Position = 0;

                // Decoding runs on the thread pool while the event thread blocks until the bitmap
                // is ready; any decode exception is rethrown by GetResult and logged below.
                SoftwareBitmap bitmap = Task.Run(async () =>
                {
                    using var ms = new MemoryStream();
                    await streamImage.CopyToAsync(ms);
                    ms.Position = 0;
                    using IRandomAccessStream ras = ms.AsRandomAccessStream();
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(ras);
                    return await decoder.GetSoftwareBitmapAsync();
                }).GetAwaiter().GetResult();

                if (bitmap != null)
                {
                    UpdatePreview(bitmap);
                }

            }
            catch (Exception e) { DLog.Debug("CAXPCCamera: Preview error: " + e.Message); }
        }

        private void OnCameraShutdown(object sender, EventArgs e)
        {
            DLog.Debug("CAXPCCamera: Camera disconnected.");
            // A disconnect is reported through the same listener callback as an init failure.
            App.MainDispatcherQueue.TryEnqueue(() =>
                mCameraControllerListener.DidFailInitWithError(
                    new CAExpectedException("Camera disconnected.")));
        }

        // ── Settings public interface ─────────────────────────────────────────────

        public override int GetWhiteBalanceValue() => mWhiteBalanceValue;
        /// <summary>
        /// Each setter ignores ids that are not in the loaded list; when sdk is null the camera
        /// write is skipped but the cached value still changes.
        /// </summary>
        public override void SetWhiteBalanceValue(int id)
        {
            if (!mWhiteBalanceValues.ContainsKey(id)) return;
            sdk?.SetSetting(PropID_WB, (uint)id);
            mWhiteBalanceValue = id;
        }
        public override Dictionary<int, string> GetWhiteBalanceValues() => mWhiteBalanceValues;

        public override int GetISOValue() => mISOValue;
        public override void SetISOValue(int id)
        {
            if (!mISOValues.ContainsKey(id)) return;
            sdk?.SetSetting(PropID_ISO, (uint)id);
            mISOValue = id;
        }
        public override Dictionary<int, string> GetISOValues() => mISOValues;

        public override int GetApertureValue() => mApertureValue;
        public override void SetApertureValue(int id)
        {
            if (!mApertureValues.ContainsKey(id)) return;
            sdk?.SetSetting(PropID_Aperture, (uint)id);
            mApertureValue = id;
        }
        public override Dictionary<int, string> GetApertureValues() => mApertureValues;

        public override int GetExposureValue() => mExposureValue;
        /// <summary>
        /// Same rule as the other setters; the parameter is the raw camera value and must be a key
        /// of mExposureValues.
        /// </summary>
        public override void SetExposureValue(int value)
        {
            if (!mExposureValues.ContainsKey(value)) return;
            sdk?.SetSetting(PropID_Exposure, (uint)value);
            mExposureValue = value;
        }
        public override Dictionary<int, string> GetExposureValues() => mExposureValues;
    }
}
