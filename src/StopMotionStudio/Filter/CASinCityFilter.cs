/*
 * Keeps strongly red pixels in colour and turns every other pixel into high-contrast grayscale, in
 * place.
 */
using System;

namespace StopMotionStudio.Filter;

public class CASinCityFilter : CABitmapFilter
{
    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;
        for (var i = 0; i < len; i += 4)
        {
            var b = data[i];
            var g = data[i + 1];
            var r = data[i + 2];

            // A pixel counts as red only when red exceeds each of the other two by more than 60.
            // For example, red 200, green 100, blue 100 qualifies and becomes 240, 80 and 80.
            var redDominance = r > g + 60 && r > b + 60;

            if (redDominance)
            {
                data[i + 2] = (byte)Math.Clamp((int)(r * 1.2f), 0f, 255f);
                data[i + 1] = (byte)(g * 0.8f);
                data[i] = (byte)(b * 0.8f);
            }
            else
            {
                var lum = (r * 77 + g * 151 + b * 28) >> 8;

                // Contrast is 1.5× around 128: luma 50 gives 11, and luma 220 gives 266, which
                // clamps to 255.
                var contrast = ((lum - 128) * 1.5f) + 128;

                var grayFinal = (byte)Math.Clamp((int)contrast, 0, 255);

                data[i] = grayFinal;
                data[i + 1] = grayFinal;
                data[i + 2] = grayFinal;
            }
        }
    }
}
