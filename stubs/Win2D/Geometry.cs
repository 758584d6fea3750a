// Stands in for Win2D's Microsoft.Graphics.Canvas.Geometry (package Microsoft.Graphics.Win2D, not
// served here). A geometry keeps its figures as polylines (each Bezier curve flattened into short
// lines), so path length and points along the path are measured from them; text outlines are not
// made (CreateText gives an empty geometry).
using System.Numerics;
using Microsoft.Graphics.Canvas.Text;

namespace Microsoft.Graphics.Canvas.Geometry
{
    public enum CanvasCapStyle { Round }

    public enum CanvasFigureLoop { Open, Closed }

    public enum CanvasLineJoin { Round }

    public sealed class CanvasStrokeStyle : IDisposable
    {
        public CanvasCapStyle DashCap { get; set; }
        public CanvasCapStyle EndCap { get; set; }
        public CanvasLineJoin LineJoin { get; set; }
        public CanvasCapStyle StartCap { get; set; }

        public void Dispose() { }
    }

    public sealed class CanvasPathBuilder : IDisposable
    {
        /// <summary>
        /// Each Bezier curve becomes 32 straight pieces, so lengths and points on curves follow
        /// chords and a curve's length comes out slightly short, whereas Win2D flattens curves to a
        /// tolerance.
        /// </summary>
        private const int CurveSegments = 32;

        internal readonly List<List<Vector2>> Figures = new List<List<Vector2>>();
        private List<Vector2> figure;

        public CanvasPathBuilder(ICanvasResourceCreator resourceCreator)
        {
        }

        public void BeginFigure(Vector2 startPoint)
        {
            figure = new List<Vector2> { startPoint };
            Figures.Add(figure);
        }

        public void BeginFigure(float startX, float startY) => BeginFigure(new Vector2(startX, startY));

        public void AddLine(float x, float y) => figure.Add(new Vector2(x, y));

        public void AddQuadraticBezier(Vector2 controlPoint, Vector2 endPoint)
        {
            Vector2 start = figure[figure.Count - 1];
            for (int i = 1; i <= CurveSegments; i++)
            {
                float t = (float)i / CurveSegments, u = 1 - t;
                figure.Add(u * u * start + 2 * u * t * controlPoint + t * t * endPoint);
            }
        }

        public void AddCubicBezier(Vector2 controlPoint1, Vector2 controlPoint2, Vector2 endPoint)
        {
            Vector2 start = figure[figure.Count - 1];
            for (int i = 1; i <= CurveSegments; i++)
            {
                float t = (float)i / CurveSegments, u = 1 - t;
                figure.Add(u * u * u * start + 3 * u * u * t * controlPoint1 + 3 * u * t * t * controlPoint2 + t * t * t * endPoint);
            }
        }

        public void EndFigure(CanvasFigureLoop figureLoop)
        {
            if (figureLoop == CanvasFigureLoop.Closed)
            {
                figure.Add(figure[0]);
            }
            figure = null;
        }

        public void Dispose() { }
    }

    public sealed class CanvasGeometry : IDisposable
    {
        private readonly List<List<Vector2>> figures;

        private CanvasGeometry(List<List<Vector2>> figures)
        {
            this.figures = figures;
        }

        public static CanvasGeometry CreatePath(CanvasPathBuilder pathBuilder)
        {
            return new CanvasGeometry(pathBuilder.Figures.Select(f => new List<Vector2>(f)).ToList());
        }

        public static CanvasGeometry CreateText(CanvasTextLayout textLayout)
        {
            return new CanvasGeometry(new List<List<Vector2>>());
        }

        public CanvasGeometry Transform(Matrix3x2 transformMatrix)
        {
            return new CanvasGeometry(figures.Select(f => f.Select(p => Vector2.Transform(p, transformMatrix)).ToList()).ToList());
        }

        public float ComputePathLength()
        {
            float length = 0;
            foreach (var f in figures)
            {
                for (int i = 1; i < f.Count; i++)
                {
                    length += Vector2.Distance(f[i - 1], f[i]);
                }
            }
            return length;
        }

        public Vector2 ComputePointOnPath(float distance) => ComputePointOnPath(distance, out _);

        /// <summary>
        /// The point the given length along the path (figure after figure), and the unit tangent
        /// there. A length past either end gives that end.
        /// </summary>
        public Vector2 ComputePointOnPath(float distance, out Vector2 unitTangentVector)
        {
            Vector2 point = Vector2.Zero;
            unitTangentVector = Vector2.Zero;
            bool started = false;
            foreach (var f in figures)
            {
                if (!started && f.Count > 0)
                {
                    point = f[0];
                    started = true;
                }
                for (int i = 1; i < f.Count; i++)
                {
                    float segment = Vector2.Distance(f[i - 1], f[i]);
                    if (segment == 0)
                    {
                        continue;
                    }
                    unitTangentVector = (f[i] - f[i - 1]) / segment;
                    if (distance <= segment)
                    {
                        return f[i - 1] + unitTangentVector * Math.Max(distance, 0);
                    }
                    distance -= segment;
                    point = f[i];
                }
            }
            return point;
        }

        public void Dispose() { }
    }
}
