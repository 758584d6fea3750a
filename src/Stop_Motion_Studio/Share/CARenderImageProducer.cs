/*
 * Renders each export frame to a PNG in the render cache by compositing the frame image, an
 * optional project foreground and an optional fading watermark on the shared Win2D device, then
 * optionally running a bitmap filter and adding a fade overlay. Prepare must run first: it loads
 * the overlay bitmaps, works out whether fades are set and resolves the cache folder, all of which
 * GetRenderedImageFileForFrame reads. Frames needing no composition are returned as the project's
 * own JPEG instead.
 */
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using calvirix.stopmotion.frameeditor;
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Stop_Motion_Studio.Capture;
using StopMotionStudio.Filter;
using Stop_Motion_Studio.Util;
using System.Runtime.InteropServices.WindowsRuntime;

namespace Stop_Motion_Studio.Share;

/// <summary>
/// Produces composited PNG files for render export.
/// Uses Microsoft.Graphics.Canvas for alpha blending.
/// </summary>
internal sealed class CARenderImageProducer
{
    /// <summary>
    /// Lets only one Process call run at a time, so overlapping calls to
    /// GetRenderedImageFileForFrame on this instance never run the shared filter at once.
    /// </summary>
    private readonly SemaphoreSlim _filterLock = new(1, 1);
    private SoftwareBitmap? _forgroundImage;
    private SoftwareBitmap? _watermarkImage;   // Optional attribution
    /// <summary>
    /// Set only at the end of Prepare; GetRenderedImageFileForFrame throws until then.
    /// </summary>
    private bool isPrepared;
    private bool isFade;
    private bool _isWatermark;
    private CAImageProducer _imageProducer;
    private StorageFolder rendercache;
    private CABitmapFilter? _filter;
    private calvirix.stopmotionstudio.project.CAProject? _project;

    public CARenderImageProducer(calvirix.stopmotionstudio.project.CAProject project, CABitmapFilter? filter = null, bool watermark = false)
    {
        _project = project;
        _imageProducer = new(_project);
        _filter = filter;
        _isWatermark = watermark;
    }

    public async Task Prepare()
    {
        {
            // A non-zero fade-in or fade-out length marks the project as fading, which disables
            // the JPEG short-circuit for every frame.
            bool fade_in = _project.FadeIn != 0;
            bool fade_out = _project.FadeOut != 0;
            isFade = fade_in | fade_out;
        }

        if (!string.IsNullOrWhiteSpace(_project.Foreground))
        {
            // A foreground that fails to load is ignored, leaving _forgroundImage null so no
            // overlay is drawn; a failing watermark load is not caught and fails Prepare.
            try
            {
                _forgroundImage = await CAFileManager.GetSoftwareBitmapFromFileAsync(
                _project.GetFilePath("foreground.png"),
                _project.GetProjectImageSize());
            }
            catch { }
        }

        if (_isWatermark)
        {
            _watermarkImage = await CAFileManager.GetSoftwareBitmapFromFileAsync(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "images", "made_with.png"),
                _project.GetProjectImageSize());
        }

        rendercache = await CAExport.GetRenderCacheFolderAsync();

        isPrepared = true;
    }

    public async Task<StorageFile> GetRenderedImageFileForFrame(calvirix.stopmotionstudio.project.CAFrame frame, calvirix.stopmotionstudio.util.CASize size, int index, int total)
    {
        if (!isPrepared)
            throw new Exception("CARenderImageProducer not prepared.");

        var device = CanvasDevice.GetSharedDevice();
        float w = (float)size.Width;
        float h = (float)size.Height;

        // 1. Decode the underlying frame image
        using var frameBitmap = await _imageProducer.GetSoftwareBitmapForFrameAsync(
            frame,
            CAImageProducer.ImageProducerType.ImageProducerTypeFrame,
            size);

        // Short-circuit ONLY if absolutely NO composition or filters are needed
        if (_forgroundImage == null && _watermarkImage == null && frameBitmap.PixelWidth == (int)size.Width && frameBitmap.PixelHeight == (int)size.Height && !isFade && _project.Filter == null)
        {
            // Returns the stored frame JPEG untouched rather than a rendered PNG, so callers may
            // receive either format.
            return await _project.GetFile($"frame-{frame.frameID}.jpg");
        }

        // 2. Create GPU render target
        using var rt = new CanvasRenderTarget(device, w, h, 96f);
        using (var ds = rt.CreateDrawingSession())
        {
            // 3. Calculate DPI scaling for frame
            float dpiScale = frameBitmap.DpiX > 0 ? (float)(frameBitmap.DpiX / 96.0) : 1f;
            float dpiScaleY = frameBitmap.DpiY > 0 ? (float)(frameBitmap.DpiY / 96.0) : 1f;

            // Measuring the frame in 96-DPI units makes a 2000-pixel-wide bitmap at 192 DPI count
            // as 1000 wide before the source and destination rects for drawing it into the target
            // size are computed.
            var (frameDstRect, frameSrcRect) = CAImageUtil.CalculateAspectFillRects(
                size,
                new CASize(frameBitmap.PixelWidth / dpiScale, frameBitmap.PixelHeight / dpiScaleY));
            using var frameCanvasBitmap = CanvasBitmap.CreateFromSoftwareBitmap(device, frameBitmap);
            {
                // Draw frame scaled to project resolution
                ds.DrawImage(frameCanvasBitmap, frameSrcRect, frameDstRect);

                // Draw foreground overlay
                if (_forgroundImage != null)
                {
                    var (fgDst, fgSrc) = CAImageUtil.CalculateAspectFillRects(size, new(_forgroundImage.PixelWidth, _forgroundImage.PixelHeight));
                    using var canvasBitmap = CanvasBitmap.CreateFromSoftwareBitmap(device, _forgroundImage);
                    {
                        ds.DrawImage(canvasBitmap, fgSrc, fgDst);
                    }
                }

                // Draw watermark overlay
                if (_watermarkImage != null)
                {
                    // The opacity fades the watermark out over frames 81 to 99 and hides it from
                    // frame 100 on.
                    float opacity = OpacityForCounter(index);
                    if (opacity > 0f)
                    {
                        // Scale watermark into the lower right corner
                        double dpiScaleWm = _watermarkImage.DpiX > 0 ? (double)_watermarkImage.DpiX / 96.0 : 1.0;
                        var srcRect = new Windows.Foundation.Rect(0, 0, _watermarkImage.PixelWidth / dpiScaleWm, _watermarkImage.PixelHeight / dpiScaleWm);
                        var wmFill = 0.25;
                        // The watermark is a quarter of the output width, keeps its aspect ratio
                        // and is inset 5% from the right and bottom: for 1920x1080 and a 400x100
                        // image at 96 DPI, wmW=480, wmH=120, placed at (1344, 906).
                        double wmW = size.Width * wmFill, wmH = wmW * (srcRect.Height / srcRect.Width);
                        var dstRect = new Windows.Foundation.Rect(size.Width - wmW - size.Width * 0.05, size.Height - wmH - size.Height * 0.05, wmW, wmH);

                        using var canvasBitmap = CanvasBitmap.CreateFromSoftwareBitmap(device, _watermarkImage);
                        ds.DrawImage(canvasBitmap, dstRect, srcRect, opacity);
                    }
                }
            }
        }

        // Copies the composited GPU pixels back to a CPU bitmap so the filter can process them in
        // place; width and height are truncated to whole pixels.
        using var cpuBitmap = SoftwareBitmap.CreateCopyFromBuffer(rt.GetPixelBytes().AsBuffer(), BitmapPixelFormat.Bgra8, (int)w, (int)h, BitmapAlphaMode.Premultiplied);
        if (_filter != null)
        {
            await _filterLock.WaitAsync();
            try
            {
                _filter.Process(cpuBitmap);
            }
            finally
            {
                _filterLock.Release();
            }
        }


        // An opacity0 of -1 from CalculateFade means this index gets no fade overlay, so the
        // filtered bitmap is saved directly; otherwise it is redrawn under the fade bitmap on a
        // second render target.
        var (opacity0, opacity255) = CAPreviewFadeView.CalculateFade(_project.FPS, index, total, _project.FadeIn, _project.FadeOut);
        if (opacity0 != -1)
        {
            using var finalRt = new CanvasRenderTarget(device, w, h, 96f);
            using (var ds = finalRt.CreateDrawingSession())
            {
                // Draw filtered frame (cpu)
                using var filteredCanvasBitmap = CanvasBitmap.CreateFromSoftwareBitmap(device, cpuBitmap);
                ds.DrawImage(filteredCanvasBitmap);

                // Draw fade overlay
                {
                    using var canvasBitmap = await CAPreviewFadeView.GetAsSoftwareBitmap(size, opacity0, opacity255);
                    using var source = CanvasBitmap.CreateFromSoftwareBitmap(device, canvasBitmap);
                    ds.DrawImage(source);
                }
            }
            return await SaveRenderTargetToFile(finalRt, index);
        }
        else
        {
            return await SaveSoftwareBitmapToFile(cpuBitmap, index, size);
        }

    }

    /// <summary>
    /// Keeps the watermark fully opaque through counter 80, then fades linearly: counter 90 gives 1
    /// - 9/19 ≈ 0.53, counter 99 about 0.05, and 100 or more gives 0, which skips drawing.
    /// </summary>
    private static float OpacityForCounter(int counter)
    {
        if (counter <= 80)
            return 1f;
        if (counter >= 100)
            return 0f;

        var progress = (counter - 81) / 19f;
        return 1f - progress;
    }

    private async Task<StorageFile> SaveRenderTargetToFile(CanvasRenderTarget rt, int index)
    {
        // Output names are zero-padded to five digits by index, e.g. frame-00042.png, and replace
        // any file left from an earlier render.
        var outputFile = await rendercache.CreateFileAsync($"frame-{index:D5}.png", CreationCollisionOption.ReplaceExisting);
        using (IRandomAccessStream stream = await outputFile.OpenAsync(FileAccessMode.ReadWrite))
        {
            await rt.SaveAsync(stream, CanvasBitmapFileFormat.Png);
        }
        return outputFile;
    }
    private async Task<StorageFile> SaveSoftwareBitmapToFile(SoftwareBitmap bitmap, int index, CASize size)
    {
        var outputFilePath = Path.Combine(rendercache.Path, $"frame-{index:D5}.png");
        await CAFileManager.SaveSoftwareBitmapToFileAsync(bitmap, outputFilePath, CACaptureImageFormatDefinition.CACaptureImageFormat.PNG, 1d, size: size);
        // Reopens the written path as a StorageFile so both save paths return the same type.
        return await StorageFile.GetFileFromPathAsync(outputFilePath);
    }
}
