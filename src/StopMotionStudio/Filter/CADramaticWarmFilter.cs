/*
 * Warms each pixel and raises its contrast in place. Offsets 0, 1 and 2 are treated as blue, green
 * and red, and the fourth byte is left alone.
 */
using System;

namespace StopMotionStudio.Filter;

public class CADramaticWarmFilter : CABitmapFilter
{
    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;
        for (var i = 0; i < len; i += 4)
        {
            var b = data[i];
            var g = data[i + 1];
            var r = data[i + 2];

            var p = (r + g + b) / 3;

            var t = 0.75f * (b - p) + p;
            var t2 = 0.75f * (g - p) + p;
            var ff = 0.75f * (r - p) + p;

            ff *= 1.2f;
            t2 *= 1.05f;
            t *= 0.85f;

            // Example: ff = 200 gives (170 - 127.5) * 1.2 + 127.5 = 178.5, which the cast
            // truncates to 178. The clamps below catch anything outside 0..255.
            var num = (int)((ff * 0.85f - 127.5f) * 1.2f + 127.5f);
            var num2 = (int)((t2 * 0.85f - 127.5f) * 1.2f + 127.5f);
            var num3 = (int)((t * 0.85f - 127.5f) * 1.2f + 127.5f);

            data[i] = (byte)Math.Clamp(num3, 0, 255);
            data[i + 1] = (byte)Math.Clamp(num2, 0, 255);
            data[i + 2] = (byte)Math.Clamp(num, 0, 255);
        }
    }
}
