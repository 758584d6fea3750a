/*
 * Moves a camera's focus to a fixed lens position through the focus control. Validate passes only
 * while the camera streams with a supported focus control and the position lies within the
 * inclusive Min to Max range on a multiple of Step. ExecuteAsync repeats only the streaming and
 * support checks, so range checking depends on the caller running Validate.
 */
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Devices;

namespace StopMotionStudio.Capture.LocalCamera.Commands
{
    class CALocalCameraSetLensPositionCommand : CACameraCommand
    {
        private MediaCapture mMediaCapture;
        /// <summary>
        /// Position in the focus control's own units, compared directly with its Min, Max and Step.
        /// </summary>
        private uint mValue;

        public CALocalCameraSetLensPositionCommand( MediaCapture camera, uint value )
        {
            this.mMediaCapture = camera;
            this.mValue = value;
        }

        public async override Task<bool> ExecuteAsync()
        {
            if ( mMediaCapture != null && mMediaCapture.CameraStreamState == CameraStreamState.Streaming )
            {
                FocusControl focusControl = mMediaCapture.VideoDeviceController.FocusControl;
                if ( focusControl.Supported )
                {
                    await focusControl.SetValueAsync( mValue );
                }
            }
            return true;
        }

        public override bool Validate()
        {
            if ( mMediaCapture != null && mMediaCapture.CameraStreamState == CameraStreamState.Streaming )
            {
                FocusControl focusControl = mMediaCapture.VideoDeviceController.FocusControl;
                if ( focusControl.Supported )
                {
                    if ( focusControl.Min > mValue )
                    {
                        return false;
                    }
                    if ( focusControl.Max < mValue )
                    {
                        return false;
                    }
                    // With Step 10, position 30 passes and 35 fails; a Step of 0 throws
                    // DivideByZeroException.
                    if ( mValue % focusControl.Step != 0 )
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
                return "SetLensPositionCommand";
            }
        }
    }
}
