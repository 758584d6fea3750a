/*
 * Three colour presets that differ only in their per-channel gains. Each pixel's three colour
 * bytes are pushed 50% further from their average, scaled by the preset gains, stretched 1.25
 * times around 128 and clamped; byte 3 is left alone.
 */
using StopMotionStudio.Filter;
using System;

namespace StopMotionStudio.Filter
{
    public class CAVividColdFilter : CABitmapFilter
    {
        protected override void ProcessImage(byte[] data, int width, int height)
        {
            var length = data.Length;
            // Steps through pixels four bytes at a time; width and height are not used.
            for (int idx = 0; idx < length; idx += 4)
            {
                var b = data[idx + 0];
                var g = data[idx + 1];
                var r = data[idx + 2];

                // Average luminance and saturation boost
                int lum = (r + g + b) / 3;
                float newR = 1.5f * (r - lum) + lum;
                float newG = 1.5f * (g - lum) + lum;
                float newB = 1.5f * (b - lum) + lum;

                // Cold Preset Color Scaling
                newR *= 0.80999994f;
                newG *= 0.85499996f;
                newB *= 1.08f;

                // Contrast boost around mid-gray
                int blueChannel = (int)((newR - 128f) * 1.25f + 128f);
                int greenChannel = (int)((newG - 128f) * 1.25f + 128f);
                int redChannel = (int)((newB - 128f) * 1.25f + 128f);

                // Output cleanly into BGR slots of the native canvas array
                data[idx] = (byte)Math.Clamp(redChannel, 0, 255);
                data[idx + 1] = (byte)Math.Clamp(greenChannel, 0, 255);
                data[idx + 2] = (byte)Math.Clamp(blueChannel, 0, 255);
            }
        }
    }

    /// <summary>
    /// Middle preset: red is raised 2% while green and blue drop to 85%.
    /// </summary>
    public class CAVividFilter : CABitmapFilter
    {
        protected override void ProcessImage(byte[] data, int width, int height)
        {
            var length = data.Length;
            for (int idx = 0; idx < length; idx += 4)
            {
                var b = data[idx + 0];
                var g = data[idx + 1];
                var r = data[idx + 2];

                // Average luminance and saturation boost
                int lum = (r + g + b) / 3;
                float newR = 1.5f * (r - lum) + lum;
                float newG = 1.5f * (g - lum) + lum;
                float newB = 1.5f * (b - lum) + lum;

                // Vivid Preset Color Scaling
                newR *= 1.0200001f;
                newG *= 0.85f;
                newB *= 0.85f;

                // Contrast boost around mid-gray
                int blueChannel = (int)((newR - 128f) * 1.25f + 128f);
                int greenChannel = (int)((newG - 128f) * 1.25f + 128f);
                int redChannel = (int)((newB - 128f) * 1.25f + 128f);

                // Output cleanly into BGR slots of the native canvas array
                data[idx] = (byte)Math.Clamp(redChannel, 0, 255);
                data[idx + 1] = (byte)Math.Clamp(greenChannel, 0, 255);
                data[idx + 2] = (byte)Math.Clamp(blueChannel, 0, 255);
            }
        }
    }

    /// <summary>
    /// Warm preset: red up 2%, green down to 93.5%, blue down to 76.5%.
    /// </summary>
    public class CAVividWarmFilter : CABitmapFilter
    {
        protected override void ProcessImage(byte[] data, int width, int height)
        {
            var length = data.Length;
            for (int idx = 0; idx < length; idx += 4)
            {
                var b = data[idx + 0];
                var g = data[idx + 1];
                var r = data[idx + 2];

                // Average luminance and saturation boost
                int lum = (r + g + b) / 3;
                float newR = 1.5f * (r - lum) + lum;
                float newG = 1.5f * (g - lum) + lum;
                float newB = 1.5f * (b - lum) + lum;

                // Warm Preset Color Scaling
                newR *= 1.0200001f;
                newG *= 0.93500006f;
                newB *= 0.765f;

                // Contrast boost around mid-gray
                int blueChannel = (int)((newR - 128f) * 1.25f + 128f);
                int greenChannel = (int)((newG - 128f) * 1.25f + 128f);
                int redChannel = (int)((newB - 128f) * 1.25f + 128f);

                // Output cleanly into BGR slots of the native canvas array
                data[idx] = (byte)Math.Clamp(redChannel, 0, 255);
                data[idx + 1] = (byte)Math.Clamp(greenChannel, 0, 255);
                data[idx + 2] = (byte)Math.Clamp(blueChannel, 0, 255);
            }
        }
    }
}
