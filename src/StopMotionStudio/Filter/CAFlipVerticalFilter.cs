/*
 * Flips the image top to bottom in place by swapping whole rows through a scratch row buffer that
 * persists between calls.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAFlipVerticalFilter : CABitmapFilter
{
    private byte[] _rowBuffer;

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var rowLen = width << 2;
        var halfHeight = height / 2;

        // The buffer is reallocated only when the row length changes, so frames of the same width
        // reuse it.
        if (_rowBuffer == null || _rowBuffer.Length != rowLen)
        {
            _rowBuffer = new byte[rowLen];
        }

        var dataSpan = data.AsSpan();
        var bufferSpan = _rowBuffer.AsSpan();

        // For odd heights the middle row is left unmoved; height 3 swaps only rows 0 and 2.
        for (var y = 0; y < halfHeight; y++)
        {
            var topOffset = y * rowLen;
            var bottomOffset = ((height - 1 - y) * rowLen);

            var topRow = dataSpan.Slice(topOffset, rowLen);
            var bottomRow = dataSpan.Slice(bottomOffset, rowLen);

            topRow.CopyTo(bufferSpan);
            bottomRow.CopyTo(topRow);
            bufferSpan.CopyTo(bottomRow);
        }
    }
}
