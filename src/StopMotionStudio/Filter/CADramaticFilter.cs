using System;

namespace StopMotionStudio.Filter
{
    /// <summary>
    /// Desaturates color content and isolates aggressive luminance layout contrasts.
    /// </summary>
    public class CADramaticFilter : CABitmapFilter
    {
        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;
            for (int i = 0; i < length; i += 4)
            {
                int blue = data[i + 0];
                int green = data[i + 1];
                int red = data[i + 2];

                // Calculate baseline luminance anchor
                int lum = (red + blue + green) / 3;

                // Interpolate strict monochromatic boundaries by 70% while adjusting red luminance upwards
                float rF = (0.7f * (red - lum) + lum) * 1.1f;
                float gF = 0.7f * (green - lum) + lum;
                float bF = 0.7f * (blue - lum) + lum;

                // Contrast normalization mapping
                int out2 = (int)((rF * 0.8f - 127.5f) * 1.25f + 127.5f);
                int out1 = (int)((gF * 0.8f - 127.5f) * 1.25f + 127.5f);
                int out0 = (int)((bF * 0.8f - 127.5f) * 1.25f + 127.5f);

                data[i + 0] = (byte)Math.Clamp(out0, 0, 255);
                data[i + 1] = (byte)Math.Clamp(out1, 0, 255);
                data[i + 2] = (byte)Math.Clamp(out2, 0, 255);
            }
        }
    }
}
