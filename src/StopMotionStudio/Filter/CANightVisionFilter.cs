/*
 * Renders a night-vision look. Luminance, plus a constant 40 and random grain, is scaled by a row
 * pattern and a radial vignette. The result is written with green at full strength and the other
 * two bytes reduced. A brighter band 19 rows tall moves down the frame at 120 rows per second of
 * wall-clock time, wrapping by height.
 */
using System;

namespace StopMotionStudio.Filter;

public class CANightVisionFilter : CABitmapFilter
{
    private readonly Random _rnd = new();

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        _ = data.Length;
        var scanPos = (int)((DateTime.Now.TimeOfDay.TotalSeconds * 120.0) % height);

        var halfW = width / 2f;
        var halfH = height / 2f;

        var maxDist = (float)Math.Sqrt((halfW * halfW) + (halfH * halfH));
        var invMaxDist = 1f / maxDist;

        for (var y = 0; y < height; y++)
        {
            var rowOffset = y * width;
            // Even rows are dimmed to 70% to form scan lines. Rows within 9 of scanPos are
            // multiplied by a further 1.2.
            float rowModifier = y % 2 == 0 ? 0.7f : 1.0f;
            if (Math.Abs(y - scanPos) < 10)
            {
                rowModifier *= 1.2f;
            }

            for (var x = 0; x < width; x++)
            {
                var index = (rowOffset + x) << 2;

                var b = data[index];
                var g = data[index + 1];
                var r = data[index + 2];

                var luma = (r * 77 + g * 151 + b * 28) >> 8;

                var dx = x - halfW;
                var dy = y - halfH;
                var dist = (float)Math.Sqrt((dx * dx) + (dy * dy));
                // The square root softens the falloff: the centre gives 1, a corner gives 0, and
                // halfway out gives about 0.71.
                var vignette = (float)Math.Pow(Math.Max(0, 1f - (dist * invMaxDist)), 0.5);

                var grain = _rnd.Next(-15, 16);

                var finalVal = (luma + 40 + grain) * rowModifier * vignette;

                // Green takes the full value, the first byte a quarter and the third an eighth;
                // for example, 200 gives 50, 200 and 25.
                data[index] = (byte)Math.Clamp((int)finalVal >> 2, 0, 255);
                data[index + 1] = (byte)Math.Clamp((int)finalVal, 0, 255);
                data[index + 2] = (byte)Math.Clamp((int)finalVal >> 3, 0, 255);
            }
        }
    }
}
