/*
 * Represents the choice of having no camera. The source reports a fixed ID, the name "None" and
 * the None type, and its controller fills the HUD with a localized no-camera notice. When
 * initialised, the controller marks itself not ready to capture, yet still reports a finished
 * initialisation to the listener. Its white balance, exposure and ISO lists come back empty.
 */
using Microsoft.UI.Xaml.Controls;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Util;
using System;
using System.Collections.Generic;

namespace StopMotionStudio.Capture
{
    public class CACaptureNoneCaptureSource : CACaptureSource
    {
        public override string GetID()
        {
            return "none_camera";
        }
        public override string GetName()
        {
            return "None";
        }
        public override CaptureSourceType GetSourceType()
        {
            return CaptureSourceType.None;
        }

        public override CACameraController Create()
        {
            return new CANoneCameraController(this);
        }
    }

    class CANoneCameraController : CACaptureImageCaptureController
    {
        public CANoneCameraController(CACaptureSource captureSource) : base(captureSource)
        {
        }

        /// <summary>
        /// The base initialisation runs first; success is then reported at position 0 even though
        /// mIsReadyToCapture is false, so the init flow completes without a device to take
        /// pictures.
        /// </summary>
        public async override void InitCaptureDeviceAsync(Grid? view)
        {
            base.InitCaptureDeviceAsync(view);

            String message = CALocalize.Localize("Please set capture source in camera settings.");
            String title = CALocalize.Localize("No Capture Source.");
            mCaptureHud.SetInfo(CAIconProvider.CAIcon.NoCamera, title, message);

            mIsReadyToCapture = false;
            mCameraControllerListener.DidInitCaptureDeviceWithPositon(0);
        }

        public override Dictionary<int, string> GetWhiteBalanceValues()
        {
            // Whatever dictionary the base supplies is cleared before it is returned, so callers
            // get an empty map here and in the exposure and ISO overrides below.
            Dictionary<int, string> dict = base.GetWhiteBalanceValues();
            dict.Clear();
            return dict;
        }

        public override Dictionary<int, string> GetExposureValues()
        {
            Dictionary<int, string> dict = base.GetExposureValues();
            dict.Clear();
            return dict;
        }

        public override Dictionary<int, string> GetISOValues()
        {
            Dictionary<int, string> dict = base.GetISOValues();
            dict.Clear();
            return dict;
        }
    }
}
