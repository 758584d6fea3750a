/*
 * Holds a UsbCamera and a SoftwareBitmap callback as a command under the key "Preview".
 * CALegacyCamera installs it as the processor's idle command for the live preview. ExecuteAsync
 * completes with true, and Validate passes only when a camera was given.
 */
using System;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Graphics.DirectX;
using Windows.Foundation;
using StopMotionStudio.Capture;
using calvirix.stopmotionstudio.log;
using Stop_Motion_Studio.Capture.Legacy_Camera;
using GitHub.secile.Video;

namespace Stop_Motion_Studio.Capture.Legacy_Camera.Commands
{
    internal class CALegacyCameraGetPreviewCommand : CACameraCommand
    {
        private UsbCamera mMediaCapture;
        private Action<SoftwareBitmap> mAction;

        public CALegacyCameraGetPreviewCommand(UsbCamera camera, Action<SoftwareBitmap> action)
        {
            mAction = action;
            mMediaCapture = camera;
        }

        public async override Task<bool> ExecuteAsync()
        {
            return true;
        }


        public SoftwareBitmap ToSoftwareBitmapBuffered(BitmapSource bitmapSource)
        {
            return null;
        }

        public override bool Validate()
        {
            if (mMediaCapture != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The take-picture command inherits everything here except this key.
        /// </summary>
        public override string CommandKey { get { return "Preview"; } }
    }
}
