/*
 * Sets a camera's exposure compensation to a value given at construction. Validate accepts the
 * value only while the camera is streaming with a supported control, within the control's
 * inclusive Min and Max and on a whole multiple of Step. ExecuteAsync repeats only the streaming
 * and support checks before applying it.
 */
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Devices;

namespace StopMotionStudio.Capture.LocalCamera.Commands
{
    class CALocalCameraSetExposureCompensationCommand : CACameraCommand
    {
        private MediaCapture mMediaCapture;
        private float mValue;

        public CALocalCameraSetExposureCompensationCommand( MediaCapture camera, float value )
        {
            this.mMediaCapture = camera;
            this.mValue = value;
        }

        public async override Task<bool> ExecuteAsync()
        {
            if ( mMediaCapture != null && mMediaCapture.CameraStreamState == CameraStreamState.Streaming )
            {
                ExposureCompensationControl compensationControl = mMediaCapture.VideoDeviceController.ExposureCompensationControl;
                // When the camera is not streaming or the control is unsupported, nothing is set
                // and true is still returned.
                if ( compensationControl.Supported )
                {
                    await compensationControl.SetValueAsync( mValue );
                }
            }
            return true;
        }

        public override bool Validate()
        {
            if ( mMediaCapture != null && mMediaCapture.CameraStreamState == CameraStreamState.Streaming )
            {
                ExposureCompensationControl compensationControl = mMediaCapture.VideoDeviceController.ExposureCompensationControl;
                if ( compensationControl.Supported )
                {
                    // Example with Min -2, Max 2, Step 0.5: 2.5 fails the Max test, while 1.25 is
                    // in range but fails the step test with a remainder of 0.25; multiples count
                    // from zero, not from Min.
                    if ( compensationControl.Min > mValue )
                    {
                        return false;
                    }
                    if ( compensationControl.Max < mValue )
                    {
                        return false;
                    }
                    // The value must also be a whole multiple of Step, allowing for float
                    // rounding: with Step 0.5, a value of 3 passes, and so does 1 with Step 1/3.
                    if ( !( Math.Abs( Math.IEEERemainder( mValue, compensationControl.Step ) ) <= compensationControl.Step / 1000 ) )
                    {
                        // A Step of 0 makes the remainder NaN, so the tolerance test fails and
                        // every value is rejected.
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
                return "SetExposureCompensationCommand";
            }
        }
    }
}
