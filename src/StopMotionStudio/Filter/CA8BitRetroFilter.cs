using System;
using Microsoft.UI.Xaml.Media.Imaging;

namespace StopMotionStudio.Filter
{
    /// <summary>
    /// Renders the image using a 4x4 resolution grid and a strict 4-color GameBoy-style palette.
    /// </summary>
    public class CA8BitRetroFilter : CABitmapFilter
    {
        // Faithful 4-color GameBoy pixel layout mapping
        private readonly byte[,] _palette = new byte[,]
        {
            {  15,  56,  15 }, // 0: Darkest Green
            {  48,  98,  48 }, // 1: Dark Green
            { 139, 172,  15 }, // 2: Medium Green
            { 155, 188,  15 }  // 3: Lightest Green
        };

        private byte[] _mOriginalBuf;

        /// <summary>
        /// Samples one source pixel per 4x4 block and fills the whole block with one of four
        /// palette shades by its brightness.
        /// </summary>
        protected override void ProcessImage(byte[] data, int width, int height)
        {
            int length = data.Length;
            // The copy keeps sampling independent of blocks already written; it is reused while
            // the frame size stays the same.
            if (_mOriginalBuf == null || _mOriginalBuf.Length != length)
            {
                _mOriginalBuf = new byte[length];
            }
            Buffer.BlockCopy(data, 0, _mOriginalBuf, 0, length);

            int blockSize = 4; // 4x4 bit scaling

            for (int y = 0; y < height; y += blockSize)
            {
                for (int x = 0; x < width; x += blockSize)
                {
                    int sampleIndex = (y * width + x) * 4;
                    if (sampleIndex >= length) break;

                    // Weighted luma calculation from source pixel
                    byte r = _mOriginalBuf[sampleIndex + 2];
                    byte g = _mOriginalBuf[sampleIndex + 1];
                    byte b = _mOriginalBuf[sampleIndex + 0];

                    // Luma weights sum to 256, so the shift gives 0 to 255; dividing by 64 gives
                    // index 0 to 3, e.g. 200 maps to 3.
                    int lum = (r * 77 + g * 151 + b * 28) >> 8;
                    int quantizedIndex = Math.Clamp(lum / 64, 0, 3); // Map 0-255 down to 4 steps

                    // Expand block
                    for (int by = 0; by < blockSize && (y + by) < height; by++)
                    {
                        int rowOffset = (y + by) * width;
                        for (int bx = 0; bx < blockSize && (x + bx) < width; bx++)
                        {
                            int targetIndex = (rowOffset + (x + bx)) * 4;
                            // Palette rows are red, green, blue, so they are written in reverse to
                            // bytes 0, 1, 2, which the buffer uses as blue, green, red.
                            data[targetIndex] = _palette[quantizedIndex, 2];
                            data[targetIndex + 1] = _palette[quantizedIndex, 1];
                            data[targetIndex + 2] = _palette[quantizedIndex, 0];
                        }
                    }
                }
            }
        }
    }
}
