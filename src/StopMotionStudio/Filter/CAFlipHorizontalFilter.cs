/*
 * Mirrors the image left to right in place by swapping each left-half pixel, all four bytes, with
 * its counterpart in the right half.
 */
namespace StopMotionStudio.Filter;

public class CAFlipHorizontalFilter : CABitmapFilter
{
    protected override void ProcessImage(byte[] data, int width, int height)
    {
        // For odd widths the middle column stays put; width 5 swaps columns 0↔4 and 1↔3.
        var halfWidth = width / 2;

        for (var y = 0; y < height; y++)
        {
            var rowOffset = y * width;
            for (var x = 0; x < halfWidth; x++)
            {
                // The shift multiplies by four bytes per pixel. Rows start at y * width pixels, so
                // the buffer must be packed at exactly width * 4 bytes per row.
                var leftIdx = (rowOffset + x) << 2;
                var rightIdx = (rowOffset + (width - 1 - x)) << 2;

                var tR = data[leftIdx];
                var tG = data[leftIdx + 1];
                var tB = data[leftIdx + 2];
                var tA = data[leftIdx + 3];

                data[leftIdx] = data[rightIdx];
                data[leftIdx + 1] = data[rightIdx + 1];
                data[leftIdx + 2] = data[rightIdx + 2];
                data[leftIdx + 3] = data[rightIdx + 3];

                data[rightIdx] = tR;
                data[rightIdx + 1] = tG;
                data[rightIdx + 2] = tB;
                data[rightIdx + 3] = tA;
            }
        }
    }
}
