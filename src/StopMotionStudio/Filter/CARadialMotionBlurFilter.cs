/*
 * Blurs each pixel toward the image centre by averaging six samples along the line from that pixel
 * toward the centre. Samples come from a fresh copy of the frame made on each call, so pixels
 * already written in this pass never feed later averages.
 */
using System;

namespace StopMotionStudio.Filter;

public class CARadialMotionBlurFilter : CABitmapFilter
{
    private readonly int _samples;
    private readonly float _strength;

    public CARadialMotionBlurFilter()
    {
        _samples = 6;
        _strength = 0.02f;
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var tempData = new byte[data.Length];
        Array.Copy(data, tempData, data.Length);

        var localSamples = _samples;
        var localStrength = _strength;
        var cx = width * 0.5f;
        var cy = height * 0.5f;

        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                // The sample path spans 2% of the distance to the centre. At x = 0 in a 1000-wide
                // image the offset is 10, and the truncated samples land at x = 0, 1, 3, 5, 6 and
                // 8, never reaching the full offset because t stays below 1.
                var offsetX = (cx - x) * localStrength;
                var offsetY = (cy - y) * localStrength;

                var r = 0;
                var g = 0;
                var b = 0;

                for (var i = 0; i < localSamples; i++)
                {
                    var t = i / (float)localSamples;
                    var sampleX = (int)(x + (offsetX * t));
                    var sampleY = (int)(y + (offsetY * t));

                    // Clamping keeps every sample index inside the frame.
                    sampleX = Math.Max(0, Math.Min(width - 1, sampleX));
                    sampleY = Math.Max(0, Math.Min(height - 1, sampleY));

                    var srcIdx = ((sampleY * width) + sampleX) * 4;
                    r += tempData[srcIdx];
                    g += tempData[srcIdx + 1];
                    b += tempData[srcIdx + 2];
                }

                var finalIdx = ((y * width) + x) * 4;
                // The average uses truncating integer division, and the fourth byte keeps its
                // value.
                data[finalIdx] = (byte)(r / localSamples);
                data[finalIdx + 1] = (byte)(g / localSamples);
                data[finalIdx + 2] = (byte)(b / localSamples);
            }
        }
    }
}
