/*
 * Describes a tethered camera that CAXPCCameraBrowser announces, keeping the ID and name it was
 * built with. It reports the RemoteCamera source type, and its Create returns an EDS camera
 * controller rather than the pipe-based CAXPCCamera.
 */
using StopMotionStudio.Capture;
using StopMotionStudio.Capture.EDS_Camera;
using System;

namespace StopMotionStudio.Capture
{
    public class CAXPCCameraCaptureSource : CACaptureSource
    {
        string deviceID;
        string deviceName;

        public CAXPCCameraCaptureSource(String deviceID, String deviceName)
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
            return CaptureSourceType.RemoteCamera;
        }

        public override CACameraController Create()
        {
            return new CAEDSCamera(this);
        }
    }
}
