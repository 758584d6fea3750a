/*
 * Adds sparse speckle noise from a fixed map. In that map each entry has a 1-in-50 chance of being
 * +25, a 1-in-50 chance of being -25, and is otherwise 0. Each frame reads the map from a random
 * start, one entry per pixel, and subtracts the value from the pixel's three colour bytes.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAFilmGrain : CABitmapFilter
{
    private const int MapSize = 16384;
    private readonly sbyte[] _grainMap = new sbyte[MapSize];
    private readonly Random _random = new();

    public CAFilmGrain()
    {
        for (var i = 0; i < MapSize; i++)
        {
            var rand = _random.Next(50);
            if (rand == 1)
            {
                _grainMap[i] = 25;
            }
            else if (rand == 2)
            {
                _grainMap[i] = -25;
            }
            else
            {
                _grainMap[i] = 0;
            }
        }
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var totalPixels = data.Length;
        // MapSize is a power of two, so masking with MapSize - 1 wraps ptr around the map. This
        // only works while MapSize stays a power of two.
        var mask = MapSize - 1;
        var ptr = _random.Next(MapSize);
        var localGrain = _grainMap;

        for (var i = 0; i < totalPixels; i += 4)
        {
            var v = localGrain[ptr & mask];
            ptr++;

            if (v != 0)
            {
                // A +25 entry darkens the pixel and a -25 entry lightens it; for example, 10 - 25
                // clamps to 0.
                data[i] = (byte)Math.Clamp(data[i] - v, 0, 255);
                data[i + 1] = (byte)Math.Clamp(data[i + 1] - v, 0, 255);
                data[i + 2] = (byte)Math.Clamp(data[i + 2] - v, 0, 255);
            }
        }
    }
}
