// Stands in for Win2D's effects in Microsoft.Graphics.Canvas.Effects (package
// Microsoft.Graphics.Win2D, not served here): the properties the program sets, no image
// processing (drawing an effect changes nothing). GetBounds gives the bounds of the effect's
// input in DIPs, moved by Transform2DEffect's matrix.
using System.Numerics;
using Windows.Foundation;
using Windows.Graphics.Effects;
using Windows.UI;

namespace Microsoft.Graphics.Canvas.Effects
{
    /// <summary>The part the single-input effects share.</summary>
    public abstract class CanvasEffect : ICanvasImage
    {
        public IGraphicsEffectSource Source { get; set; }

        /// <summary>
        /// Every single-input effect here reports its input's bounds unchanged, and a
        /// CompositeEffect or other source gives Rect.Empty; Win2D measures what the effect
        /// outputs, so a GaussianBlurEffect's bounds grow by the blur.
        /// </summary>
        public virtual Rect GetBounds(ICanvasResourceCreator resourceCreator)
        {
            return Source switch
            {
                CanvasBitmap bitmap => bitmap.Bounds,
                CanvasEffect effect => effect.GetBounds(resourceCreator),
                _ => Rect.Empty
            };
        }

        public void Dispose() { }
    }

    public sealed class ChromaKeyEffect : CanvasEffect
    {
        public Color Color { get; set; }
        public bool Feather { get; set; }
        public float Tolerance { get; set; }
    }

    public sealed class CompositeEffect : ICanvasImage
    {
        public CanvasComposite Mode { get; set; }
        public IList<IGraphicsEffectSource> Sources { get; } = new List<IGraphicsEffectSource>();

        public void Dispose() { }
    }

    public sealed class ExposureEffect : CanvasEffect
    {
        public float Exposure { get; set; }
    }

    public sealed class GaussianBlurEffect : CanvasEffect
    {
        public float BlurAmount { get; set; }
    }

    public sealed class InvertEffect : CanvasEffect
    {
    }

    public sealed class LuminanceToAlphaEffect : CanvasEffect
    {
    }

    public sealed class TemperatureAndTintEffect : CanvasEffect
    {
        public float Temperature { get; set; }
    }

    public sealed class TintEffect : CanvasEffect
    {
        public Color Color { get; set; }
    }

    public sealed class Transform2DEffect : CanvasEffect
    {
        public Matrix3x2 TransformMatrix { get; set; } = Matrix3x2.Identity;

        /// <summary>The smallest rectangle holding the input's four corners after the transform.</summary>
        public override Rect GetBounds(ICanvasResourceCreator resourceCreator)
        {
            Rect source = base.GetBounds(resourceCreator);
            if (source.IsEmpty)
            {
                return source;
            }
            Vector2[] corners =
            {
                Vector2.Transform(new Vector2((float)source.Left, (float)source.Top), TransformMatrix),
                Vector2.Transform(new Vector2((float)source.Right, (float)source.Top), TransformMatrix),
                Vector2.Transform(new Vector2((float)source.Left, (float)source.Bottom), TransformMatrix),
                Vector2.Transform(new Vector2((float)source.Right, (float)source.Bottom), TransformMatrix)
            };
            float left = corners.Min(c => c.X), top = corners.Min(c => c.Y);
            return new Rect(left, top, corners.Max(c => c.X) - left, corners.Max(c => c.Y) - top);
        }
    }

    public sealed class Transform3DEffect : CanvasEffect
    {
        public CanvasImageInterpolation InterpolationMode { get; set; }
        public Matrix4x4 TransformMatrix { get; set; } = Matrix4x4.Identity;
    }
}
