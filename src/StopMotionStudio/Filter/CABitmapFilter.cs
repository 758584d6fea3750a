/*
 * Base for the pixel filters: Process copies a bitmap's pixels into one reused byte array, lets
 * the subclass rewrite them in place through ProcessImage, and then writes them back into the same
 * bitmap. Both overloads assume 4 bytes per pixel and share _pixelBuffer, which EnsureBuffer
 * reallocates only when the byte count changes.
 */
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Runtime.InteropServices.WindowsRuntime;

namespace StopMotionStudio.Filter
{
    public abstract class CABitmapFilter
    {
        private byte[] _pixelBuffer;

        /// <summary>
        /// Processes raw BGRA pixel buffer in-place.
        /// </summary>
        /// <param name="data">Buffer of raw bytes.</param>
        protected abstract void ProcessImage(byte[] data, int width, int height);

        public void Process(WriteableBitmap writeableBitmap)
        {
            // A null bitmap is ignored and raises no error.
            if (writeableBitmap == null) return;
            int w = writeableBitmap.PixelWidth;
            int h = writeableBitmap.PixelHeight;
            int length = h * w * 4;

            EnsureBuffer(length);

            writeableBitmap.PixelBuffer.CopyTo(_pixelBuffer);
            ProcessImage(_pixelBuffer, w, h);

            _pixelBuffer.AsBuffer().CopyTo(0, writeableBitmap.PixelBuffer, 0, (uint)length);
            // Without Invalidate the WriteableBitmap would keep showing its old content on screen.
            writeableBitmap.Invalidate();
        }

        public void Process(SoftwareBitmap softwareBitmap)
        {
            if (softwareBitmap == null) return;
            int w = softwareBitmap.PixelWidth;
            int h = softwareBitmap.PixelHeight;
            int length = h * w * 4;

            EnsureBuffer(length);

            softwareBitmap.CopyToBuffer(_pixelBuffer.AsBuffer());
            ProcessImage(_pixelBuffer, w, h);
            softwareBitmap.CopyFromBuffer(_pixelBuffer.AsBuffer());
        }

        private void EnsureBuffer(int length)
        {
            if (_pixelBuffer == null || _pixelBuffer.Length != length)
            {
                _pixelBuffer = new byte[length];
            }
        }
    }
}
