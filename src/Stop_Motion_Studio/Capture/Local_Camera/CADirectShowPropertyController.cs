using System;
using System.Linq;
using GitHub.secile.Video;
using Stop_Motion_Studio.Capture.Legacy_Camera;
using Stop_Motion_Studio.Capture.Legacy_Camera.Commands;

namespace Stop_Motion_Studio.Capture.Local_Camera
{
    /// <summary>
    /// Reads and sets exposure, focus, zoom and white balance of one DirectShow device through the
    /// legacy camera's property commands, run at once on the caller's thread.
    /// </summary>
    internal class CADirectShowPropertyController : IDisposable
    {
        private UsbCamera mCamera;

        private CADirectShowPropertyController(UsbCamera camera)
        {
            mCamera = camera;
        }

        public static CADirectShowPropertyController Create(int deviceIndex)
        {
            var format = UsbCamera.GetVideoFormat(deviceIndex).FirstOrDefault();
            return new CADirectShowPropertyController(new UsbCamera(deviceIndex, format));
        }

        public CALegacyCameraProperty GetExposure() => GetProperty(CALegacyCameraPropertyType.Exposure);
        public CALegacyCameraProperty GetFocus() => GetProperty(CALegacyCameraPropertyType.Focus);
        public CALegacyCameraProperty GetZoom() => GetProperty(CALegacyCameraPropertyType.Zoom);
        public CALegacyCameraProperty GetWhiteBalance() => GetProperty(CALegacyCameraPropertyType.WhiteBalance);

        public void SetExposure(int value, bool isAuto) => SetProperty(CALegacyCameraPropertyType.Exposure, value, isAuto);
        public void SetFocus(int value, bool isAuto) => SetProperty(CALegacyCameraPropertyType.Focus, value, isAuto);
        public void SetZoom(int value, bool isAuto) => SetProperty(CALegacyCameraPropertyType.Zoom, value, isAuto);
        public void SetWhiteBalance(int value, bool isAuto) => SetProperty(CALegacyCameraPropertyType.WhiteBalance, value, isAuto);

        /// <summary>
        /// The command hands the four properties over in the order of CALegacyCameraPropertyType;
        /// null for an unavailable property.
        /// </summary>
        private CALegacyCameraProperty GetProperty(CALegacyCameraPropertyType type)
        {
            CALegacyCameraProperty[] properties = null;
            var command = new CALegacyCameraGetPropertiesCommand(mCamera, (exposure, focus, zoom, wb) =>
            {
                properties = new[] { exposure, focus, zoom, wb };
            });
            command.ExecuteAsync().GetAwaiter().GetResult();
            return properties?[(int)type];
        }

        private void SetProperty(CALegacyCameraPropertyType type, int value, bool isAuto)
        {
            var flags = isAuto ? CALegacyCameraControlFlags.Auto : CALegacyCameraControlFlags.Manual;
            // The command sends nothing while the value stays the same, so a change of mode goes to
            // the device here, with the value it holds.
            var current = GetProperty(type);
            if (current != null && current.CurrentFlags != flags)
            {
                var prop = type == CALegacyCameraPropertyType.WhiteBalance
                    ? mCamera.Properties[DirectShow.VideoProcAmpProperty.WhiteBalance]
                    : mCamera.Properties[new[] { DirectShow.CameraControlProperty.Exposure, DirectShow.CameraControlProperty.Focus, DirectShow.CameraControlProperty.Zoom }[(int)type]];
                prop.SetValue((DirectShow.CameraControlFlags)flags, current.CurrentValue);
            }
            new CALegacyCameraSetPropertyCommand(mCamera, type, flags, value).ExecuteAsync().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            mCamera?.Release();
            mCamera = null;
        }
    }

    internal static class DirectShowHelper
    {
        /// <summary>
        /// Index of the DirectShow device whose name matches the WinRT device's name
        /// (case-insensitive), or -1 when none does.
        /// </summary>
        public static int FindIndexForWinRTDevice(string id, string name)
        {
            var devices = UsbCamera.FindDevices();
            for (int i = 0; i < devices.Length; i++)
            {
                if (string.Compare(devices[i], name, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
