// Stands in for Win2D's Microsoft.Graphics.Canvas.CanvasDrawingSession (package
// Microsoft.Graphics.Win2D, not served here). There is no renderer behind it: Clear sets every
// pixel of the render target it was made from; the calls that would paint shapes, text and
// images change nothing.
using System.Numerics;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Windows.Foundation;
using Windows.Graphics.DirectX;
using Windows.UI;

namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasDrawingSession : ICanvasResourceCreator, IDisposable
    {
        private readonly CanvasRenderTarget target;

        internal CanvasDrawingSession(CanvasDevice device, CanvasRenderTarget target)
        {
            Device = device;
            this.target = target;
        }

        public CanvasDevice Device { get; }

        public CanvasAntialiasing Antialiasing { get; set; }

        public CanvasBlend Blend { get; set; }

        public Matrix3x2 Transform { get; set; } = Matrix3x2.Identity;

        /// <summary>Sets every pixel of the target to the colour, premultiplied by its alpha.</summary>
        public void Clear(Color color)
        {
            // A session from a CanvasControl or CanvasImageSource has no target in this stub, so
            // Clear does nothing there, whereas Win2D clears that surface.
            if (target == null)
            {
                return;
            }
            byte r = (byte)(color.R * color.A / 255), g = (byte)(color.G * color.A / 255), b = (byte)(color.B * color.A / 255);
            byte[] pixel = target.Format == DirectXPixelFormat.R8G8B8A8UIntNormalized ? new[] { r, g, b, color.A } : new[] { b, g, r, color.A };
            byte[] pixels = target.Pixels;
            for (int i = 0; i < pixels.Length; i += 4)
            {
                Buffer.BlockCopy(pixel, 0, pixels, i, 4);
            }
        }

        /// <summary>
        /// Empty body: this stub paints nothing, unlike Win2D, which draws the stroke onto the
        /// target; every Draw and Fill call below is the same.
        /// </summary>
        public void DrawGeometry(CanvasGeometry geometry, Color color, float strokeWidth) { }

        public void DrawGeometry(CanvasGeometry geometry, Color color, float strokeWidth, CanvasStrokeStyle strokeStyle) { }

        public void DrawGeometry(CanvasGeometry geometry, float x, float y, Color color, float strokeWidth) { }

        public void DrawImage(ICanvasImage image) { }

        public void DrawImage(CanvasBitmap bitmap, Rect destinationRectangle) { }

        public void DrawImage(ICanvasImage image, Rect destinationRectangle, Rect sourceRectangle) { }

        public void DrawImage(ICanvasImage image, Rect destinationRectangle, Rect sourceRectangle, float opacity) { }

        public void DrawImage(ICanvasImage image, float x, float y, Rect sourceRectangle, float opacity) { }

        public void DrawLine(Vector2 point0, Vector2 point1, Color color, float strokeWidth) { }

        public void DrawLine(Vector2 point0, Vector2 point1, Color color, float strokeWidth, CanvasStrokeStyle strokeStyle) { }

        public void DrawLine(float x0, float y0, float x1, float y1, Color color, float strokeWidth) { }

        public void DrawRectangle(Rect rect, Color color, float strokeWidth) { }

        public void DrawRoundedRectangle(Rect rect, float radiusX, float radiusY, Color color, float strokeWidth) { }

        public void DrawText(string text, Rect layoutRectangle, Color color, CanvasTextFormat format) { }

        public void DrawText(string text, float x, float y, Color color, CanvasTextFormat format) { }

        public void DrawTextLayout(CanvasTextLayout textLayout, float x, float y, Color color) { }

        public void FillCircle(Vector2 centerPoint, float radius, Color color) { }

        public void FillCircle(float x, float y, float radius, Color color) { }

        public void FillGeometry(CanvasGeometry geometry, Color color) { }

        public void FillGeometry(CanvasGeometry geometry, float x, float y, Color color) { }

        public void FillRectangle(Rect rect, Color color) { }

        public void FillRectangle(float x, float y, float w, float h, Color color) { }

        public void FillRoundedRectangle(Rect rect, float radiusX, float radiusY, Color color) { }

        public void FillRoundedRectangle(float x, float y, float w, float h, float radiusX, float radiusY, Color color) { }

        public void Dispose() { }
    }
}
