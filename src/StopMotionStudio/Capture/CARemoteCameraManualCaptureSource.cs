/*
 * Provides a remote camera source with no URL and the name "Remote Camera", a fixed string ID in
 * place of the URL, and a manual remote controller.
 */
using System;

namespace StopMotionStudio.Capture
{
    public class CARemoteCameraManualCaptureSource : CARemoteCameraCaptureSource
    {
        public CARemoteCameraManualCaptureSource()
            : base(null, "Remote Camera")
        {
        }

        public override String GetID()
        {
            return "0cfba8a5-dbf8-492d-b2d5-86e8bf183546";
        }

        public override CACameraController Create()
        {
            return new StopMotionStudio.Capture.RemoteCamera.CARemoteManualCamera(this);
        }
    }
}
