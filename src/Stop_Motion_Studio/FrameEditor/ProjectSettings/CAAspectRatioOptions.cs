/*
 * Maps preset names to width-to-height ratios, supplies a display order, and draws a 100 × 100
 * outline icon for each preset with Win2D. Lookups fall back to 16:9 for a missing or null name.
 * The icon code sizes a rectangle from a 40-unit short side, renders it to PNG and loads it into a
 * BitmapImage.
 */
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Windows.UI;

namespace Stop_Motion_Studio.FrameEditor.ProjectSettings
{
    public class CAAspectRatioOptions
    {
        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller's changes show up in every
        /// later lookup.
        /// </summary>
        public Dictionary<string, double> GetAspectRatios()
        {
            return aspectRatios;
        }

        /// <summary>
        /// Values are width over height: above 1 is landscape and below 1 is portrait. Several
        /// names share a ratio; for example, Youtube and 16:9 both give about 1.778.
        /// </summary>
        private readonly Dictionary<string, double> aspectRatios = new Dictionary<
            string,
            double
        >
        {
            ["Default"] = 16.0 / 9.0,
            ["Youtube"] = 16.0 / 9.0,
            ["TikTok"] = 9.0 / 16.0,
            ["Instagram"] = 9.0 / 16.0,
            ["Snapchat"] = 9.0 / 16.0,
            ["Cinema"] = 2.35,
            ["Widescreen"] = 1.85,
            ["9:16"] = 9.0 / 16.0,
            ["4:5"] = 4.0 / 5.0,
            ["3:4"] = 3.0 / 4.0,
            ["16:9"] = 16.0 / 9.0,
            ["2.39:1"] = 2.39,
            ["4:3"] = 4.0 / 3.0,
            ["1:1"] = 1.0,
            ["Instagram Reel"] = 4.0 / 5.0,
        };

        // Ordered list for display or iteration
        private readonly string[] orderedAspectRatios = new string[]
        {
            "Youtube",
            "TikTok",
            "Instagram",
            "Snapchat",
            "Instagram Reel",
            "Cinema",
            "Widescreen",
            "9:16",
            "4:5",
            "3:4",
            "16:9",
            "2.39:1",
            "4:3",
            "1:1",
        };

        /// <summary>
        /// Lists 14 of the 15 dictionary keys, leaving out Default. The array itself is returned,
        /// not a copy.
        /// </summary>
        public string[] GetAspectRatioOrder()
        {
            return orderedAspectRatios;
        }

        public double GetAspectRatio(string format)
        {
            // A null or unknown name yields 16:9 (about 1.778) rather than failing.
            if (format != null && aspectRatios.TryGetValue(format, out var value))
            {
                return value;
            }

            return 16.0 / 9.0;
        }

        // --- Icon drawing logic ---

        private Windows.Foundation.Size GetSizeForFormat(string format, double w = 40.0)
        {
            // Null or empty gives a square, and any other unknown name gets the 16:9 fallback.
            // With w = 40, Cinema gives 94 × 40, 9:16 gives 40 × 71.1, and 1:1 takes the else
            // branch as 40 × 40.
            if (string.IsNullOrEmpty(format))
                return new Windows.Foundation.Size(w, w);

            double ratio = GetAspectRatio(format);

            if (ratio > 1)
            {
                // Wide (Width > Height)
                return new Windows.Foundation.Size(w * ratio, w);
            }
            else
            {
                // Tall or square (Height >= Width)
                return new Windows.Foundation.Size(w, w * (1.0 / ratio));
            }
        }

        //  multiple outline-only icon use case
        internal async Task<BitmapImage?> GetImageWithIdentifier(string name)
        {
            // The widest preset, 2.39:1, gives 95.6 × 40, which still fits the 100-unit canvas
            // along with the 2-unit stroke.
            Windows.Foundation.Size canvasFxd = new Windows.Foundation.Size(100, 100);
            double w = 40;
            float corner = 8;

            Windows.Foundation.Size size = GetSizeForFormat(name, w);
            return await CreateRoundedRectImageAsync(
                canvasFxd,
                size,
                cornerRadius: corner,
                lineWidth: 2,
                strokeColor: Microsoft.UI.Colors.White,
                fillColor: null
            );
        }
        /// <summary>
        /// Draws one centred rounded rectangle on a transparent canvas and returns it as a
        /// BitmapImage. When a fill is given it is drawn first, so the outline sits on top.
        /// </summary>
        private async Task<BitmapImage?> CreateRoundedRectImageAsync(
            Windows.Foundation.Size canvasSize, // canvas size
            Windows.Foundation.Size rectSize, // rounded rect size
            float cornerRadius = 8f, // rounded corner radius
            float lineWidth = 2f, // stroke width
            Windows.UI.Color strokeColor = default,
            Windows.UI.Color? fillColor = null
        )
        {
            // A default (all-zero) color counts as unset and becomes white, so fully transparent
            // black can't be used as a stroke.
            if (
                strokeColor.A == 0
                && strokeColor.R == 0
                && strokeColor.G == 0
                && strokeColor.B == 0
            )
            {
                strokeColor = Microsoft.UI.Colors.White;
            }

            var device = Microsoft.Graphics.Canvas.CanvasDevice.GetSharedDevice();

            // At 96 DPI drawing units equal pixels, so the 100-unit canvas is 100 × 100 pixels.
            using var renderTarget = new Microsoft.Graphics.Canvas.CanvasRenderTarget(
                device,
                (float)canvasSize.Width,
                (float)canvasSize.Height,
                96
            );

            using (var ds = renderTarget.CreateDrawingSession())
            {
                ds.Clear(Microsoft.UI.Colors.Transparent);

                // Centres the rectangle; for Cinema, x = (100 − 94) / 2 = 3 and y = (100 − 40) / 2
                // = 30.
                float x = ((float)canvasSize.Width - (float)rectSize.Width) / 2;
                float y = ((float)canvasSize.Height - (float)rectSize.Height) / 2;

                var rect = new Windows.Foundation.Rect(
                    x,
                    y,
                    (float)rectSize.Width,
                    (float)rectSize.Height
                );

                if (fillColor.HasValue)
                {
                    ds.FillRoundedRectangle(
                        rect,
                        cornerRadius,
                        cornerRadius,
                        fillColor.Value
                    );
                }

                // The stroke is centred on the rectangle's edge, so half the line width falls
                // outside it.
                ds.DrawRoundedRectangle(rect, cornerRadius, cornerRadius, strokeColor, lineWidth);
            }

            BitmapImage image = new BitmapImage();
            // The PNG passes through an in-memory stream that is disposed only after
            // SetSourceAsync has read it.
            using (var stream = new Windows.Storage.Streams.InMemoryRandomAccessStream())
            {
                await renderTarget.SaveAsync(
                    stream,
                    Microsoft.Graphics.Canvas.CanvasBitmapFileFormat.Png
                );
                await image.SetSourceAsync(stream);
            }

            return image;
        }
    }
}
