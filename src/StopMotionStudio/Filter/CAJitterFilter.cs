/*
 * Shifts the whole frame by a random offset of up to two pixels in each direction and fills the
 * uncovered edge with black. The frame is first copied into a buffer reused across calls, then
 * cleared. Each destination row is copied back from the shifted source row in that copy.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAJitterFilter : CABitmapFilter
{
    private byte[] _copyBuffer;
    private readonly Random _random = new();

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var totalLen = data.Length;
        var stride = width << 2;

        if (_copyBuffer == null || _copyBuffer.Length != totalLen)
        {
            _copyBuffer = new byte[totalLen];
        }

        // The copy must come before the clear, because the shifted rows are read from this
        // snapshot.
        Array.Copy(data, _copyBuffer, totalLen);

        for (var i = 0; i < totalLen; i += 4)
        {
            data[i] = 0;
            data[i + 1] = 0;
            data[i + 2] = 0;
            data[i + 3] = 255;
        }

        // Next's upper bound is exclusive, so each offset falls in -2..2.
        var dx = _random.Next(-2, 3);
        var dy = _random.Next(-2, 3);

        var srcSpan = _copyBuffer.AsSpan();
        var dstSpan = data.AsSpan();

        for (var y = 0; y < height; y++)
        {
            var srcY = y - dy;
            if (srcY >= 0 && srcY < height)
            {
                var rowSrc = srcY * stride;
                var rowDest = y * stride;

                var offsetX = dx * 4;
                // Example: width 10 (stride 40) with dx = 2 gives offsetX 8. Thirty-two bytes are
                // copied from source byte 0 to destination byte 8, leaving the first two pixels
                // black.
                var copyWidth = stride - Math.Abs(offsetX);

                var startSrc = offsetX > 0 ? 0 : -offsetX;
                var startDest = offsetX > 0 ? offsetX : 0;

                srcSpan.Slice(rowSrc + startSrc, copyWidth).CopyTo(dstSpan.Slice(rowDest + startDest, copyWidth));
            }
        }
    }
}
