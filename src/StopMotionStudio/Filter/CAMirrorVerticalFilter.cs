/*
 * Overwrites the bottom half with the top half reflected, one row at a time. For odd heights the
 * middle row copies onto itself.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAMirrorVerticalFilter : CABitmapFilter
{
    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var rowLen = width * 4;

        var halfHeight = height / 2;
        for (var y = halfHeight; y < height; y++)
        {
            var mirrorY = height - 1 - y;

            var dstOffset = y * rowLen;
            var srcOffset = mirrorY * rowLen;

            Array.Copy(data, srcOffset, data, dstOffset, rowLen);
        }
    }
}
