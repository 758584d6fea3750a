/*
 * Sets a camera's exposure time, given in whole milliseconds. Validate checks streaming, support,
 * range and step, while ExecuteAsync checks only streaming and support before applying the
 * duration.
 */
using System;
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Devices;

namespace StopMotionStudio.Capture.LocalCamera.Commands
{
    class CALocalCameraSetExposureDurationCommand : CACameraCommand
    {
        private MediaCapture mMediaCapture;
        /// <summary>
        /// Exposure time in milliseconds; one millisecond is the finest step this command can
        /// express.
        /// </summary>
        private uint mValue;

        public CALocalCameraSetExposureDurationCommand( MediaCapture camera, uint value )
        {
            this.mMediaCapture = camera;
            this.mValue = value;
        }

        public async override Task<bool> ExecuteAsync()
        {
            if ( mMediaCapture != null && mMediaCapture.CameraStreamState == CameraStreamState.Streaming )
            {
                ExposureControl exposureControl = mMediaCapture.VideoDeviceController.ExposureControl;
                if ( exposureControl.Supported )
                {
                    // The millisecond count becomes a TimeSpan, so 33 gives a 33 ms exposure.
                    TimeSpan duration = new TimeSpan( 0, 0, 0, 0, (int)mValue );
                    await exposureControl.SetValueAsync( duration );
                }
            }
            return true;
        }

        public override bool Validate()
        {
            if ( mMediaCapture != null && mMediaCapture.CameraStreamState == CameraStreamState.Streaming )
            {
                ExposureControl exposureControl = mMediaCapture.VideoDeviceController.ExposureControl;
                if ( exposureControl.Supported )
                {
                    // Bounds are compared as millisecond doubles and are inclusive: with Min 1 ms
                    // and Max 500 ms, 0 and 501 fail.
                    if ( exposureControl.Min.TotalMilliseconds > mValue )
                    {
                        return false;
                    }
                    if ( exposureControl.Max.TotalMilliseconds < mValue )
                    {
                        return false;
                    }
                    // The remainder must be exactly zero: with Step 2 ms, 34 passes and 33 fails;
                    // a zero Step gives NaN, which never equals zero, so every value fails.
                    if ( mValue % exposureControl.Step.TotalMilliseconds != 0 )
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
                return "SetExposureDurationCommand";
            }
        }
    }
}
