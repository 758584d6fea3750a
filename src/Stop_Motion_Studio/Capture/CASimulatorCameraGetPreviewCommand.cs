/*
 * Preview command for the simulated camera. Each time it runs, it renders a fresh timestamped
 * debug bitmap and passes it to the callback supplied at construction.
 */
using System;
using System.Threading.Tasks;
using StopMotionStudio;
using StopMotionStudio.Capture;
using Windows.Foundation.Collections;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using calvirix.stopmotionstudio.util;

namespace Stop_Motion_Studio.Capture
{
    class CASimulatorCameraGetPreviewCommand : CACameraCommand
    {

        private CACameraController mMediaCapture;
        private Action<SoftwareBitmap> mPreviewAction;

        public CASimulatorCameraGetPreviewCommand(CACameraController camera, Action<SoftwareBitmap> action)
        {
            this.mPreviewAction = action;
            this.mMediaCapture = camera;
        }
        public override async Task<bool> ExecuteAsync()
        {
             // Awaited directly, so a rendering exception leaves ExecuteAsync and the callback is
             // not called for that frame.
             SoftwareBitmap imageFromFile = await CATimestampedDebugImage.GenerateTimestampedBitmapAsync();
             mPreviewAction.Invoke(imageFromFile);
             return true;
        }

        public override bool Validate()
        {
            // No preconditions, so the processor can always run it.
            return true;
        }

        public override string CommandKey { get => "Preview"; }
    }
}
