/*
 * Redraws a frame as a grid of 8 by 8 pixel character cells, with green glyphs on a near-black
 * background. ProcessImage first copies the frame into _mOriginalBuf, so every cell reads the
 * untouched source while data is being overwritten. For each cell, GetBlockLuma averages the
 * brightness of a sample window and DrawASCIIChar paints one of five patterns. A blinking
 * underline cursor replaces the glyphs in the bottom-right cells during the first half of each
 * clock second.
 */
using System;

namespace StopMotionStudio.Filter
{
    /// <summary>
    /// Renders a single pixel per grid block and places mathematical micro-symbols matching luminance steps.
    /// </summary>
    public class CAASCIIArtFilter : CABitmapFilter
    {
        /// <summary>
        /// Reused between frames and reallocated only when the frame size changes; GetBlockLuma
        /// reads from it, never from the buffer being drawn.
        /// </summary>
        private byte[] _mOriginalBuf;

        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;
            if (_mOriginalBuf == null || _mOriginalBuf.Length != length)
            {
                _mOriginalBuf = new byte[length];
            }
            Array.Copy(data, _mOriginalBuf, length);

            // Background overlay coloring (Deep matrix color)
            bool cursorBlink = DateTime.Now.Millisecond < 500;
            // Cells start at multiples of 8, so the last row or column of cells can be cut off at
            // the image edge, which DrawASCIIChar's bounds checks handle.
            for (int y = 0; y < height; y += 8)
            {
                // Cell rows whose top is a multiple of 16, that is every second cell row, get
                // glyphs at 80 percent brightness.
                float rowFade = (y % 16 == 0) ? 0.8f : 1.0f;
                for (int x = 0; x < width; x += 8)
                {
                    // Phosphor curvature emulation on matrix columns
                    float distX = (float)(x - (width / 2)) / (width / 2);
                    float distY = (float)(y - (height / 2)) / (height / 2);
                    // The offset is zero on the centre row and column and grows towards the
                    // corners; in a 640 by 480 frame the top-left cell gets -1 * 1 * 20 = -20,
                    // which is then clamped to 0.
                    int curveOffset = (int)(distX * distY * distY * 20);
                    // Clamped so the 8 pixel sample stays inside the row; an image narrower
                    // than a cell samples from its left edge.
                    int shiftedX = Math.Clamp(x + curveOffset, 0, Math.Max(0, width - 8));

                    // Calculate the average brightness under this block
                    int blockLuma = GetBlockLuma(shiftedX, y, width, height, 8) / 64;
                    
                    // In a 640 by 480 frame this selects the cells at x 624 and 632 on row 472.
                    bool showCursor = (x >= width - 16 && y >= height - 8);

                    byte mutedR = (byte)(60 * rowFade);
                    byte mutedG = (byte)(255 * rowFade);
                    byte mutedB = (byte)(60 * rowFade);

                    // Draw character path based on brightness steps
                    int type = showCursor && cursorBlink ? 4 : blockLuma;
                    // Average luma divided by 64 gives 0 to 3, because the luma never exceeds 255;
                    // 0 matches no pattern and leaves the cell empty.
                    DrawASCIIChar(data, x, y, width, height, 8, type, mutedR, mutedG, mutedB, 5, 15, 5);
                }
            }
        }

        private int GetBlockLuma(int startX, int startY, int w, int h, int size)
        {
            int total = 0;
            int count = 0;
            for (int y = startY; y < startY + size && y < h; y++)
            {
                int rowOffset = y * w;
                for (int x = startX; x < startX + size && x < w; x++)
                {
                    int idx = (rowOffset + x) * 4;
                    int lum = (_mOriginalBuf[idx + 2] * 77 + _mOriginalBuf[idx + 1] * 151 + _mOriginalBuf[idx] * 28) >> 8;
                    total += lum;
                    count++;
                }
            }
            // A window with no pixels returns 0 instead of dividing by zero.
            return count > 0 ? (total / count) : 0;
        }

        private void DrawASCIIChar(byte[] dest, int startX, int startY, int w, int h, int size, int type, byte r, byte g, byte b, byte br, byte bg, byte bb)
        {
            for (int y = 0; y < size && (startY + y) < h; y++)
            {
                // Even rows inside a cell are drawn at 70 percent, giving the glyphs horizontal
                // scan lines.
                float rowScale = (y % 2 == 0) ? 0.7f : 1.0f;
                int rowOffset = (startY + y) * w;

                for (int x = 0; x < size && (startX + x) < w; x++)
                {
                    int targetIdx = (rowOffset + (startX + x)) * 4;
                    bool isActive = false;

                    switch (type)
                    {
                        case 1: // Single center point
                            isActive = (x == 4 && y == 4);
                            break;
                        case 2: // Cross line
                            isActive = (x == 4 || y == 4);
                            break;
                        case 3: // Solid block character
                            isActive = true;
                            break;
                        case 4: // Cursor underline
                            isActive = (y == size - 1);
                            break;
                    }

                    if (isActive)
                    {
                        dest[targetIdx + 2] = (byte)(r * rowScale);
                        dest[targetIdx + 1] = (byte)(g * rowScale);
                        dest[targetIdx] = (byte)(b * rowScale);
                    }
                    else
                    {
                        dest[targetIdx + 2] = br;
                        dest[targetIdx + 1] = bg;
                        dest[targetIdx] = bb;
                    }
                    // Alpha is forced opaque for every pixel of the cell, glyph or background.
                    dest[targetIdx + 3] = 255;
                }
            }
        }
    }
}
