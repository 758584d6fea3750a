namespace StopMotionStudio.Filter
{
    /// <summary>
    /// Blends structural contrast curves with a partial desaturation layout overlay.
    /// </summary>
    public class CABleachBypassFilter : CABitmapFilter
    {
        private readonly byte[] _contrastLut = new byte[256];

        public CABleachBypassFilter()
        {
            // Pre-calculate aggressive midtone contrast steps
            for (int i = 0; i < 256; i++)
            {
                float val = i / 255f;
                // Smoothstep keeps 0 and 255 fixed and steepens midtones, e.g. 64 maps to about
                // 40.
                float curved = val * val * (3.0f - 2.0f * val); // Standard smoothstep curve
                _contrastLut[i] = (byte)(curved * 255f);
            }
        }

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;
            byte[] lut = _contrastLut;

            for (int i = 0; i < length; i += 4)
            {
                // Blue = 0, Green = 1, Red = 2
                int blue = data[i + 0];
                int green = data[i + 1];
                int red = data[i + 2];

                // Standard luminance calc
                int lum = (red * 77 + green * 151 + blue * 28) >> 8;

                // Linear Blend: 50% original color + 50% shifted luminance brightness
                data[i + 0] = lut[(blue + lum) >> 1];
                data[i + 1] = lut[(green + lum) >> 1];
                data[i + 2] = lut[(red + lum) >> 1];
            }
        }
    }
}
