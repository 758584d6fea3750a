/*
 * Brightens and warms colours with a color-dodge blend against a fixed colour per channel. The
 * blends are precomputed into three tables and then looked up for every colour byte.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAOldWorldFilter : CABitmapFilter
{
    private readonly byte[] _lutR = new byte[256];
    private readonly byte[] _lutG = new byte[256];
    private readonly byte[] _lutB = new byte[256];

    public CAOldWorldFilter()
    {
        const int rBlend = 153;
        const int gBlend = 63;
        const int bBlend = 63;

        for (var i = 0; i < 256; i++)
        {
            _lutR[i] = CalculateColorDodge(i, rBlend);
            _lutG[i] = CalculateColorDodge(i, gBlend);
            _lutB[i] = CalculateColorDodge(i, bBlend);
        }
    }

    private byte CalculateColorDodge(int baseColor, int blendColor)
    {
        // This guard avoids dividing by zero when the blend colour is 255.
        if (blendColor == 255)
        {
            return 255;
        }

        // The shift multiplies by 256. With red's blend of 153 the divisor is 102, so input 50
        // gives 12800 / 102 = 125 and inputs from 102 saturate. With 63 the divisor is 192, which
        // saturates from input 192.
        var res = (baseColor << 8) / (255 - blendColor);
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
