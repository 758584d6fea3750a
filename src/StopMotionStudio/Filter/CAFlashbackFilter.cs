/*
 * Desaturates each pixel to 30% of its colour distance from the average, lifts red and green to at
 * least 80, then applies a dimming contrast stretch in place.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAFlashbackFilter : CABitmapFilter
{
    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;
        for (var i = 0; i < len; i += 4)
        {
            var b = data[i];
            var g = data[i + 1];
            var r = data[i + 2];

            var lum = (r + g + b) / 3;

            var row1 = 0.3f * (b - lum) + lum;
            var row2 = 0.3f * (g - lum) + lum;
            var row3 = 0.3f * (r - lum) + lum;

            row3 = Math.Max(80.0f, row3);
            row2 = Math.Max(80.0f, row2);
            row1 = Math.Max(0.0f, row1);

            // Example: the floor of 80 gives (64 - 127.5) * 1.75 + 127.5 = 16.375, stored as 16.
            // The int cast truncates before the clamp.
            row3 = (int)((row3 * 0.8f - 127.5f) * 1.75f + 127.5f);
            row2 = (int)((row2 * 0.8f - 127.5f) * 1.75f + 127.5f);
            row1 = (int)((row1 * 0.8f - 127.5f) * 1.75f + 127.5f);

            data[i] = (byte)Math.Clamp(row1, 0, 255);
            data[i + 1] = (byte)Math.Clamp(row2, 0, 255);
            data[i + 2] = (byte)Math.Clamp(row3, 0, 255);
        }
    }
}
