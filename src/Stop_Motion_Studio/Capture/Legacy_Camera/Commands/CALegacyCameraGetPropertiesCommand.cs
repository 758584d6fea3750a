/*
 * Reads exposure, focus and zoom from the camera-control properties of a UsbCamera and white
 * balance from its video proc amp properties. Each becomes a CALegacyCameraProperty snapshot, and
 * the four are passed to the callback in that order. CALegacyCamera posts this command once after
 * opening and again on every 500 ms poll tick. With no camera, ExecuteAsync returns false and the
 * callback is not called.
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
    internal class CALegacyCameraGetPropertiesCommand : CACameraCommand
    {
        private UsbCamera mMediaCapture;
        private Action<CALegacyCameraProperty, CALegacyCameraProperty, CALegacyCameraProperty, CALegacyCameraProperty> mAction;

        public CALegacyCameraGetPropertiesCommand(UsbCamera camera, Action<CALegacyCameraProperty, CALegacyCameraProperty, CALegacyCameraProperty, CALegacyCameraProperty> action)
        {
            mMediaCapture = camera;
            mAction = action;
        }

        public async override Task<bool> ExecuteAsync()
        {
            if (mMediaCapture == null)
            {
                return false;
            }

            var exposureProp = GetProperty(mMediaCapture.Properties[DirectShow.CameraControlProperty.Exposure]);
            var focusProp = GetProperty(mMediaCapture.Properties[DirectShow.CameraControlProperty.Focus]);
            var zoomProp = GetProperty(mMediaCapture.Properties[DirectShow.CameraControlProperty.Zoom]);
            var wbProp = GetProperty(mMediaCapture.Properties[DirectShow.VideoProcAmpProperty.WhiteBalance]);

            // The callback runs inside ExecuteAsync before it returns true, so the values it
            // stores are in place by the time the command completes.
            mAction.Invoke(exposureProp, focusProp, zoomProp, wbProp);

            return true;
        }

        /// <summary>
        /// Returns null for an unavailable property, so a non-null snapshot always has Available
        /// set. GetValue and GetCurrentFlags read the device at this moment. Both flag casts carry
        /// the numeric bits across, so the flags keep their meaning only where the two flag enums
        /// share values.
        /// </summary>
        private CALegacyCameraProperty GetProperty(UsbCamera.PropertyItems.Property prop)
        {
            if (!prop.Available)
            {
                return null;
            }

            var capProp = new CALegacyCameraProperty()
            {
                Min = prop.Min,
                Max = prop.Max,
                Step = prop.Step,
                CurrentValue = prop.GetValue(),
                Available = prop.Available,
                CanAuto = prop.CanAuto,
                Default = prop.Default,
                Flags = (CALegacyCameraControlFlags)prop.Flags,
                CurrentFlags = (CALegacyCameraControlFlags)prop.GetCurrentFlags()
            };

            return capProp;
        }

        public override bool Validate()
        {
            if (mMediaCapture != null)
            {
                return true;
            }

            return false;
        }

        public override string CommandKey { get { return "GET_PROPERTIES"; } }
    }
}
