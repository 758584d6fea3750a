/*
 * Overlays animated snow on a 4-byte-per-pixel frame in place. Each call copies the frame into a
 * reused buffer, brightens bytes 0 and 1 of every pixel, and adds two hash-driven flake layers.
 * The flake pattern scrolls vertically with wall-clock time and sways sideways on a sine.
 */
using StopMotionStudio.Filter;
using System;

namespace StopMotionStudio.Filter
{
    public class CASnowFilter : CABitmapFilter
    {
        private byte[] _mOriginalBuf;

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            double time = DateTime.Now.TimeOfDay.TotalSeconds;
            // Sizes scale with width: at 1000 pixels wide, flakes move 150 pixels per second, sway
            // up to 20 pixels, and the two layers use 4-pixel and 2-pixel hash cells.
            float scale = width / 1000f;
            int speed = (int)(150 * scale);
            int windOffsetX = (int)(time * speed);
            int fallDriftX = (int)(Math.Sin(time * 1.5) * (20 * scale));

            // Ensure original buffer is allocated once
            if (_mOriginalBuf == null || _mOriginalBuf.Length != data.Length)
            {
                _mOriginalBuf = new byte[data.Length];
            }

            // Use fast block copy for initial state
            Buffer.BlockCopy(data, 0, _mOriginalBuf, 0, data.Length);

            float scaleFar = 1f / (4f * scale);
            float scaleNear = 1f / (2f * scale);

            for (int y = 0; y < height; y++)
            {
                int yWidth = y * width;
                int yShifted = y - windOffsetX;

                for (int x = 0; x < width; x++)
                {
                    int p = (yWidth + x) << 2;

                    int xShifted = x + fallDriftX;

                    // Recalculate base image exposure dynamically per pixel
                    int r = (int)(_mOriginalBuf[p] * 1.1f) + 10;
                    int g = (int)(_mOriginalBuf[p + 1] * 1.05f);
                    int b = _mOriginalBuf[p + 2];

                    // 1. Sparse background particles
                    if (FastHash((int)(xShifted * scaleFar), (int)(yShifted * scaleFar)) > 0.994f)
                    {
                        b = Math.Min(255, b + 200);
                        g = Math.Min(255, g + 200);
                        r = 255;
                    }
                    // 2. Dense foreground flakes
                    else
                    {
                        // Foreground flakes scroll at half the background speed.
                        int yShiftedFg = y - (windOffsetX / 2);
                        if (FastHash((int)(xShifted * scaleNear), (int)(yShiftedFg * scaleNear)) > 0.991f)
                        {
                            b = Math.Min(255, b + 100);
                            g = Math.Min(255, g + 100);
                            r = Math.Min(255, r + 150);
                        }
                    }

                    // Clamping is needed because the brightening above can push a byte past 255.
                    data[p] = (byte)Math.Clamp(r, 0, 255);
                    data[p + 1] = (byte)Math.Clamp(g, 0, 255);
                    data[p + 2] = (byte)Math.Clamp(b, 0, 255);
                }
            }
        }

        private float FastHash(int x, int y)
        {
            double v = Math.Sin(x * 12.9898 + y * 78.233) * 43758.5453;
            return (float)(v - Math.Floor(v));
        }
    }
}
