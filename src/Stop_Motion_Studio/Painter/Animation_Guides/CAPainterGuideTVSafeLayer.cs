/*
 * Draws a TV-safe framing guide over the canvas: an inner rectangle shrunk to a fraction of the
 * layer, plus an optional full-size outline, centre crosshair and label. DrawTVSafeLogic paints
 * all of it, both into a Win2D CanvasControl on screen and into an offscreen target for
 * thumbnails, so the two match. Setters, Reset and Load end in UpdateUI, which invalidates the
 * canvas so the next Draw event repaints. Encode and Load share the same keys.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Util;
using StopMotionStudio;
using StopMotionStudio.Painter;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.UI;
using WinRT;
using static Stop_Motion_Studio.Util.CAIconProvider;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    public class CAPainterGuideTVSafeLayer : CAPainterLayer
    {
        private CanvasControl _win2DCanvas;
        /// <summary>
        /// Fraction of each side kept by the inner rectangle, stored as 0.9 rather than 90; the
        /// settings slider converts to and from percent.
        /// </summary>
        private double _safeOffset = 0.9; // Percentage (90%)
        private Color _gridColor = Colors.White;
        private bool _isOutlineEnabled = true;
        private bool _isCrosshairEnabled = true;
        private bool _isLabelEnabled = true;

        public CAPainterGuideTVSafeLayer(CASize size) : base(size)
        {
            SetupLayer();
        }

        private void SetupLayer()
        {
            this.Background = new SolidColorBrush(Colors.Transparent);

            // Hit testing is off, so the canvas never takes pointer input.
            _win2DCanvas = new CanvasControl
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                IsHitTestVisible = false
            };
            _win2DCanvas.Draw += OnDraw;
            Children.Add(_win2DCanvas);

            this.SizeChanged += (s, e) => UpdateUI();
        }

        /// <summary>
        /// Clears to transparent first; a zero or negative size returns right after, leaving an
        /// empty surface.
        /// </summary>
        private void DrawTVSafeLogic(CanvasDrawingSession ds, double width, double height, float lineWidth = 2)
        {
            ds.Clear(Colors.Transparent);
            if (width <= 0 || height <= 0) return;

            var outerRect = new Rect(0, 0, width, height);

            // 1. Draw Crosshair (Behind lines)
            if (_isCrosshairEnabled)
            {
                float midX = (float)(width / 2);
                float midY = (float)(height / 2);
                // Integer division gives 25, so each arm reaches 25 units from the centre and the
                // cross stays 50 units wide at any size, while the label font scales.
                float crossSize = 50 / 2;
                ds.DrawLine(midX - crossSize, midY, midX + crossSize, midY, _gridColor, lineWidth);
                ds.DrawLine(midX, midY - crossSize, midX, midY + crossSize, _gridColor, lineWidth);
            }

            // 2. Draw Outlines
            if (_isOutlineEnabled)
            {
                ds.DrawRectangle(outerRect, _gridColor, lineWidth);
            }

            // The safe rectangle is drawn whatever the toggles say; only the outline, crosshair
            // and label can be turned off.
            var innerRect = GetScaledRect(outerRect, _safeOffset);
            ds.DrawRectangle(innerRect, _gridColor, lineWidth);

            // 3. Draw Labels
            if (_isLabelEnabled)
            {
                // Font size follows the width being drawn, so a thumbnail gets text scaled to it.
                var format = new CanvasTextFormat
                {
                    FontSize = (float)(width * 0.02),
                    WordWrapping = CanvasWordWrapping.NoWrap
                };
                // Placed 10 units inside the safe rectangle's top-left corner, so the label
                // follows the safe-area size.
                ds.DrawText("TV-Safe", (float)innerRect.X + 10, (float)innerRect.Y + 10, _gridColor, format);
            }
        }

        /// <summary>
        /// Shrinks a rectangle about its centre: 1000 x 500 at scale 0.9 gives 900 x 450 at (50,
        /// 25), with equal margins on opposite sides.
        /// </summary>
        private Rect GetScaledRect(Rect rect, double scale)
        {
            double newW = rect.Width * scale;
            double newH = rect.Height * scale;
            return new Rect(
                rect.X + (rect.Width - newW) / 2,
                rect.Y + (rect.Height - newH) / 2,
                newW,
                newH
            );
        }

        private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            DrawTVSafeLogic(args.DrawingSession, sender.ActualWidth, sender.ActualHeight);
        }

        private void UpdateUI()
        {
            // Invalidate only schedules a Draw event; OnDraw then repaints from the current
            // fields.
            _win2DCanvas?.Invalidate();
            OnPropertyChanged();
        }

        /// <summary>
        /// Renders the guide offscreen at the requested pixel size and returns null for a zero or
        /// negative width or height.
        /// </summary>
        public async Task<SoftwareBitmapSource> RenderToBitmap(int width, int height)
        {
            if (width <= 0 || height <= 0)
                return null;

            var device = CanvasDevice.GetSharedDevice();
            // At 96 DPI one unit is one pixel, so the drawing routine receives the same width and
            // height as pixels.
            using (var renderTarget = new CanvasRenderTarget(device, width, height, 96))
            {
                using (var drawingSession = renderTarget.CreateDrawingSession())
                {
                    DrawTVSafeLogic(drawingSession, width, height);
                }

                var softwareBitmap = await SoftwareBitmap.CreateCopyFromSurfaceAsync(renderTarget);

                // Ensure Premultiplied for correct alpha compositing
                if (softwareBitmap.BitmapPixelFormat != Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8 || softwareBitmap.BitmapAlphaMode == Windows.Graphics.Imaging.BitmapAlphaMode.Straight)
                {
                    // Skipped when the copy is already Bgra8 without straight alpha, the form
                    // SoftwareBitmapSource accepts.
                    softwareBitmap = SoftwareBitmap.Convert(softwareBitmap, Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8, Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied);
                }

                var source = new SoftwareBitmapSource();
                await source.SetBitmapAsync(softwareBitmap);
                return source;
            }
        }

        #region Properties

        /// <summary>
        /// Each setter stores the value and calls UpdateUI, so changes from the settings controls
        /// redraw at once.
        /// </summary>
        public double SafeAreaSize { get => _safeOffset; set { _safeOffset = value; UpdateUI(); } }
        public bool IsOutlineEnabled { get => _isOutlineEnabled; set { _isOutlineEnabled = value; UpdateUI(); } }
        public bool IsCrosshairEnabled { get => _isCrosshairEnabled; set { _isCrosshairEnabled = value; UpdateUI(); } }
        public bool IsLabelEnabled { get => _isLabelEnabled; set { _isLabelEnabled = value; UpdateUI(); } }
        public Color Color { get => _gridColor; set { _gridColor = value; UpdateUI(); } }

        /// <summary>
        /// Restores the field initializer defaults; base-layer state such as Opacity is left alone.
        /// </summary>
        public void Reset()
        {
            _safeOffset = 0.9;
            _isOutlineEnabled = true;
            _isCrosshairEnabled = true;
            _isLabelEnabled = true;
            _gridColor = Colors.White;
            UpdateUI();
        }

        /// <summary>
        /// Base state loads first, and each key then overrides a value only when present, so a
        /// missing key keeps the current value. Colour is read only from a nested dictionary.
        /// </summary>
        public async override Task Load(Dictionary<string, object> dict)
        {
            await base.Load(dict);
            if (dict.TryGetValue("color", out var colorDict) && colorDict is Dictionary<string, object> cDict)
            {
                _gridColor = CAColor.GetColorFromDictonary(cDict);
            }
            if (dict.TryGetValue("isOutline", out var outline)) _isOutlineEnabled = Convert.ToBoolean(outline);
            if (dict.TryGetValue("isCrosshair", out var cross)) _isCrosshairEnabled = Convert.ToBoolean(cross);
            if (dict.TryGetValue("isLabel", out var label)) _isLabelEnabled = Convert.ToBoolean(label);
            if (dict.TryGetValue("safeAreaSize", out var safeArea)) _safeOffset = Convert.ToDouble(safeArea);

            // Fields are written directly, not through the setters, so this single UpdateUI does
            // the redraw.
            UpdateUI();
        }

        public async override Task<Dictionary<string, object>> Encode(bool withData = false)
        {
            var dict = await base.Encode(false);
            dict["color"] = CAColor.GetDictionaryForColor(_gridColor);
            dict["isOutline"] = _isOutlineEnabled;
            dict["isCrosshair"] = _isCrosshairEnabled;
            dict["isLabel"] = _isLabelEnabled;
            dict["safeAreaSize"] = _safeOffset;

            return dict;
        }

        // ---- Inherited Methods ----

        public override async Task<ImageSource> RenderThumbnail(int width, int height)
        {
            // Uses the same drawing routine as the on-screen canvas, so the thumbnail shows the
            // current toggles, colour and safe-area size.
            return await RenderToBitmap(width, height);
        }

        public override CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayerType.GuideTVSafe;
        }

        public override FrameworkElement GetElementToTransform()
        {
            return this;
        }

        public override string GetDefaultLayerName()
        {
            return "TV-Safe";
        }

        public override CAIcon GetLayerIcon()
        {
            return CAIcon.TVSafe;
        }

        public override bool HandleTapped()
        {
            return true;
        }

        public override bool CanCopy()
        {
            return false;
        }

        #endregion
    }
}
