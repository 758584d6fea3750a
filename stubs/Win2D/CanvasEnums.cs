// Stands in for Win2D's enums in Microsoft.Graphics.Canvas (package Microsoft.Graphics.Win2D, not
// served here); only the values the program names.
namespace Microsoft.Graphics.Canvas
{
    public enum CanvasAntialiasing { Antialiased, Aliased }

    public enum CanvasBitmapFileFormat { Png }

    public enum CanvasBlend { SourceOver, Copy }

    public enum CanvasComposite { DestinationIn }

    public enum CanvasImageInterpolation { Anisotropic }
}
