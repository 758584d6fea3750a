/*
 * Reduces each colour byte to four levels through a table built in the constructor, leaving the
 * fourth byte alone.
 */
namespace StopMotionStudio.Filter;

public class CAPosterizeFilter : CABitmapFilter
{
    private readonly byte[] _levels = new byte[256];

    public CAPosterizeFilter()
    {
        const int numLevels = 4;
        if (numLevels > 1)
        {
            for (var i = 0; i < 256; i++)
            {
                // Integer division picks the band first: i = 100 gives 4 * 100 / 256 = 1, then 255
                // * 1 / 3 = 85. The possible outputs are 0, 85, 170 and 255.
                _levels[i] = (byte)((255 * ((numLevels * i) / 256)) / (numLevels - 1));
            }
        }
        else
        {
            for (var i = 0; i < 256; i++)
            {
                _levels[i] = (byte)(i < 128 ? 0 : 255);
            }
        }
    }

    protected override void ProcessImage(byte[] data, int width, int height)
    {
        var len = data.Length;
        var localLevels = _levels;

        for (var i = 0; i < len; i += 4)
        {
            data[i] = localLevels[data[i]];
            data[i + 1] = localLevels[data[i + 1]];
            data[i + 2] = localLevels[data[i + 2]];
        }
    }
}
