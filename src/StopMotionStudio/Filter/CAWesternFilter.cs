using StopMotionStudio.Filter;
using System;

namespace StopMotionStudio.Filter
{
    /// <summary>
    /// Wobbles rows slightly, softens saturation and applies a per-channel blend tint through
    /// lookup tables.
    /// </summary>
    public class CAWesternFilter : CABitmapFilter
    {
        private byte[] _mSourceBuf;
        /// <summary>
        /// Phase advances per frame, not per second, so wave speed follows the frame rate.
        /// </summary>
        private float _time = 0f;

        // LUT lookup arrays for ultra-fast dynamic color blending
        private readonly byte[] _lutR = new byte[256];
        private readonly byte[] _lutG = new byte[256];
        private readonly byte[] _lutB = new byte[256];

        public CAWesternFilter()
        {
            // Precompute dynamic channel blends across all 256 possible intensity values
            for (int i = 0; i < 256; i++)
            {
                // Each channel uses its own blend constant: 10 for red, 127 for green, 168 for
                // blue.
                _lutR[i] = CalculateWesternBlend(i, 10);
                _lutG[i] = CalculateWesternBlend(i, 127);
                _lutB[i] = CalculateWesternBlend(i, 168);
            }
        }

        private byte CalculateWesternBlend(int pixelVal, int blendColor)
        {
            // Result = 255 - 2 * (255 - base) * (255 - blend) / 255
            return (byte)Math.Clamp(255 - 2 * (255 - blendColor) * (255 - pixelVal) / 255, 0, 255);
        }

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;

            // Allocate temporary clean source buffer once
            if (_mSourceBuf == null || _mSourceBuf.Length != length)
            {
                _mSourceBuf = new byte[length];
            }
            System.Buffer.BlockCopy(data, 0, _mSourceBuf, 0, length);

            for (int y = 0; y < height; y++)
            {
                // Calculate dynamic localized horizontal wave offset per row
                int offset = (int)(Math.Sin(y * 0.1 + _time) * 3.0);
                int yWidth = y * width;

                for (int x = 0; x < width; x++)
                {
                    // Pixel index in BGRA format
                    int p = (yWidth + x) << 2;

                    // Clamp the shifted sample to the image edges
                    int shiftedX = Math.Clamp(x + offset, 0, width - 1);
                    int shiftedP = (yWidth + shiftedX) << 2;

                    // 1. Read clean sample intensity values from shifted location
                    int b = _mSourceBuf[shiftedP];
                    int g = _mSourceBuf[shiftedP + 1];
                    int r = _mSourceBuf[shiftedP + 2];

                    // 2. Calculate pixel luminance grayscale sum
                    int gray = (r + g + b) / 3;

                    // 3. Desaturate colors by 30% back towards dynamic grayscale
                    int finalR = (int)((r - gray) * 0.70f + gray);
                    int finalG = (int)((g - gray) * 0.70f + gray);
                    int finalB = (int)((b - gray) * 0.70f + gray);

                    // 4. Lookup precalculated blend intensities (Tint: #0a7fa8)
                    data[p] = _lutB[Math.Clamp(finalB, 0, 255)]; // Blue Baseline = 168
                    data[p + 1] = _lutG[Math.Clamp(finalG, 0, 255)]; // Green Baseline = 127
                    data[p + 2] = _lutR[Math.Clamp(finalR, 0, 255)]; // Red Baseline = 10
                }
            }

            // 5. Increment sine phase accumulator by 0.4f per frame
            _time += 0.4f;
        }
    }
}
