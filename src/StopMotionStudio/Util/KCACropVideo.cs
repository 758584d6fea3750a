namespace StopMotionStudio.Util
{
    /// <summary>
    /// The stored values of the crop setting for imported images and videos.
    /// </summary>
    public static class KCACropVideo
    {
        public const int KCACropVideoAlwaysAsk = 0;
        public const int KCACropVideoCrop = 1;
        public const int KCACropVideoDontCrop = 2;
    }
}
