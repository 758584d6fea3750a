using System;

namespace StopMotionStudio.Filter
{
    /// <summary>
    /// Applies a simple neighbour-difference edge detection combined with an architectural blueprint palette.
    /// </summary>
    public class CABlueprintFilter : CABitmapFilter
    {
        private byte[] _mOriginalBuf;

        /// <summary>
        /// Marks pixels whose luma differs by more than 25 from the left or upper neighbour as
        /// edges.
        /// </summary>
        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;
            if (_mOriginalBuf == null || _mOriginalBuf.Length != length)
            {
                _mOriginalBuf = new byte[length];
            }
            // Neighbours are read from this copy, since pixels to the left and above are already
            // recoloured.
            Array.Copy(data, _mOriginalBuf, length);

            // The first row and first column start at 1 because they have no upper or left
            // neighbour and stay unchanged.
            for (int y = 1; y < height; y++)
            {
                int currentRow = y * width;
                int prevRow = (y - 1) * width;

                for (int x = 1; x < width; x++)
                {
                    int currentIdx = (currentRow + x) * 4;
                    int leftIdx = (currentRow + (x - 1)) * 4;
                    int upIdx = (prevRow + x) * 4;

                    // Convert current, left, and top to luminance
                    int currentLum = (_mOriginalBuf[currentIdx + 2] * 77 + _mOriginalBuf[currentIdx + 1] * 151 + _mOriginalBuf[currentIdx + 0] * 28) >> 8;
                    int leftLum = (_mOriginalBuf[leftIdx + 2] * 77 + _mOriginalBuf[leftIdx + 1] * 151 + _mOriginalBuf[leftIdx + 0] * 28) >> 8;
                    int upLum = (_mOriginalBuf[upIdx + 2] * 77 + _mOriginalBuf[upIdx + 1] * 151 + _mOriginalBuf[upIdx + 0] * 28) >> 8;

                    // Simple edge metric (horizontal and vertical differences)
                    bool isEdge = Math.Abs(currentLum - leftLum) > 25 || Math.Abs(currentLum - upLum) > 25;

                    if (isEdge)
                    {
                        // Draw bright, highly visible schematic lines
                        data[currentIdx + 2] = 220; // R (Light)
                        data[currentIdx + 1] = 240; // G (Light)
                        data[currentIdx + 0] = 255; // B (Bright Highlight)
                    }
                    else
                    {
                        // Deep structural blueprint paper background
                        data[currentIdx + 2] = 20;  // R (Deep Navy)
                        data[currentIdx + 1] = 40;  // G 
                        data[currentIdx + 0] = 100; // B (Blue baseline)
                    }

                    data[currentIdx + 3] = 255; // Ensure solid Alpha
                }
            }
        }
    }
}
