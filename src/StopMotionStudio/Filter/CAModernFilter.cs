/*
 * Tints the image by remapping each colour byte through a per-channel table. In the constructor
 * each channel's table is filled from its own fixed colour using CalculateBlend.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAModernFilter : CABitmapFilter
{
    private readonly byte[] _lutR = new byte[256];
    private readonly byte[] _lutG = new byte[256];
    private readonly byte[] _lutB = new byte[256];

    public CAModernFilter()
    {
        const int rOverlay = 50;
        const int gOverlay = 108;
        const int bOverlay = 6;

        for (var i = 0; i < 256; i++)
        {
            _lutR[i] = CalculateBlend(i, rOverlay);
            _lutG[i] = CalculateBlend(i, gOverlay);
            _lutB[i] = CalculateBlend(i, bOverlay);
        }
    }

    private byte CalculateBlend(int pixelVal, int blendColor)
    {
        // Integer math: pixel 0 with colour 50 gives 255 - 2 * 205 * 255 / 255 = -155, clamped to
        // 0. Pixel 255 always gives 255, and darker pixels fall off twice as fast as a plain
        // screen.
        var res = 255 - (2 * (255 - blendColor) * (255 - pixelVal) / 255);
        return (byte)Math.Clamp(res, 0, 255);
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;

        for (var i = 0; i < len; i += 4)
        {
            data[i] = _lutB[data[i]];
            data[i + 1] = _lutG[data[i + 1]];
            data[i + 2] = _lutR[data[i + 2]];
        }
    }
}
