/*
 * Composites, scales, fills and crops images by drawing with Win2D onto an off-screen
 * CanvasRenderTarget and reading the result back as a new SoftwareBitmap. The merge,
 * scale-with-border and solid-colour methods encode the target to PNG in an in-memory stream and
 * decode it again. The resize method copies straight from the surface instead.
 * CalculateAspectFillRects draws nothing and only returns rectangles for a caller's own drawing.
 * SetImageSourceAsync puts a bitmap into a XAML Image control.
 */
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Windows.Graphics.Imaging;
using Windows.UI;
using Windows.Foundation;
using Microsoft.Graphics.Canvas;
using calvirix.stopmotionstudio.util;

namespace Stop_Motion_Studio.Util
{
    public static class CAImageUtil
    {

        /// <summary>
        /// Layers up to three images in draw order, each later one over the earlier: imageTop at
        /// full opacity, then imageMiddle at 0.2 and bottomImage at 0.1. imageTop sets the output
        /// size and is read before any null check, so callers must pass it.
        /// </summary>
        public static async Task<SoftwareBitmap> MergeImage(
             SoftwareBitmap imageTop,
             SoftwareBitmap imageMiddle,
             SoftwareBitmap bottomImage)
        {
            CanvasDevice device = new CanvasDevice();


            // Width and height are given in device-independent units at imageTop's horizontal DPI.
            CanvasRenderTarget renderTarget = new CanvasRenderTarget(
                                device,
                                imageTop.PixelWidth,
                                imageTop.PixelHeight,
                                (float)imageTop.DpiX);

            using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
            {
                SoftwareBitmap imageScaled = null;
                if (imageTop != null)
                {
                    // Each input is converted to Bgra8 with premultiplied alpha before Win2D wraps
                    // it as a CanvasBitmap.
                    imageScaled = SoftwareBitmap.Convert(imageTop, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
                    var bitmap1 = CanvasBitmap.CreateFromSoftwareBitmap(device, imageScaled);

                    ds.DrawImage(bitmap1);
                }

                if (imageMiddle != null)
                {
                    var imageInMemory = SoftwareBitmap.Convert(imageMiddle, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
                    var bitmap2 = CanvasBitmap.CreateFromSoftwareBitmap(device, imageInMemory);
                    // The Rect is the source region, not a destination. Only the part of the
                    // overlay inside imageTop's size is drawn, unscaled, at the origin.
                    ds.DrawImage(bitmap2,0,0,new Rect(0,0, imageTop.PixelWidth, imageTop.PixelHeight), 0.2f);
                }

                if (bottomImage != null)
                {
                    var imageTopMemory = SoftwareBitmap.Convert(bottomImage, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
                    var bitmap1 = CanvasBitmap.CreateFromSoftwareBitmap(device, imageTopMemory);
                    ds.DrawImage(bitmap1,0,0, new Rect(0, 0, imageTop.PixelWidth, imageTop.PixelHeight), 0.1f);
                }
            }

            using (var res = new Windows.Storage.Streams.InMemoryRandomAccessStream())
            {
                // Encoding to PNG and decoding gives back a SoftwareBitmap that no longer depends
                // on the Win2D device.
                await renderTarget.SaveAsync(
                    res,
                    CanvasBitmapFileFormat.Png);
                var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(res);
                return await decoder.GetSoftwareBitmapAsync();
            }
        }
   
        /// <summary>
        /// Fits src inside size, keeping its aspect ratio, and centres it. Example: src 1200x600
        /// into 400x300 gives ratios 3 and 2. The larger ratio, 3, gives 400x200, so x = 200 - 200
        /// = 0 and y = 150 - 100 = 50. That leaves undrawn bands above and below.
        /// </summary>
        public static async Task<SoftwareBitmap> ImageScaledToSizeWithBorder(SoftwareBitmap src, CASize size)
        {
            double srcRation = src.PixelWidth / size.Width;
            double imgRation = src.PixelHeight / size.Height;

            int newWidth = 0, newHeight = 0;
            // Dividing both sides by the larger ratio makes the tighter dimension match size
            // exactly, so the other side fits too.
            if (srcRation > imgRation)
            {
                newWidth = (int)(src.PixelWidth / srcRation);
                newHeight = (int)(src.PixelHeight / srcRation);
            }
            else
            {
                newWidth = (int)(src.PixelWidth / imgRation);
                newHeight = (int)(src.PixelHeight / imgRation);
            }

            // Half the leftover space on each axis becomes the offset that centres the image.
            var x = (int)(size.Width / 2 - newWidth / 2);
            var y = (int)(size.Height / 2 - newHeight / 2);
            Rect r = new Rect(x, y, newWidth, newHeight);

            double dpi = src.DpiX > 0 ? src.DpiX : 96; // Fallback if DPI info is missing

            using CanvasDevice device = new CanvasDevice();
            using CanvasRenderTarget renderTarget = new CanvasRenderTarget(
                                device,
                                (float)size.Width,
                                (float)size.Height,
                                (float)dpi);

            // The bitmaps are made before the session, so they are disposed only after it ends and
            // its drawing is done.
            using var converted = SoftwareBitmap.Convert(src, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            using var bitmap = CanvasBitmap.CreateFromSoftwareBitmap(device, converted);
            using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
            {
                // The source rectangle covers the whole bitmap, so all of it is scaled into r.
                Rect source = new Rect(0d, 0d, bitmap.Bounds.Width, bitmap.Bounds.Height);

                ds.DrawImage(
                    bitmap,
                    r,
                    source);
            }

            using (var res = new InMemoryRandomAccessStream())
            {
                await renderTarget.SaveAsync(
                    res,
                    CanvasBitmapFileFormat.Png);
                var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(res);
                return await decoder.GetSoftwareBitmapAsync();
            }
        }
        /// <summary>
        /// Produces a bitmap of the given size filled with one colour. At 96 DPI, units equal
        /// pixels.
        /// </summary>
        public static async Task<SoftwareBitmap> CreateSoftwareBitmapWithColor(CASize size, Windows.UI.Color color)
        {
            CanvasDevice device = new CanvasDevice();
            CanvasRenderTarget renderTarget = new CanvasRenderTarget(device, (float)size.Width, (float)size.Height, 96);

            using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
            {
                ds.Clear(color);
            }

            using (var res = new InMemoryRandomAccessStream())
            {
                await renderTarget.SaveAsync(res, CanvasBitmapFileFormat.Png);
                var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(res);
                return await decoder.GetSoftwareBitmapAsync();
            }


        }

        /// <summary>
        /// Aspect-fill crop. The destination is always the whole canvas, and the source is the
        /// centred part of the image with the canvas's aspect ratio. Example: canvas 400x300 has
        /// ratio 1.333 and image 1200x600 has ratio 2. visibleWidth = 600 * 1.333 = 800 and xOffset
        /// = 200, giving source (200, 0, 800, 600). A zero height gives an infinite or NaN ratio
        /// rather than an exception.
        /// </summary>
        public static (Rect sourceRect, Rect destinationRect) CalculateAspectFillRects(
           CASize canvasSize,
           CASize imageSize)
        {
            float canvasWidth = (float)canvasSize.Width;
            float canvasHeight = (float)canvasSize.Height;
            float imageWidth = (float)imageSize.Width;
            float imageHeight = (float)imageSize.Height;

            // Calculate aspect ratios
            float canvasRatio = canvasWidth / canvasHeight;
            float imageRatio = imageWidth / imageHeight;

            Rect destinationRect = new Rect(0, 0, canvasWidth, canvasHeight);
            Rect sourceRect;

            // When the ratios are equal, the else branch runs with yOffset 0, so the whole image
            // is used.
            if (imageRatio > canvasRatio)
            {
                // Image is wider than canvas relative to their heights
                // Crop horizontally
                float visibleWidth = imageHeight * canvasRatio;
                float xOffset = (imageWidth - visibleWidth) / 2;

                sourceRect = new Rect(
                    xOffset,          // Start X
                    0,               // Start Y
                    visibleWidth,    // Width to read
                    imageHeight      // Height to read
                );
            }
            else
            {
                // Image is taller than canvas relative to their widths
                // Crop vertically
                float visibleHeight = imageWidth / canvasRatio;
                float yOffset = (imageHeight - visibleHeight) / 2;

                sourceRect = new Rect(
                    0,               // Start X
                    yOffset,         // Start Y
                    imageWidth,      // Width to read
                    visibleHeight    // Height to read
                );
            }

            return (sourceRect, destinationRect);
        }

        /// <summary>
        /// Converts only when the bitmap is not already Bgra8 with premultiplied alpha, because
        /// SoftwareBitmapSource takes only that form. A bitmap already in that form is passed
        /// through as is.
        /// </summary>
        public static async Task SetImageSourceAsync(SoftwareBitmap softwareBitmap, Microsoft.UI.Xaml.Controls.Image xamlImageControl)
        {
            SoftwareBitmap convertedSoftwareBitmap;
            if (softwareBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || softwareBitmap.BitmapAlphaMode != BitmapAlphaMode.Premultiplied)
            {
                convertedSoftwareBitmap = SoftwareBitmap.Convert(softwareBitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            }
            else
            {
                convertedSoftwareBitmap = softwareBitmap;
            }
            SoftwareBitmapSource source = new SoftwareBitmapSource();
            await source.SetBitmapAsync(convertedSoftwareBitmap);
            // Setting Source on a XAML control has to happen on the UI thread, so callers await
            // this from there.
            xamlImageControl.Source = source;
        }

        /// <summary>
        /// Stretches source to exactly width x height pixels without keeping its aspect ratio. It
        /// uses the process-wide shared device rather than a new one. It copies from the render
        /// target surface directly, with no PNG round trip.
        /// </summary>
        public static async Task<SoftwareBitmap> ResizeSoftwareBitmapAsync(SoftwareBitmap source, int width, int height)
        {
            var device = CanvasDevice.GetSharedDevice();

            // Convert source SoftwareBitmap to CanvasBitmap
            using var sourceCanvasBitmap = CanvasBitmap.CreateFromSoftwareBitmap(device, source);

            // Create a CanvasRenderTarget with the desired dimensions
            using var renderTarget = new CanvasRenderTarget(device, width, height, 96);

            // Draw the image onto the target with resizing logic
            using (var ds = renderTarget.CreateDrawingSession())
            {
                // With only a destination rectangle given, the whole bitmap is stretched to fill
                // it.
                ds.DrawImage(sourceCanvasBitmap, new Rect(0, 0, width, height));
            }

            // Convert back to SoftwareBitmap
            return await SoftwareBitmap.CreateCopyFromSurfaceAsync(renderTarget);
        }
    }
}
