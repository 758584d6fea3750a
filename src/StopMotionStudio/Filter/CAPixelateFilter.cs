/*
 * Pixelates the image in place by copying the top-left pixel of each square block over the rest of
 * that block, leaving fourth bytes unchanged. Blocks are 16 pixels wide for images wider than 1000
 * and 8 otherwise.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAPixelateFilter : CABitmapFilter
{
    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var blockSize = width > 1000 ? 16 : 8;

        for (var y = 0; y < height; y += blockSize)
        {
            for (var x = 0; x < width; x += blockSize)
            {
                var index = ((y * width) + x) << 2;
                // Skips any block whose first pixel would lie past the end of the buffer.
                if (index >= data.Length)
                {
                    continue;
                }

                var bVal = data[index];
                var gVal = data[index + 1];
                var rVal = data[index + 2];

                // These limits trim blocks at the right and bottom edges; for example, width 20
                // with block size 8 gives a last block covering columns 16..19.
                var yLimit = Math.Min(y + blockSize, height);
                var xLimit = Math.Min(x + blockSize, width);

                for (var inner_y = y; inner_y < yLimit; inner_y++)
                {
                    var rowInnerOffset = inner_y * width;
                    for (var inner_x = x; inner_x < xLimit; inner_x++)
                    {
                        var innerIndex = (rowInnerOffset + inner_x) << 2;
                        data[innerIndex] = bVal;
                        data[innerIndex + 1] = gVal;
                        data[innerIndex + 2] = rVal;
                    }
                }
            }
        }
    }
}
