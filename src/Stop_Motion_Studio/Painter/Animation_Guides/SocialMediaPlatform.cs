namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    /// <summary>
    /// Social media platform presets for animation guides.
    /// </summary>
    public enum SocialMediaPlatform
    {
        /// <summary>
        /// Values are implicit from 0; add new platforms at the end to keep existing numbers.
        /// </summary>
        TikTok,
        InstagramReels,
        YouTubeShorts,
        Universal
    }
}
