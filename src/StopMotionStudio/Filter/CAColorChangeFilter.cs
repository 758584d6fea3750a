using System;

namespace StopMotionStudio.Filter
{
    /// <summary>
    /// This filter changes the korrekt color channel. 
    /// </summary>
    public class CAColorChangeFilter : CABitmapFilter
    {
        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int len = data.Length;
            for (int i = 0; i < len; i += 4)
            {
                // --- Swap Red and blue channel ---
                // Layout of WriteableBitmap: BGRA (Byte 0 = Blue, Byte 1 = Green, Byte 2 = Red, Byte 3 = Alpha)
                byte temp = data[i];
                data[i] = data[i + 2]; // Blue becomes Red
                data[i + 2] = temp;    // Red becomes Blue
            }
        }
    }
}
