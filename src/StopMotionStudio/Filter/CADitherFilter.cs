/*
 * Turns each frame into four grey levels with a 4 by 4 ordered dither, so that in-between shades
 * appear as patterns of the two nearest levels. The constructor precomputes the output levels and
 * per-value lookup tables, and ProcessImage compares each pixel's fractional part with the matrix
 * entry for its position.
 */
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;

namespace StopMotionStudio.Filter
{
    /// <summary>
    /// Applies a 4x4 ordered dither pattern.
    /// </summary>
    public class CADitherFilter : CABitmapFilter
    {
        // 4x4 Ordered Bayer-style Dither Matrix
        private readonly int[] _matrix = new int[]
        {
            0, 14,  3, 13,
            11,  5,  8,  6,
            12,  2, 15,  1,
            7,  9,  4, 10
        };

        private readonly int[] _map;
        private readonly bool _colorDither;
        /// <summary>
        /// For a value v, _div holds its base level 0 to 2 and _mod a fraction 0 to 16, on the same
        /// scale as the matrix entries 0 to 15.
        /// </summary>
        private readonly int[] _mod = new int[256];
        private readonly int[] _div = new int[256];

        public CADitherFilter()
        {
            int palette = 4;
            _colorDither = false;

            _map = new int[palette];
            for (int i = 0; i < palette; i++)
            {
                // With 4 levels this gives 0, 85, 170 and 255.
                _map[i] = (255 * i) / (palette - 1);
            }

            int modDiv = 17;
            for (int i = 0; i < 256; i++)
            {
                _div[i] = ((palette - 1) * i) / 256;
                _mod[i] = (i * modDiv) / 256;
            }
        }

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int[] matrix = _matrix;
            int[] div = _div;
            int[] mod = _mod;
            int[] map = _map;

            int i = 0; // Linear offset pointer

            for (int y = 0; y < height; y++)
            {
                // Row y mod 4 selects one row of four matrix entries, and x mod 4 below selects
                // the column within it.
                int yOffset = (y & 3) << 2;

                for (int x = 0; x < width; x++)
                {
                    int offset = matrix[yOffset + (x & 3)];

                    if (_colorDither)
                    {
                        int r = data[i + 0];
                        int g = data[i + 1];
                        int b = data[i + 2];

                        data[i + 0] = (byte)map[(mod[r] > offset) ? div[r] + 1 : div[r]];
                        data[i + 1] = (byte)map[(mod[g] > offset) ? div[g] + 1 : div[g]];
                        data[i + 2] = (byte)map[(mod[b] > offset) ? div[b] + 1 : div[b]];
                    }
                    else
                    {
                        // Luminance: ((data[i + 2] * 77 + data[i + 1] * 151 + data[i] * 28) >> 8)
                        int lum = (data[i + 2] * 77 + data[i + 1] * 151 + data[i] * 28) >> 8;

                        // Example: luma 100 has base level 1 and fraction 6, so against entry 5 it
                        // rounds up to 170 and against entry 8 it stays at 85. Luma 255 has
                        // fraction 16, above every entry, so it always reaches 255.
                        byte val = (byte)map[(mod[lum] > offset) ? div[lum] + 1 : div[lum]];

                        data[i + 0] = val;  // Blue
                        data[i + 1] = val;  // Green
                        data[i + 2] = val;  // Red
                                            // Alpha (data[i + 3]) is left completely untouched
                    }
                    i += 4;
                }
            }
        }
    }
}
