using StopMotionStudio.Filter;

namespace StopMotionStudio.Filter
{
    /// <summary>
    /// Maps luminance to a false-colour ramp through three 256-entry tables built once in the
    /// constructor.
    /// </summary>
    public class CAThermalFilter : CABitmapFilter
    {
        private readonly byte[] mapr = new byte[256];
        private readonly byte[] mapg = new byte[256];
        private readonly byte[] mapb = new byte[256];

        public CAThermalFilter()
        {
            InitializeThermalMaps();
        }

        private void InitializeThermalMaps()
        {
            // Map bright intensities to warm/hot colors (Red/Yellow/White)
            float step1 = 255f / 42f;
            // Fills four 42-entry bands downward from 255, 213, 171 and 129; each band starts
            // where the previous one ended.
            for (int i = 0; i < 42; i++)
            {
                mapr[255 - i] = 255;                       // Red plateau
                mapg[255 - i] = (byte)(i * step1);         // Yellow to White
                mapb[255 - i] = 0;                         // No blue

                // At i = 0 red is 255 and it falls by about 6.07 per step.
                mapr[213 - i] = (byte)(255 - i * step1);   // Red fades
                mapg[213 - i] = 255;                       // Green plateau
                mapb[213 - i] = 0;

                mapr[171 - i] = 0;
                mapg[171 - i] = 255;
                mapb[171 - i] = (byte)(i * step1);         // Cyan appears

                mapr[129 - i] = 0;
                mapg[129 - i] = (byte)(255 - i * step1);   // Green fades
                mapb[129 - i] = 255;                       // Blue plateau
            }

            // Map dim intensities to cool/deep colors (Blue/Purple/Deep Black)
            float step2 = 255f / 42f;
            float step3 = 70f / 42f;
            // Covers indices 87 down to 4; the next loop overwrites indices 0 to 3.
            for (int i = 0; i < 42; i++)
            {
                mapr[87 - i] = (byte)(i * step3);          // Purple-ish
                mapg[87 - i] = 0;
                mapb[87 - i] = 255;                        // Deep Blue

                mapr[45 - i] = (byte)(70 - i * step3);     // Fades to deep purple
                mapg[45 - i] = 0;
                mapb[45 - i] = (byte)(255 - i * step2);    // Fades to pitch black
            }

            // Force absolute darkest bin to true black
            for (int i = 0; i <= 3; i++)
            {
                mapr[i] = 0;
                mapg[i] = 0;
                mapb[i] = 0;
            }
        }

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;
            byte[] R = mapr, G = mapg, B = mapb;

            for (int i = 0; i < length; i += 4)
            {
                // Fast Luminance Approximation (BT.601) using bit shifts
                int lum = (data[i + 2] * 77 + data[i + 1] * 151 + data[i] * 28) >> 8;

                data[i] = B[lum];
                data[i + 1] = G[lum];
                data[i + 2] = R[lum];
            }
        }
    }
}
