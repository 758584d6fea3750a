/*
 * Shows an image through a grayscale mask: a luminance-to-alpha effect turns the mask into alpha,
 * and a DestinationIn composite applies that alpha to the image. Pointer positions are mapped from
 * control coordinates to image pixels and drawn into the mask as round-capped lines. Each stroke
 * is also recorded, so Undo and Redo can clear the mask to white and replay the stroke list. The
 * image is scaled to fill the control and centred, and that same geometry drives display, pointer
 * mapping, stroke width and rasterizing. The mask can be exported, imported, or saved and loaded
 * as PNG under "image-data"; setting an image or importing a mask clears stroke history, and most
 * members need SetOriginalImage to have run first.
 */
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.DirectX;
using Windows.Graphics.Imaging;
using Microsoft.Graphics.Canvas;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using System.Numerics;
using Microsoft.UI.Input;
using calvirix.stopmotionstudio.util;
using Windows.Foundation;
using Microsoft.Graphics.Canvas.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Xaml.Input;
using calvirix.stopmotionstudio.log;
using WinRT;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;

namespace StopMotionStudio.Painter
{
    // CAPainterEraseCanvas.xaml.cs
    public class CAMaskStroke
    {
        /// <summary>
        /// Points are in image pixel coordinates and Width is in image pixels, so a replay does not
        /// depend on the control's size. Opacity is multiplied by 255 into a colour alpha byte.
        /// </summary>
        public List<CAPoint> Points = new List<CAPoint>();
        public float Width;
        public bool IsErase;
        public float Opacity;
    }

    public sealed partial class CAPainterEraseCanvas : UserControl
    {
        /// <summary>
        /// Committed strokes in drawing order; RebuildMask replays exactly this list.
        /// </summary>
        private List<CAMaskStroke> mMaskStrokes = new List<CAMaskStroke>();
        /// <summary>
        /// Strokes removed by Undo, used as a stack by Redo; starting a new stroke empties it.
        /// </summary>
        private List<CAMaskStroke> mRedoBuffer = new List<CAMaskStroke>();
        private CanvasBitmap mOriginalImage;
        private CanvasRenderTarget mMaskLayer;
        private CAMaskStroke mCurrentStroke = null;
        /// <summary>
        /// Last point drawn, in image pixels; each move draws a segment from here to the new point.
        /// </summary>
        private System.Numerics.Vector2 mLastPoint;
        private CATool mBrush;
        /// <summary>
        /// The overlay tint for ShowGarbageMatte: half-alpha red.
        /// </summary>
        private Windows.UI.Color mPreviewColor = Windows.UI.Color.FromArgb(128, 255, 0, 0);
        private CanvasStrokeStyle mStrokeStyle;
        private bool mShowMaskPreview = false;
        // Cached effect objects — reused every Draw call instead of allocating new ones.
        private LuminanceToAlphaEffect mLuminanceEffect = new LuminanceToAlphaEffect();
        private CompositeEffect mCompositeEffect = new CompositeEffect { Mode = CanvasComposite.DestinationIn };
        private InvertEffect mInvertEffect = new InvertEffect();
        private TintEffect mOverlayEffect = new TintEffect();

        public CAPainterEraseCanvas(CASize size)
        {
            InitializeComponent();
            canvas.Width = size.Width;
            canvas.Height = size.Height;

            // Round caps let a zero-length line render as a dot, which taps and single-point
            // replays depend on.
            mStrokeStyle = new CanvasStrokeStyle
            {
                DashCap = CanvasCapStyle.Round,
                EndCap = CanvasCapStyle.Round,
                StartCap = CanvasCapStyle.Round,
                LineJoin = CanvasLineJoin.Round
            };

            TouchCanvas.PointerPressed += Canvas_PointerPressed;
            TouchCanvas.PointerMoved += Canvas_PointerMoved;
            TouchCanvas.PointerReleased += Canvas_PointerReleased;
            TouchCanvas.PointerEntered += Canvas_PointerEntered;
            TouchCanvas.PointerExited += Canvas_PointerExited;
        }

        public void SetOriginalImage(SoftwareBitmap bitmap)
        {
            CanvasDevice device = CanvasDevice.GetSharedDevice();
            // Converting to premultiplied BGRA8 gives the byte layout CreateFromBytes expects for
            // B8G8R8A8: 4 bytes per pixel, so 1920x1080 needs 8,294,400 bytes.
            using (SoftwareBitmap converted = SoftwareBitmap.Convert(bitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied))
            {
                byte[] buffer = new byte[converted.PixelWidth * converted.PixelHeight * 4];
                converted.CopyToBuffer(buffer.AsBuffer());
                mOriginalImage?.Dispose();
                mOriginalImage = CanvasBitmap.CreateFromBytes(device, buffer, converted.PixelWidth, converted.PixelHeight, Windows.Graphics.DirectX.DirectXPixelFormat.B8G8R8A8UIntNormalized);
                mMaskLayer?.Dispose();
                mMaskStrokes.Clear();
                mRedoBuffer.Clear();
                // The mask matches the image's pixel size and DPI, so image coordinates address it
                // directly; it starts white and with empty stroke history.
                mMaskLayer = new CanvasRenderTarget(device, (float)mOriginalImage.Size.Width, (float)mOriginalImage.Size.Height, mOriginalImage.Dpi);
                using (CanvasDrawingSession ds = mMaskLayer.CreateDrawingSession())
                {
                    ds.Clear(Microsoft.UI.Colors.White);
                }
                canvas.Invalidate();
            }
        }

        public void SetBrush(CATool brush)
        {
            this.mBrush = brush;
            // A width of zero or less is replaced with 100 on the passed tool object itself.
            if (mBrush.width <= 0)
            {
                mBrush.SetWidth(100);
            }
        }
        public void ShowGarbageMatte(bool isShown)
        {
            this.mShowMaskPreview = isShown;
            canvas.Invalidate();
        }
        Windows.Foundation.Rect GetCenterFillDestRect(double canvasW, double canvasH)
        {
            double imgW = mOriginalImage.Size.Width;
            double imgH = mOriginalImage.Size.Height;


            // The larger of the two ratios fills the control and crops the overflow. Canvas
            // 800x600 and image 1920x1080 give ratios 0.417 and 0.556, so scale 0.556, dest
            // 1066.7x600 at (-133.3, 0).
            double scale = Math.Max(canvasW / imgW, canvasH / imgH);

            double destW = imgW * scale;
            double destH = imgH * scale;

            double destX = (canvasW - destW) / 2.0;
            double destY = (canvasH - destH) / 2.0;

            return new Windows.Foundation.Rect(destX, destY, destW, destH);
        }
        Vector2 CanvasToImage(Vector2 canvasPoint)
        {
            double canvasW = canvas.ActualWidth;
            double canvasH = canvas.ActualHeight;
            double imgW = mOriginalImage.Size.Width;
            double imgH = mOriginalImage.Size.Height;

            double scale = Math.Max(canvasW / imgW, canvasH / imgH);

            double offsetX = (canvasW - imgW * scale) / 2.0;
            double offsetY = (canvasH - imgH * scale) / 2.0;

            // The inverse of GetCenterFillDestRect: in the 800x600 example, canvas point (400,
            // 300) becomes ((400 + 133.3) / 0.556, 300 / 0.556) = (960, 540).
            return new Vector2((float)((canvasPoint.X - offsetX) / scale), (float)((canvasPoint.Y - offsetY) / scale));
        }

        private void Canvas_Draw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            // Nothing is drawn until SetOriginalImage has created both the image and the mask.
            if (mOriginalImage == null || mMaskLayer == null) return;

            CanvasDrawingSession session = args.DrawingSession;

            // Reuse cached effects — just update their sources rather than allocating new ones.
            mLuminanceEffect.Source = mMaskLayer;

            // Sources are reset every frame so the composite holds exactly two inputs, the image
            // first and the mask alpha second; DestinationIn depends on that order.
            mCompositeEffect.Sources.Clear();
            mCompositeEffect.Sources.Add(mOriginalImage);
            mCompositeEffect.Sources.Add(mLuminanceEffect);

            Windows.Foundation.Rect source = new Windows.Foundation.Rect(0, 0, mOriginalImage.Size.Width, mOriginalImage.Size.Height);
            Windows.Foundation.Rect destination = GetCenterFillDestRect(sender.ActualWidth, sender.ActualHeight);
            session.DrawImage(mCompositeEffect, destination, source);

            if (mShowMaskPreview)
            {
                // The preview inverts the mask, tints it with mPreviewColor and draws it over the
                // composited image.
                mInvertEffect.Source = mMaskLayer;

                mOverlayEffect.Source = mInvertEffect;
                mOverlayEffect.Color = mPreviewColor;
                session.DrawImage(mOverlayEffect, destination, source);
            }
        }

        private void Canvas_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            PointerPoint point = e.GetCurrentPoint(TouchCanvas);
            mLastPoint = CanvasToImage(point.Position.ToVector2());

            mCurrentStroke = new CAMaskStroke
            {
                Width = mBrush.width * (float)(mOriginalImage.Size.Width / GetCenterFillDestRect(canvas.ActualWidth, canvas.ActualHeight).Width),
                IsErase = (mBrush.Type == CATool.CAToolType.CAToolTypeReveal),
                Opacity = mBrush.alpha
            };

            mCurrentStroke.Points.Add(new CAPoint(mLastPoint.X, mLastPoint.Y));
            // A new stroke discards the redo history, as in a usual undo stack.
            mRedoBuffer.Clear();
            // Drawing from a point to itself stamps a round dot, so a tap marks the mask before
            // any move.
            DrawToMask(mLastPoint, mLastPoint);
        }

        private void Canvas_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            PointerPoint point = e.GetCurrentPoint(TouchCanvas);
            // Both offsets use Width; PointerEntered sets Width and Height to the same brush
            // width, so the preview stays centred on the pointer.
            brushPreviewCursor.SetValue(Microsoft.UI.Xaml.Controls.Canvas.LeftProperty, point.Position.X - (brushPreviewCursor.Width * 0.5));
            brushPreviewCursor.SetValue(Microsoft.UI.Xaml.Controls.Canvas.TopProperty, point.Position.Y - (brushPreviewCursor.Width * 0.5));
            if (mCurrentStroke == null) return;

            // A stroke only grows while the left button is held.
            if (point.Properties.IsLeftButtonPressed == false) return;

            Vector2 current = CanvasToImage(point.Position.ToVector2());

            // Moves under one image pixel are skipped, which keeps the point list and the replay
            // cost down.
            if (Vector2.Distance(mLastPoint, current) < 1f) return;

            mCurrentStroke.Points.Add(new CAPoint(current.X, current.Y));
            DrawToMask(mLastPoint, current);
            mLastPoint = current;

            canvas.Invalidate();
        }

        private void Canvas_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            if (mCurrentStroke != null)
            {
                mMaskStrokes.Add(mCurrentStroke);
                mCurrentStroke = null;
                // Each finished stroke registers one undo step with the shared undo manager, and
                // that step calls Undo.
                CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Undo"), () =>
                {
                    Undo();
                });
            }

        }

        private void Canvas_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            this.ProtectedCursor = Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.Cross);
            brushPreviewCursor.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            brushPreviewCursor.Width = mBrush.width;
            brushPreviewCursor.Height = mBrush.width;
        }
        private void Canvas_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            this.ProtectedCursor = Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.Arrow);
            brushPreviewCursor.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            // Leaving the control ends an active stroke exactly as a release would, so it is
            // committed and gets an undo step.
            if (mCurrentStroke != null)
            {
                Canvas_PointerReleased(sender, e);
            }
        }

        private void DrawToMask(Vector2 from, Vector2 to)
        {
            if (mMaskLayer == null || mCurrentStroke == null) return;

            using (CanvasDrawingSession ds = mMaskLayer.CreateDrawingSession())
            {
                // Opacity 0.5 gives 127, because the cast truncates 127.5.
                byte a = (byte)(mCurrentStroke.Opacity * 255);

                // Erase strokes paint black and other strokes paint white, both at the stroke's
                // alpha and blended SourceOver onto the existing mask.
                Windows.UI.Color color = mCurrentStroke.IsErase
                    ? Windows.UI.Color.FromArgb(a, 0, 0, 0)
                    : Windows.UI.Color.FromArgb(a, 255, 255, 255);
                ds.Blend = CanvasBlend.SourceOver;

                ds.DrawLine(from, to, color, mCurrentStroke.Width, mStrokeStyle);
            }
        }

        public void Undo()
        {
            // Does nothing on an empty list, so an undo step registered before an import or image
            // change has no effect.
            if (mMaskStrokes.Count == 0) return;
            var last = mMaskStrokes[mMaskStrokes.Count - 1];
            mRedoBuffer.Add(last);
            mMaskStrokes.RemoveAt(mMaskStrokes.Count - 1);
            RebuildMask();
        }

        public void Redo()
        {
            if (mRedoBuffer.Count == 0) return;
            var stroke = mRedoBuffer[mRedoBuffer.Count - 1];
            mRedoBuffer.RemoveAt(mRedoBuffer.Count - 1);
            mMaskStrokes.Add(stroke);
            RebuildMask();
        }

        private void RebuildMask()
        {
            if (mMaskLayer == null) return;

            using (CanvasDrawingSession ds = mMaskLayer.CreateDrawingSession())
            {
                // The replay starts from the same white mask that SetOriginalImage creates and
                // uses the same colours as DrawToMask, so it reproduces the live drawing.
                ds.Clear(Microsoft.UI.Colors.White);
                ds.Blend = CanvasBlend.SourceOver;
                foreach (CAMaskStroke stroke in mMaskStrokes)
                {
                    if (stroke.Points.Count < 1) continue;

                    byte a = (byte)(stroke.Opacity * 255);
                    Windows.UI.Color color = stroke.IsErase
                        ? Windows.UI.Color.FromArgb(a, 0, 0, 0)
                        : Windows.UI.Color.FromArgb(a, 255, 255, 255);

                    // Dot / tap — single-point stroke has no line to draw so render a round cap at that location
                    if (stroke.Points.Count == 1)
                    {
                        Vector2 p = new Vector2((float)stroke.Points[0].X, (float)stroke.Points[0].Y);
                        ds.DrawLine(p, p, color, stroke.Width, mStrokeStyle);
                        continue;
                    }

                    // N points are drawn as N-1 segments between neighbours; round joins and caps
                    // hide the seams.
                    for (int i = 0; i < stroke.Points.Count - 1; i++)
                    {
                        Vector2 a_pt = new Vector2((float)stroke.Points[i].X, (float)stroke.Points[i].Y);
                        Vector2 b_pt = new Vector2((float)stroke.Points[i + 1].X, (float)stroke.Points[i + 1].Y);
                        ds.DrawLine(a_pt, b_pt, color, stroke.Width, mStrokeStyle);
                    }
                }
            }
            canvas.Invalidate();
        }
        public SoftwareBitmap ExportMask()
        {
            if (mMaskLayer == null)
            {
                return null;
            }
            // Waits synchronously for the copy and returns a new bitmap of the mask at image
            // resolution.
            return SoftwareBitmap.CreateCopyFromSurfaceAsync(mMaskLayer).GetAwaiter().GetResult();
        }
        public void ImportMask(SoftwareBitmap maskBitmap)
        {
            if (mMaskLayer == null || maskBitmap == null)
            {
                return;
            }
            using (SoftwareBitmap converted = SoftwareBitmap.Convert(maskBitmap,Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied))
            {
                byte[] buffer = new byte[converted.PixelWidth * converted.PixelHeight * 4];
                converted.CopyToBuffer(buffer.AsBuffer());

                CanvasBitmap openedBitmap = CanvasBitmap.CreateFromBytes(CanvasDevice.GetSharedDevice(), buffer, converted.PixelWidth, converted.PixelHeight, Windows.Graphics.DirectX.DirectXPixelFormat.B8G8R8A8UIntNormalized);
                using(CanvasDrawingSession ds = mMaskLayer.CreateDrawingSession())
                {
                    ds.Clear(Microsoft.UI.Colors.White);
                    // The imported bitmap is stretched to the mask's full size, whatever its own
                    // dimensions are.
                    ds.DrawImage(openedBitmap, new Windows.Foundation.Rect(0, 0, this.mMaskLayer.Size.Width, this.mMaskLayer.Size.Height), new Windows.Foundation.Rect(0, 0, openedBitmap.Size.Width, openedBitmap.Size.Height));

                }
                openedBitmap.Dispose();
                // An imported mask has no strokes behind it, so history is cleared; a later Undo
                // would otherwise rebuild from white and lose the import.
                mMaskStrokes.Clear();
                mRedoBuffer.Clear();
                canvas.Invalidate();
            }
        }
        public async Task<CanvasRenderTarget> Rasterize()
        {
            if (mOriginalImage == null || mMaskLayer == null) return null;


            // 1. Create RenderTarget exactly the size of the current canvas
            CanvasDevice device = CanvasDevice.GetSharedDevice(); 
            double width = canvas.ActualWidth;
            double height = canvas.ActualHeight;

            // The output has the control's current size, not the image's, so it holds the same
            // cropped view that is on screen.
            CanvasRenderTarget renderTarget = new CanvasRenderTarget(device, (float)width, (float)height, mOriginalImage.Dpi);

            using (CanvasDrawingSession ds = renderTarget.CreateDrawingSession())
            {
                // 2. Important: Clear with transparent background
                ds.Clear(Microsoft.UI.Colors.Transparent);

                // Separate effect objects are used here, so the cached ones that Canvas_Draw uses
                // are not touched.
                LuminanceToAlphaEffect alphaMask = new LuminanceToAlphaEffect
                {
                    Source = mMaskLayer
                };

                CompositeEffect compositeEffect = new CompositeEffect
                {
                    Mode = CanvasComposite.DestinationIn
                };
                compositeEffect.Sources.Add(mOriginalImage);
                compositeEffect.Sources.Add(alphaMask);

                Windows.Foundation.Rect source = new Windows.Foundation.Rect(0, 0, mOriginalImage.Size.Width, mOriginalImage.Size.Height);

                // 3. Use your existing helper to calculate how the image should be scaled/centered
                Windows.Foundation.Rect destination = GetCenterFillDestRect(width, height);

                ds.DrawImage(compositeEffect, destination, source);
            }

            // This returns the final bitmap with transparent background and erased parts
            return renderTarget;
        }

        public async Task Load(Dictionary<string, object> dict)
        {
            if (dict != null)
            {
                if (dict.ContainsKey("image-data"))
                {
                    // The mask is replaced only when the key is present and the PNG decodes;
                    // otherwise the current mask stays as it is.
                    SoftwareBitmap b = await CAFileManager.GetSoftwareBitmapFromPngData((byte[])dict["image-data"]);
                    if (b != null)
                    {
                        ImportMask(b);
                    }
                }
            }
        }
        public async Task<Dictionary<string, object>> Encode()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            // Any failure during export or PNG encoding is logged, and the returned dictionary
            // then lacks "image-data".
            try
            {
                using (var currentBitmap = ExportMask())
                {
                    byte[] pngdata = await CAFileManager.GetPngDataFromSoftwareBitmap(currentBitmap);
                    dict.Add("image-data", pngdata);
                }
            } catch(Exception e)
            {
                DLog.Error("Failed to encode mask layer: {0}", e.Message);
            }
            return dict;
        }
    }
}
