/*
 * Draws an editable guide path as a painter layer: a Win2D canvas strokes a smooth curve through
 * draggable handles, adds tick marks spaced by a timing function, and can show a moving dot. Each
 * handle move rebuilds _dataPoints, the handles' pixel positions in list order. Drawing,
 * thumbnails and point-count changes all pass those points through the cubic control-point solver
 * to build one open Bézier figure. Handles live on a second canvas added after the drawing canvas,
 * so they sit above the curve. Load and Encode store positions normalized by the layer size, and
 * Play moves the dot by stopwatch time on each composition frame for one second.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Painter;
using StopMotionStudio.Project;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.UI;
using UIColor = Windows.UI.Color;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    class CAPainterGuideCurveLayer : CAPainterLayer
    {
        /// <summary>
        /// The order of this list is the order of points along the curve; index 0 is where the path
        /// and its ticks start.
        /// </summary>
        private List<CAPainterGuideCurve> _handles = new List<CAPainterGuideCurve>();
        private CanvasControl _drawingCanvas;
        /// <summary>
        /// Pixel-space snapshot of the handle positions, replaced by UpdateDataPoints after every
        /// handle change; drawing and GetNormalizedPoints read this list, never the handles
        /// directly.
        /// </summary>
        private List<Vector2> _dataPoints = new List<Vector2>();
        private CubicCurveAlgorithm _algo = new CubicCurveAlgorithm();
        private Canvas _handleCanvas;


        // State
        public int Increments
        {
            get => _increments;
            set
            {
                // Like the other style setters here, it only redraws when the value actually
                // changes; Invalidate leads to OnDraw on the next frame.
                if (_increments != value)
                {
                    _increments = value;
                    _drawingCanvas?.Invalidate();
                }
            }
        }
        private int _increments = 10;

        public UIColor LineColor
        {
            get => _lineColor;
            set
            {
                if (_lineColor != value)
                {
                    _lineColor = value;
                    _drawingCanvas?.Invalidate();
                }
            }
        }
        private UIColor _lineColor = UIColor.FromArgb(255, 52, 152, 219);

        public float LineWidth
        {
            get => _lineWidth;
            set
            {
                if (_lineWidth != value)
                {
                    _lineWidth = value;
                    _drawingCanvas?.Invalidate();
                }
            }
        }
        private float _lineWidth = 5;

        /// <summary>
        /// Turning hit testing off covers the whole layer, and collapsing the handle canvas hides
        /// the dots while the curve stays drawn.
        /// </summary>
        public override void SetEnabled(bool v)
        {
            IsHitTestVisible = v;
            if (_handleCanvas != null)
            {
                _handleCanvas.Visibility = v ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public CAMediaTimingFunction TimingFunction
        {
            get => _timingFunction;
            set
            {
                if (_timingFunction != value)
                {
                    _timingFunction = value;
                    _drawingCanvas?.Invalidate();
                }
            }
        }
        private CAMediaTimingFunction _timingFunction = CAMediaTimingFunction.EaseIn;

        public CAPainterGuideCurveLayer(CASize size) : base(size)
        {
            _drawingCanvas = new CanvasControl();
            _drawingCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            _drawingCanvas.VerticalAlignment = VerticalAlignment.Stretch;
            // Both canvases are sized to the layer once, so handle transforms, data points and
            // normalized points all share this pixel space.
            _drawingCanvas.Width = size.Width;
            _drawingCanvas.Height = size.Height;
            _drawingCanvas.Draw += OnDraw;
            Children.Add(_drawingCanvas);

            // 2. The Handle Canvas (For the handles/dots)
            _handleCanvas = new Canvas();
            _handleCanvas.Width = size.Width;
            _handleCanvas.Height = size.Height;
            Children.Add(_handleCanvas);

            // 3. Initial 4 Handles
            CreateHandles(4);
            OnPropertyChanged();
        }

        private void CreateHandles(int count)
        {
            _handleCanvas.Children.Clear();
            _handles.Clear();

            // Handles are spread evenly with equal margins: width 1000 and count 4 give spacing
            // 200, so x = 200, 400, 600, 800, all at half height.
            double w = size.Width;
            double h = size.Height;
            float spacing = (float)(w / (count + 1));
            float midY = (float)(h / 2);

            for (int i = 0; i < count; i++)
            {
                var handle = new CAPainterGuideCurve();
                var ttf = (TranslateTransform)handle.RenderTransform;
                ttf.X = spacing + (i * spacing);
                ttf.Y = midY; // Start in the vertical middle

                // Dragging redraws the curve live, while PositionEnded raises OnPropertyChanged
                // only once, when the drag finishes.
                handle.PositionChanged += (s, e) =>
                {
                    UpdateDataPoints();
                    _drawingCanvas.Invalidate(); // This triggers the re-draw of the curve
                };
                handle.PositionEnded += (s, e) =>
                {
                    OnPropertyChanged();
                };

                _handles.Add(handle);
                _handleCanvas.Children.Add(handle);
            }
            UpdateDataPoints();
        }

        public int GetHandleCount()
        {
            return _handles.Count;
        }

        public void SetHandleCount(int newCount)
        {
            // Counts below 2 are ignored because a curve needs two ends, and an unchanged count
            // keeps the existing handles as they are.
            if (newCount < 2 || _handles.Count == newCount) return;

            // 1. Calculate the current path to get a resolution-independent length
            // We use a temp builder to get the true total length of the curve
            using (var builder = new CanvasPathBuilder(_drawingCanvas))
            {
                // The figure is built the same way as in DrawLayerContent, so resampling follows
                // the curve exactly as it is drawn.
                builder.BeginFigure(_dataPoints[0]);
                var segments = _algo.GetControlPoints(_dataPoints);
                for (int i = 0; i < segments.Count; i++)
                {
                    builder.AddCubicBezier(segments[i].ControlPoint1, segments[i].ControlPoint2, _dataPoints[i + 1]);
                }
                builder.EndFigure(CanvasFigureLoop.Open);

                using (var geometry = CanvasGeometry.CreatePath(builder))
                {
                    float totalLength = geometry.ComputePathLength();

                    // 2. Calculate new points by traveling along the signature
                    List<Vector2> newPositions = new List<Vector2>();
                    // Samples are equal arc-length steps from start to end: with newCount 3,
                    // positions 0, 0.5 and 1 give the start, the middle by length and the end, so
                    // both endpoints keep their place.
                    for (int i = 0; i < newCount; i++)
                    {
                        // Normalized position (0.0 to 1.0) along the path
                        float normalizedPos = (float)i / (newCount - 1);

                        // Get the actual point on the curve at that distance
                        Vector2 pointOnCurve = geometry.ComputePointOnPath(normalizedPos * totalLength);
                        newPositions.Add(pointOnCurve);
                    }

                    // 3. Re-build handles with the new positions
                    RebuildHandlesFromPositions(newPositions);
                }
            }
        }

        /// <summary>
        /// Only the handles tracked in _handles are removed; new ones get the same drag wiring as
        /// in CreateHandles, and the points are then refreshed and the curve redrawn.
        /// </summary>
        private void RebuildHandlesFromPositions(List<Vector2> positions)
        {
            // Clear existing
            foreach (var h in _handles) _handleCanvas.Children.Remove(h);
            _handles.Clear();

            // Create new based on signature resizing
            foreach (var pos in positions)
            {
                var handle = new CAPainterGuideCurve();
                var ttf = (TranslateTransform)handle.RenderTransform;
                ttf.X = pos.X;
                ttf.Y = pos.Y;

                handle.PositionChanged += (s, e) =>
                {
                    UpdateDataPoints();
                    _drawingCanvas.Invalidate();
                };
				handle.PositionEnded += (s, e) =>
				{
                    OnPropertyChanged();
				};

				_handles.Add(handle);
                _handleCanvas.Children.Add(handle);
            }

            // Final cleanup
            UpdateDataPoints();
            _drawingCanvas.Invalidate();
        }

        private void UpdateDataPoints()
        {
            // Reads each handle's position in list order; nothing else keeps _dataPoints in step
            // with the handles.
            _dataPoints = _handles.Select(h => h.GetPosition()).ToList();
        }

        /// <summary>
        /// Loads normalized points into the guide curve, converting them to pixel coordinates.
        /// </summary>
        public void LoadNormalizedPoints(List<CAPoint> normalizedPoints)
        {
            // Input with fewer than two points, or a layer with no size, leaves the current
            // handles untouched.
            if (normalizedPoints == null || normalizedPoints.Count < 2)
                return;

            double w = size.Width;
            double h = size.Height;

            if (w <= 0 || h <= 0)
                return;

            // Example: (0.5, 0.25) on a 1920×1080 layer becomes (960, 270).
            var positions = normalizedPoints.Select(p => new Vector2(
                (float)(p.X * w),
                (float)(p.Y * h)
            )).ToList();

            RebuildHandlesFromPositions(positions);
        }

        /// <summary>
        /// Returns the current handle positions as normalized points in the 0.0-1.0 range.
        /// </summary>
        public List<CAPoint> GetNormalizedPoints()
        {
            double w = size.Width;
            double h = size.Height;

            if (w <= 0 || h <= 0)
                return new List<CAPoint>();

            // This is the inverse of LoadNormalizedPoints: pixel (960, 270) on 1920×1080 gives
            // (0.5, 0.25). A layer with no size yields an empty list.
            return _dataPoints.Select(p => new CAPoint(p.X / w, p.Y / h)).ToList();
        }

        private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            DrawLayerContent(args.DrawingSession);
        }

        private void DrawLayerContent(CanvasDrawingSession session)
        {
			// One point or none draws nothing, because there is no segment to stroke.
			if (_dataPoints.Count < 2) return;

			using (var builder = new CanvasPathBuilder(session))
			{
				builder.BeginFigure(_dataPoints[0]);
				// The solver returns one segment per gap, so each segment i ends at data point i +
				// 1.
				var segments = _algo.GetControlPoints(_dataPoints);
				for (int i = 0; i < segments.Count; i++)
				{
					builder.AddCubicBezier(segments[i].ControlPoint1, segments[i].ControlPoint2, _dataPoints[i + 1]);
				}
				builder.EndFigure(CanvasFigureLoop.Open);

				using (var geometry = CanvasGeometry.CreatePath(builder))
				{
					session.DrawGeometry(geometry, LineColor, LineWidth);
					// Ticks are drawn over the same geometry after the stroke, so they sit on top
					// of the line.
					DrawTicks(session, geometry);
					// Animation: moving progress dot along the curve using selected timing curve
					if (_isAnimating && _animationProgress > 0f)
					{
						// The dot uses the same timing function as the ticks, so it pauses at the
						// tick positions. Because progress 0 is skipped, a reset by Stop hides the
						// dot.
						float adjusted = ApplyTimingFunction(_animationProgress, TimingFunction);
						var animPoint = geometry.ComputePointOnPath(adjusted * geometry.ComputePathLength());
						session.FillCircle(animPoint, 40f, UIColor.FromArgb(200, 212, 3, 215));
					}
				}
			}
        }

        private void DrawTicks(CanvasDrawingSession session, CanvasGeometry geometry)
        {
            // Calculate the total length of the curve
            float totalLength = geometry.ComputePathLength();

            // Fewer than two increments would divide by zero in the step below, so no ticks are
            // drawn.
            if (Increments < 2) return;

            // With 10 increments, step = 1/9. EaseIn squares each t, so the second tick sits at
            // about 0.012 of the length instead of 0.111, and ticks crowd toward the start.
            float step = 1.0f / (Increments - 1);

            for (int i = 0; i < Increments; i++)
            {
                // 1. LINEAR t FOR PLACEMENT
                float linearT = i * step;

                // 2. EASING FOR THE POINTER
                // This 't' determines where the dot sits "along the rope"
                float easedT = ApplyTimingFunction(linearT, TimingFunction) * totalLength;

                // Safety: ensure we don't go past the end of the path
                if (easedT > totalLength) easedT = totalLength;

                // 3. Get the point and the tangent vector
                Vector2 p;
                Vector2 tangent = new Vector2();

                // Note: ComputePointOnPath is the path-length version
                p = geometry.ComputePointOnPath(easedT, out tangent);

                // 4. Calculate Normal (Perpendicular to the curve direction)
                Vector2 normal = new Vector2(-tangent.Y, tangent.X);

                // The normal is the tangent turned by 90°, so each tick crosses the curve at a
                // right angle, scaled by 10 on each side of the point.
                Vector2 start = p + (normal * 10);
                Vector2 end = p - (normal * 10);

                session.DrawLine(start, end, LineColor, 2);
            }
        }
        /// <summary>
        /// Renders the curve without handles at layer size, falling back per axis when a size is
        /// not positive, then stretches it into width×height. A 1920×1080 layer fits 160×90 evenly,
        /// while a square request would distort it.
        /// </summary>
        public async Task<ImageSource> GetThumbnailAsync(int width, int height)
        {
            var device = CanvasDevice.GetSharedDevice();

            float maxS = (float)this.size.Width;
            float maxU = (float)this.size.Height;
			if (maxS <= 0) maxS = 1920;
			if (maxU <= 0) maxU = 1080;
			// 1. Render the points to a temporary buffer at the layer resolution (fallback 1920x1080)
			using (var hiResTarget = new CanvasRenderTarget(device, maxS, maxU, 96f))
			{
				using (var ds = hiResTarget.CreateDrawingSession())
				{
					ds.Clear(Colors.Transparent);
					DrawLayerContent(ds);
				}

				// 2. Downscale it to the actual thumbnail request resolution
				using (var target = new CanvasRenderTarget(device, width, height, 96))
				{
					using (var ds = target.CreateDrawingSession())
					{
						ds.Clear(Colors.Transparent);
                        ds.DrawImage(hiResTarget, new Rect(0, 0, width, height));
					}

					// Bgra8 premultiplied matches the render target's default pixel layout and is
					// the format SoftwareBitmapSource accepts.
					var softwareBitmap = SoftwareBitmap.CreateCopyFromBuffer(
						target.GetPixelBytes().AsBuffer(),
						BitmapPixelFormat.Bgra8,
						width,
						height,
						BitmapAlphaMode.Premultiplied);

					var bmp = new SoftwareBitmapSource();
					await bmp.SetBitmapAsync(softwareBitmap);
					return bmp;
				}
			}
        }

		// Animation state for dot travel
		private bool _isAnimating = false;
		private float _animationProgress = 0f; // 0..1
		private Stopwatch _animationStopwatch = new Stopwatch();
		/// <summary>
		/// Kept so Stop can detach the handler that Play attached.
		/// </summary>
		private EventHandler<object> _animationFrameHandler;
		private const double AnimationDurationSeconds = 1.0;

		/// <summary>
		/// The integer values 0 to 4 are what Encode writes to and Load reads from "guide-timing".
		/// </summary>
		public enum CAMediaTimingFunction : int
		{
			Linear,
			EaseIn,
			EaseOut,
			EaseInEaseOut,
			EaseOutEaseIn
		}
		public void Play()
		{
			if (_drawingCanvas == null) return;

			// Stop any existing animation before starting a new one
			if (_isAnimating)
				Stop();

			_isAnimating = true;
			_animationProgress = 0f;

			// Hide handles while animating
			if (_handleCanvas != null)
				_handleCanvas.Visibility = Visibility.Collapsed;

			// Start stopwatch-driven timer for consistent duration regardless of frame rate
			_animationStopwatch.Restart();
			// Declared before assignment so the lambda can refer to itself and unsubscribe when it
			// finishes.
			EventHandler<object> frameHandler = null;
			frameHandler = (s, e) =>
			{
				double elapsedSeconds = _animationStopwatch.Elapsed.TotalSeconds;
				// Progress follows elapsed time, not frame count: 0.25 s gives 0.25, and anything
				// past one second is clamped to 1.
				_animationProgress = (float)Math.Min(elapsedSeconds / AnimationDurationSeconds, 1.0);
				_drawingCanvas.Invalidate();

				// Once the end is reached, _isAnimating is cleared, so the final redraw shows the
				// curve without the dot.
				if (_animationProgress >= 1f)
				{
					CompositionTarget.Rendering -= frameHandler;
					_animationStopwatch.Stop();
					_isAnimating = false;

					// Restore handles after animation completes
					if (_handleCanvas != null)
						_handleCanvas.Visibility = Visibility.Visible;

					_drawingCanvas.Invalidate();
				}
			};
			CompositionTarget.Rendering += frameHandler;
			_animationFrameHandler = frameHandler;
		}

		/// <summary>
		/// Progress is reset to 0, which hides the dot, and a running Rendering handler is
		/// detached.
		/// </summary>
		public void Stop()
		{
			CompositionTarget.Rendering -= _animationFrameHandler;
			_isAnimating = false;
			_animationStopwatch.Stop();
			_animationProgress = 0f;

			// Restore handles when stopping animation
			if (_handleCanvas != null)
				_handleCanvas.Visibility = Visibility.Visible;

			_drawingCanvas?.Invalidate();
		}

		/// <summary>
		/// Applies the selected media timing function to transform a linear 0..1 value.
		/// </summary>
		private float ApplyTimingFunction(float t, CAMediaTimingFunction function)
		{
			// Every case maps 0 to 0 and 1 to 1, so ticks and dot always start and end at the
			// path's ends; only the spacing in between changes.
			switch (function)
			{
				case CAMediaTimingFunction.EaseIn:
					return t * t; // Quadratic ease-in (similar to CAMediaTimingFunctionNameEaseIn)
				case CAMediaTimingFunction.EaseOut:
					// Example: t = 0.5 gives 0.75, so early ticks are spread apart and later ones
					// bunched near the end.
					return t * (2f - t); // Quadratic ease-out
				// The two halves meet at t = 0.5, where both give 0.5.
				case CAMediaTimingFunction.EaseInEaseOut:
					// Quadratic ease-in-out
					return t < 0.5f ? (2f * t * t) : (-1f + (4f - 2f * t) * t);
				// The slope is 1.5 at both ends and 0.75 at t = 0.5, and t = 0.5 still maps to
				// 0.5.
				case CAMediaTimingFunction.EaseOutEaseIn:
					// Cubic curve: fast start and end, slower in the middle
					return (float)(Math.Pow(t, 3) - 1.5 * Math.Pow(t, 2) + 1.5 * t);
				case CAMediaTimingFunction.Linear:
				default:
					return t;
			}
		}

		public override async Task Load(Dictionary<string, object> dict)
		{
			// The base layer state is restored first, then the guide-specific keys; any missing
			// key keeps its current value.
			await base.Load(dict);

			// Path color
			if (dict.TryGetValue("path-color", out object pathColorObj))
			{
				// A color entry that is not a dictionary is ignored.
				if (pathColorObj is Dictionary<string, object> colorDict)
				{
					LineColor = CAColor.GetColorFromDictonary(colorDict);
				}
			}

			// Path line width
			if (dict.TryGetValue("path-lineWidth", out object lineWidthObj))
			{
				LineWidth = Convert.ToSingle(lineWidthObj);
			}

			// Tick increments
			if (dict.TryGetValue("guide-increments", out object incObj))
			{
				// Values are not clamped, so a stored count below 2 draws no ticks.
				Increments = Convert.ToInt32(incObj);
			}

			// Timing function
			if (dict.TryGetValue("guide-timing", out object timingObj))
			{
				// The cast is not checked; an out-of-range number falls through to the default
				// branch of ApplyTimingFunction and draws as Linear.
				TimingFunction = (CAMediaTimingFunction)Convert.ToInt32(timingObj);
			}

			// Curve points (stored normalized 0.0-1.0)
			if (dict.TryGetValue("points", out object pointsObj))
			{
				// Each entry is read as an array with x at index 0 and y at index 1, in normalized
				// units.
				if (pointsObj is object[] outerPoints)
				{
					var loadedPoints = new List<CAPoint>();
					foreach (object[] pointElements in outerPoints)
					{
						double x = Convert.ToDouble(pointElements[0]);
						double y = Convert.ToDouble(pointElements[1]);
						loadedPoints.Add(new CAPoint(x, y));
					}
					// Points are applied after the style properties; fewer than two leaves the
					// current handles in place.
					LoadNormalizedPoints(loadedPoints);
				}
			}

			// Force a redraw so the loaded state is visible
			_drawingCanvas?.Invalidate();

			OnPropertyChanged();
		}

		public override async Task<Dictionary<string, object>> Encode(bool withData = false)
		{
			var dict = await base.Encode();

			// Path color
			dict["path-color"] = CAColor.GetDictionaryForColor(LineColor);

			// Path line width
			dict["path-lineWidth"] = LineWidth;

			// Tick increments
			dict["guide-increments"] = Increments;

			// Timing function
			dict["guide-timing"] = ((int)TimingFunction);

			// Curve points, stored normalized (0.0-1.0)
			var points = GetNormalizedPoints();
			// Each point is written as a two-element array of x then y, the layout Load reads
			// back.
			List<object> outerElements = new List<object>();
			foreach (CAPoint point in points)
			{
				outerElements.Add(new object[] { point.X, point.Y });
			}
			dict["points"] = outerElements;
			return dict;
		}

        public override async Task<ImageSource> RenderThumbnail(int width, int height)
        {
            return await GetThumbnailAsync(width, height);
        }

        public override CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayerType.GuideCurve;
        }

        public override FrameworkElement GetElementToTransform()
        {
            return this;
        }

        public override string GetDefaultLayerName()
        {
            return "Path";
        }

        public override CAIconProvider.CAIcon GetLayerIcon()
        {
            return CAIconProvider.CAIcon.Path;
        }

        public override bool HandleTapped()
        {
            return true;
        }

        public override bool CanCopy()
        {
            return false;
        }
    }
}
