/*
 * Takes one still photo from a MediaCapture device through a low-latency capture, converts it to
 * Bgra8 without straight alpha when needed, and passes it to an optional callback. Validate checks
 * only that a capture device was supplied.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Capture;
using Windows.Graphics.Imaging;
using Windows.Media.MediaProperties;

namespace StopMotionStudio.Capture.LocalCamera.Commands
{
    internal class CALocalCameraTakePictureCommand : CACameraCommand
    {
        private MediaCapture mMediaCapture;

        private Action<SoftwareBitmap>? mCaptureAction;

        public CALocalCameraTakePictureCommand(MediaCapture camera, Action<SoftwareBitmap>? action)
        {
            mCaptureAction = action;
            mMediaCapture = camera;
        }

        public async override Task<bool> ExecuteAsync()
        {
            // Prepare an uncompressed image and get a low-latency capture.
            ImageEncodingProperties imageProperties = ImageEncodingProperties.CreateUncompressed(MediaPixelFormat.Bgra8);
            LowLagPhotoCapture lowLagCapture = await mMediaCapture.PrepareLowLagPhotoCaptureAsync(imageProperties);
            CapturedPhoto capturedPhoto = await lowLagCapture.CaptureAsync();
            SoftwareBitmap? softwareBitmap = capturedPhoto.Frame.SoftwareBitmap;
            // The low-lag capture is finished right after this single shot, so each call to
            // ExecuteAsync prepares a fresh one.
            await lowLagCapture.FinishAsync();

            // Ensure the bitmap has the Bgra8 pixel format and no straight alpha.
            if (softwareBitmap != null)
            {
                if (softwareBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || softwareBitmap.BitmapAlphaMode == BitmapAlphaMode.Straight)
                {
                    // Replaces the frame with a converted Bgra8 copy that ignores alpha, for
                    // example when the frame is Nv12, or Bgra8 with straight alpha.
                    softwareBitmap = SoftwareBitmap.Convert(softwareBitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore);
                }
            }

            // The bitmap can still be null here if the frame carried none, and the callback gets
            // it as it is.
            mCaptureAction?.Invoke(softwareBitmap!);
            // Returns true whether or not a bitmap was obtained.
            return true;
        }
        public override string CommandKey => "Capture";

        public override bool Validate()
        {
            if (mMediaCapture != null)
                return true;
            return false;
        }
    }
}
