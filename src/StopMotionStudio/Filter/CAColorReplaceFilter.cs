namespace StopMotionStudio.Filter
{
    /// <summary>
    /// This filter changes the pixel to a set of coulors determined by the mapped color arrays.
    /// </summary>
    public class CAColorReplaceFilter : CABitmapFilter
    {
        private readonly int[] _mapr;
        private readonly int[] _mapg;
        private readonly int[] _mapb;

        public CAColorReplaceFilter(int[] mapr, int[] mapg, int[] mapb)
        {
            _mapr = mapr;
            _mapg = mapg;
            _mapb = mapb;
        }

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int len = data.Length;
            for (int i = 0; i < len; i += 4)
            {
                // Note: byte order is BGRA (Blue, Green, Red, Alpha)
                int b = data[i];
                int g = data[i + 1];
                // Calculate intensity and map to 256-color ramp
                int gray = ((data[i + 2] + g + b) * 85) >> 8;
                if (gray > 255) gray = 255;

                data[i] = (byte)_mapb[gray];
                data[i + 1] = (byte)_mapg[gray];
                data[i + 2] = (byte)_mapr[gray];
            }
        }
    }
}
