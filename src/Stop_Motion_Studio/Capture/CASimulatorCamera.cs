/*
 * Simulates a camera controller with no hardware behind it. InitCaptureDeviceAsync seeds fixed
 * exposure, zoom, focus and ISO values and the mode lists, reports the device as ready at position
 * 0, then starts a command processor and the preview. Preview runs by installing a preview command
 * as the processor's idle command. CaptureImage removes that command, posts a take-picture
 * command, and in its callback hands the bitmap to DidCaptureImage and reinstalls the preview. The
 * getters and setters only read and write the stored fields, and StopCaptureDeviceAsync stops the
 * processor and drops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StopMotionStudio;
using StopMotionStudio.Capture;
using Windows.ApplicationModel.Chat;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Devices;
using calvirix.stopmotionstudio.util;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;

namespace Stop_Motion_Studio.Capture
{
    class CASimulatorCamera : CACaptureImageCaptureController
    {
        /// <summary>
        /// Created in InitCaptureDeviceAsync and set to null in StopCaptureDeviceAsync;
        /// CaptureImage and StopEVF use it without a null check, so they rely on initialization
        /// having run and stop not having run yet.
        /// </summary>
        private CACameraCommandProcessor mProcessor;

        /// <summary>
        /// Simulated settings with no device behind them; they keep their defaults until
        /// InitCaptureDeviceAsync seeds them.
        /// </summary>
        private int currentISO;
        private float minExposureDuration;
        private float currentExposureDuration;
        private float maxZoom;
        private float currentZoom;
        private int minExpCompensation;
        private int maxExpCompensation;
        private int currentExpCompensation;
        private float minFocus;
        private float maxFocus;
        private float currentFocus;
        private int mCurrentDevicePosition = 0;
       
        public CASimulatorCamera(CACaptureSource captureSource)
        : base(captureSource)
        {

        }

        /// <summary>
        /// The listener is told the device is ready before mProcessor exists, so the processor is
        /// started and the preview installed only after that notification.
        /// </summary>
        public override async void InitCaptureDeviceAsync(Microsoft.UI.Xaml.Controls.Grid view)
        {
            base.InitCaptureDeviceAsync(view);

            currentISO = 200;
            minExposureDuration = 0.0832f;
            currentExposureDuration = minExposureDuration + 20000f; 
            maxZoom = 4.0f;
            currentZoom = 1;
            minExpCompensation = -12;
            maxExpCompensation = 12;
            currentExpCompensation = 0;
            minFocus = 0.269841f;
            maxFocus = 10f;
            currentFocus = 4;


            // Locked is first in this list, so the exposure mode starts as Locked.
            mExposureModes = new List<CAExposureMode>(){CAExposureMode.Locked, CAExposureMode.AutoExposure, CAExposureMode.ContinuousAutoExposure};
            mCurrentExposureMode = mExposureModes[0];

            // Focus starts as AutoFocus, the list's first entry.
            mFocusModes = new List<CAFocusMode>(){CAFocusMode.AutoFocus, CAFocusMode.Locked, CAFocusMode.ContinuousAutoFocus};
            mCurrentFocusMode = mFocusModes[0];

            mWhiteBalanceModes = new List<CAWhiteBalanceMode>(){CAWhiteBalanceMode.Locked, CAWhiteBalanceMode.AutoWhiteBalance, CAWhiteBalanceMode.ContinuousAutoWhiteBalance};

            // Index 1 selects AutoWhiteBalance, not Locked.
            mCurrentWhiteBalanceMode = mWhiteBalanceModes[1];

            // Each of the three lists includes Locked, so all three lock-supported flags end up
            // true.
            mIsAutoWhiteBalanceLockSupported = mWhiteBalanceModes.Contains(CAWhiteBalanceMode.Locked);
            
            mIsAutoFocusLockSupported = mFocusModes.Contains(CAFocusMode.Locked);
            
            mIsAutoExposureLockSupported = mExposureModes.Contains(CAExposureMode.Locked);

            mCurrentDevicePosition = 0; // back camera position


            mIsReadyToCapture = true;
            mCameraControllerListener.DidInitCaptureDeviceWithPositon(mCurrentDevicePosition);

            Dictionary<int, String> colors  = new Dictionary<int, string>() 
            {
                {3000, "Incandescent"}, 
                {4000, "Sunrise"},
                {5000, "Fluorescent"},
                {6000, "Daylight"}, 
                {7000, "Overcast"}, 
                {8000, "Cloudy"} 
            };

            // The processor must be assigned and started before StartEVF, which installs the
            // preview only when mProcessor is non-null.
            mProcessor  = new CACameraCommandProcessor();
            mProcessor.Start();
            StartEVF();
        }

        public override int GetNumberOfCameras()
        { 
           // Reports two cameras, but SetCurrentDevice ignores its argument and GetCurrentDevice
           // always returns 0.
           return 2;
        }

        public override void SetCurrentDevice(int device)
        { 
        }

        public override int GetCurrentDevice()
        {  
            return 0;
        }

        public override string GetDeviceName(int device)
        {
            return null;
        }

        public override void CaptureImage()
        {
            // Clearing the idle command first keeps preview frames out of the processor while the
            // capture command is queued.
            mIsReadyToCapture = false;
            StopEVF();
            var sizeToCapture = this.RequestedImageSizeToCapture; // save size to capture because can change async when user touch to screen
            

            // Runs after the command produces a bitmap, or null if generation failed; it marks the
            // camera ready again and restarts the preview.
            var command = new CASimulatorCameraTakePictureCommand(this, this.RequestedImageSizeToCapture, (image) =>
            {
                this.DidCaptureImage(image, null, null);
                mIsReadyToCapture = true;
                StartEVF();
            });
            mProcessor.Post(command);
        }
                
        public async override void StopCaptureDeviceAsync() 
        { 
            if (mProcessor != null)
                mProcessor.Stop();

            mProcessor = null;
            
            base.StopCaptureDeviceAsync();
        }

        private void StartEVF()
        {
            // This local is captured by the callback, so its count carries across calls to the
            // same command and starts again at 0 with each StartEVF call.
            int mHeartBeatCounter = 0;

            CASimulatorCameraGetPreviewCommand command = new CASimulatorCameraGetPreviewCommand(this, (image) =>
            {
                if (image == null)
                {
                    mHeartBeatCounter++;
                    // Null frames pass silently until the 51st in a row; from then on, every
                    // further null frame logs until a real frame resets the count.
                    if (mHeartBeatCounter > 50)
                    {
                        DLog.Debug("No connection.");
                                    
                        return;
                    }
                } 
                else
                {
                    // last event was arrived
                    mHeartBeatCounter = 0;
                                                        
                    UpdatePreview(image);
                }
            });

            // continuous EVF process
            var processor = mProcessor;
            // The field is copied to a local first so the null check and the assignment see the
            // same processor.
            if (processor != null)
                processor.IdleCommand = command;
        }

        private void StopEVF()
        {
            mProcessor.IdleCommand = null;
        }

        //Overrides-----------------------------------------------------------------------

        public override int GetMinExposureCompensation()
        {
            return minExpCompensation;
        }

        public override int GetMaxExposureCompensation()
        {
            return maxExpCompensation;
        }

        public override float GetCurrentExposureCompensation()
        {
            return currentExpCompensation;
        }

        public override void SetExposureCompensation(float exposureCompensation)
        {
            // The cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
            currentExpCompensation = (int)exposureCompensation;
        }

        // ------------------------------------------------------------
        // Zoom
        // ------------------------------------------------------------

        public override float GetMinZoomFactor()
        {
            return 1; // no digital zoom
        }

        public override float GetMaxZoomFactor()
        {
            return maxZoom;
        }

        public override float GetCurrentZoomFactor()
        {
            return currentZoom;
        }

        public override void SetZoomFactor(float value)
        {
            // No clamping is applied, so values outside 1 to maxZoom are stored as given.
            currentZoom = value;
        }


        // ------------------------------------------------------------
        // ISO
        // ------------------------------------------------------------

        public override int GetISOValue()
        {
            return currentISO;
        }

        public override void SetISOValue(int value)
        {
            currentISO = value;
            
        }

        // ------------------------------------------------------------
        // Focus
        // ------------------------------------------------------------

        public override float GetMinLensPosition()
        {
            return minFocus;
        }

        public override float GetMaxLensPosition()
        {

            return maxFocus;
        }

        public override float GetCurrentLensPosition()
        {
            return currentFocus;
        }

        public override void SetLensPosition(float value)
        {
            // Stored without clamping to the minFocus to maxFocus range.
            currentFocus = value;
        }

        public override bool FocusAtPoint(CAPoint point)
        {

            // Reports success without changing any focus value.
            return true;
        }
    }

}
