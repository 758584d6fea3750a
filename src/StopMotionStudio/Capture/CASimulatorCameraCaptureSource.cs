/*
 * Supplies a simulator camera source whose ID and name are both "DEBUG"; it reports the None
 * source type while Create still returns a simulator controller.
 */
using Stop_Motion_Studio.Capture;
using System;

namespace StopMotionStudio.Capture
{
    public class CASimulatorCameraCaptureSource : CACaptureSource
    {
        public override String GetID()
        {
            return "DEBUG";
        }

        public override String GetName()
        {
            return "DEBUG";
        }

        public override CaptureSourceType GetSourceType()
        {
            return CaptureSourceType.None;
        }

        public override CACameraController Create()
        {
            return new CASimulatorCamera(this);
        }
    }
}
