/*
 * Sets a camera's ISO speed. Validate accepts the value only while the camera is streaming with a
 * supported control, within the inclusive Min and Max and on a multiple of Step. ExecuteAsync
 * applies it under the streaming and support checks alone and returns true even when it sets
 * nothing.
 */
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Devices;

namespace StopMotionStudio.Capture.LocalCamera.Commands
{
    class CALocalCameraSetISOCommand : CACameraCommand
    {
        private MediaCapture mMediaCapture;
        private uint mValue;

        public CALocalCameraSetISOCommand( MediaCapture camera, uint value )
        {
            this.mMediaCapture = camera;
            this.mValue = value;
        }

        public async override Task<bool> ExecuteAsync()
        {
            if ( mMediaCapture != null && mMediaCapture.CameraStreamState == CameraStreamState.Streaming )
            {
                IsoSpeedControl isoControl = mMediaCapture.VideoDeviceController.IsoSpeedControl;
                if ( isoControl.Supported )
                {
                    await isoControl.SetValueAsync( mValue );
                }
            }
            return true;
        }

        public override bool Validate()
        {
            if ( mMediaCapture != null && mMediaCapture.CameraStreamState == CameraStreamState.Streaming )
            {
                IsoSpeedControl isoControl = mMediaCapture.VideoDeviceController.IsoSpeedControl;
                if ( isoControl.Supported )
                {
                    // Example with Min 100, Max 3200, Step 100: 400 passes, 3300 fails the Max
                    // test and 450 fails the step test.
                    if ( isoControl.Min > mValue )
                    {
                        return false;
                    }
                    if ( isoControl.Max < mValue )
                    {
                        return false;
                    }
                    // Integer remainder counted from zero, not from Min; a reported Step of 0
                    // throws DivideByZeroException here.
                    if ( mValue % isoControl.Step != 0 )
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        public override string CommandKey
        {
            get
            {
                return "SetISOCommand";
            }
        }
    }
}
