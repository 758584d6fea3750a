/*
 * Converts each pixel to a warm monochrome by mapping its luminance through static red, green and
 * blue tables offset by +40, +20 and -30. The tables are shared by every instance and filled
 * during the first construction, guarded by _lutsInitialized.
 */
using System;

namespace StopMotionStudio.Filter;

public class CASepiaFilter : CABitmapFilter
{
    private static readonly byte[] LutR = new byte[256];
    private static readonly byte[] LutG = new byte[256];
    private static readonly byte[] LutB = new byte[256];
    private static bool _lutsInitialized;

    public CASepiaFilter()
    {
        InitializeLuts();
    }

    private static void InitializeLuts()
    {
        if (_lutsInitialized)
        {
            return;
        }

        for (var i = 0; i < 256; i++)
        {
            var rVal = i + 40;
            var gVal = i + 20;
            var bVal = i - 30;

            LutR[i] = (byte)Math.Clamp(rVal, 0, 255);
            LutG[i] = (byte)Math.Clamp(gVal, 0, 255);
            LutB[i] = (byte)Math.Clamp(bVal, 0, 255);
        }

        _lutsInitialized = true;
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;
        var
            rLut = LutR;
        var gLut = LutG;
        var bLut = LutB;

        for (var i = 0; i < len; i += 4)
        {
            // Luminance is computed before any byte is overwritten. For example, luma 100 gives
            // red 140, green 120 and blue 70, and luma 0 gives 40, 20 and 0.
            var lum = (data[i + 2] * 77 + data[i + 1] * 151 + data[i] * 28) >> 8;
            data[i + 2] = rLut[lum];
            data[i + 1] = gLut[lum];
            data[i] = bLut[lum];
        }
    }
}
