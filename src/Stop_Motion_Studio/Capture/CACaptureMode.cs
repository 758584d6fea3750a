
namespace Stop_Motion_Studio.Capture
{
    /// <summary>
    /// Enumerates the capture modes (photo, video, timelaps, etc)
    /// </summary>
    public enum CACaptureMode
    {
        /// <summary>
        /// Numbers are explicit, so new modes need a new number; existing ones keep their values.
        /// </summary>
        Photo = 0,
        Timelapse = 1,
        Video = 2,
        Multi = 3,
        Timer = 4
    }
}
