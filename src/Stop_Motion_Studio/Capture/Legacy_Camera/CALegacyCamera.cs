/*
 * Runs a USB camera through a command processor for the capture controller. InitCaptureDeviceAsync
 * starts a device watcher and posts an open command. That command's callback keeps the camera,
 * posts a first property read, installs the live preview as the processor's idle command and
 * starts a 500 ms poll that reads the properties again. The four property fields hold the latest
 * snapshot; getters map raw device ranges onto fixed UI scales (exposure 0 to 15, zoom 1 to 10,
 * focus 1 to 20), and setters map back and post set commands. CaptureImage pauses the preview
 * around a take-picture command, and StopCaptureDeviceAsync tears everything down.
 */
using calvirix.stopmotionstudio.log;
using Microsoft.UI.Dispatching;
using StopMotionStudio.Capture;
using System;
using System.Collections.Generic;
using GitHub.secile.Video;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using Windows.Graphics.DirectX;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Capture.Legacy_Camera;
using Windows.Media.Capture.Core;
using System.Threading;
using Windows.Media.Effects;
using System.Text.RegularExpressions;
using Stop_Motion_Studio.Capture;
using Stop_Motion_Studio.Capture.Legacy_Camera.Commands;
using Windows.Devices.Enumeration;
using Windows.Media.Devices;
using System.Timers;

namespace Stop_Motion_Studio.Capture.Legacy_Camera
{
    internal class CALegacyCamera : StopMotionStudio.Capture.CACaptureImageCaptureController
    {
        /// <summary>
        /// Latest snapshots from a get-properties command, replaced whole on the first read and on
        /// every poll tick. A field is null when the device lacks that property, so every reader
        /// checks both null and Available.
        /// </summary>
        private CALegacyCameraProperty mExposureProperty;
        private CALegacyCameraProperty mFocusProperty;
        private CALegacyCameraProperty mZoomProperty;
        private CALegacyCameraProperty mWhiteBalanceProperty;
        /// <summary>
        /// Created anew by each StartTimer call; StopTimer stops and disposes it but keeps the
        /// reference.
        /// </summary>
        private System.Timers.Timer mCameraPollTimer;
        /// <summary>
        /// Every camera command goes through Post. While the preview runs, IdleCommand holds the
        /// preview command. The field is null after StopCaptureDeviceAsync.
        /// </summary>
        private CACameraCommandProcessor mProcessor;
        private UsbCamera mCamera;
        private DeviceWatcher watcher;

        public CALegacyCamera(CACaptureSource captureSource)
            : base(captureSource)
        {
        }

        /// <summary>
        /// The base initialisation runs first. Everything after the open command happens in
        /// callbacks, so this method returns before the camera is open. Results reach the listener
        /// through App.MainDispatcherQueue rather than inline.
        /// </summary>
        public override async void InitCaptureDeviceAsync(Grid view)
        {
            base.InitCaptureDeviceAsync(view);

            watcher = DeviceInformation.CreateWatcher(DeviceClass.VideoCapture);
            watcher.Removed += Watcher_Removed;
            watcher.Start();

            mProcessor = new CACameraCommandProcessor();

            mProcessor.Start();


            // On failure the listener gets DidFailInitWithError and nothing else starts: there is
            // no property read, no preview and no poll timer.
            var openCommand = new CALegacyCameraOpenConnectionCommand(mCaptureSource, (camera, error) =>
            {
                if (error != null)
                {
                    App.MainDispatcherQueue.TryEnqueue(() =>
                    {
                        mCameraControllerListener.DidFailInitWithError(error);
                    });

                    return;
                }

                mCamera = camera;

                // Only this first read sets mIsReadyToCapture and reports
                // DidInitCaptureDeviceWithPositon(0). Both happen after the four fields are
                // stored, so a listener that queries the getters sees the snapshot.
                var getPropertiesCommand = new CALegacyCameraGetPropertiesCommand(mCamera, (exposure, focus, zoom, wb) =>
                {
                    mExposureProperty = exposure;
                    mFocusProperty = focus;
                    mZoomProperty = zoom;
                    mWhiteBalanceProperty = wb;
                    mIsReadyToCapture = true;

                    App.MainDispatcherQueue.TryEnqueue(() =>
                    {
                        mCameraControllerListener.DidInitCaptureDeviceWithPositon(0);
                    });
                });

                mProcessor.Post(getPropertiesCommand);

                // Preview and polling start as soon as the property read is posted, without
                // waiting for it. On a first start the property fields stay null until that read
                // runs, and the getters fall back to the base class.
                StartEVF();
                StartTimer();
            });

            mProcessor.Post(openCommand);
        }


        /// <summary>
        /// The ids are compared case-sensitively. A removal of any other video device is ignored,
        /// and a match shuts down the whole capture through StopCaptureDeviceAsync.
        /// </summary>
        private void Watcher_Removed(DeviceWatcher sender, DeviceInformationUpdate device)
        {
            if (string.Compare(device.Id, mCaptureSource.GetID()) != 0)
            {
                // Not our removal.
                return;
            }

            DLog.Debug("Camera removed");
            StopCaptureDeviceAsync();
        }

        private void StopWatcher()
        {
            if (watcher != null)
            {
                watcher.Removed -= Watcher_Removed;

                // DeviceWatcher.Stop is only valid in the Started or EnumerationCompleted state,
                // so in any other state the watcher is simply dropped. The handler is detached
                // first in every case.
                var serviceStatus = watcher.Status;

                if (serviceStatus == DeviceWatcherStatus.Started ||
                    serviceStatus == DeviceWatcherStatus.EnumerationCompleted)
                {
                    watcher.Stop();
                }

                watcher = null;
            }
        }

        public void StartTimer()
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, and with AutoReset true
            // it repeats every 500 ms until stopped. Each tick posts one property read that
            // refreshes the four fields without touching mIsReadyToCapture or the listener.
            mCameraPollTimer = new System.Timers.Timer(500); // poll every 500ms
            mCameraPollTimer.Elapsed += (s, e) =>
            {
                var getPropertiesCommand = new CALegacyCameraGetPropertiesCommand(mCamera, (exposure, focus, zoom, wb) =>
                {
                    mExposureProperty = exposure;
                    mFocusProperty = focus;
                    mZoomProperty = zoom;
                    mWhiteBalanceProperty = wb;
                });

                mProcessor.Post(getPropertiesCommand);
            };
            mCameraPollTimer.AutoReset = true;
            mCameraPollTimer.Enabled = true;
        }

        public void StopTimer()
        {
            mCameraPollTimer?.Stop();
            mCameraPollTimer?.Dispose();
        }

        /// <summary>
        /// Clearing the ready flag and removing the idle preview first means no preview command
        /// stays installed while the picture is taken. The callback passes the image to
        /// DidCaptureImage with null for both other arguments, then restores the flag and the
        /// preview.
        /// </summary>
        public override void CaptureImage()
        {
            mIsReadyToCapture = false;

            StopEVF();

            CACameraCommand command = new CALegacyCameraTakePictureCommand(mCamera, (image) =>
            {
                DidCaptureImage(image, null, null);

                mIsReadyToCapture = true;

                StartEVF();
            });

            mProcessor.Post(command);
        }

        public async override void StopCaptureDeviceAsync()
        {
            // The watcher and the timer are stopped first, so no new removal event or poll tick
            // starts while the processor is being stopped and cleared.
            StopWatcher();
            StopTimer();

            if (mProcessor != null)
            {
                mProcessor.Stop();
            }

            mProcessor = null;

            if (mCamera != null)
            {
                mCamera.Stop();
                mCamera.Release();
            }

            base.StopCaptureDeviceAsync();
        }

        private void StartEVF()
        {
            // The counter is a local captured by the callback, so each StartEVF call starts a
            // fresh count. A null frame adds one and skips the preview update. After 50 in a row,
            // the 51st and every later null frame logs "No connection.", and any real frame resets
            // the count to 0.
            int mHeartBeatCounter = 0;

            CALegacyCameraGetPreviewCommand getPreviewCommand = new CALegacyCameraGetPreviewCommand(mCamera, (image) =>
            {
                if (image == null)
                {
                    if (++mHeartBeatCounter > 50)
                    {
                        DLog.Debug("No connection.");
                    }

                    return;

                }
                else
                {
                    mHeartBeatCounter = 0;
                }

                UpdatePreview(image);
            });

            // Copied to a local and null-checked, so a call made after shutdown installs no
            // preview.
            var processor = mProcessor;
            if (processor != null)
                processor.IdleCommand = getPreviewCommand;
        }

        private void StopEVF()
        {
            mProcessor.IdleCommand = null;
        }

        /// <summary>
        /// Only posts the request; the set command snaps the value to the step and clamps it to the
        /// device range when it runs.
        /// </summary>
        private void SetCameraPropValue(CALegacyCameraPropertyType property, CALegacyCameraControlFlags flags, int value)
        {
            CALegacyCameraSetPropertyCommand command = new CALegacyCameraSetPropertyCommand(mCamera, property, flags, value);

            mProcessor.Post(command);
        }



        /// <summary>
        /// With exposure available, the UI scale is 0 to 15 whatever the device's raw range is.
        /// </summary>
        public override int GetMinExposureCompensation()
        {
            if (mExposureProperty != null && mExposureProperty.Available)
            {
                return 0;
            }
            else
            {
                return base.GetMinExposureCompensation();
            }
        }

        public override int GetMaxExposureCompensation()
        {
            if (mExposureProperty != null && mExposureProperty.Available)
            {
                return 15;
            }
            else
            {
                return base.GetMaxExposureCompensation();
            }
        }

        public override float GetCurrentExposureCompensation()
        {
            if (mExposureProperty != null && mExposureProperty.Available)
            {
                int current = mExposureProperty.CurrentValue;

                // Linear map from [Min, Max] to [0, 15]. With Min -13 and Max -1, a current value
                // of -7 gives (-7 + 13) * 15 / 12 = 7.5.
                float value = (float)MapRange(current, mExposureProperty.Min, mExposureProperty.Max, 0, 15);

                return value;
            }
            else
            {
                return base.GetCurrentExposureCompensation();
            }
        }

        public override void SetExposureCompensation(float uiValue)
        {
            if (mExposureProperty != null && mExposureProperty.Available)
            {

                // Inverse of the getter, rounded to the nearest integer: 7.5 with Min -13 and Max
                // -1 gives -13 + 7.5 * 12 / 15 = -7. The value is sent with the Manual flag.
                int v = (int)Math.Round(mExposureProperty.Min + uiValue * (mExposureProperty.Max - mExposureProperty.Min) / 15d);

                SetCameraPropValue(CALegacyCameraPropertyType.Exposure, CALegacyCameraControlFlags.Manual, v);
            }
        }


        public override float GetMinZoomFactor()
        {
            return 1f;
        }

        /// <summary>
        /// The UI zoom scale is 1 to 10 when the device reports a real range. When Max is not above
        /// Min, the result is 1, so the maximum equals the minimum.
        /// </summary>
        public override float GetMaxZoomFactor()
        {
            if (mZoomProperty != null && mZoomProperty.Available)
            {
                // Check if zoom is actually supported
                if (mZoomProperty.Max <= mZoomProperty.Min)
                {
                    return 1f;
                }

                return 10f;
            }
            else
            {
                return base.GetMaxZoomFactor();
            }
        }

        /// <summary>
        /// Linear interpolation with no clamping, so values outside [oldMin, oldMax] land outside
        /// [newMin, newMax]. Mapping 5 from [0, 10] to [1, 10] gives 1 + 5 * 9 / 10 = 5.5.
        /// </summary>
        public double MapRange(double value, double oldMin, double oldMax, double newMin, double newMax)
        {
            // Avoid divide by zero
            if (oldMax - oldMin == 0) return newMin;

            return newMin + ((value - oldMin) * (newMax - newMin)) / (oldMax - oldMin);
        }

        public override float GetCurrentZoomFactor()
        {
            if (mZoomProperty != null && mZoomProperty.Available)
            {
                int current = mZoomProperty.CurrentValue;

                int max = mZoomProperty.Max;
                int min = mZoomProperty.Min;

                // With Min 100, Max 500 and a current value of 300, this gives 1 + 200 * 9 / 400 =
                // 5.5.
                double value = MapRange(current, min, max, 1, 10);

                return (float)value;
            }
            else
            {
                return base.GetCurrentZoomFactor();
            }
        }

        public override void SetZoomFactor(float value)
        {
            if (mZoomProperty == null || !mZoomProperty.Available)
            {
                return;
            }

            var property = mZoomProperty;

            int min = property.Min;
            int max = property.Max;

            // Inverse of GetCurrentZoomFactor, truncated by the int cast: 5.5 with Min 100 and Max
            // 500 gives 100 + 4.5 * 400 / 9 = 300. The clamp keeps UI values outside 1 to 10
            // inside the device range.
            int v = (int)(min + ((value - 1) * (max - min) / (10 - 1)));

            v = Math.Clamp(v, min, max);
            
            SetCameraPropValue(CALegacyCameraPropertyType.Zoom, CALegacyCameraControlFlags.Manual, v);
        }

        /// <summary>
        /// The 1 to 20 focus scale is offered only when the device supports Manual focus and Max is
        /// above Min; the Auto check only logs. In every other case the base value is returned, the
        /// same as in GetMaxLensPosition.
        /// </summary>
        public override float GetMinLensPosition()
        {
            if (mFocusProperty != null && mFocusProperty.Available)
            {
                int min = mFocusProperty.Min;
                if ((mFocusProperty.Flags & CALegacyCameraControlFlags.Manual) == 0)
                {
                    DLog.Debug("No support for Manual mode.");
                    return base.GetMinLensPosition();
                }
                if ((mFocusProperty.Flags & CALegacyCameraControlFlags.Auto) != 0)
                {
                    DLog.Debug("Support for Auto mode.");
                }

                if (mFocusProperty.Max > mFocusProperty.Min)
                {
                    return 1f;
                }
            }

            return base.GetMinLensPosition();
        }

        public override float GetMaxLensPosition()
        {
            if (mFocusProperty != null && mFocusProperty.Available)
            {
                int max = mFocusProperty.Max;
                if ((mFocusProperty.Flags & CALegacyCameraControlFlags.Manual) == 0)
                {
                    DLog.Debug("No support for Manual mode.");
                    return base.GetMaxLensPosition();
                }
                if ((mFocusProperty.Flags & CALegacyCameraControlFlags.Auto) != 0)
                {
                    DLog.Debug("Support for Auto mode.");
                }

                if (mFocusProperty.Max > mFocusProperty.Min)
                {
                    return 20f;
                }
            }

            return base.GetMaxLensPosition();
        }

        public override float GetCurrentLensPosition()
        {
            if (mFocusProperty != null && mFocusProperty.Available)
            {

                double current = mFocusProperty.CurrentValue;

                // With Min 0 and Max 38, a current value of 19 gives 1 + 19 * 19 / 38 = 10.5.
                double value = MapRange(current, mFocusProperty.Min, mFocusProperty.Max, 1, 20);

                return (float)value;
            }
            else
            {
                return base.GetCurrentLensPosition();
            }
        }

        public override void SetLensPosition(float value)
        {
            if (mFocusProperty == null || !mFocusProperty.Available)
            {
                return;
            }

            // Inverse of the getter, truncated by the int cast: 10.5 with Min 0 and Max 38 gives
            // 9.5 * 38 / 19 = 19. There is no clamp here; the set command clamps to the device
            // range.
            double v = mFocusProperty.Min + ((value - 1) * (mFocusProperty.Max - mFocusProperty.Min) / (20 - 1));

            SetCameraPropValue(CALegacyCameraPropertyType.Focus, CALegacyCameraControlFlags.Manual, (int)v);
        }

        /// <summary>
        /// Returns true even when neither property can switch to auto. Each auto request carries
        /// the device default as its value.
        /// </summary>
        public override bool FocusAtPoint(CAPoint point)
        {
            // Ignore point, just put auto focus on since we don't support it.
            if (mFocusProperty != null && mFocusProperty.Available && mFocusProperty.CanAuto)
            {
                SetCameraPropValue(CALegacyCameraPropertyType.Focus, CALegacyCameraControlFlags.Auto, mFocusProperty.Default);
            }

            // Also adjust the exposure due to the auto focus.
            if (mExposureProperty != null && mExposureProperty.Available && mExposureProperty.CanAuto)
            {
                SetCameraPropValue(CALegacyCameraPropertyType.Exposure, CALegacyCameraControlFlags.Auto, mExposureProperty.Default);
            }

            return true;
        }

        /// <summary>
        /// Returns 1 in auto mode and 0 when the value is not a whole multiple of 1000. Otherwise
        /// it returns the nearest key from GetWhiteBalanceValues, starting the search from 3000.
        /// </summary>
        public override int GetWhiteBalanceValue()
        {
            if (mWhiteBalanceProperty != null && mWhiteBalanceProperty.Available)
            {
                int current = mWhiteBalanceProperty.CurrentValue;
                if (mWhiteBalanceProperty.IsAuto) return 1;
                if (current % 1000 != 0) return 0;
                int closestK = 3000;

                // 3000 is the starting candidate, and only a strictly closer key replaces it, so
                // on a tie the earlier candidate stays. The keys also include the 0 and 1 entries
                // added by GetWhiteBalanceValues. If the keys were 3500 and 4500 and the current
                // value 4000, 3500 would win at distance 500 and 4500 would not displace it.
                foreach (int supportedK in GetWhiteBalanceValues().Keys)
                {
                    if (Math.Abs(current - supportedK) < Math.Abs(closestK - current))
                        closestK = supportedK;
                }

                return closestK;
            }
            else
            {
                return base.GetWhiteBalanceValue();
            }
        }
        
        /// <summary>
        /// When CanAuto is false, a value of 1 falls through to the last branch and is sent as a
        /// manual value of 1.
        /// </summary>
        public override void SetWhiteBalanceValue(int value)
        {
            if (mWhiteBalanceProperty == null || !mWhiteBalanceProperty.Available)
            {
                return;
            }

            int current = mWhiteBalanceProperty.CurrentValue;
            int min = mWhiteBalanceProperty.Min;
            int max = mWhiteBalanceProperty.Max;

            int defaultValue = mWhiteBalanceProperty.Default;
            int step = mWhiteBalanceProperty.Step;

            // When CanAuto is true, 1 selects auto. 0 sets manual mode at the device default. Any
            // other value is sent as a manual value and clamped by the set command.
            if (value == 1 && mWhiteBalanceProperty.CanAuto)
            {
                 SetCameraPropValue(CALegacyCameraPropertyType.WhiteBalance, CALegacyCameraControlFlags.Auto, defaultValue);
            }
            else if (value == 0)
            {
                SetCameraPropValue(CALegacyCameraPropertyType.WhiteBalance, CALegacyCameraControlFlags.Manual, defaultValue);
            }
            else
            {
                SetCameraPropValue(CALegacyCameraPropertyType.WhiteBalance, CALegacyCameraControlFlags.Manual, value);
            }
        }

        /// <summary>
        /// Builds the choices for the UI. The list is empty when white balance is unavailable and
        /// starts with 1 "Auto" when CanAuto is true; without the Manual flag it stops there.
        /// Otherwise 0 "Locked" follows, then each base entry whose key lies within [Min, Max].
        /// With Min 2800 and Max 6500, a base key of 2500 is dropped and 5000 is kept.
        /// </summary>
        public override Dictionary<int, string> GetWhiteBalanceValues()
        {
            if (mWhiteBalanceProperty == null || !mWhiteBalanceProperty.Available)
            {
                return new Dictionary<int, string>();
            }

            int min = mWhiteBalanceProperty.Min;
            int max = mWhiteBalanceProperty.Max;

            var supported = base.GetWhiteBalanceValues();
            Dictionary<int, string> output = new Dictionary<int, string>();

            if (mWhiteBalanceProperty.CanAuto)
            {
                output.Add(1, "Auto");
            }

            if ((mWhiteBalanceProperty.Flags & CALegacyCameraControlFlags.Manual) == 0)
            {
                DLog.Debug("No support for Manual mode.");
                return output;
            }

            output.Add(0, "Locked");


            foreach (var key in supported.Keys)
            {
                var val = supported[key];
                if (key >= min && key <= max)
                {
                    output.Add(key, val);
                }
            }

            return output;
        }
    }
}
