/*
 * Builds a preview overlay that paints mask-colored bars outside a centred window of the target
 * aspect ratio, leaving the window transparent.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Windows.UI;

namespace Stop_Motion_Studio.FrameEditor.ProjectSettings
{
    public static class CAPreviewMaskViewImageGenerator
    {
        /// <summary>
        /// Generate a mask image source for preview.
        /// </summary>
        public static Microsoft.UI.Xaml.Media.ImageSource? GenerateMaskImageSource(
            calvirix.stopmotionstudio.util.CASize size,
            double maskRatio,
            Color maskColor
        )
        {
            var width = size.Width;
            var height = size.Height;

            // Zero or negative sizes return null instead of creating a drawing surface.
            if (width <= 0 || height <= 0)
                return null;

            var canvasImageSource = new CanvasImageSource(
                CanvasDevice.GetSharedDevice(),
                (float)width,
                (float)height,
                96
            );

            using (var drawingSession = canvasImageSource.CreateDrawingSession(Microsoft.UI.Colors.Transparent))
            {
                // A ratio of 0 falls back to 16:9.
                double yHeight = (maskRatio == 0.0) ? (16.0 / 9.0) : maskRatio;

                var wF = (float)width;
                var hF = (float)height;

                // Fit to y or x
                var ratioF = (float)yHeight;

                // If the area is wider than the target, the window spans the full height;
                // otherwise it spans the full width. Three units come off that spanning side,
                // leaving 1.5-unit bars there too. For 800 × 600 at 16:9, 1.333 is not above
                // 1.778, so the window is 797 × 450. The top and bottom bars are then 75 high and
                // the side bars 1.5 wide.
                bool fitToHeight = (wF / hF) > ratioF;
                float maskW,
                    _;
                float maskH;

                if (fitToHeight)
                {
                    // over x edge, fit to y
                    var maskWidth = hF * ratioF;
                    _ = (wF - maskWidth) / 2f;
                    maskW = maskWidth;
                    maskH = hF - 3;
                }
                else
                {
                    // over y edge, fit to x
                    var maskHeight = wF * (1f / ratioF);
                    _ = (hF - maskHeight) / 2f;
                    maskW = wF - 3;
                    maskH = maskHeight;
                }

                // Top
                drawingSession.FillRectangle(0, 0, wF, (hF - maskH) / 2f, maskColor);
                // Bottom
                var maskBottom = hF - (hF - maskH) / 2f;
                drawingSession.FillRectangle(0, maskBottom, wF, hF - maskBottom, maskColor);
                // Left
                drawingSession.FillRectangle(0, 0, (wF - maskW) / 2f, hF, maskColor);
                // Right
                var maskRight = wF - (wF - maskW) / 2f;
                // maskRight is the window's right edge, 800 − 1.5 = 798.5 in the example above.
                drawingSession.FillRectangle(maskRight, 0, wF - maskRight, hF, maskColor);
            }

            return canvasImageSource;
        }
    }
}
