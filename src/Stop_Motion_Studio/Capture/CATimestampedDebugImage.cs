/*
 * Produces debug frames. A background JPEG from the app's Assets folder is loaded onto a cached
 * Win2D device, drawn into a render target of its own size and DPI, and overlaid with a six-digit
 * frame counter and the local time. The result is returned as a Bgra8 SoftwareBitmap with ignored
 * alpha. Loading is serialized by a semaphore. When the device is lost, the cache is invalidated
 * and rendering is tried once more. The device and bitmap load lazily on the first frame unless
 * InitializeAsync runs first.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.UI;
using Microsoft.UI.Text;
using Windows.Graphics.Imaging;
using Windows.Storage;
using OutputSize = Windows.Foundation.Size;

namespace Stop_Motion_Studio.Capture
{
    public static class CATimestampedDebugImage
    {
        /// <summary>
        /// Incremented with Interlocked, so concurrent frames get distinct numbers; the first frame
        /// shows 000001.
        /// </summary>
        private static int _counter = 0;

        private static CanvasDevice _device = null;
        private static CanvasBitmap _cachedBackground = null;
        /// <summary>
        /// The render target takes these values, so each frame has the background image's pixel
        /// size and DPI.
        /// </summary>
        private static float _cachedWidth;
        private static float _cachedHeight;
        private static float _cachedDpi;

        // Prevent race conditions during async init
        private static readonly SemaphoreSlim _initLock = new SemaphoreSlim(1, 1);

        private static readonly string FilePath = Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory,
            "Assets", "images", "DEBUG_1080p.jpg");

        /// <summary>
        /// Loads the background image into a CanvasDevice asynchronously and
        /// caches its dimensions and DPI.
        /// </summary>
        public static async Task InitializeAsync()
        {
            await LoadDeviceAndBitmapAsync();
        }

        /// <summary>
        /// Clearing both fields makes the next EnsureValidDeviceAsync load a new device and bitmap.
        /// </summary>
        public static void Dispose()
        {
            _cachedBackground?.Dispose();
            _cachedBackground = null;
            _device = null;
        }

        private static async Task LoadDeviceAndBitmapAsync()
        {
            await _initLock.WaitAsync();
            try
            {
                // Dispose the old resource before replacing it to avoid leaking COM references
                _cachedBackground?.Dispose();
                _cachedBackground = null;

                // Always makes a new device, and the bitmap must be loaded on that same device
                // because the render target is created from it.
                _device = new CanvasDevice();
                _cachedBackground = await CanvasBitmap.LoadAsync(_device, FilePath);

                // Read dimensions synchronously here — .Size and .Dpi are non-async properties
                _cachedWidth = (float)_cachedBackground.Size.Width;
                _cachedHeight = (float)_cachedBackground.Size.Height;
                _cachedDpi = _cachedBackground.Dpi;
            }
            finally
            {
                _initLock.Release();
            }
        }

        /// <summary>
        /// Re-creates the device and background bitmap if either has been lost.
        /// Must be called inside the device-lost retry loop, not just at the top.
        /// </summary>
        private static async Task EnsureValidDeviceAsync()
        {
            // Reloads when either cached resource is missing or the device reports itself lost.
            if (_device == null || _cachedBackground == null || _device.IsDeviceLost(0))
                await LoadDeviceAndBitmapAsync();
        }

        public static async Task<SoftwareBitmap> GenerateTimestampedBitmapAsync()
        {
            // At most two passes: after a device-lost failure on pass 0, the cache is cleared and
            // the loop reloads; on pass 1 the same failure is rethrown.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                // Ensure device and bitmap are valid BEFORE opening resources that depend on them,
                // and again on retry after a device-lost exception.
                await EnsureValidDeviceAsync();

                try
                {
                    using (var renderTarget = new CanvasRenderTarget(_device, _cachedWidth, _cachedHeight, _cachedDpi))
                    {
                        using (var ds = renderTarget.CreateDrawingSession())
                        {
                            ds.Clear(Colors.Black);
                            ds.DrawImage(_cachedBackground);

                            // The counter advances before the frame is copied out, so a frame that
                            // then fails still uses up a number.
                            int currentCount = Interlocked.Increment(ref _counter);
                            // D6 pads to six digits, so 42 becomes 000042; values above 999999
                            // print all their digits.
                            string frameText = currentCount.ToString("D6");
                            string timeText = DateTime.Now.ToString("HH:mm:ss.fff");

                            float centerX = _cachedWidth / 2.0f;
                            float centerY = _cachedHeight / 2.0f;

                            // A 700 by 220 translucent box centered on the image; for a 1920 by
                            // 1080 background the center is (960, 540), so the box spans x 610 to
                            // 1310 and y 430 to 650.
                            ds.FillRoundedRectangle(
                                centerX - 350f, centerY - 110f, 700f, 220f, 24f, 24f,
                                Windows.UI.Color.FromArgb(180, 0, 0, 0));

                            var bigFormat = new CanvasTextFormat
                            {
                                FontSize = 120f,
                                FontWeight = FontWeights.Bold,
                                HorizontalAlignment = CanvasHorizontalAlignment.Center,
                                VerticalAlignment = CanvasVerticalAlignment.Center,
                                WordWrapping = CanvasWordWrapping.NoWrap
                            };
                            var smallFormat = new CanvasTextFormat
                            {
                                FontSize = 42f,
                                FontWeight = FontWeights.SemiLight,
                                HorizontalAlignment = CanvasHorizontalAlignment.Center,
                                VerticalAlignment = CanvasVerticalAlignment.Center,
                                WordWrapping = CanvasWordWrapping.NoWrap
                            };

                            // Each string is drawn twice, first in black shifted 3 pixels as a
                            // shadow and then in the main color on top; reversing the order would
                            // hide the text behind its shadow.
                            ds.DrawText(frameText, centerX + 3, centerY - 45f + 3, Colors.Black, bigFormat);
                            ds.DrawText(frameText, centerX, centerY - 45f, Colors.White, bigFormat);
                            ds.DrawText(timeText, centerX + 3, centerY + 90f + 3, Colors.Black, smallFormat);
                            ds.DrawText(timeText, centerX, centerY + 90f, Colors.LightGray, smallFormat);
                        }

                        // Runs after the drawing session's using block has closed, so the copy
                        // sees every drawn element.
                        var surfaceBitmap = await SoftwareBitmap.CreateCopyFromSurfaceAsync(
                            renderTarget,
                            BitmapAlphaMode.Premultiplied);

                        // Any copy that is not already Bgra8 with ignored alpha is converted, and
                        // the original copy is disposed, so callers always get that format.
                        if (surfaceBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 ||
                            surfaceBitmap.BitmapAlphaMode != BitmapAlphaMode.Ignore)
                        {
                            var converted = SoftwareBitmap.Convert(
                                surfaceBitmap,
                                BitmapPixelFormat.Bgra8,
                                BitmapAlphaMode.Ignore);
                            surfaceBitmap.Dispose();
                            return converted;
                        }

                        return surfaceBitmap;
                    }
                }
                catch (Exception ex) when (_device.IsDeviceLost(ex.HResult))
                {
                    // Invalidate so EnsureValidDeviceAsync() on the next iteration rebuilds both
                    _cachedBackground?.Dispose();
                    // Clears both cached resources so the next pass's EnsureValidDeviceAsync
                    // rebuilds them.
                    _cachedBackground = null;
                    _device = null;

                    // On the second pass the original exception is rethrown instead of being
                    // retried again.
                    if (attempt == 1)
                        throw;
                }
            }

            throw new InvalidOperationException("Failed to render frame after device recovery.");
        }
    }
}
