/*
 * Describes a camera reached over the network. The remote URL doubles as the source's ID, and
 * Create returns a remote camera controller bound to this source.
 */
using System;

namespace StopMotionStudio.Capture
{
    public class CARemoteCameraCaptureSource : CACaptureSource
    {
        /// <summary>
        /// Protected so subclasses can reach it; the manual subclass passes null here and overrides
        /// GetID, so its ID never comes from this field.
        /// </summary>
        protected string mRemoteURL;
        string mName;

        public CARemoteCameraCaptureSource(string remoteURL, string name)
        {
            mRemoteURL = remoteURL;
            mName = name;
        }

        public override String GetID()
        {
            return mRemoteURL;
        }

        public override String GetName()
        {
            return mName;
        }

        public override CaptureSourceType GetSourceType()
        {
            return CaptureSourceType.RemoteCamera;
        }

        public override CACameraController Create()
        {
            return new StopMotionStudio.Capture.RemoteCamera.CARemoteCamera(this);
        }
    }
}
