/*
 * Inverts each pixel and converts it to gray with weights of 77, 151 and 28 out of 256. It then
 * tints the result by raising bytes 0 and 1 by 20 and lowering byte 2 by 20.
 */
using System;

namespace StopMotionStudio.Filter
{
    public class CAXRayFilter : CABitmapFilter
    {
        protected override void ProcessImage(byte[] data, int width, int height)
        {
            var length = data.Length;
            for (int idx = 0; idx < length; idx += 4)
            {
                int b = 255 - data[idx + 0];
                int g = 255 - data[idx + 1];
                int r = 255 - data[idx + 2];

                // Luminance (Grayscale)
                int gray = (r * 77 + g * 151 + b * 28) >> 8;

                // Deep X-Ray Cyber Tint
                data[idx + 0] = (byte)Math.Clamp(gray + 20, 0, 255);
                data[idx + 1] = (byte)Math.Clamp(gray + 20, 0, 255);
                data[idx + 2] = (byte)Math.Clamp(gray - 20, 0, 255);
            }
        }
    }
}
