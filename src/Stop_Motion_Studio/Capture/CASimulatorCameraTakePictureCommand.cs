/*
 * Capture command for the simulated camera. The constructor builds a completion handler that
 * renders one timestamped debug bitmap and passes it to the caller's callback. Rendering failures
 * are logged, and the callback then receives null.
 */
using System;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Capture;
using Windows.Foundation.Collections;
using Windows.Graphics.Imaging;

namespace Stop_Motion_Studio.Capture
{
    class CASimulatorCameraTakePictureCommand : CACameraCommand
    {
        protected Action<ValueSet> mCompletionHandler = null;
        private CACameraController mMediaCapture;
        private Action<SoftwareBitmap> mPreviewAction;
        private Action<SoftwareBitmap> mBitmapAction;

        public CASimulatorCameraTakePictureCommand(
                    CACameraController camera,
                    CASize requestedImageSize,
                    Action<SoftwareBitmap> action)
        {
            this.mPreviewAction = action;
            this.mMediaCapture = camera;
            this.mBitmapAction = action;
            // An async lambda assigned to Action<ValueSet>, so invoking it returns at the first
            // await, and the response argument is never read.
            mCompletionHandler = async (response) =>
            {
                SoftwareBitmap imageFromSurface = null;
                try
                {
                    imageFromSurface = await CATimestampedDebugImage.GenerateTimestampedBitmapAsync();
                }
                catch (Exception ex)
                {
                    // Only the message is logged; the callback below still runs, with null.
                    DLog.Debug(ex.Message);
                }

                this.mBitmapAction(imageFromSurface);
            };
        }
        public override async Task<bool> ExecuteAsync()
        {
            // Returns true at once; the bitmap and the callback arrive later, once the handler's
            // await completes.
            mCompletionHandler(null);
            return true; //ignore msg
        }

        public override bool Validate()
        {
            return true;
        }

        public override string CommandKey { get => "Capture"; }
    }
}
