/*
 * Brightens each pixel by 30% of its own luminance, added equally to the three colour bytes. The
 * per-luma amounts come from a table built once in the constructor.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAGlowFilter : CABitmapFilter
{
    private readonly int[] _lumaContribution = new int[256];

    public CAGlowFilter()
    {
        const float strength = 0.3f;
        for (var i = 0; i < 256; i++)
        {
            _lumaContribution[i] = (int)(i * strength);
        }
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;
        var localLuma = _lumaContribution;

        for (var i = 0; i < len; i += 4)
        {
            var r = data[i + 2];
            var g = data[i + 1];
            var b = data[i];

            // Example: white (luma 255) adds 76, so a channel at 200 saturates at 255 through
            // Math.Min.
            var luma = (r * 77 + g * 151 + b * 28) >> 8;

            var add = localLuma[luma];

            data[i] = (byte)Math.Min(255, data[i] + add);
            data[i + 1] = (byte)Math.Min(255, data[i + 1] + add);
            data[i + 2] = (byte)Math.Min(255, data[i + 2] + add);
        }
    }
}
