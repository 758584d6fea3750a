/*
 * Enumerates the movie formats, each with a fixed integer value.
 */
using Microsoft.Graphics.Canvas;
using Windows.ApplicationModel.UserDataTasks;
using Windows.Data.Json;
using Windows.System;

namespace Stop_Motion_Studio.Share
{
    public enum CAMovieFormat
    {
        /// <summary>
        /// The explicit numbers keep each format's integer value fixed, even if members are
        /// reordered.
        /// </summary>
        MP4 = 0,
        AVI = 1,
        WMV = 2,
        AV1 = 3,
        HVEC = 4,
        VP9 = 5
    }
}
