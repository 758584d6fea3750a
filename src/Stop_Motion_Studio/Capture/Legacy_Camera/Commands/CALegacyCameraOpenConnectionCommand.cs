/*
 * Opens the USB camera named by the capture source. It finds the name among the enumerated
 * devices, picks a video format, then constructs and starts a UsbCamera and passes it to the
 * callback. When no device or no format is found, an exception goes to the callback and
 * ExecuteAsync still returns true.
 */
using System;
using System.Threading.Tasks;
using StopMotionStudio.Capture;
using calvirix.stopmotionstudio.log;
using GitHub.secile.Video;
using System.Linq;
using Stop_Motion_Studio.Capture.Legacy_Camera;
using Windows.Devices.Enumeration;

namespace Stop_Motion_Studio.Capture.Legacy_Camera.Commands
{

    internal class CALegacyCameraOpenConnectionCommand : CACameraCommand
    {
        private Action<UsbCamera, Exception> mAction;
        private CACaptureSource mCaptureSource;

        public CALegacyCameraOpenConnectionCommand(CACaptureSource captureSource, Action<UsbCamera, Exception> action)
        {
            mAction = action;
            mCaptureSource = captureSource;
        }


        public override string CommandKey { get { return "Open Session"; } }



        public async override Task<bool> ExecuteAsync()
        {

            var ss = UsbCamera.FindDevices();
            if (ss.Length == 0)
            {
                mAction?.Invoke(null, new Exception("No camera found. (57)"));
                return true;
            }
            // Index 0 is the fallback, so when no name matches, the first device is opened. The
            // name comparison ignores case.
            int index = 0;
            foreach (var device in ss)
            {
                if (string.Compare(device, mCaptureSource.GetName(), true) == 0)
                {
                    index = Array.IndexOf(ss, device);
                    DLog.Debug($"Camera found: [{device}]");
                }
            }

            var formats = UsbCamera.GetVideoFormat(index).ToList();
            if (formats.Count == 0)
            {
                mAction?.Invoke(null, new Exception("No camera format found. (78)"));
                return true;
            }

            // Formats of 20 fps or more are preferred, and the full list is used only when there
            // are none.
            var highSpeed = formats.Where(f => f.Fps >= 20).ToList();
            // Each key sorts descending, so true and larger values come first: an aspect ratio
            // within 0.05 of 16:9, then a YUY2, YUV or MJPG subtype, then pixel area, then fps. So
            // 1920x1080 MJPG beats 1280x720 YUY2 on area, and 2592x1944 loses to both because its
            // 4:3 ratio (1.33) fails the first key.
            var candidates = highSpeed.Any() ? highSpeed : formats;

            // More robust filtering and sorting for high resolution.
            var selectedFormat = candidates
                .OrderByDescending(f => Math.Abs((double)f.Size.Width / f.Size.Height - (16.0 / 9.0)) < 0.05)
                .ThenByDescending(f => {
                    string sub = (f.SubType?.ToUpper() ?? "");
                    return sub.Contains("YUY2") || sub.Contains("YUV") || sub.Contains("MJPG");
                })
                .ThenByDescending(f => f.Size.Width * f.Size.Height)
                .ThenByDescending(f => f.Fps)
                .ToList()
                .FirstOrDefault();

            if (selectedFormat != null)
            {
                DLog.Debug($"Selected Format: {selectedFormat.SubType} {selectedFormat.Size.Width}x{selectedFormat.Size.Height} @ {selectedFormat.Fps}fps");
            }
            else
            {
                selectedFormat = formats.FirstOrDefault();
            }


            // The camera is started before the callback, so CALegacyCamera receives it already
            // running.
            var cam = new UsbCamera(index, selectedFormat);

            cam.Start();

            mAction?.Invoke(cam, null);

            return true;
        }
    }
}
