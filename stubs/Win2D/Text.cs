// Stands in for Win2D's Microsoft.Graphics.Canvas.Text (package Microsoft.Graphics.Win2D, not
// served here). There is no text engine behind it: a layout keeps its text, format and layout box,
// and measures no glyphs, so its LayoutBounds is an empty rectangle at the box's origin.
using Windows.Foundation;
using Windows.UI.Text;

namespace Microsoft.Graphics.Canvas.Text
{
    public enum CanvasHorizontalAlignment { Left, Right, Center }

    public enum CanvasVerticalAlignment { Center }

    public enum CanvasWordWrapping { Wrap, NoWrap }

    public sealed class CanvasTextFormat : IDisposable
    {
        public string FontFamily { get; set; }
        public float FontSize { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }
        public CanvasHorizontalAlignment HorizontalAlignment { get; set; }
        public CanvasVerticalAlignment VerticalAlignment { get; set; }
        public CanvasWordWrapping WordWrapping { get; set; }

        public void Dispose() { }
    }

    public sealed class CanvasTextLayout : IDisposable
    {
        public CanvasTextLayout(ICanvasResourceCreator resourceCreator, string textString, CanvasTextFormat textFormat, float requestedWidth, float requestedHeight)
        {
        }

        public Rect LayoutBounds => new Rect(0, 0, 0, 0);

        public void SetFontSize(int characterIndex, int characterCount, float fontSize) { }

        public void Dispose() { }
    }
}
