using System;

namespace StopMotionStudio.Filter
{
    /// <summary>
    /// Applies a steep gamma curve to the color channels.
    /// </summary>
    public class CACamoFilter : CABitmapFilter
    {
        private readonly byte[] _gammaLut = new byte[256];

        public CACamoFilter()
        {
            // Create a steep percussive contrast curve look up table
            float gammaStrength = 2.0f;
            for (int i = 0; i < 256; i++)
            {
                // Squares each normalised channel, darkening midtones, e.g. 128 becomes 64; 0 and
                // 255 stay fixed.
                int value = (int)((255.0 * Math.Pow(i / 255.0, gammaStrength)));
                _gammaLut[i] = (byte)Math.Clamp(value, 0, 255);
            }
        }

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;
            byte[] lut = _gammaLut;

            // Multiply pixels directly into look up table output in a fast loop
            for (int i = 0; i < length; i += 4)
            {
                data[i + 0] = lut[data[i + 0]]; // Blue
                data[i + 1] = lut[data[i + 1]]; // Green
                data[i + 2] = lut[data[i + 2]]; // Red
            }
        }
    }
}
