/*
 * Gives a frame a worn tape look in place, with a copy of the original feeding all reads. Byte 2
 * of each pixel is taken from a pixel shifted left by a random 2 to 7 pixels per frame. Rare rows
 * are torn sideways, and alternate pairs of rows are darkened.
 */
using StopMotionStudio.Filter;
using System;

namespace StopMotionStudio.Filter
{
    public class CAVHSFilter : CABitmapFilter
    {
        private byte[] _tempProcessingBuf;
        private Random _rnd = new Random();

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;

            // Ensure scratch buffer is allocated once
            if (_tempProcessingBuf == null || _tempProcessingBuf.Length != length)
            {
                _tempProcessingBuf = new byte[length];
            }

            // Keep original frame intact for lookups
            Array.Copy(data, _tempProcessingBuf, length);

            int chromaOffset = _rnd.Next(2, 8);

            for (int y = 0; y < height; y++)
            {
                int yWidth = y * width;

                // Occasional horizontal tracking glitch on individual rows
                int rowTearOffset = _rnd.Next(0, 100) > 98 ? _rnd.Next(-10, 10) : 0;

                // 70% scanline brightness mask
                float scanlineMask = (y % 4 >= 2) ? 0.7f : 1.0f;

                for (int x = 0; x < width; x++)
                {
                    int p = (yWidth + x) << 2;

                    int currentX = Math.Clamp(x + rowTearOffset, 0, width - 1);
                    int shiftX = Math.Clamp(x - chromaOffset + rowTearOffset, 0, width - 1);

                    int p1 = (yWidth + currentX) << 2;
                    int p2 = (yWidth + shiftX) << 2;

                    // Fast BGRA reads
                    int r = _tempProcessingBuf[p1];
                    int g = _tempProcessingBuf[p1 + 1];
                    // Byte 2 comes from the shifted pixel while bytes 0 and 1 stay at the torn
                    // position, which separates that channel horizontally.
                    int b = _tempProcessingBuf[p2 + 2];

                    int avg = (r + g + b) / 3;

                    // Partial desaturation with scanline mask
                    data[p] = (byte)Math.Clamp(((0.75f * (r - avg)) + avg) * scanlineMask, 20f, 255f);
                    data[p + 1] = (byte)Math.Clamp(((0.75f * (g - avg)) + avg) * scanlineMask, 20f, 255f);
                    data[p + 2] = (byte)Math.Clamp(((0.75f * (b - avg)) + avg) * scanlineMask, 20f, 255f);
                    data[p + 3] = 255;
                }
            }
        }
    }
}
