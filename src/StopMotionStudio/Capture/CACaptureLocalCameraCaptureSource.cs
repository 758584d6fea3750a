/*
 * Describes a locally attached camera by the device ID and display name it is built with, and
 * creates the USB camera controller for it.
 */
using StopMotionStudio.Capture.LocalCamera;
using System;

namespace StopMotionStudio.Capture
{
    public class CACaptureLocalCameraCaptureSource : CACaptureSource
    {
        string deviceID;
        string deviceName;

        public CACaptureLocalCameraCaptureSource(String deviceID, String deviceName)
        {
            this.deviceID = deviceID;
            this.deviceName = deviceName;
        }

        public override String GetID()
        {
            return deviceID;
        }

        public override String GetName()
        {
            return deviceName;
        }

        public override CaptureSourceType GetSourceType()
        {
            return CaptureSourceType.LocalCamera;
        }

        /// <summary>
        /// Each call returns a new controller built with this source; nothing is cached, so two
        /// calls give two separate controllers.
        /// </summary>
        public override CACameraController Create()
        {
            return new CACaptureLocalUSBCamera(this);
        }
    }
}
