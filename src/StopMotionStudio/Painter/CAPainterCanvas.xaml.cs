/*
 * A drawing layer control that keeps its committed picture in an offscreen Win2D render target,
 * alongside a list of committed strokes and a redo buffer. Pointer press starts a stroke (or runs
 * an immediate flood fill for the fill tool), moves add smoothed points and repaint, and release
 * draws the stroke into the offscreen target and registers an undo action. canvas_Draw shows the
 * offscreen target plus any stroke still in progress. Undo, Redo and Load rebuild the pixels by
 * redrawing the masking image and then replaying every stored stroke in order. Encode saves only
 * the pixels as PNG, and BakeTransformAndReset folds the control's visual translation and scale
 * into the pixels and strokes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;

using Windows.Foundation;
using Windows.Graphics.Imaging;

using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.UI.Xaml;

using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

using Stop_Motion_Studio.Util;

using StopMotionStudio.Util;

using WRect = Windows.Foundation.Rect;

namespace StopMotionStudio.Painter
{
    public partial class CAPainterCanvas : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Base image that every rebuild starts from, stored as Bgra8 premultiplied; null means
        /// rebuilds start from a transparent target.
        /// </summary>
        SoftwareBitmap maskingBitmap;

        CATool mBrush;
        /// <summary>
        /// Stroke currently being drawn, or the stroke being replayed inside RestoreStrokes; null
        /// when idle, which also tells canvas_Draw not to draw a live stroke.
        /// </summary>
        CAStroke mStroke;
        /// <summary>
        /// Committed pixels of the layer; canvas_Draw, flood fill, Encode, Rasterize and thumbnails
        /// all read from it.
        /// </summary>
        CanvasRenderTarget offscreen;
        CanvasStrokeStyle style;
        /// <summary>
        /// Index of the last filled slot in pts during a stroke; reset to 0 on press and kept
        /// between 1 and 2 by the smoothing in PointerMoved.
        /// </summary>
        int ctr;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Committed strokes in drawing order; replay order matters because fill strokes sample the
        /// pixels left by earlier strokes.
        /// </summary>
        List<CAStroke> mStrokes = [];
        /// <summary>
        /// Strokes taken off by Undo, restored last-in-first-out by Redo; cleared whenever a new
        /// stroke starts or a layer is loaded.
        /// </summary>
        List<CAStroke> mStrokesRedoBuffer = [];
        CAPoint[] pts = new CAPoint[4];

        public CAPainterCanvas(CASize size)
        {
            InitializeComponent();
            this.mBrush = new CATool();
            this.canvas.Width = size.Width;
            this.canvas.Height = size.Height;
            this.style = new CanvasStrokeStyle();
            this.style.DashCap = CanvasCapStyle.Round;
            this.style.EndCap = CanvasCapStyle.Round;
            this.style.StartCap = CanvasCapStyle.Round;
            this.style.LineJoin = CanvasLineJoin.Round;

            // At 96 DPI one device-independent unit equals one pixel, so pointer positions can
            // index the pixel array in PerformFloodFill directly.
            CanvasDevice device = CanvasDevice.GetSharedDevice();
            this.offscreen = new CanvasRenderTarget(device, (float)size.Width, (float)size.Height, 96);

            TouchCanvas.PointerPressed += TouchCanvas_PointerPressed;
            TouchCanvas.PointerReleased += TouchCanvas_PointerReleased;
            TouchCanvas.PointerMoved += TouchCanvas_PointerMoved;
            TouchCanvas.PointerEntered += TouchCanvas_PointerEntered;
            TouchCanvas.PointerExited += TouchCanvas_PointerExited;
            this.brushPreviewCursor.Visibility = Visibility.Collapsed;
        }

        public void SetBrush(CATool brush)
        {
            this.mBrush = brush;
        }

        /// <summary>
        /// Makes the control's current Translation and Scale permanent by redrawing the pixels and
        /// moving the stroke points with the same matrix, then resets the visual transform to
        /// identity.
        /// </summary>
        public void BakeTransformAndReset()
        {
            float dx = base.Translation.X;
            float dy = base.Translation.Y;
            float s = base.Scale.X;

            // Nothing to bake for the identity transform, and no undo entry is registered.
            if (dx == 0 && dy == 0 && s == 1)
            {
                return;
            }

            float w = (float)offscreen.Size.Width;
            float h = (float)offscreen.Size.Height;

            var centerPt = new System.Numerics.Vector2(w / 2.0f, h / 2.0f);

            // Scales about the centre, then translates. Example: w=200, h=100, s=2, dx=10, dy=0
            // maps (150,50) to (200,50) by the scale and then to (210,50).
            var m = System.Numerics.Matrix3x2.CreateScale(s, centerPt) * System.Numerics.Matrix3x2.CreateTranslation(dx, dy);

            // The offscreen target can't be drawn into itself, so the transformed copy goes
            // through a temporary target first.
            using (var tempRender = new CanvasRenderTarget(CanvasDevice.GetSharedDevice(), w, h, 96))
            {
                using (var ds = tempRender.CreateDrawingSession())
                {
                    ds.Clear(Microsoft.UI.Colors.Transparent);
                    ds.Transform = m;
                    ds.DrawImage(offscreen);
                }
                using (var ds = offscreen.CreateDrawingSession())
                {
                    ds.Clear(Microsoft.UI.Colors.Transparent);
                    ds.DrawImage(tempRender);
                }
            }

            // Strokes get the same matrix so a later replay by Undo, Redo or Load lines up with
            // the baked pixels.
            foreach (var stroke in mStrokes)
            {
                stroke.ApplyTransform(m);
            }

            // The inverse is registered so undoing restores pixels and strokes; a zero scale gives
            // a non-invertible matrix and no undo entry.
            if (System.Numerics.Matrix3x2.Invert(m, out System.Numerics.Matrix3x2 invMatrix))
            {
                CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Transform"), () => {
                    ApplyManualBake(invMatrix);
                });
            }

            // Reset after baking so the transform is not applied a second time on screen.
            base.Translation = new System.Numerics.Vector3(0, 0, 0);
            base.Scale = new System.Numerics.Vector3(1, 1, 1);

            this.canvas.Invalidate();
        }

        /// <summary>
        /// Applies an arbitrary matrix to pixels and strokes in the same way as the bake, without
        /// touching the control's visual transform; used as the undo action for a bake.
        /// </summary>
        private void ApplyManualBake(System.Numerics.Matrix3x2 matrix)
        {
            var device = CanvasDevice.GetSharedDevice();

            CanvasRenderTarget tempRender = new CanvasRenderTarget(device, (float)this.offscreen.Size.Width, (float)this.offscreen.Size.Height, 96);
            using (var ds = tempRender.CreateDrawingSession())
            {
                ds.Clear(Microsoft.UI.Colors.Transparent);
                ds.Transform = matrix;
                ds.DrawImage(this.offscreen);
            }

            using (var ds = this.offscreen.CreateDrawingSession())
            {
                ds.Clear(Microsoft.UI.Colors.Transparent);
                ds.DrawImage(tempRender);
            }
            tempRender.Dispose();

            foreach (var stroke in this.mStrokes)
            {
                stroke.ApplyTransform(matrix);
            }

            this.canvas.Invalidate();
        }

        internal void SetMaskingImage(SoftwareBitmap image)
        {
            // Converted to Bgra8 premultiplied, the same layout as the default render target, so
            // CanvasBitmap.CreateFromSoftwareBitmap can use it and flood fill reads B, G, R, A
            // bytes.
            maskingBitmap = SoftwareBitmap.Convert(image, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            DrawMaskingImageToOffscreen();
        }

        /// <summary>
        /// Clears only the pixels and the live stroke; the stroke lists are left to the caller.
        /// </summary>
        void Clear()
        {
            using (CanvasDrawingSession ds = offscreen.CreateDrawingSession())
            {
                ds.Clear(Microsoft.UI.Colors.Transparent);
            }
            this.mStroke = null;
            canvas.Invalidate();
        }

        /// <summary>
        /// Moves the newest committed stroke to the redo buffer and rebuilds the pixels from the
        /// remaining ones; registering Redo makes the next undo-manager invocation reapply it.
        /// </summary>
        private void Undo()
        {
            if (this.mStrokes.Count() > 0)
            {
                Clear();
                var last = mStrokes[mStrokes.Count() - 1];
                this.mStrokesRedoBuffer.Add(last);
                this.mStrokes.Remove(last);
                RestoreStrokes();

                CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Redo"), () => {
                    Redo();
                });
            }
        }

        /// <summary>
        /// Mirror of Undo: takes the newest stroke from the redo buffer, rebuilds, and registers
        /// Undo as the inverse.
        /// </summary>
        void Redo()
        {
            if (this.mStrokesRedoBuffer.Count > 0)
            {
                Clear();
                var last = this.mStrokesRedoBuffer[mStrokesRedoBuffer.Count - 1];
                this.mStrokes.Add(last);
                this.mStrokesRedoBuffer.Remove(last);
                RestoreStrokes();

                CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Undo"), () => {
                    Undo();
                });
            }

        }

        /// <summary>
        /// Rebuilds the offscreen target from scratch: masking image first, then each stroke in
        /// order, with fills recomputed against the pixels drawn so far.
        /// </summary>
        void RestoreStrokes()
        {
            DrawMaskingImageToOffscreen();
            foreach (CAStroke stroke in this.mStrokes)
            {
                if (stroke.IsFill)
                {
                    PerformFloodFill(stroke.FillPoint, stroke.Color);
                }
                else
                {
                    // updateOffscreen draws whatever mStroke holds, so each stroke is placed there
                    // in turn.
                    this.mStroke = stroke;
                    updateOffscreen();
                }
            }
            // Reset so canvas_Draw does not draw the last replayed stroke a second time as a live
            // stroke.
            this.mStroke = null;
            this.canvas.Invalidate();
            OnPropertyChanged(nameof(mStroke));
        }

        void DrawMaskingImageToOffscreen()
        {
            CanvasBitmap maskingCanvasBitmap = null;
            if (this.maskingBitmap != null)
            {
                maskingCanvasBitmap = CanvasBitmap.CreateFromSoftwareBitmap(this.offscreen, this.maskingBitmap);
            }
            using (CanvasDrawingSession ds = offscreen.CreateDrawingSession())
            {
                ds.Clear(Microsoft.UI.Colors.Transparent);
                if (maskingCanvasBitmap != null)
                {
                    // Copy writes the image's pixels, alpha included, as they are instead of
                    // blending them.
                    ds.Blend = CanvasBlend.Copy;
                    ds.DrawImage(maskingCanvasBitmap, new WRect(0, 0, this.offscreen.Bounds.Width, this.offscreen.Bounds.Height));
                }
            }
        }

        /// <summary>
        /// Commits mStroke's geometry into the offscreen pixels; does nothing when there is no
        /// stroke or the stroke yields no path.
        /// </summary>
        void updateOffscreen()
        {
            if (mStroke == null)
            { return; }

            CanvasPathBuilder builder = mStroke.Path(this.offscreen);
            if (builder == null)
            {
                return;
            }
            using (CanvasGeometry geom = CanvasGeometry.CreatePath(builder))
            {
                using (var ds = offscreen.CreateDrawingSession())
                {
                    // Aliased drawing leaves each edge pixel either fully covered or untouched
                    // instead of blended.
                    ds.Antialiasing = CanvasAntialiasing.Aliased;
                    // A transparent colour is the eraser: Copy writes transparent pixels and
                    // erases, while SourceOver would leave the pixels unchanged.
                    if (mStroke.Color.A == 0)
                    {
                        ds.Blend = CanvasBlend.Copy;
                    }
                    else
                    {
                        ds.Blend = CanvasBlend.SourceOver;
                    }
                    ds.DrawGeometry(geom, mStroke.Color, (float)mStroke.Width, this.style);
                }
            }
        }

        /// <summary>
        /// Shows the committed pixels with the in-progress stroke on top, so a stroke is visible
        /// before it is committed on release.
        /// </summary>
        private void canvas_Draw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            using (var ds = args.DrawingSession)
            {
                ds.DrawImage(this.offscreen);
                if (mStroke != null)
                {
                    CanvasPathBuilder builder = mStroke.Path(sender);
                    if (builder != null)
                    {
                        CanvasGeometry geom = CanvasGeometry.CreatePath(builder);
                        if (mStroke.Color.A == 0)
                        {
                            ds.Blend = CanvasBlend.Copy;
                        }
                        ds.DrawGeometry(geom, mStroke.Color, (float)mStroke.Width, this.style);
                    }

                }
            }
        }

        /// <summary>
        /// Stack-based flood fill on the raw pixel bytes, starting at fillPoint and spreading in
        /// four directions to pixels close in colour to the start pixel.
        /// </summary>
        private void PerformFloodFill(CAPoint fillPoint, Windows.UI.Color replacementColor, float tolerance = 0.1f)
        {
            var pixelData = this.offscreen.GetPixelBytes();

            int width = (int)this.offscreen.SizeInPixels.Width;
            int height = (int)this.offscreen.SizeInPixels.Height;

            // Four bytes per pixel in row-major order; example: width 100, pixel (3,2) starts at
            // byte (2*100+3)*4 = 812.
            int GetIndex(int x, int y) => (y * width + x) * 4;

            int xStart = (int)fillPoint.X;
            int yStart = (int)fillPoint.Y;
            // A start point outside the target leaves the pixels unchanged.
            if (xStart < 0 || xStart >= width || yStart < 0 || yStart >= height)
            { return; }

            int startIdx = GetIndex(xStart, yStart);
            byte targetB = pixelData[startIdx];
            byte targetG = pixelData[startIdx + 1];
            byte targetR = pixelData[startIdx + 2];
            byte targetA = pixelData[startIdx + 3];

            float maxDist = 255f * 2f;
            // With the default tolerance 0.1 the radius is 51 and the squared threshold 2601: a
            // pixel differing by 25 in all four channels (2500) joins the region, one differing by
            // 26 (2704) does not.
            float thresholdSq = (tolerance * maxDist) * (tolerance * maxDist);

            bool WithinTolerance(int idx)
            {
                int dB = pixelData[idx] - targetB;
                int dG = pixelData[idx + 1] - targetG;
                int dR = pixelData[idx + 2] - targetR;
                int dA = pixelData[idx + 3] - targetA;
                return (dR * dR + dG * dG + dB * dB + dA * dA) <= thresholdSq;
            }

            // The start pixel's distance is zero, so this tests only whether the replacement
            // equals the start colour exactly; then the fill would change nothing.
            if (WithinTolerance(startIdx) && replacementColor.R == targetR && replacementColor.G == targetG && replacementColor.B == targetB && replacementColor.A == targetA)
            {
                return;
            }

            Stack<Windows.Foundation.Point> pixelStack = new Stack<Windows.Foundation.Point>();
            pixelStack.Push(new Windows.Foundation.Point(xStart, yStart));
            // Marks each pixel once, so neighbours pushed several times are skipped and the loop
            // ends even though filled pixels stay within tolerance.
            bool[] visited = new bool[width * height];

            while (pixelStack.Count > 0)
            {
                var p = pixelStack.Pop();
                int x = (int)p.X;
                int y = (int)p.Y;

                if (x < 0 || x >= width || y < 0 || y >= height)
                { continue; }
                int visitedIdx = x + y * width;
                if (visited[visitedIdx])
                { continue; }
                visited[visitedIdx] = true;

                int idx = GetIndex(x, y);

                if (WithinTolerance(idx))
                {
                    pixelData[idx] = replacementColor.B;
                    pixelData[idx + 1] = replacementColor.G;
                    pixelData[idx + 2] = replacementColor.R;
                    pixelData[idx + 3] = replacementColor.A;

                    pixelStack.Push(new Windows.Foundation.Point(x + 1, y));
                    pixelStack.Push(new Windows.Foundation.Point(x - 1, y));
                    pixelStack.Push(new Windows.Foundation.Point(x, y + 1));
                    pixelStack.Push(new Windows.Foundation.Point(x, y - 1));
                }
                else
                {
                    pixelData[idx] = replacementColor.B;
                    pixelData[idx + 1] = replacementColor.G;
                    pixelData[idx + 2] = replacementColor.R;
                    pixelData[idx + 3] = replacementColor.A;
                }
            }

            // The modified bytes are written back only after the whole fill, in one call.
            this.offscreen.SetPixelBytes(pixelData);
        }

        /// <summary>
        /// Saves only the current pixels as PNG under "image-data"; no strokes are written. On any
        /// failure the error is logged and an empty dictionary is returned.
        /// </summary>
        public async Task<Dictionary<string, object>> Encode()
        {
            var dict = new Dictionary<string, object>();

            try
            {
                SoftwareBitmap softwareBitmap = await SoftwareBitmap.CreateCopyFromSurfaceAsync(this.offscreen, BitmapAlphaMode.Premultiplied);

                try
                {
                    var pngData = await calvirix.stopmotionstudio.util.CAFileManager.GetPngDataFromSoftwareBitmap(softwareBitmap);
                    dict.Add("image-data", pngData);
                }
                finally
                {
                    softwareBitmap?.Dispose();
                }
            }
            catch (Exception ex)
            {
                calvirix.stopmotionstudio.log.DLog.Error("Failed to encode drawing layer: {0}", ex.Message);
            }

            return dict;
        }

        /// <summary>
        /// Resets history and pixels, then makes the stored PNG the new masking image, so later
        /// rebuilds start from the loaded picture.
        /// </summary>
        public async Task Load(Dictionary<string, object> dict)
        {
            this.mStrokesRedoBuffer.Clear();
            this.mStrokes.Clear();
            Clear();

            if (dict != null && dict.ContainsKey("image-data"))
            {
                SoftwareBitmap image = await calvirix.stopmotionstudio.util.CAFileManager.GetSoftwareBitmapFromPngData((byte[])dict["image-data"]);
                if (image != null)
                {
                    SetMaskingImage(image);
                    image.Dispose();
                }
            }

            if (dict != null && dict.ContainsKey("strokes"))
            {
                List<object> strokes = [.. (object[])dict["strokes"]];
                for (int i = 0; i < strokes.Count; i++)
                {
                    // Strokes are rebuilt against the canvas control's size and then replayed on
                    // top of the masking image by RestoreStrokes.
                    CAStroke stroke = new CAStroke(strokes[i] as Dictionary<string, object>, new CASize(canvas.Width, canvas.Height));
                    this.mStrokes.Add(stroke);
                }
            }

            RestoreStrokes();
        }

        /// <summary>
        /// Leaving the canvas during a stroke commits it through the release handler instead of
        /// leaving it half drawn.
        /// </summary>
        private void TouchCanvas_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            this.ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Arrow);
            if (this.mStroke != null)
            {
                TouchCanvas_PointerReleased(sender, e);
            }
            this.brushPreviewCursor.Visibility = Visibility.Collapsed;
        }

        private void TouchCanvas_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            this.ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Cross);
            this.brushPreviewCursor.Visibility = Visibility.Visible;
            // The preview is sized to the brush width in both directions, so it is square.
            this.brushPreviewCursor.Width = this.mBrush.width;
            this.brushPreviewCursor.Height = this.mBrush.width;
        }

        private void TouchCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            PointerPoint p = e.GetCurrentPoint(this.TouchCanvas);
            double X = p.Position.X;
            double Y = p.Position.Y;

            // Slot 0 holds the press point; the smoothing in PointerMoved fills slots 1 to 3.
            this.ctr = 0;
            this.pts[0] = new CAPoint(X, Y);
            this.mStroke = new CAStroke();
            this.mStroke.Color = this.mBrush.GetColorWithAlpha();
            this.mStroke.Width = this.mBrush.width;
            this.mStroke.AddPoint(new CAPoint(X, Y));

            if (mBrush.Type == CATool.CAToolType.CAToolTypeEraser)
            {
                this.mStroke.Color = Microsoft.UI.Colors.Transparent;
            }
            if (mBrush.Type == CATool.CAToolType.CAToolTypeEraser)
            {
                this.mStroke.Color = Microsoft.UI.Colors.Transparent;
            }
            // The fill happens at once on press; the stroke still records FillPoint so
            // RestoreStrokes can repeat the fill during replay.
            if (mBrush.Type == CATool.CAToolType.CAToolTypeFill)
            {
                this.mStroke.IsFill = true;
                this.mStroke.FillPoint = new CAPoint(X, Y);
                PerformFloodFill(this.mStroke.FillPoint, this.mStroke.Color);
                updateOffscreen();
                this.canvas.Invalidate();
            }

            // Starting any new stroke discards redo history.
            this.mStrokesRedoBuffer.Clear();
        }

        private void TouchCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            PointerPoint p = e.GetCurrentPoint(this.TouchCanvas);
            // Centres the preview on the pointer; Width is used for both axes because the preview
            // is square.
            this.brushPreviewCursor.SetValue(Microsoft.UI.Xaml.Controls.Canvas.LeftProperty, p.Position.X - this.brushPreviewCursor.Width * 0.5f);
            this.brushPreviewCursor.SetValue(Microsoft.UI.Xaml.Controls.Canvas.TopProperty, p.Position.Y - this.brushPreviewCursor.Width * 0.5f);

            if (this.mStroke == null)
            { return; }

            if (this.mBrush.Type == CATool.CAToolType.CAToolTypeFill)
            {
                return;
            }

            // Points are added only while the left button is held; other moves just update the
            // preview.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed == true)
            {
                DLog.Debug($"position {p.Position.X}");
                double x = p.Position.X;
                double y = p.Position.Y;
                CAPoint touchPoint = new CAPoint(x, y);

                this.ctr++;
                pts[ctr] = touchPoint;
                // Every second move, slot 2 becomes the midpoint of slots 1 and 3. Example:
                // pts[1]=(0,0), pts[3]=(10,4) adds (5,2), (5,2), (10,4), then the midpoint and the
                // latest point become slots 0 and 1 and ctr returns to 1.
                if (this.ctr == 3)
                {
                    pts[2] = new CAPoint((pts[1].X + pts[3].X) / 2.0, (pts[1].Y + pts[3].Y) / 2.0);
                    pts[0] = pts[2];
                    pts[1] = pts[3];
                    this.ctr = 1;

                    this.mStroke.AddPoint(pts[0]);
                    this.mStroke.AddPoint(pts[2]);
                    this.mStroke.AddPoint(pts[1]);
                }

                this.canvas.Invalidate();
            }

        }

        private void TouchCanvas_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            if (this.mStroke == null)
            {
                return;
            }

            // A press with no moves has ctr 0; a path out by one pixel and back gives the round
            // caps something to draw, leaving a dot.
            if (ctr == 0)
            {
                pts[1] = new CAPoint(pts[0].X + 1, pts[0].Y);
                this.mStroke.AddPoint(pts[0]);
                this.mStroke.AddPoint(pts[1]);
                this.mStroke.AddPoint(pts[0]);
            }
            // The stroke is committed before the undo action is registered, so the undo finds it
            // as the newest entry.
            this.mStrokes.Add(mStroke);

            CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Undo"), () => {
                Undo();
            });

            updateOffscreen();
            this.mStroke = null;
            this.canvas.Invalidate();
            OnPropertyChanged(nameof(mStroke));
        }


        /// <summary>
        /// Returns the live offscreen target rather than a copy, so anything drawn into the result
        /// changes this layer.
        /// </summary>
        public Task<CanvasRenderTarget> Rasterize()
        {
            return Task.FromResult(offscreen);
        }

        public async Task<ImageSource> RenderThumbnail(int width, int height)
        {
            var device = CanvasDevice.GetSharedDevice();
            using (var renderTarget = new CanvasRenderTarget(device, width, height, 96))
            {
                using (var ds = renderTarget.CreateDrawingSession())
                {
                    ds.Clear(Microsoft.UI.Colors.Transparent);
                    // The whole layer is stretched to the requested size, so a different aspect
                    // ratio distorts the thumbnail.
                    ds.DrawImage(this.offscreen, new Windows.Foundation.Rect(0, 0, width, height));
                }

                SoftwareBitmap softwareBitmap = await SoftwareBitmap.CreateCopyFromSurfaceAsync(renderTarget, BitmapAlphaMode.Premultiplied);

                SoftwareBitmapSource bitmapSource = new SoftwareBitmapSource();
                
                await bitmapSource.SetBitmapAsync(softwareBitmap);
                
                return bitmapSource;
            }
        }
    }
}
