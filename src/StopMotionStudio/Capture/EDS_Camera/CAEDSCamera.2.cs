/*
 * Runs a Canon camera through an SDK wrapper as an image capture controller. Initialisation opens
 * a session with the first camera found, sets where shots are stored, caches each setting's
 * allowed values and current value, starts live view and then notifies the listener on the main
 * dispatcher queue. A capture stops live view and triggers the shutter. SDK callbacks then drive
 * it: OnSDKObjectEvent downloads each file the camera offers, OnDataDownloaded records the path,
 * and OnJobStatusChanged completes the task CaptureImage waits on. CaptureImage then splits the
 * downloaded files into a JPEG bitmap and a raw-file path. mIsReadyToCapture is shared by init,
 * capture and the live view handler, which drops frames while it is false.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;

namespace StopMotionStudio.Capture.EDS_Camera
{
    class CAEDSCamera : CACaptureImageCaptureController
    {
        /// <summary>
        /// Created in InitSDK and set to null in StopCaptureDeviceAsync; most members use it
        /// without a null check, so they expect initialisation to have succeeded.
        /// </summary>
        private EDSDK.NET.SDKHandler sdk;
        /// <summary>
        /// Property identifiers passed to GetSetting, SetSetting and GetSettingsList for the four
        /// adjustable settings.
        /// </summary>
        private readonly uint PropID_ISO = 0x00000402;
        private readonly uint PropID_Aperture = 0x00000405;
        private readonly uint PropID_Exposure = 0x00000406;
        private readonly uint PropID_WB = 0x00000106;
        /// <summary>
        /// Current raw camera codes for each setting, read in RefreshAllSettings and updated by the
        /// setters after SetSetting returns.
        /// </summary>
        private int mWhiteBalanceValue;
        private int mISOValue;
        private int mApertureValue;
        private int mExposureValue;
        /// <summary>
        /// Maps from raw camera codes to display labels; each setter ignores any id missing from
        /// its map, so these maps define the accepted values.
        /// </summary>
        private Dictionary<int, string> mWhiteBalanceValues = new();
        private Dictionary<int, string> mISOValues = new();
        private Dictionary<int, string> mApertureValues = new();
        private Dictionary<int, string> mExposureValues = new();
        /// <summary>
        /// Paths reported by OnDataDownloaded during one capture; cleared at the start of each
        /// CaptureImage.
        /// </summary>
        private List<string> mDownloadedFiles = new();
        /// <summary>
        /// Replaced with a new instance at the start of each capture; OnJobStatusChanged sets it to
        /// true and CaptureImage waits on it.
        /// </summary>
        private TaskCompletionSource<bool> mCaptureTcs;


        public CAEDSCamera(CACaptureSource captureSource) : base(captureSource)
        {
        }

        /// <summary>
        /// Any exception from InitSDK, including the no-camera case, is logged and passed to the
        /// listener's failure callback on the main dispatcher queue instead of propagating.
        /// </summary>
        public override void InitCaptureDeviceAsync(Grid view)
        {
            base.InitCaptureDeviceAsync(view);
            try
            {
                InitSDK();
            }
            catch (Exception ex)
            {
                DLog.Debug("CAXPCCamera: Init failed: " + ex.Message);
                App.MainDispatcherQueue.TryEnqueue(new DispatcherQueueHandler(() =>
                {
                    this.mCameraControllerListener.DidFailInitWithError(ex);
                    return;
                }));
            }
        }

        /// <summary>
        /// Event handlers are attached before the session opens, and the save target is set before
        /// settings are read. The ready flag is set only after live view starts and settings are
        /// cached.
        /// </summary>
        private void InitSDK()
        {
            sdk = new EDSDK.NET.SDKHandler();

            // Refresh camera list
            var cameras = sdk.GetCameraList();
            // An empty camera list ends initialisation here; InitCaptureDeviceAsync catches the
            // exception and reports it.
            if (cameras.Count == 0)
            {
                throw new CAExpectedException("No Canon camera found.", 0);
            }

            // Wire events
            sdk.JobStatusChanged += OnJobStatusChanged;
            sdk.DataDownloadedEvent += OnDataDownloaded;
            sdk.LiveViewUpdated += OnLiveViewUpdated;
            sdk.SDKObjectEvent += OnSDKObjectEvent;
            sdk.CameraHasShutdown += OnCameraShutdown;
            // The key defaults to true when absent; true stores shots on the host only, and false
            // stores them on both the host and the camera.
            bool saveToLocation = CADataManager.BoolValueForKey("dslrSaveToLocation", true);
            // Only the first camera in the list is opened, even when several are connected.
            sdk.OpenSession(cameras.First());
            sdk.SetSetting(EDSDKLib.EDSDK.PropID_SaveTo, (uint)(saveToLocation ? EDSDKLib.EDSDK.EdsSaveTo.Host : EDSDKLib.EDSDK.EdsSaveTo.Both));
            DLog.Debug("CAXPCCamera: Camera session opened.");

            RefreshAllSettings();
            StartEVF();

            mIsReadyToCapture = true;
            imagesTakenThisSession = 0;

            // Success is reported with position 0 on the main dispatcher queue.
            App.MainDispatcherQueue.TryEnqueue(new DispatcherQueueHandler(() =>
            {
                this.mCameraControllerListener.DidInitCaptureDeviceWithPositon(0);
                return;
            }));
        }

        /// <summary>
        /// Each teardown step has its own try block, so a failure while stopping live view still
        /// lets the session close. Because sdk is set to null afterwards, a second call skips the
        /// close. The base stop always runs.
        /// </summary>
        public override async void StopCaptureDeviceAsync()
        {
            try
            {
                StopEVF();
            }
            catch (Exception ex)
            {
                DLog.Debug("CAXPCCamera: Stop error: " + ex.Message);
            }
            try
            {
                if (sdk != null)
                {
                    sdk.CloseSession();
                    sdk.Dispose();
                    sdk = null;
                }
            }
            catch (Exception ex)
            {
                DLog.Debug("CAXPCCamera: Stop error: " + ex.Message);
            }
            DLog.Debug($"CAXPCCamera: Stop Capture Device {this.GetCaptureSourceName()} Images:{this.imagesTakenThisSession}");
            base.StopCaptureDeviceAsync();
        }
        public override void PauseCaptureDevice()
        {
        }

        public override void ResumeCaptureDevice()
        {
        }


        /// <summary>
        /// Clearing mIsReadyToCapture suppresses preview frames for the whole capture. The finally
        /// block restores it on every path, success, timeout or exception. It also increments
        /// imagesTakenThisSession on every path, so failed attempts are counted too.
        /// </summary>
        public override async void CaptureImage()
        {
            mIsReadyToCapture = false;
            mDownloadedFiles.Clear();
            mCaptureTcs = new TaskCompletionSource<bool>();

            // Set save directory
            string saveDir = "";
            // If the cache folder can't be obtained, the failure is only logged and the capture
            // continues with saveDir unchanged.
            try
            {
                var folder = await CAFileManager.GetCacheFolderWithNameAsync("xpc");
                saveDir = folder.Path;
            }
            catch (Exception ex)
            {
                DLog.Debug("CAXPCCamera: Could not get cache folder: " + ex.Message);
            }

            // OnSDKObjectEvent reads ImageSaveDirectory when the camera asks for a transfer, so it
            // has to be set before TakePhoto.
            sdk.ImageSaveDirectory = saveDir;

            try
            {
                // Live view is stopped before the shutter fires and restarted once the wait ends,
                // on both the completion path and the timeout path.
                StopEVF();

                sdk.TakePhoto();

                // Wait for job completion (max 30 seconds)
                var delayTask = Task.Delay(30000);
                // WhenAny returns whichever task finishes first; the delay task is left running
                // either way.
                var completedTask = await Task.WhenAny(mCaptureTcs.Task, delayTask);

                StartEVF();

                // Check if completed or timed out
                if (completedTask != mCaptureTcs.Task || !mCaptureTcs.Task.Result)
                {
                    DLog.Debug("CAXPCCamera: Capture timed out or failed.");
                    DidCaptureImage(null, null, new Exception("Capture timed out."));
                    return;
                }

                // Pick the JPEG and the raw file from the downloaded files.
                string saveFileUrl = mDownloadedFiles
                    .FirstOrDefault(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                                      || f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase));
                // Example: downloads "A.CR2" and "A.JPG" give saveFileUrl "A.JPG", matched
                // case-insensitively, and rawPath "A.CR2". Any non-JPEG file counts as raw, and
                // the first match wins. With only a JPEG, rawPath is null and no rawFileURL entry
                // is added.
                string rawPath = mDownloadedFiles
                    .FirstOrDefault(f => !f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                                      && !f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase));

                // Load JPEG as SoftwareBitmap
                SoftwareBitmap? softwareBitmap = null;
                // With no JPEG downloaded, the bitmap stays null, yet DidCaptureImage is still
                // called with no error.
                if (saveFileUrl != null)
                {
                    softwareBitmap = await LoadJpegAsSoftwareBitmap(saveFileUrl);
                }

                Dictionary<string, object> metaData = new();
                if (rawPath != null)
                    metaData["rawFileURL"] = rawPath;

                DidCaptureImage(softwareBitmap, metaData, null);
            }
            catch (Exception ex)
            {
                DLog.Debug("CAXPCCamera: Capture error: " + ex.Message);
                DidCaptureImage(null, null, ex);
            }
            finally
            {
                mIsReadyToCapture = true;
                imagesTakenThisSession++;
            }
        }

        /// <summary>
        /// Returns null after logging on any failure, so CaptureImage receives a null bitmap rather
        /// than an exception.
        /// </summary>
        private async Task<SoftwareBitmap?> LoadJpegAsSoftwareBitmap(string path)
        {
            try
            {
                var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
                using (var stream = await file.OpenAsync(Windows.Storage.FileAccessMode.Read))
                {
                    var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(stream);
                    return await decoder.GetSoftwareBitmapAsync();
                }
            }
            catch (Exception ex)
            {
                DLog.Debug("CAXPCCamera: Failed to load image: " + ex.Message);
                return null;
            }
        }

        // EVF

        private void StartEVF()
        {
            // Starts live view only when it is off, so calling this while it is running does not
            // restart it.
            if (!sdk.IsLiveViewOn)
            {
                sdk.StartLiveView();
            }
        }
        private void StopEVF()
        {
            // Tolerates a null sdk, so StopCaptureDeviceAsync can call it after teardown or after
            // a failed init.
            if (sdk != null && sdk.IsLiveViewOn)
            {
                sdk.StopLiveView(true);
            }
        }

        // Settings

        private void RefreshAllSettings()
        {
            // Update cache
            mISOValues = GetISOValuesInternal();
            // The option maps are filled before the current values are read, and each current
            // value is cast from the SDK's unsigned value to int.
            mApertureValues = GetApertureValuesInternal();
            mExposureValues = GetExposureValuesInternal();
            mWhiteBalanceValues = GetWhiteBalanceValuesInternal();

            // Get current values
            mISOValue = (int)sdk.GetSetting(PropID_ISO);
            mApertureValue = (int)sdk.GetSetting(PropID_Aperture);
            mExposureValue = (int)sdk.GetSetting(PropID_Exposure);
            mWhiteBalanceValue = (int)sdk.GetSetting(PropID_WB);
        }

        private Dictionary<int, string> GetISOValuesInternal()
        {
            var dict = new Dictionary<int, string>();
            foreach (int ids in sdk.GetSettingsList(PropID_ISO))
            {
                // Example: a label "ISO 100" becomes "100", and the raw code stays the key; a
                // repeated code overwrites the earlier entry.
                String name = EDSDK.NET.CameraValues.ISO((uint)ids)
                                            .Replace("ISO", "")
                                            .Replace("iso", "")
                                            .Replace("Iso", "")
                                            .Replace(" ", "");
                dict[ids] = name;
            }
            mISOValues = dict;
            return dict;
        }

        private Dictionary<int, string> GetApertureValuesInternal()
        {
            var dict = new Dictionary<int, string>();
            foreach (int ids in sdk.GetSettingsList(PropID_Aperture))
            {
                dict[ids] = EDSDK.NET.CameraValues.AV((uint)ids);
            }
            mApertureValues = dict;
            return dict;
        }

        private Dictionary<int, string> GetExposureValuesInternal()
        {
            var dict = new Dictionary<int, string>();
            foreach (int ids in sdk.GetSettingsList(PropID_Exposure))
            {
                dict[ids] = EDSDK.NET.CameraValues.TV((uint)ids);
            }
            mExposureValues = dict;
            return dict;
        }

        private Dictionary<int, string> GetWhiteBalanceValuesInternal()
        {
            var dict = new Dictionary<int, string>();
            var desc = new EDSDKLib.EDSDK.EdsPropertyDesc();
            // White balance options come from the property description rather than
            // GetSettingsList; only the first NumElements entries of PropDesc are taken.
            EDSDKLib.EDSDK.EdsGetPropertyDesc(sdk.MainCamera.Ref, PropID_WB, ref desc);
            foreach (int ids in desc.PropDesc.Take(desc.NumElements))
            {
                dict[ids] = GetWBNameForValue(ids);
            }

            mWhiteBalanceValues = dict;
            return dict;
        }

        private string GetWBNameForValue(int value)
        {
            // Codes absent from this table, for example 7, are labelled "Unknown".
            var wbNames = new Dictionary<int, string>
            {
                { 0, "Auto" },
                { 1, "Daylight" },
                { 2, "Cloudy" },
                { 3, "Tungsten" },
                { 4, "Fluorescent" },
                { 5, "Flash" },
                { 6, "Manual 1" },
                { 8, "Shade" },
                { 9, "Color temperature" },
                { 10, "PC-1" },
                { 11, "PC-2" },
                { 12, "PC-3" },
                { 15, "Manual 2" },
                { 16, "Manual 3" },
                { 18, "Manual 4" },
                { 19, "Manual" },
                { 20, "PC-4" },
                { 21, "PC-5" },
            };
            if (!wbNames.TryGetValue(value, out var name))
                return "Unknown";
            return name;
        }

        /// <summary>
        /// Only transfer requests are handled, by downloading the item into the current
        /// ImageSaveDirectory; OK is returned for every event, handled or not.
        /// </summary>
        private uint OnSDKObjectEvent(uint inEvent, IntPtr inRef, IntPtr inContext)
        {
            if (inEvent == EDSDKLib.EDSDK.ObjectEvent_DirItemRequestTransfer)
            {
                sdk.DownloadImage(inRef, sdk.ImageSaveDirectory);
            }
            return EDSDKLib.EDSDK.EDS_ERR_OK;
        }

        // ─── Events ───────────────────────────────────────────────────────────────

        private void OnJobStatusChanged(uint status)
        {
            // status == 0 means job complete
            if (status == 0)
            {
                // The null-conditional covers events arriving before the first capture, and
                // TrySetResult lets repeated completion statuses pass without throwing.
                mCaptureTcs?.TrySetResult(true);
            }
        }

        private void OnDataDownloaded(string filepath)
        {
            DLog.Debug("CAXPCCamera: Downloaded: " + filepath);
            // Paths collect here until CaptureImage reads them after the job-complete signal or
            // the timeout.
            mDownloadedFiles.Add(filepath);
        }

        private void OnLiveViewUpdated(Stream streamImage)
        {
            // Frames arriving during initialisation or a capture are dropped.
            if (!mIsReadyToCapture)
            {
                return;
            }
            try
            {
                // Rewinding makes the copy below start from the beginning of the frame.
                if (streamImage.CanSeek)
                    streamImage.Position = 0;

                // Convert JPEG stream to SoftwareBitmap for display
                var bitmap = Task.Run(async () =>
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        await streamImage.CopyToAsync(memoryStream);
                        memoryStream.Position = 0;

                        // Convert memory stream to IRandomAccessStream
                        using (var randomAccessStream = memoryStream.AsRandomAccessStream())
                        {
                            var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(randomAccessStream);
                            return await decoder.GetSoftwareBitmapAsync();
                        }
                    }
                }).GetAwaiter().GetResult();

                if (bitmap != null)
                {
                    UpdatePreview(bitmap);
                }
            }
            catch (Exception ex)
            {
                DLog.Debug("CAXPCCamera: Preview error: " + ex.Message);
            }
        }

        /// <summary>
        /// A disconnection is reported through the listener's init-failure callback on the main
        /// queue; the session is not closed here.
        /// </summary>
        private void OnCameraShutdown(object sender, EventArgs e)
        {
            DLog.Debug("CAXPCCamera: Camera disconnected.");
            App.MainDispatcherQueue.TryEnqueue(new DispatcherQueueHandler(() =>
            {
                this.mCameraControllerListener.DidFailInitWithError(new CAExpectedException("Camera disconnected.", 0));
                return;
            }));
        }

        public override int GetWhiteBalanceValue()
        {
            return mWhiteBalanceValue;
        }

        /// <summary>
        /// An unknown id returns silently. The id is sent to the camera as an unsigned code, and
        /// the cached value changes only if SetSetting does not throw.
        /// </summary>
        public override void SetWhiteBalanceValue(int id)
        {
            if (!mWhiteBalanceValues.ContainsKey(id))
            {
                return;
            }
            uint wbValue = (uint)id;
            sdk.SetSetting(PropID_WB, wbValue);
            mWhiteBalanceValue = id;
        }

        /// <summary>
        /// Returns the cached map itself; RefreshAllSettings replaces the maps rather than changing
        /// them.
        /// </summary>
        public override Dictionary<int, string> GetWhiteBalanceValues()
        {
            return mWhiteBalanceValues;
        }

        public override int GetISOValue()
        {
            return mISOValue;
        }

        /// <summary>
        /// Same pattern as the white balance setter: ids not in mISOValues are ignored, and the
        /// cache is updated only after the camera call.
        /// </summary>
        public override void SetISOValue(int id)
        {
            if (!mISOValues.ContainsKey(id))
            {
                return;
            }
            uint isoValue = (uint)id;
            sdk.SetSetting(PropID_ISO, isoValue);
            mISOValue = id;
        }

        public override Dictionary<int, string> GetISOValues()
        {
            return mISOValues;
        }

        public override int GetApertureValue()
        {
            return mApertureValue;
        }

        /// <summary>
        /// Ids not in mApertureValues are ignored; a throw from SetSetting leaves mApertureValue
        /// unchanged.
        /// </summary>
        public override void SetApertureValue(int id)
        {
            if (!mApertureValues.ContainsKey(id))
            {
                return;
            }
            uint apertureValue = (uint)id;
            sdk.SetSetting(PropID_Aperture, apertureValue);
            mApertureValue = id;
        }

        public override Dictionary<int, string> GetApertureValues()
        {
            return mApertureValues;
        }

        public override int GetExposureValue()
        {
            return mExposureValue;
        }

        /// <summary>
        /// Ids not in mExposureValues are ignored; a throw from SetSetting leaves mExposureValue
        /// unchanged.
        /// </summary>
        public override void SetExposureValue(int value)
        {
            if (!mExposureValues.ContainsKey(value))
            {
                return;
            }
            uint exposureValue = (uint)value;
            sdk.SetSetting(PropID_Exposure, exposureValue);
            mExposureValue = value;
        }

        public override Dictionary<int, string> GetExposureValues()
        {
            return mExposureValues;
        }
    }
}
