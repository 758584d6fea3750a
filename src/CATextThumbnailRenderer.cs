/*
 * Draws a string into an offscreen Win2D bitmap and returns it to WinUI as an ImageSource.
 * RenderFontPreview first picks a font size that fits the box. It then, like RenderEffectPreview,
 * calls Render, which centres the text, lets CAPainterTextEffectRenderer draw it with the chosen
 * effect and copies the pixels into a SoftwareBitmapSource.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

#nullable enable
public class CATextThumbnailRenderer
{
    /// <summary>
    /// Every text layout and render target in this class is created on this one shared device.
    /// </summary>
    private readonly Microsoft.Graphics.Canvas.CanvasDevice mDevice = Microsoft.Graphics.Canvas.CanvasDevice.GetSharedDevice();

    /// <summary>Renders the plain preview (no effect).</summary>
    public async Task<Microsoft.UI.Xaml.Media.ImageSource> RenderFontPreview(
        string text,
        string fontSource,
        string internalFontName,
        int width,
        int height,
        Windows.UI.Color textColor)
    {
        // Fit text inside preview with padding
        float horizontalPadding = width - 16;
        float verticalPadding = height - 16;

        float fontSize = verticalPadding * 0.7f;

        using var format = new Microsoft.Graphics.Canvas.Text.CanvasTextFormat
        {
            FontFamily = fontSource,
            FontSize = fontSize,
            WordWrapping = Microsoft.Graphics.Canvas.Text.CanvasWordWrapping.NoWrap
        };

        // An unbounded layout width lets LayoutBounds report the text's natural width instead of a
        // clipped one.
        using var layout = new Microsoft.Graphics.Canvas.Text.CanvasTextLayout(
            mDevice, text, format, float.MaxValue, verticalPadding);

        // shrink to fit width
        while (layout.LayoutBounds.Width > horizontalPadding && fontSize > 8)
        {
            fontSize -= 1;
            format.FontSize = fontSize;
            layout.SetFontSize(0, text.Length, fontSize);
        }

        // Only the fitted size is passed on, with effect code 0; Render builds its own format and
        // layout.
        return await Render(text, fontSource, fontSize, textColor, 0, width, height);
    }

    /// <summary>Renders text with a specific effect applied.</summary>
    public async Task<Microsoft.UI.Xaml.Media.ImageSource> RenderEffectPreview(
        string text,
        string fontSource,
        float fontSize,
        Windows.UI.Color textColor,
        int effect,
        int width,
        int height)
    {
        return await Render(text, fontSource, fontSize, textColor, effect, width, height);
    }

    /// <summary>Core render: draws text layout + effect into an offscreen target, returns a WinUI ImageSource.</summary>
    public async Task<Microsoft.UI.Xaml.Media.ImageSource> Render(
        string text,
        string fontSource,
        float fontSize,
        Windows.UI.Color textColor,
        int effect,
        int width,
        int height)
    {
        // At 96 DPI one unit is one pixel, so the pixel buffer read below is exactly width×height.
        using var target = new Microsoft.Graphics.Canvas.CanvasRenderTarget(
            mDevice, width, height, 96);

        // Disposing the session before GetPixelBytes matters, because Win2D refuses pixel reads
        // while a drawing session is open.
        using (var session = target.CreateDrawingSession())
        {
            session.Clear(Microsoft.UI.Colors.Transparent);

            using var format = new Microsoft.Graphics.Canvas.Text.CanvasTextFormat
            {
                FontFamily = fontSource,
                FontSize = fontSize,
                WordWrapping = Microsoft.Graphics.Canvas.Text.CanvasWordWrapping.NoWrap,
                HorizontalAlignment = Microsoft.Graphics.Canvas.Text.CanvasHorizontalAlignment.Center,
                VerticalAlignment = Microsoft.Graphics.Canvas.Text.CanvasVerticalAlignment.Center
            };

            // The layout box covers the whole target, so the centre alignment places the text in
            // the middle of the bitmap.
            using var layout = new Microsoft.Graphics.Canvas.Text.CanvasTextLayout(
                mDevice, text, format, width, height);

            Stop_Motion_Studio.Painter.CAPainterTextEffectRenderer.Draw(
                session, mDevice, layout,
                StopMotionStudio.Painter.CATextEffect.FromInt(effect),
                textColor, width, height);
        }

        // Bgra8 with premultiplied alpha matches the pixel format of Win2D's default render
        // target.
        var softwareBitmap = SoftwareBitmap.CreateCopyFromBuffer(
            target.GetPixelBytes().AsBuffer(),
            BitmapPixelFormat.Bgra8,
            width, height,
            BitmapAlphaMode.Premultiplied);

        var bitmapSource = new Microsoft.UI.Xaml.Media.Imaging.SoftwareBitmapSource();
        await bitmapSource.SetBitmapAsync(softwareBitmap);
        return bitmapSource;
    }
}
