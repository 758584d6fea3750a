/*
 * Splits the frame into four quadrants and posterizes each pixel's luminance into three flat
 * colours, with a different palette in each quadrant. The constructor allocates four sets of
 * per-channel tables, and SetupLut fills them. ProcessImage picks a set from the pixel's quadrant
 * and looks up its luminance in that set's three tables. Each pixel reads its own bytes before
 * overwriting them, so no copy of the frame is needed.
 */
namespace StopMotionStudio.Filter;

public class CAPopArtFilter : CABitmapFilter
{
    private readonly byte[][] _lutsR = new byte[4][];
    private readonly byte[][] _lutsG = new byte[4][];
    private readonly byte[][] _lutsB = new byte[4][];

    public CAPopArtFilter()
    {
        for (var i = 0; i < 4; i++)
        {
            _lutsR[i] = new byte[256];
            _lutsG[i] = new byte[256];
            _lutsB[i] = new byte[256];
        }

        // Each call passes a table index and two luminance thresholds, then red, green and blue
        // for the dark, middle and bright bands.
        SetupLut(0, 85, 185, 255, 0, 0, 125, 165, 135, 255, 255, 0);
        SetupLut(1, 85, 185, 70, 165, 0, 255, 160, 155, 255, 255, 175);
        SetupLut(2, 85, 185, 25, 30, 50, 225, 135, 130, 160, 200, 230);
        SetupLut(3, 85, 185, 20, 10, 255, 255, 160, 125, 220, 255, 75);
    }

    /// <summary>
    /// The bands are luminance below s1, from s1 up to s2, and s2 upward. With 85 and 185, luma 100
    /// takes the second colour and luma 185 takes the third.
    /// </summary>
    private void SetupLut(int idx, int s1, int s2, int r1, int g1, int b1, int r2, int g2, int b2, int r3, int g3, int b3)
    {
        for (var i = 0; i < 256; i++)
        {
            if (i < s1)
            {
                _lutsR[idx][i] = (byte)r1;
                _lutsG[idx][i] = (byte)g1;
                _lutsB[idx][i] = (byte)b1;
            }
            else if (i < s2)
            {
                _lutsR[idx][i] = (byte)r2;
                _lutsG[idx][i] = (byte)g2;
                _lutsB[idx][i] = (byte)b2;
            }
            else
            {
                _lutsR[idx][i] = (byte)r3;
                _lutsG[idx][i] = (byte)g3;
                _lutsB[idx][i] = (byte)b3;
            }
        }
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var halfW = width / 2;
        var halfH = height / 2;
        var stride = width * 4;

        for (var y = 0; y < height; y++)
        {
            // The top half uses tables 0 and 1 and the bottom half uses 2 and 3; the x test adds
            // one on the right, so table 3 is the bottom right. With odd heights the middle row
            // belongs to the bottom half.
            var lutRow = y < halfH ? 0 : 2;
            var rowBase = y * stride;

            for (var x = 0; x < width; x++)
            {
                var lutIdx = lutRow + (x >= halfW ? 1 : 0);
                var index = rowBase + (x << 2);

                var lum = ((data[index + 2] * 77) + (data[index + 1] * 151) + (data[index] * 28)) >> 8;

                data[index + 2] = _lutsR[lutIdx][lum];
                data[index + 1] = _lutsG[lutIdx][lum];
                data[index] = _lutsB[lutIdx][lum];
            }
        }
    }
}
