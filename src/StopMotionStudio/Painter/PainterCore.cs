using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI;
using System.Numerics;
using Windows.Foundation;
using Windows.UI;

namespace StopMotionStudio.Painter
{
    public enum CATextStyle
    {
        Regular, Italic, Bold, Bold_Italic
    }

    public enum CATextEffectType
    {
        /// <summary>
        /// Values are explicit and grouped by tens, so new effects must take a free number inside
        /// their group rather than be renumbered.
        /// </summary>
        None = 0,

        // Regular Text Effects - Underlined
        Underline = 100,
        UnderlineThick = 101,
        UnderlineDouble = 102,

        // Regular Text Effects - Swiped
        Strikethrough = 103,
        StrikethroughThick = 104,
        StrikethroughDouble = 105,

        // Regular Text Effects - Regular Shadow
        BorderBlack = 010,
        BorderWhite = 011,
        BorderYellow = 012,
        BorderBlue = 013,
        BorderRed = 014,

        // Regular Text Effects - Outline
        OutlineBlack = 020,
        OutlineWhite = 021,
        OutlineYellow = 022,
        OutlineBlue = 023,
        OutlineRed = 024,

        // Regular Text Effects - Shadow
        ShadowBlack = 030,
        ShadowWhite = 031,
        ShadowYellow = 032,
        ShadowBlue = 033,
        ShadowRed = 034,

        /// <summary>
        /// The soft shadows share the 30s block with the coloured shadows, so they continue at 35,
        /// 36 and 37.
        /// </summary>
        SoftShadowSmall = 035,
        SoftShadowMedium = 036,
        SoftShadowCenter = 037,

        // Regular Text Effects - Glows
        GlowBlack = 040,
        GlowWhite = 041,
        GlowYellow = 042,
        GlowBlue = 043,
        GlowRed = 044,

        // Regular Text Effects - Embossed/Debossed Text
        LetterpressBlack = 050,
        LetterpressWhite = 051,
        LetterpressSelf = 052,

        // Regular Text Effects - Background Colors
        BackgroundBlack = 060,
        BackgroundWhite = 061,
        BackgroundYellow = 062,
        BackgroundBlue = 063,
        BackgroundRed = 064,
        BackgroundOrange = 065,
        BackgroundPurple = 066,

        // Regular Text Effects - Horizontal Spacing
        ExpandedSmall = 080,
        ExpandedLarge = 081,
        CondensedSmall = 082,
        CondensedLarge = 083,

        // Regular Text Effects - Combination Effects
        BorderShadow = 200
    }
}
