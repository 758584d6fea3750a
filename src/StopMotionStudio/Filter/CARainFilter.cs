/*
 * Dims the frame and overlays three layers of rain streaks whose rows scroll with wall-clock time
 * at different speeds. On frames where Next(0, 100) returns 98 or 99, a flash adds 110 to every
 * channel. The same frames sample the image shifted by -5..5 pixels each way. Reads come from a
 * clone, so the shift never reads values already written in this pass.
 */
using System;

namespace StopMotionStudio.Filter;

public class CARainFilter : CABitmapFilter
{
    private readonly Random _rnd = new();

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var timeSec = DateTime.Now.TimeOfDay.TotalSeconds;

        var isFlash = _rnd.Next(0, 100) > 97;
        var flashVal = isFlash ? 110 : 0;
        var camShakeX = isFlash ? _rnd.Next(-5, 6) : 0;
        var camShakeY = isFlash ? _rnd.Next(-5, 6) : 0;

        var offset1 = (int)(timeSec * 1000.0);
        var offset2 = (int)(timeSec * 1800.0);
        var offset3 = (int)(timeSec * 2800.0);

        var temp = (byte[])data.Clone();

        for (var y = 0; y < height; y++)
        {
            var rowSrc = y * width;

            // Integer division groups rows into cells of 30, 60 and 90 rows. Subtracting the
            // growing time offset moves each cell down over time.
            var s1y = (y - offset1) / 30;
            var s2y = (y - offset2) / 60;
            var s3y = (y - offset3) / 90;

            for (var x = 0; x < width; x++)
            {
                var destIdx = (rowSrc + x) << 2;

                var srcX = Math.Clamp(x + camShakeX, 0, width - 1);
                var srcY = Math.Clamp(y + camShakeY, 0, height - 1);
                var srcIdx = ((srcY * width) + srcX) << 2;

                // Scales the first two bytes to 75% and the third to 70% before the flash and
                // streak additions; Math.Min below caps each sum at 255.
                var r = (int)(temp[srcIdx] * 0.75f) + flashVal;
                var g = (int)(temp[srcIdx + 1] * 0.75f) + flashVal;
                var b = (int)(temp[srcIdx + 2] * 0.70f) + flashVal;

                // Adding y/10 to x slants this layer. Each later layer has a stricter threshold
                // and adds more, so its streaks are rarer and brighter.
                if (FastHash(x + (y / 10), s1y) > 0.992f)
                {
                    r += 30;
                    b += 15;
                    g += 15;
                }

                if (FastHash(x + (y / 6), s2y) > 0.994f)
                {
                    r += 60;
                    b += 40;
                    g += 40;
                }

                // Halving the combined x groups columns in pairs, so these streaks are two pixels
                // wide.
                if (FastHash((x + (y / 4)) / 2, s3y) > 0.996f)
                {
                    r += 100;
                    b += 70;
                    g += 70;
                }

                data[destIdx] = (byte)Math.Min(255, r);
                data[destIdx + 1] = (byte)Math.Min(255, g);
                data[destIdx + 2] = (byte)Math.Min(255, b);
            }
        }
    }

    private float FastHash(int x, int y)
    {
        var h = (x * 15485863) + (y * 2038074743);
        // >>> is an unsigned shift, so the mixing works on the raw bit pattern even for negative
        // products. The 28-bit mask then keeps the result in 0..1.
        var val = ((h ^ (h >>> 13)) * 0x7FEB352D);
        return ((val ^ (val >>> 15)) & 0xFFFFFFF) / (float)0x0FFFFFFF;
    }
}
