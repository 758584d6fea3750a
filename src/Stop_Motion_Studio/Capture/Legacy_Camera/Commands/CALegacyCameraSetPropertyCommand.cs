/*
 * Applies one requested value and mode to a single camera property. It picks the library property
 * for the type, maps the mode to DirectShow.CameraControlFlags, snaps the value to the property's
 * step and clamps it to [Min, Max], then calls SetValue. An unknown type or mode is logged and
 * nothing is set, and an unavailable property is skipped without a log. ExecuteAsync returns true
 * on every path that completes.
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
    internal class CALegacyCameraSetPropertyCommand : CACameraCommand
    {
        private UsbCamera mMediaCapture;
        private CALegacyCameraPropertyType mProperty;
        private int mValue;
        private CALegacyCameraControlFlags mFlags;

        public CALegacyCameraSetPropertyCommand(UsbCamera camera, CALegacyCameraPropertyType property, CALegacyCameraControlFlags flags, int value)
        {
            mProperty = property;
            mValue = value;
            mMediaCapture = camera;
            mFlags = flags;
        }

        public async override Task<bool> ExecuteAsync()
        {
            UsbCamera.PropertyItems.Property prop;

            switch (mProperty)
            {
                case CALegacyCameraPropertyType.Exposure:
                    {
                        prop = mMediaCapture.Properties[DirectShow.CameraControlProperty.Exposure];
                        break;
                    }

                case CALegacyCameraPropertyType.Focus:
                    {
                        prop = mMediaCapture.Properties[DirectShow.CameraControlProperty.Focus];
                        break;
                    }
                case CALegacyCameraPropertyType.Zoom:
                    {
                        prop = mMediaCapture.Properties[DirectShow.CameraControlProperty.Zoom];
                        break;
                    }
                case CALegacyCameraPropertyType.WhiteBalance:
                    {
                        prop = mMediaCapture.Properties[DirectShow.VideoProcAmpProperty.WhiteBalance];
                        break;
                    }
                default:
                    {
                        DLog.Debug("Unknown property.");
                        return true;
                    }
            }

            // The same flag type is used for the video proc amp white balance property as for the
            // camera-control ones.
            DirectShow.CameraControlFlags flags;

            switch (mFlags)
            {
                case CALegacyCameraControlFlags.Auto:
                    {
                        flags = DirectShow.CameraControlFlags.Auto;
                        break;
                    }
                case CALegacyCameraControlFlags.Manual:
                    {
                        flags = DirectShow.CameraControlFlags.Manual;
                        break;
                    }
                default:
                    {
                        DLog.Debug("Unknown flag.");
                        return true;
                    }
            }

            int value = mValue;

            if (prop.Available)
            {
                int current = prop.GetValue();
                int min = prop.Min;
                int max = prop.Max;
                int step = prop.Step;

                // Some drivers specifically validate that the value is a multiple of the 'Step'
                value = (value / step) * step;

                // Snapping uses integer division, which truncates toward zero: with step 10, 137
                // becomes 130 and -137 becomes -130. Snapping comes before the clamp, so a bound
                // that is not a step multiple can still be sent: with min 5, step 10 and value 3,
                // the value becomes 0 and then 5.
                value = Math.Min(value, max);
                value = Math.Max(value, min);

                // When the snapped value equals the current one, the requested mode is still applied.
                if (current == value)
                {
                    prop.SetValue(flags, value);
                    return true;
                }

                // Only a value that differs from the current one is logged.
                DLog.Debug($"Set Value: {mProperty} -> {value} max:{max} min:{min}");

                // Execute the set command
                prop.SetValue(flags, value);
            }

            return true;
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
        /// The key includes the property type, for example SET_PROPERTY Zoom, so the key differs
        /// from one property to the next.
        /// </summary>
        public override string CommandKey { get { return $"SET_PROPERTY {mProperty}"; } }
    }
}
