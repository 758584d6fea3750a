/*
 * Makes each row symmetric by copying the left half's pixels, mirrored and including the fourth
 * byte, over the right half.
 */
namespace StopMotionStudio.Filter;

public class CAMirrorHorizontalFilter : CABitmapFilter
{
    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var halfWidth = width / 2;
        var stride = width << 2;

        for (var y = 0; y < height; y++)
        {
            var rowOffset = y * stride;
            // For width 5 the loop starts at column 2, which copies onto itself; column 3 then
            // takes column 1 and column 4 takes column 0.
            for (var x = halfWidth; x < width; x++)
            {
                var rightIdx = rowOffset + (x * 4);
                var leftIdx = rowOffset + ((width - 1 - x) * 4);

                data[rightIdx] = data[leftIdx];
                data[rightIdx + 1] = data[leftIdx + 1];
                data[rightIdx + 2] = data[leftIdx + 2];
                data[rightIdx + 3] = data[leftIdx + 3];
            }
        }
    }
}
