using StopMotionStudio.Filter;
using System;

namespace StopMotionStudio.Filter
{
    /// <summary>
    /// Shifts each row sideways by a time-driven sine wave and tints the result.
    /// </summary>
    public class CAWaterRippleFilter : CABitmapFilter
    {
        private byte[] _mOriginalBuf;

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;

            // Ensure original scratch buffer is allocated once
            if (_mOriginalBuf == null || _mOriginalBuf.Length != length)
            {
                _mOriginalBuf = new byte[length];
            }

            // Preserve the clean frame for texture lookups
            System.Buffer.BlockCopy(data, 0, _mOriginalBuf, 0, length);

            double currentTime = DateTime.Now.TimeOfDay.TotalSeconds;

            for (int y = 0; y < height; y++)
            {
                // Calculate horizontal offset per row
                int offset = (int)(Math.Sin(y * 0.05f + currentTime * 4.0) * 8.0);
                int yWidth = y * width;

                for (int x = 0; x < width; x++)
                {
                    // Pixel index in BGRA format
                    int p = (yWidth + x) << 2;

                    // Clamp the shifted sample to the image edges
                    int shiftedX = Math.Clamp(x + offset, 0, width - 1);
                    int shiftedP = (yWidth + shiftedX) << 2;

                    // Apply cinematic underwater tone mapping in-place
                    int r = _mOriginalBuf[shiftedP] + 20;
                    int g = _mOriginalBuf[shiftedP + 1] + 5;
                    int b = _mOriginalBuf[shiftedP + 2];

                    // Write cleanly back to target canvas
                    data[p] = (byte)Math.Clamp(r, 0, 255);
                    data[p + 1] = (byte)Math.Clamp(g, 0, 255);
                    data[p + 2] = (byte)Math.Clamp(b, 0, 255);
                }
            }
        }
    }
}
