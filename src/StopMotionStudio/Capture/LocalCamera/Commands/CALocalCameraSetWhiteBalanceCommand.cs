/*
 * Sets a camera's white balance through its white balance control. Validate rejects the value when
 * the camera is not streaming, the control is unsupported, or the value falls outside the
 * inclusive Min to Max range or off a multiple of Step. ExecuteAsync checks only streaming and
 * support, then passes the value to SetValueAsync.
 */
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Devices;

namespace StopMotionStudio.Capture.LocalCamera.Commands
{
    class CALocalCameraSetWhiteBalanceCommand : CACameraCommand
    {
        private MediaCapture mMediaCapture;
        private uint mValue;

        public CALocalCameraSetWhiteBalanceCommand( MediaCapture camera, uint value )
        {
            this.mMediaCapture = camera;
            this.mValue = value;
        }

        public async override Task<bool> ExecuteAsync()
        {
            if ( mMediaCapture != null && mMediaCapture.CameraStreamState == CameraStreamState.Streaming )
            {
                WhiteBalanceControl whiteBalanceControl = mMediaCapture.VideoDeviceController.WhiteBalanceControl;
                if ( whiteBalanceControl.Supported )
                {
                    // True is returned afterwards even when the stream was not running at this
                    // call and nothing was set.
                    await whiteBalanceControl.SetValueAsync( mValue );
                }
            }
            return true;
        }

        public override bool Validate()
        {
            if ( mMediaCapture != null && mMediaCapture.CameraStreamState == CameraStreamState.Streaming )
            {
                WhiteBalanceControl whiteBalanceControl = mMediaCapture.VideoDeviceController.WhiteBalanceControl;
                if ( whiteBalanceControl.Supported )
                {
                    if ( whiteBalanceControl.Min > mValue )
                    {
                        return false;
                    }
                    if ( whiteBalanceControl.Max < mValue )
                    {
                        return false;
                    }
                    // The remainder counts from zero, so with Min 2500 and Step 100 the value 2650
                    // fails; a Step of 0 throws DivideByZeroException.
                    if ( mValue % whiteBalanceControl.Step != 0 )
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
                return "SetWhiteBalanceCommand";
            }
        }
    }
}
