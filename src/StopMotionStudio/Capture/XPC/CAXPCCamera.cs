/*
 * Drives a tethered camera through a separate broker process that is started on demand and reached
 * with one JSON command per named-pipe connection. Initialisation creates a command processor,
 * makes sure the broker runs, sends InitCaptureDevice, then fetches all property descriptions.
 * Only after that succeeds does it start the live preview, mark itself ready and start a
 * one-second poll that refreshes the ISO, aperture, exposure and white balance lists and current
 * values. Setters only send commands; cached values change when a reply or the next poll arrives.
 * Listener calls are queued on the main dispatcher queue.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Dispatching;
using Newtonsoft.Json;
using Stop_Motion_Studio;
using StopMotionStudio.Capture.XPC;
using StopMotionStudio.Capture.XPC.Commands;
using StopMotionStudio.Util;
using Windows.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Timers;
using System.Diagnostics.Metrics;
using Windows.Graphics.Imaging;

namespace StopMotionStudio.Capture.XPC
{
    /// <summary>
    /// Holds a broker reply as the key/value map parsed from its JSON line; the handlers look in it
    /// for keys such as Error, IsoValues or ISO.
    /// </summary>
    class CAXPCCameraResult
    {
        public Dictionary<string, object> data = new Dictionary<string, object>();
        public CAXPCCameraResult(Dictionary<string,object> data)
        {
            this.data = data;
        }
    }

    class CAXPCCamera : CACaptureImageCaptureController
    {
        /// <summary>
        /// Process name checked before launching; with ".exe" appended it is also the file started
        /// from the install folder.
        /// </summary>
        static string brokerName = "CanonEOSBridge4";

        private System.Timers.Timer mCameraPollTimer;
        /// <summary>
        /// Created in InitCaptureDeviceAsync and set to null on stop, so every Post needs
        /// InitCaptureDeviceAsync to have run first.
        /// </summary>
        private CACameraCommandProcessor? mProcessor;

        /// <summary>
        /// Current setting IDs as last reported by the broker; they are keys into the matching maps
        /// below and stay 0 until the first reply.
        /// </summary>
        private int mWhiteBalanceValue = 0;
        private int mISOValue = 0;
        private int mApertureValue = 0;
        private int mExposureValue = 0;

        private StorageFolder? imageCacheFolder;

        /// <summary>
        /// ID-to-label maps that UpdateSettings replaces wholesale rather than editing in place, so
        /// a caller holding an earlier map sees it unchanged.
        /// </summary>
        Dictionary<int, String> mWhiteBalanceValues = new Dictionary<int, string>();
        Dictionary<int, String> mISOValues = new Dictionary<int, string>();
        Dictionary<int, String> mApertureValues = new Dictionary<int, string>();
        Dictionary<int, String> mExposureValues = new Dictionary<int, string>();


        public CAXPCCamera(CACaptureSource captureSource) : base(captureSource)
        {

        }

        /// <summary>
        /// async void, so InitCaptureDeviceAsync returns before the broker is found or launched and
        /// before imageCacheFolder is set; CaptureImage relies on that folder being assigned by
        /// then.
        /// </summary>
        private async void InitAppServiceConnection()
        {
            imageCacheFolder = await CAFileManager.GetCacheFolderWithNameAsync("xpc");

            // Check if the process is running
            if (Process.GetProcessesByName(CAXPCCamera.brokerName).Length > 0)
            {
                // Process with the name is already running
                this.AppServiceConnected();
                // An already running broker is reused and no second copy is launched.
                return;
            }

            // Get the path to the EXE file of the process
            string exeFilePath = CAXPCCamera.brokerName + ".exe";

            string launchPath = "";
            try
            {
                // Package.Current throws InvalidOperationException when the app runs unpackaged,
                // so the catch falls back to the executable's base directory.
                launchPath = Path.Combine(Windows.ApplicationModel.Package.Current.InstalledLocation.Path, exeFilePath); ;
            }
            catch (InvalidOperationException)
            {
                launchPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeFilePath);
            }

            // If the executable is missing nothing is launched, but the flow still continues; the
            // init command's pipe connect then times out after 2 seconds and the listener gets a
            // failure.
            if (File.Exists(launchPath))
            {
                var startInfo = new ProcessStartInfo(launchPath)
                {
                    UseShellExecute = true,
                    WorkingDirectory = Path.GetDirectoryName(launchPath)
                };

                // The launch is not awaited; the init command's pipe connect waits up to 2 seconds
                // for the broker to open its pipe.
                Process.Start(startInfo);
            }

            this.AppServiceConnected();
        }

        private void AppServiceConnected()
        {
            // Connected
            bool shouldSaveToLocation = CADataManager.BoolValueForKey("dslrSaveToLocation", true);
            // The value is 0 when dslrSaveToLocation is true, which is the default, and 1 when
            // false; a stored false sends {"command":"InitCaptureDevice","value":1}.
            CAXPCCameraCommand command = new CAXPCCameraCommand("InitCaptureDevice", shouldSaveToLocation ? 0 : 1, new Action<CAXPCCameraResult>((CAXPCCameraResult response) =>
            {
                // A null reply means the pipe connect, read or parse failed; the listener call is
                // queued on the main dispatcher queue and skipped if that queue is null.
                if (response == null)
                {
                    // Could not connect to broker.
                    App.MainDispatcherQueue?.TryEnqueue(() =>
                    {
                        mCameraControllerListener.DidFailInitWithError(new Exception("Could not connect to broker."));
                    });
                    return;
                }

                // A broker-side error is logged and passed to the listener as the failure message,
                // and the properties are not fetched.
                if (response.data.ContainsKey("Error"))
                {
                    DLog.Debug((string)response.data["Error"]);
                    String message = $"{response.data["Error"]}";

                    App.MainDispatcherQueue?.TryEnqueue(() =>
                    {
                        mCameraControllerListener.DidFailInitWithError(new Exception(message));
                    });

                    return;
                }

                // Only an error-free init reply leads on to fetching properties, so the preview,
                // the ready flag and the poll timer all depend on this step.
                this.GetPropertieValues();

                DLog.Debug($"CaptureView: Start Capture Device {GetCaptureSourceName()}");
                // Reset here, so the count logged on stop covers images since the last successful
                // init.
                imagesTakenThisSession = 0;
            }));

            mProcessor.Post(command);
        }

        public void StartTimer()
        {
            // Elapsed fires every 1000 ms on a thread-pool thread; each tick posts a new
            // GetAllPropertyDescriptions command, whether or not the previous one has been
            // answered.
            this.mCameraPollTimer = new System.Timers.Timer(1000);
            this.mCameraPollTimer.Elapsed += new ElapsedEventHandler((object s, ElapsedEventArgs e) =>
            {
                CAXPCCameraCommand command = new CAXPCCameraCommand("GetAllPropertyDescriptions", 0, new Action<CAXPCCameraResult>(async (CAXPCCameraResult response) =>
                {
                    // A reply with an Error key still reaches UpdateSettings, which changes only
                    // the keys the reply contains.
                    if (response != null) UpdateSettings(response);
                }));
                mProcessor.Post(command);
            });
            this.mCameraPollTimer.AutoReset = true;
            this.mCameraPollTimer.Enabled = true;
        }

        public void StopTimer()
        {
            // The null-conditional calls let this run before any timer exists, as when stop is
            // called before the properties were ever fetched.
            this.mCameraPollTimer?.Stop();
            this.mCameraPollTimer?.Dispose();
        }

        public override void InitCaptureDeviceAsync(Microsoft.UI.Xaml.Controls.Grid? view)
        {
            base.InitCaptureDeviceAsync(view);

            // The processor is created and started before InitAppServiceConnection because the
            // init command is posted to it.
            mProcessor = new CACameraCommandProcessor();
            mProcessor.CommandCooldownMs = 200;
            mProcessor.Start();

            InitAppServiceConnection();
        }

        private void GetPropertieValues()
        {
            CAXPCCameraCommand command = new CAXPCCameraCommand("GetAllPropertyDescriptions", 0, new Action<CAXPCCameraResult>(async (CAXPCCameraResult response) =>
            {
                if (response == null)
                {
                    // Could not connect to broker.
                    App.MainDispatcherQueue?.TryEnqueue(() =>
                    {
                        mCameraControllerListener.DidFailInitWithError(new Exception("Could not connect to broker."));
                    });
                    return;
                }

                // Unlike the init step, an error here goes to CAUtil.ShowErrorMessage, not to
                // DidFailInitWithError.
                if (response.data.ContainsKey("Error"))
                {
                    DLog.Debug((string)response.data["Error"]);
                    CAUtil.ShowErrorMessage(new Exception((string)response.data["Error"]), "CAXPCCamera", 112);

                    return;
                }

                // Lists and values are filled before the listener is told of success, so they are
                // in place when it is called; the poll timer starts last.
                this.UpdateSettings(response);
                this.StartEVF();

                mIsReadyToCapture = true;

                App.MainDispatcherQueue?.TryEnqueue(() =>
                {
                    mCameraControllerListener.DidInitCaptureDeviceWithPositon(0);
                });

                this.StartTimer();
            }));
            mProcessor.Post(command);
        }

        /// <summary>
        /// Each key is optional, and only keys present replace cached state. Lists arrive as JSON
        /// strings, e.g. {"1":"Auto","2":"Daylight"} becomes a map with int keys 1 and 2.
        /// </summary>
        private void UpdateSettings(CAXPCCameraResult response)
        {
            if (response.data.ContainsKey("IsoValues"))
            {
                string isoValues = response.data["IsoValues"] as string;
                mISOValues = JsonConvert.DeserializeObject<Dictionary<int, String>>(isoValues);
            }

            if (response.data.ContainsKey("ApertureValues"))
            {
                string apertureValues = response.data["ApertureValues"] as string;
                mApertureValues = JsonConvert.DeserializeObject<Dictionary<int, String>>(apertureValues);
            }

            if (response.data.ContainsKey("ExposureValues"))
            {
                string exposureValues = response.data["ExposureValues"] as string;
                mExposureValues = JsonConvert.DeserializeObject<Dictionary<int, String>>(exposureValues);
            }

            if (response.data.ContainsKey("WhiteBalanceValues"))
            {
                string whiteBalanceValues = response.data["WhiteBalanceValues"] as string;
                mWhiteBalanceValues = JsonConvert.DeserializeObject<Dictionary<int, String>>(whiteBalanceValues);
            }

            // update prop values
            if (response.data.ContainsKey("WhiteBalance"))
            {
                // Convert.ToInt32 is needed because Newtonsoft returns JSON integers in a
                // Dictionary<string, object> as boxed long, and a direct (int) cast would throw.
                mWhiteBalanceValue = Convert.ToInt32(response.data["WhiteBalance"]);
            }

            if (response.data.ContainsKey("Exposure"))
            {
                mExposureValue = Convert.ToInt32(response.data["Exposure"]);
            }

            if (response.data.ContainsKey("ISO"))
            {
                mISOValue = Convert.ToInt32(response.data["ISO"]);
            }

            if (response.data.ContainsKey("Aperture"))
            {
                mApertureValue = Convert.ToInt32(response.data["Aperture"]);
            }
        }

        /// <summary>
        /// Used by the setters and for EVF control: property becomes the command name and value the
        /// chosen ID. Failures are only logged, so a rejected setting leaves the cached value
        /// unchanged.
        /// </summary>
        private void SendCommand(string property, int value)
        {
            CAXPCCameraCommand command = new CAXPCCameraCommand(property, value, new Action<CAXPCCameraResult>((CAXPCCameraResult response) =>
            {
                if (response == null)
                {
                    // Could not connect to broker.
                    return;
                }

                if (response.data.ContainsKey("Error"))
                {
                    DLog.Debug((string)response.data["Error"]);
                    return;
                }

                this.UpdateSettings(response);
            }));

            mProcessor.Post(command);
        }

        /// <summary>
        /// Stops polling first so no new property commands are queued. StopCamera is posted to the
        /// processor and also executed directly and awaited before the processor is stopped.
        /// </summary>
        public async override void StopCaptureDeviceAsync()
        {
            this.StopTimer();

            this.SendCommand("StopCamera", 0);

            CAXPCCameraCommand command = new CAXPCCameraCommand("StopCamera", 0, null);
            await command.ExecuteAsync();


            if (mProcessor != null)
            {
                mProcessor.Stop();
            }

            // Cleared, so any further command needs a fresh InitCaptureDeviceAsync.
            mProcessor = null;

            DLog.Debug($"CaptureView: Stop Capture Device {GetCaptureSourceName()} Images:{imagesTakenThisSession}");

            base.StopCaptureDeviceAsync();
        }

        /// <summary>
        /// Pause and resume do nothing here; the broker link, polling and preview keep running.
        /// </summary>
        public override void PauseCaptureDevice()
        {

        }

        public override void ResumeCaptureDevice()
        {
        }

        public override void CaptureImage()
        {
            // Clearing the flag also stops preview frames from being shown, see StartEVF, until
            // the picture callback sets it again.
            mIsReadyToCapture = false;

            CAXPCCameraGetPictureCommand command = new CAXPCCameraGetPictureCommand(imageCacheFolder!, this.RequestedImageSizeToCapture, new Action<SoftwareBitmap?, string?, Exception?>((SoftwareBitmap? image, string? rawfile, Exception? error) =>
             {
                Dictionary<string, object> metadata = new Dictionary<string, object>();

                 // A non-image file returned by the broker is passed on as rawFileURL metadata.
                 if(rawfile != null)
                 {
                    metadata["rawFileURL"] = rawfile;
                 }

                // On failure image is null and error carries the reason; the ready flag and the
                // image counter are updated either way.
                DidCaptureImage(image!, metadata, error);

                mIsReadyToCapture = true;

                imagesTakenThisSession++;
             }));
            mProcessor.Post(command);
        }

        private void StartEVF()
        {
            this.SendCommand("StartEVF", 0);

            // A local captured by the preview callback, so it keeps its count across frames; it
            // counts null frames and, past 50, logs on each further one.
            int mHeartBeatCounter = 0;
            CAXPCCameraCommand getPreview = new CAXPCCameraGetPreviewCommand(new Action<SoftwareBitmap>((SoftwareBitmap image) =>
            {
                if (image == null)
                {
                    mHeartBeatCounter++;
                    if (mHeartBeatCounter > 50)
                    {
                        DLog.Debug("No connection.");
                    }
                } else if (this.mIsReadyToCapture)
                {
                    UpdatePreview(image);
                }
            }));

            // The preview command becomes the processor's IdleCommand instead of being posted
            // once; StopEVF clears it.
            mProcessor.IdleCommand = getPreview;
        }

        private void StopEVF()
        {
            this.SendCommand("StopEVF", 0);

            mProcessor.IdleCommand = null;
        }

        #region White Balance
        public override int GetWhiteBalanceValue()
        {
            return this.mWhiteBalanceValue;
        }

        /// <summary>
        /// mWhiteBalanceValue changes only when the reply or the next poll reports it, so an
        /// immediate GetWhiteBalanceValue still returns the old ID; the other setters behave the
        /// same.
        /// </summary>
        public override void SetWhiteBalanceValue(int id)
        {
            this.SendCommand("WhiteBalance", id);
        }

        public override Dictionary<int, string> GetWhiteBalanceValues()
        {
            return this.mWhiteBalanceValues;
        }
        #endregion

        #region iso
        public override int GetISOValue()
        {
            return this.mISOValue;
        }

        public override void SetISOValue(int id)
        {
            this.SendCommand("ISO", id);
        }

        public override Dictionary<int, string> GetISOValues()
        {
            return this.mISOValues;
        }
        #endregion

        #region aperture
        public override Dictionary<int, string> GetApertureValues()
        {
            return this.mApertureValues;
        }

        public override int GetApertureValue()
        {
            return this.mApertureValue;
        }

        public override void SetApertureValue(int id)
        {
            this.SendCommand("Aperture", id);
        }
        #endregion

        #region exposure
        public override int GetExposureValue()
        {
            return this.mExposureValue;
        }

        public override void SetExposureValue(int value)
        {
            this.SendCommand("Exposure", value);
        }

        public override Dictionary<int, string> GetExposureValues()
        {
            return this.mExposureValues;
        }
        #endregion
    }
}
