/*
 * Gives frames an old-film look. Each pixel's luminance goes through warm tint tables and is
 * scaled by a per-frame flicker. Tiled noise is then added, and some frames get a dark vertical
 * scratch. The tables and a 256×256 noise map are static and shared by all instances, filled at
 * the first construction and guarded by _resourcesInitialized. Each frame draws new random values
 * for flicker, scratch column and noise offsets, so consecutive frames differ.
 */
using System;

namespace StopMotionStudio.Filter;

public class CAOldSilentMovieFilter : CABitmapFilter
{
    private static readonly byte[] LutR = new byte[256];
    private static readonly byte[] LutG = new byte[256];
    private static readonly byte[] LutB = new byte[256];
    /// <summary>
    /// The map is indexed as row * 256 + column, which is why both coordinates are wrapped with %
    /// 256 below.
    /// </summary>
    private static readonly sbyte[] NoiseMap = new sbyte[256 * 256];
    private static bool _resourcesInitialized;
    private readonly Random _rnd = new();

    public CAOldSilentMovieFilter()
    {
        InitializeResources();
    }

    private void InitializeResources()
    {
        if (_resourcesInitialized)
        {
            return;
        }

        for (var i = 0; i < 256; i++)
        {
            LutR[i] = (byte)Math.Clamp(i + 40, 0, 255);
            LutG[i] = (byte)Math.Clamp(i + 20, 0, 255);
            LutB[i] = (byte)Math.Clamp(i - 30, 0, 255);
        }

        var randomGen = new Random();
        for (var i = 0; i < NoiseMap.Length; i++)
        {
            NoiseMap[i] = (sbyte)randomGen.Next(-15, 16);
        }

        _resourcesInitialized = true;
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        // Flicker lies in 0.93..1.08 and scales every channel equally for the whole frame.
        var flickerMultiplier = (float)(_rnd.NextDouble() * 0.15 + 0.93);
        var scratchPos = _rnd.Next(0, width);
        // Next(0, 10) > 4 holds for 5..9, so a scratch appears in about half of frames.
        var hasScratch = _rnd.Next(0, 10) > 4;
        var noiseOffsetX = _rnd.Next(0, 256);
        var noiseOffsetY = _rnd.Next(0, 256);

        for (var y = 0; y < height; y++)
        {
            var rowOffset = y * width;
            // The shift multiplies the wrapped noise row by 256, the map's row length.
            var noiseY = ((y + noiseOffsetY) % 256) << 8;

            for (var x = 0; x < width; x++)
            {
                var index = (rowOffset + x) << 2;

                var lum = ((data[index + 2] * 77) + (data[index + 1] * 151) + (data[index] * 28)) >> 8;

                // Example: luma 100 with flicker 1.0 gives red 140, green 120 and blue 70 before
                // noise.
                var r = (int)(LutR[lum] * flickerMultiplier);
                var g = (int)(LutG[lum] * flickerMultiplier);
                var b = (int)(LutB[lum] * flickerMultiplier);

                var nIndex = noiseY + ((x + noiseOffsetX) % 256);
                var noise = NoiseMap[nIndex];

                r += noise;
                g += noise;
                b += noise;

                // The scratch spans columns scratchPos - 1 to scratchPos + 1, three pixels wide,
                // darkened by 50 before clamping.
                if (hasScratch && Math.Abs(x - scratchPos) < 2)
                {
                    r -= 50;
                    g -= 50;
                    b -= 50;
                }

                data[index + 2] = (byte)Math.Clamp(r, 0, 255);
                data[index + 1] = (byte)Math.Clamp(g, 0, 255);
                data[index] = (byte)Math.Clamp(b, 0, 255);
            }
        }
    }
}
