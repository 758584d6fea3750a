/*
 * A preview command under the key "Capture": it keeps the base camera, callback, ExecuteAsync and
 * Validate and changes only CommandKey. CALegacyCamera posts it from CaptureImage and receives the
 * image through the callback.
 */
using System;
using Windows.Graphics.Imaging;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Graphics.DirectX;
using Windows.Foundation;
using StopMotionStudio.Capture;
using calvirix.stopmotionstudio.log;
using GitHub.secile.Video;

namespace Stop_Motion_Studio.Capture.Legacy_Camera.Commands
{
    internal class CALegacyCameraTakePictureCommand : CALegacyCameraGetPreviewCommand
    {
        public CALegacyCameraTakePictureCommand(UsbCamera camera, Action<SoftwareBitmap> action) : base(camera, action)
        {
        }

       public override string CommandKey { get { return "Capture"; } }
    }
}
