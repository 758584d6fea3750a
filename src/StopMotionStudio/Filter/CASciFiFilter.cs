/*
 * Raises the first two bytes of each pixel by 20 and lowers the third by 20 through clamped tables
 * built in the constructor. Bytes of 235 and up saturate at 255 when raised, and bytes of 20 and
 * below drop to 0 when lowered.
 */
using System;

namespace StopMotionStudio.Filter;

public class CASciFiFilter : CABitmapFilter
{
    private readonly byte[] _lutAdd20 = new byte[256];
    private readonly byte[] _lutSub20 = new byte[256];

    public CASciFiFilter()
    {
        for (var i = 0; i < 256; i++)
        {
            _lutAdd20[i] = (byte)Math.Clamp(i + 20, 0, 255);
            _lutSub20[i] = (byte)Math.Clamp(i - 20, 0, 255);
        }
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;

        var localAdd = _lutAdd20;
        var localSub = _lutSub20;

        for (var i = 0; i < len; i += 4)
        {
            data[i] = localAdd[data[i]];

            data[i + 1] = localAdd[data[i + 1]];

            data[i + 2] = localSub[data[i + 2]];
        }
    }
}
