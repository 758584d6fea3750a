/*
 * Draws drifting fog by blending pixels toward a pale colour wherever two layers of value noise
 * are dense. The noise is offset by the wall-clock time of day, so successive calls show moving
 * fog. SmoothNoise interpolates the SimpleHash values at the four surrounding integer grid points.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAFogFilter : CABitmapFilter
{
    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var totalLen = data.Length;

        // TimeOfDay restarts at midnight, so the drift jumps back at that point.
        var timeSec = DateTime.Now.TimeOfDay.TotalSeconds;
        var drift = (float)(timeSec * 150.0);
        var drift2 = (float)(Math.Sin(timeSec * 0.5) * 20.0);

        for (var y = 0; y < height; y++)
        {
            var rowOffset = y * width;
            for (var x = 0; x < width; x++)
            {
                var index = (rowOffset + x) << 2;

                var n1 = (float)SmoothNoise((x + drift) / 120.0, (y + drift2) / 120.0);
                var n2 = (float)SmoothNoise((x - (drift * 0.5)) / 200.0, y / 150.0);

                // Both noise values lie in 0..1, so t does too. Only t above 0.4 adds fog; for
                // example, t = 0.9 gives an intensity of 0.4.
                var t = (n1 * 0.6f) + (n2 * 0.4f);

                if (t > 0.4f)
                {
                    var intensity = (t - 0.4f) * 0.8f;

                    // Each byte moves toward 220, 210 or 200 by intensity; for example, 100 with
                    // intensity 0.4 becomes 148.
                    data[index] = (byte)(data[index] + ((220 - data[index]) * intensity));
                    data[index + 1] = (byte)(data[index + 1] + ((210 - data[index + 1]) * intensity));
                    data[index + 2] = (byte)(data[index + 2] + ((200 - data[index + 2]) * intensity));
                }
            }
        }
    }

    private double SmoothNoise(double x, double y)
    {
        var ix = (int)Math.Floor(x);
        var iy = (int)Math.Floor(y);
        var fx = x - ix;
        var fy = y - iy;

        var v00 = SimpleHash(ix, iy);
        var v10 = SimpleHash(ix + 1, iy);
        var v01 = SimpleHash(ix, iy + 1);
        var v11 = SimpleHash(ix + 1, iy + 1);

        // Smoothstep weights ease the interpolation so that grid cell edges don't show as creases.
        var u = fx * fx * (3 - (2 * fx));
        var v = fy * fy * (3 - (2 * fy));

        return v00 + ((v10 - v00) * u) + ((v01 - v00) * v) + ((v00 - v10 - v01 + v11) * u * v);
    }

    private double SimpleHash(int x, int y)
    {
        // The multiplications wrap on overflow in the default unchecked context. Masking to 28
        // bits makes the value non-negative before it is scaled to 0..1.
        var val = x * 15485863 + y * 2038074743;
        return (val & 0xFFFFFFF) / (double)0x0FFFFFFF;
    }
}
