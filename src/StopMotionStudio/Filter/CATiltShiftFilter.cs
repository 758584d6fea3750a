/*
 * Blurs rows horizontally, more strongly the farther they lie from a sharp band across the middle
 * of the frame. It reads from a copy so that blurred pixels never feed into later ones.
 */
using StopMotionStudio.Filter;
using System;

namespace StopMotionStudio.Filter
{
    public class CATiltShiftFilter : CABitmapFilter
    {
        private byte[] _mOriginalBuf;

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;

            // Ensure original buffer is allocated once
            if (_mOriginalBuf == null || _mOriginalBuf.Length != length)
            {
                _mOriginalBuf = new byte[length];
            }

            // Fast native copy
            Buffer.BlockCopy(data, 0, _mOriginalBuf, 0, length);

            int centerY = height / 2;
            int focusBand = height / 8;

            for (int y = 0; y < height; y++)
            {
                int yWidth = y * width;
                // For height 1000 the center is 500 and the band is 125: row 300 gets radius 3 (a
                // 7-pixel window) and row 100 reaches the cap of 8. Rows within 19 of the band
                // edge keep radius 0 and are left untouched.
                int distFromCenter = Math.Abs(y - centerY) - focusBand;

                int blurRadius = distFromCenter > 0 ? Math.Min(distFromCenter / 20, 8) : 0;
                if (blurRadius == 0) continue; // Skip rows perfectly inside focus band

                for (int x = 0; x < width; x++)
                {
                    int p = (yWidth + x) << 2;

                    int rSum = 0, gSum = 0, bSum = 0, count = 0;

                    // Horizontal blur
                    for (int dx = -blurRadius; dx <= blurRadius; dx++)
                    {
                        int nx = x + dx;
                        if (nx >= 0 && nx < width)
                        {
                            int np = (yWidth + nx) << 2;
                            bSum += _mOriginalBuf[np];
                            gSum += _mOriginalBuf[np + 1];
                            rSum += _mOriginalBuf[np + 2];
                            count++;
                        }
                    }

                    // count is at least 1 because dx = 0 always lands inside the row; byte 3 is
                    // never changed.
                    data[p] = (byte)(bSum / count);
                    data[p + 1] = (byte)(gSum / count);
                    data[p + 2] = (byte)(rSum / count);
                }
            }
        }
    }
}
