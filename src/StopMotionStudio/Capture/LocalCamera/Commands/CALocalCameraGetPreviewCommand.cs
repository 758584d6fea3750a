/*
 * Grabs one frame from a camera's preview stream as a BGRA8 bitmap and hands it to the callback
 * given at construction.
 */
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;

namespace StopMotionStudio.Capture.LocalCamera.Commands
{
    class CALocalCameraGetPreviewCommand : CACameraCommand
    {
        private MediaCapture mMediaCapture;
        private System.Action<SoftwareBitmap> mPreviewAction;

        public CALocalCameraGetPreviewCommand( MediaCapture camera, System.Action<SoftwareBitmap> action )
        {
            this.mPreviewAction = action;
            this.mMediaCapture = camera;
        }

        public async override Task<bool> ExecuteAsync()
        {
            var videoProperties = mMediaCapture.VideoDeviceController.GetMediaStreamProperties( MediaStreamType.VideoPreview ) as VideoEncodingProperties;
            // The empty frame takes the current preview stream's width and height and the Bgra8
            // format, so the preview arrives in that format.
            Windows.Media.VideoFrame frame = new Windows.Media.VideoFrame( BitmapPixelFormat.Bgra8, (int)videoProperties.Width, (int)videoProperties.Height );
            Windows.Media.VideoFrame previewFrame = await mMediaCapture.GetPreviewFrameAsync( frame );
            SoftwareBitmap bitmap = previewFrame.SoftwareBitmap;
            // The callback gets the bitmap on whatever thread the await resumed on; true is
            // returned once it returns, and a failed capture call surfaces as an exception.
            this.mPreviewAction.Invoke( bitmap );
            return true;
        }

        public override bool Validate()
        {
            // Only checks that a capture object exists; a running stream is not required here.
            if ( mMediaCapture != null  )
            {
                return true;
            }
            return false;
        }

        public override string CommandKey
        {
            get
            {
                return "Preview";
            }
        }
    }
}
