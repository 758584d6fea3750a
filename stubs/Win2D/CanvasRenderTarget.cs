// Stands in for Win2D's Microsoft.Graphics.Canvas.CanvasRenderTarget (package
// Microsoft.Graphics.Win2D, not served here): a bitmap that drawing sessions draw on, premultiplied
// B8G8R8A8 and cleared to transparent when made.
using Windows.Graphics.DirectX;

namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasRenderTarget : CanvasBitmap, ICanvasResourceCreator
    {
        /// <summary>A target of width x height DIPs at the given DPI, so width * dpi / 96 pixels wide.</summary>
        public CanvasRenderTarget(ICanvasResourceCreator resourceCreator, float width, float height, float dpi)
            : base(resourceCreator.Device, DipsToPixels(width, dpi), DipsToPixels(height, dpi), dpi, DirectXPixelFormat.B8G8R8A8UIntNormalized, null)
        {
        }

        private static int DipsToPixels(float dips, float dpi) => (int)Math.Round(dips * dpi / 96f, MidpointRounding.AwayFromZero);

        public CanvasDrawingSession CreateDrawingSession() => new CanvasDrawingSession(Device, this);
    }
}
