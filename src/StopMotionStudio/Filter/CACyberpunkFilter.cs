using System;

namespace StopMotionStudio.Filter
{
    /// <summary>
    /// Isolates blue shadows and magenta highlights to emulate cyberpunk nightlife aesthetics.
    /// </summary>
    public class CACyberpunkFilter : CABitmapFilter
    {
        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;
            for (int i = 0; i < length; i += 4)
            {
                int blue = data[i + 0];
                int green = data[i + 1];
                int red = data[i + 2];

                // --- Split Toning Channels ---
                // Calculate baseline structural luminance
                int lum = (red * 77 + green * 151 + blue * 28) >> 8;

                // Map luminance to a clean shadow-to-highlight neon split path
                // Midtones shift toward clean Blues, highlights shift toward vibrant Magenta
                int tR = lum * 255 / 255;
                int tG = lum * 40 / 255;
                int tB = lum * 150 / 255;

                // Keep a minimum tone per channel
                tR = Math.Max(20, tR);
                tG = Math.Max(10, tG);
                tB = Math.Max(80, tB);

                // Contrast expansion
                int out2 = (int)((((tR * 1.1f / 255f) - 0.5f) * 1.6f) * 255f + 127f);
                int out1 = (int)((((tG * 1.1f / 255f) - 0.5f) * 1.6f) * 255f + 127f);
                int out0 = (int)((((tB * 1.1f / 255f) - 0.5f) * 1.6f) * 255f + 127f);

                data[i + 0] = (byte)Math.Clamp(out0, 0, 255);
                data[i + 1] = (byte)Math.Clamp(out1, 0, 255);
                data[i + 2] = (byte)Math.Clamp(out2, 0, 255);
            }
        }
    }
}
