/*
 * Renders a prepared text layout onto a Win2D drawing session with one of several text effects,
 * with the text placed at the session's origin. Draw reads the effect's type and hands off to one
 * private helper per effect family. Most helpers draw any shadow, background or stroke before the
 * text so the text stays on top. Colors, widths, offsets and blur strength come from the
 * CATextEffect, while the family decides how they are used. Only the blurred-shadow path needs the
 * device and the output size, to build an offscreen image.
 */
using System;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.UI;
using Windows.Foundation;
using Windows.UI;
using StopMotionStudio.Painter;

namespace Stop_Motion_Studio.Painter
{
    public static class CAPainterTextEffectRenderer
    {
        /// <summary>
        /// Width and height are only passed on to the blurred-shadow path, and a type matching no
        /// case draws nothing.
        /// </summary>
        public static void Draw(CanvasDrawingSession ds, CanvasDevice device, CanvasTextLayout textLayout, CATextEffect effect, Color textColor, int width, int height)
        {
            switch (effect.Type)
            {
                case CATextEffectType.None:
                    DrawPlain(ds, textLayout, textColor);
                    break;
                case CATextEffectType.Underline:
                case CATextEffectType.UnderlineThick:
                case CATextEffectType.UnderlineDouble:
                case CATextEffectType.Strikethrough:
                case CATextEffectType.StrikethroughThick:
                case CATextEffectType.StrikethroughDouble:
                    // The six decoration types share one helper; which lines appear is decided by
                    // the effect's boolean flags, not by the type itself.
                    DrawWithDecoration(ds, textLayout, effect, textColor);
                    break;
                case CATextEffectType.ExpandedSmall:
                case CATextEffectType.ExpandedLarge:
                case CATextEffectType.CondensedSmall:
                case CATextEffectType.CondensedLarge:
                    DrawScaled(ds, textLayout, effect, textColor);
                    break;
                case CATextEffectType.BorderBlack:
                case CATextEffectType.BorderWhite:
                case CATextEffectType.BorderYellow:
                case CATextEffectType.BorderBlue:
                case CATextEffectType.BorderRed:
                    DrawBorder(ds, textLayout, effect, textColor);
                    break;
                case CATextEffectType.OutlineBlack:
                case CATextEffectType.OutlineWhite:
                case CATextEffectType.OutlineYellow:
                case CATextEffectType.OutlineBlue:
                case CATextEffectType.OutlineRed:
                    DrawOutline(ds, textLayout, effect);
                    break;
                case CATextEffectType.ShadowBlack:
                case CATextEffectType.ShadowWhite:
                case CATextEffectType.ShadowYellow:
                case CATextEffectType.ShadowBlue:
                case CATextEffectType.ShadowRed:
                case CATextEffectType.LetterpressBlack:
                case CATextEffectType.LetterpressWhite:
                case CATextEffectType.LetterpressSelf:
                    DrawShadow(ds, textLayout, effect, textColor);
                    break;
                case CATextEffectType.SoftShadowSmall:
                case CATextEffectType.SoftShadowMedium:
                case CATextEffectType.SoftShadowCenter:
                case CATextEffectType.GlowBlack:
                case CATextEffectType.GlowWhite:
                case CATextEffectType.GlowYellow:
                case CATextEffectType.GlowBlue:
                case CATextEffectType.GlowRed:
                    DrawBlurredShadow(ds, device, textLayout, effect, textColor, width, height);
                    break;
                case CATextEffectType.BackgroundBlack:
                case CATextEffectType.BackgroundWhite:
                case CATextEffectType.BackgroundYellow:
                case CATextEffectType.BackgroundBlue:
                case CATextEffectType.BackgroundRed:
                case CATextEffectType.BackgroundOrange:
                case CATextEffectType.BackgroundPurple:
                    DrawBackground(ds, textLayout, effect, textColor);
                    break;
                case CATextEffectType.BorderShadow:
                    DrawBorderShadow(ds, textLayout, effect, textColor);
                    break;
            }
        }

        private static void DrawPlain(CanvasDrawingSession ds, CanvasTextLayout layout, Color color)
        {
            ds.DrawTextLayout(layout, 0, 0, color);
        }

        private static void DrawWithDecoration(CanvasDrawingSession ds, CanvasTextLayout layout, CATextEffect effect, Color color)
        {
            ds.DrawTextLayout(layout, 0, 0, color);
            var bounds = layout.LayoutBounds;
            float left = (float)bounds.Left;
            float width = (float)bounds.Width;
            float sw = effect.StrokeWidth;

            // Plain and thick underline differ only through effect.StrokeWidth; the line sits 2
            // units below the layout bottom.
            if (effect.Underline || effect.UnderlineThick)
            {
                float underlineY = (float)bounds.Bottom + 2;
                ds.DrawLine(left, underlineY, left + width, underlineY, color, sw);
            }
            else if (effect.UnderlineDouble)
            {
                float u1Y = (float)bounds.Bottom + 2;
                float u2Y = (float)bounds.Bottom + 5;
                ds.DrawLine(left, u1Y, left + width, u1Y, color, sw);
                ds.DrawLine(left, u2Y, left + width, u2Y, color, sw);
            }

            // Strikethrough is checked independently of underline, so an effect with both flags
            // set gets both lines.
            if (effect.Strikethrough || effect.StrikethroughThick)
            {
                float strikeY = (float)(bounds.Top + bounds.Height / 2);
                ds.DrawLine(left, strikeY, left + width, strikeY, color, sw);
            }
            else if (effect.StrikethroughDouble)
            {
                // Struck through the vertical middle of the layout bounds: top 10 and height 40
                // give 30, and the double variant draws at 28 and 32.
                float strikeY = (float)(bounds.Top + bounds.Height / 2);
                ds.DrawLine(left, strikeY - 2, left + width, strikeY - 2, color, sw);
                ds.DrawLine(left, strikeY + 2, left + width, strikeY + 2, color, sw);
            }
        }

        private static void DrawBorder(CanvasDrawingSession ds, CanvasTextLayout layout, CATextEffect effect, Color textColor)
        {
            using (var geo = CanvasGeometry.CreateText(layout))
            {
                // The stroke is centered on the glyph outline, so its width is doubled; the fill
                // drawn next covers the inner half, leaving a visible border of OutlineWidth
                // outside the letters.
                ds.DrawGeometry(geo, 0, 0, effect.EffectColor, effect.OutlineWidth * 2);
                ds.FillGeometry(geo, 0, 0, textColor);
            }
        }

        private static void DrawOutline(CanvasDrawingSession ds, CanvasTextLayout layout, CATextEffect effect)
        {
            using (var geo = CanvasGeometry.CreateText(layout))
            {
                // Only the outline is stroked and nothing is filled, so the letters stay hollow
                // and the text color is not used.
                ds.DrawGeometry(geo, 0, 0, effect.EffectColor, effect.OutlineWidth);
            }
        }

        private static void DrawShadow(CanvasDrawingSession ds, CanvasTextLayout layout, CATextEffect effect, Color textColor)
        {
            Color shadowColor;
            if (effect.Type == CATextEffectType.LetterpressSelf)
            {
                // Letterpress-self uses the text's own color at alpha 128, about half opacity,
                // instead of the effect color.
                shadowColor = Color.FromArgb(128, textColor.R, textColor.G, textColor.B);
            }
            else
            {
                shadowColor = effect.EffectColor;
            }
            // Shadow first at the offset, then the text at the origin, so the text covers the
            // shadow where they overlap.
            ds.DrawTextLayout(layout, effect.ShadowOffset.X, effect.ShadowOffset.Y, shadowColor);
            ds.DrawTextLayout(layout, 0, 0, textColor);
        }

        private static void DrawBlurredShadow(CanvasDrawingSession ds, CanvasDevice device, CanvasTextLayout layout, CATextEffect effect, Color textColor, int width, int height)
        {
            // Offscreen target the size of the output at 96 DPI; blurred pixels falling outside
            // width by height are lost.
            using (var target = new CanvasRenderTarget(device, width, height, 96))
            {
                using (var tds = target.CreateDrawingSession())
                {
                    // Cleared to transparent so only the shadow text contributes to the blurred
                    // image.
                    tds.Clear(Colors.Transparent);
                    tds.DrawTextLayout(layout, effect.ShadowOffset.X, effect.ShadowOffset.Y, effect.EffectColor);
                }
                // The inner using closes the drawing session on the target before the target
                // becomes the blur source, which Win2D requires.
                var blur = new GaussianBlurEffect { Source = target, BlurAmount = effect.BlurAmount };
                // The blurred image is drawn at the session's origin, and the sharp text then goes
                // on top.
                ds.DrawImage(blur);
                ds.DrawTextLayout(layout, 0, 0, textColor);
            }
        }

        private static void DrawBackground(CanvasDrawingSession ds, CanvasTextLayout layout, CATextEffect effect, Color textColor)
        {
            var bounds = layout.LayoutBounds;
            // The rectangle covers exactly the layout bounds, with no padding around the text.
            ds.FillRectangle(bounds, effect.EffectColor);
            ds.DrawTextLayout(layout, 0, 0, textColor);
        }

        private static void DrawBorderShadow(CanvasDrawingSession ds, CanvasTextLayout layout, CATextEffect effect, Color textColor)
        {
            // Shadow and border are fixed black, ignoring EffectColor; the order shadow, stroke,
            // fill lets each layer cover the one before.
            ds.DrawTextLayout(layout, effect.ShadowOffset.X, effect.ShadowOffset.Y, Colors.Black);
            using (var geo = CanvasGeometry.CreateText(layout))
            {
                ds.DrawGeometry(geo, 0, 0, Colors.Black, effect.OutlineWidth * 2);
                ds.FillGeometry(geo, 0, 0, textColor);
            }
        }

        private static void DrawScaled(CanvasDrawingSession ds, CanvasTextLayout layout, CATextEffect effect, Color textColor)
        {
            float scaleX;
            switch (effect.Type)
            {
                // Horizontal scale factors; the default case is not reached from Draw, which sends
                // only these four types here.
                case CATextEffectType.ExpandedSmall: scaleX = 1.1f; break;
                case CATextEffectType.ExpandedLarge: scaleX = 1.2f; break;
                case CATextEffectType.CondensedSmall: scaleX = 0.9f; break;
                case CATextEffectType.CondensedLarge: scaleX = 0.8f; break;
                default: scaleX = 1f; break;
            }

            using (var geo = CanvasGeometry.CreateText(layout))
            {
                var bounds = layout.LayoutBounds;
                float centerX = (float)(bounds.Left + bounds.Width / 2);
                // Scaling about the horizontal center keeps the text centered: with left 0 and
                // width 100, center 50 and factor 1.2 stretch the span to -10 through 110, while y
                // is unchanged.
                var mat = System.Numerics.Matrix3x2.CreateScale(scaleX, 1, new System.Numerics.Vector2(centerX, 0));
                using (var transformed = geo.Transform(mat))
                {
                    // The scaled glyphs are filled only, so no stroke or other effect is combined
                    // with scaling.
                    ds.FillGeometry(transformed, textColor);
                }
            }
        }
    }
}
