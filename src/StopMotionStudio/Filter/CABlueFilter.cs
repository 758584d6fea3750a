/*
 * Raises the red channel by 10 percent and leaves blue, green and alpha as they were.
 */
using System;
using StopMotionStudio.Filter;

namespace StopMotionStudio.Filter
{
    public class CABlueFilter : CABitmapFilter
    {
        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int dataLen = data.Length;
            for (int i = 0; i < dataLen; i += 4)
            {
                // Little-Endian BGRA Memory Layout:
                // i + 0 = Blue
                // i + 1 = Green
                // i + 2 = Red
                // i + 3 = Alpha

                int b = data[i + 0];
                int g = data[i + 1];
                int r = data[i + 2];

                // Blue and green are multiplied by 1.0, so they come out unchanged.
                data[i + 0] = (byte)System.Math.Clamp((int)(b * 1.0f), 0, 255);
                data[i + 1] = (byte)System.Math.Clamp((int)(g * 1.0f), 0, 255);
                // The clamp makes strong reds saturate instead of wrapping: red 240 gives 264,
                // which is stored as 255.
                data[i + 2] = (byte)System.Math.Clamp((int)(r * 1.1f), 0, 255);
            }
        }
    }
}
