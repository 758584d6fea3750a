/*
 * Turns the image into green-tinted luminance modulated by a wave across the columns. The wave's
 * phase _offset advances by 0.1 after every frame, so repeated calls animate the stripes.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAMatrixFilter : CABitmapFilter
{
    private float _offset;
    private readonly byte[] _greenLut = new byte[256];

    public CAMatrixFilter()
    {
        for (var i = 0; i < 256; i++)
        {
            _greenLut[i] = (byte)Math.Min(255f, i * 1.2f);
        }
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;
        var localLut = _greenLut;

        for (var y = 0; y < height; y++)
        {
            var rowOffset = y * width;
            for (var x = 0; x < width; x++)
            {
                var index = (rowOffset + x) << 2;

                var b = data[index];
                var g = data[index + 1];
                var r = data[index + 2];

                var origL = (r * 77 + g * 151 + b * 28) >> 8;

                // flow lies in 0..2, since sin times cos is within -1..1 before the +1. Luminance
                // can therefore be darkened or up to doubled, then clamped.
                var flow = (float)(Math.Sin(x * 0.5f) * Math.Cos((x * 0.2f) + _offset) + 1.0);
                var val = (int)(origL * flow);
                val = Math.Clamp(val, 0, 255);

                data[index] = (byte)(val * 0.2f);
                // From the same val, green gets 1.2× capped at 255, the first byte 0.2× and the
                // third 0.1×. For example, val 200 gives 40, 240 and 20.
                data[index + 1] = localLut[val];
                data[index + 2] = (byte)(val * 0.1f);
            }
        }

        _offset += 0.1f;
    }
}
