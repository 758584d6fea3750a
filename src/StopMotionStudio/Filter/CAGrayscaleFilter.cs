/*
 * Replaces each pixel's three colour bytes with their weighted luminance. The weights sum to 256,
 * so white stays 255; the fourth byte is untouched.
 */
namespace StopMotionStudio.Filter;

public class CAGrayscaleFilter : CABitmapFilter
{
    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;
        for (var i = 0; i < len; i += 4)
        {
            var b = data[i];
            var g = data[i + 1];
            var r = data[i + 2];

            var gray = (byte)((r * 77 + g * 151 + b * 28) >> 8);

            data[i] = gray;
            data[i + 1] = gray;
            data[i + 2] = gray;
        }
    }
}
