using Stop_Motion_Studio.Painter;
using System;
using System.Numerics;
using Windows.ApplicationModel;
using Windows.Graphics.Display;

namespace Stop_Motion_Studio.Capture.Legacy_Camera
{
    /// <summary>
    /// Flags indicating if a property is manual or auto
    /// </summary>
    public enum CALegacyCameraControlFlags
    {
        /// <summary>
        /// Values start at 1, so zero is not a defined member.
        /// </summary>
        Auto = 1,
        Manual = 2
    }

    /// <summary>
    /// Enumerates the different properties supported by the camera
    /// </summary>
    public enum CALegacyCameraPropertyType
    {
        /// <summary>
        /// The numbers are explicit, so reordering these members keeps each property's value.
        /// </summary>
        Exposure = 0,
        Focus = 1,
        Zoom = 2,
        WhiteBalance = 3
    }
}
