/*
 * Maps each pixel's luminance onto a two-tone ramp with raised floors, stretches the contrast, and
 * writes the result back in place.
 */
using System;

namespace StopMotionStudio.Filter;

public class CADueToneFilter : CABitmapFilter
{
    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;
        for (var i = 0; i < len; i += 4)
        {
            var b = data[i];
            var g = data[i + 1];
            var r = data[i + 2];

            // The weights sum to 256, so the shift yields 0..255, and white stays 255.
            var num = (r * 77 + g * 151 + b * 28) >> 8;

            var v1 = num * 100 / 255;
            var v2 = num * 230 / 255;
            var v3 = num * 235 / 255;

            // Because of these floors, luma 0 still ends as red 41 and blue 131 after the 1.5×
            // stretch, so shadows keep a tint.
            v1 = Math.Max(70, v1);
            v2 = Math.Max(0, v2);
            v3 = Math.Max(130, v3);

            var num2 = (int)((v3 * 1f - 127.5f) * 1.5f + 127.5f);
            var num3 = (int)((v2 * 1f - 127.5f) * 1.5f + 127.5f);
            var num4 = (int)((v1 * 1f - 127.5f) * 1.5f + 127.5f);

            data[i] = (byte)Math.Clamp(num2, 0, 255);
            data[i + 1] = (byte)Math.Clamp(num3, 0, 255);
            data[i + 2] = (byte)Math.Clamp(num4, 0, 255);
        }
    }
}
