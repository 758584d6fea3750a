using Windows.Graphics.Display;
using Windows.Graphics.Imaging;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.System.Display;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Graphics.DirectX;
using Microsoft.UI.Xaml.Input;
using calvirix.stopmotionstudio.log;
using WinRT;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Capture;
using Windows.Devices.Enumeration;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI;
using Windows.UI;

namespace StopMotionStudio.Capture
{
    public enum CACameraMode
    {
        Auto = 0,
        Manual = 1,
    }

    /// <summary>
    /// For the legacy camera's white balance list, key 1 means Auto and key 0 means Locked. Keys 0
    /// and 1 are never treated as kelvin values.
    /// </summary>
    public enum CAWhiteBalanceMode
    {
        Locked = 0,        // Not supported for setting of values. '0' == Locked, if supported.
        AutoWhiteBalance = 1,   // '1' == Auto, if supported. (default)        If supported by the device, is set to AutoWhiteBalance by default.
        ContinuousAutoWhiteBalance = 2,  // '2' == Continuous Auto, if supported.
        Custom = 3          // '3' == Manual mode.
    }

    public enum CAFocusMode
    {
        Locked = 0,        // Not supported for setting of values. '0' == Locked, if supported.
        AutoFocus = 1,   // '1' == Auto, if supported.
        ContinuousAutoFocus = 2,  // '2' == Continuous Auto, if supported.
    }

    public enum CAExposureMode
    {
        Locked = 0,        // Not supported for setting of values. '0' == Locked, if supported.
        AutoExposure = 1,   // '1' == Auto, if supported. (default)
        ContinuousAutoExposure = 2,  // '2' == Continuous Auto, if supported.
        Custom = 3          // '3' == Manual mode.
    }

    public interface CACaptureRotationDelegate
    {
        CAImageOrientation GetOrientation();
        void SetOrientation(CAImageOrientation orientation);
    }

    /// <summary>
    /// These values are numbered explicitly, so the numbers can be stored or compared as they are.
    /// </summary>
    public enum CAImageOrientation
    {
        CAImageTransformNone = 0,
        CAImageTransformFlipHorizontal = 1,
        CAImageTransformFlipVertical = 2,
        CAImageTransformRotate180 = 3,
        CAImageTransformRotate90 = 4,
        CAImageTransformRotate90CounterClockwise = 5,
    }

    public interface CACaptureChromaKeyDelegate
    {
        void SetChromaKeyEnabled(bool isEnabled);
        bool IsChromaKeyEnabled();
        void SetColorToReplace(Windows.UI.Color colorToReplace);
        Windows.UI.Color GetColorToReplace();
        void SetThresholdSensitivity(double thresholdSensitivity);
        double GetThresholdSensitivity();
        void DidSelectChangeBackgroundMedia(string mediaFileName);
    }
}
