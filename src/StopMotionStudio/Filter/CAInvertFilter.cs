/*
 * Inverts each colour byte through a table built in the constructor, leaving the fourth byte
 * alone.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAInvertFilter : CABitmapFilter
{
    private readonly byte[] _precalcInvert = new byte[256];

    public CAInvertFilter()
    {
        for (var i = 0; i < 256; i++)
        {
            // The 1.55 gain brightens the inverse; for example, 100 gives 155 * 1.55 = 240, and
            // every input up to 90 clamps to 255.
            var val = (int)((255 - i) * 1.55f);
            _precalcInvert[i] = (byte)Math.Clamp(val, 0, 255);
        }
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;
        var localLut = _precalcInvert;

        for (var i = 0; i < len; i += 4)
        {
            data[i] = localLut[data[i]];
            data[i + 1] = localLut[data[i + 1]];
            data[i + 2] = localLut[data[i + 2]];
        }
    }
}
