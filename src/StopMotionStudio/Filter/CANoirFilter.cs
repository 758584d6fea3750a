/*
 * Produces high-contrast grayscale by passing each pixel's luminance through a table that scales
 * by 0.8 and then stretches contrast 1.5× around 128.
 */
using System;

namespace StopMotionStudio.Filter;

public class CANoirFilter : CABitmapFilter
{
    private readonly byte[] _noirLut = new byte[256];

    public CANoirFilter()
    {
        for (var i = 0; i < 256; i++)
        {
            var c = i * 0.8f;
            // Example: luma 100 becomes 80, then (80 - 128) * 1.5 + 128 = 56; luma 255 becomes
            // 204, then 242.
            c = ((c - 128f) * 1.5f) + 128f;
            _noirLut[i] = (byte)Math.Clamp(c, 0f, 255f);
        }
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;
        var localLut = _noirLut;

        for (var i = 0; i < len; i += 4)
        {
            var r = data[i + 2];
            var g = data[i + 1];
            var b = data[i];

            var luma = (r * 77 + g * 151 + b * 28) >> 8;

            var val = localLut[luma];

            data[i] = val;
            data[i + 1] = val;
            data[i + 2] = val;
        }
    }
}
