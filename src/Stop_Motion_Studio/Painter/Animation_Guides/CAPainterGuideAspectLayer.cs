/*
 * Draws an aspect-ratio guide on a Win2D canvas: a centered frame of the chosen ratio, a crosshair
 * at the view's center and the ratio's name in the frame's corner. One routine, DrawAspectLogic,
 * serves both the live canvas (through its Draw event) and off-screen export (through
 * RenderToBitmap), so the preview and the export match. Each property setter stores its value and
 * calls UpdateUI, which invalidates the canvas and raises a property change; size changes trigger
 * the same path. Load and Encode carry the color and the three toggles in a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI;
using Windows.Graphics.Imaging;
using Windows.Graphics.DirectX.Direct3D11;

using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI.Xaml;

using calvirix.stopmotionstudio.util;

using StopMotionStudio.Painter;

namespace Stop_Motion_Studio.Painter.Animation_Guides {
    
    /**
    * CAPainterGuideAspectLayer
    * Draws an aspect ratio guide (outline, crosshair and label) over the preview.
    */

    public class CAPainterGuideAspectLayer : CAPainterLayer {

        /// <summary>
        /// Created in SetupLayer and filled by the view; every redraw request goes through its
        /// Invalidate.
        /// </summary>
        private CanvasControl _win2DCanvas;

        // Mask Settings
        private string _maskIdentifier = "16:9";
        /// <summary>
        /// Kept in step with _maskIdentifier by the MaskIdentifier setter and Reset.
        /// </summary>
        private double _maskRatio = 16.0 / 9.0;
        private Color _gridColor = Colors.White;
        private bool _isOutlineEnabled = true;
        private bool _isCrosshairEnabled = true;
        private bool _isLabelEnabled = true;

        public CAPainterGuideAspectLayer(CASize size) : base(size) {
            SetupLayer();
        }

        /**
         * Setup the layer UI
         */
        private void SetupLayer() {

            Background = new SolidColorBrush(Colors.Transparent);
            // Pointer input passes through this overlay to whatever lies beneath it.
            IsHitTestVisible = false;

            _win2DCanvas = new CanvasControl {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            // The canvas redraws only when invalidated, and each redraw enters OnDraw, which uses
            // the canvas's current size.
            _win2DCanvas.Draw += OnDraw;
            Children.Add(_win2DCanvas);

            this.SizeChanged += (s, e) => UpdateUI();
        }

        /**
         * Shared Drawing Logic for both UI and Export
         */
        private void DrawAspectLogic(CanvasDrawingSession ds, double viewWidth, double viewHeight, float strokeWidth = 2.0f) {

            // Font size follows the view passed in; for a width of 1920 the label is 38.4 units
            // tall.
            float labelFontSize = (float)(viewWidth * 0.02);
            
            // Clear background for transparency
            ds.Clear(Colors.Transparent);

            // The clear runs before this check, so a zero-sized view still ends up transparent.
            if (viewWidth <= 0 || viewHeight <= 0) return;

            // A ratio of zero falls back to 16:9.
            double targetRatio = _maskRatio == 0 ? (16.0 / 9.0) : _maskRatio;
            Rect maskRect;

            // Calculate the mask rectangle based on aspect ratio
            if (viewWidth / viewHeight > targetRatio) {
                // A view wider than the target ratio gets a full-height frame centered
                // horizontally: 1920x1080 at 4:3 gives width 1440 and offset 240, so with a stroke
                // of 2 the rect is (241, 1, 1438, 1078).
                double maskWidth = viewHeight * targetRatio;
                double offsetX = (viewWidth - maskWidth) / 2;
                // Adjust rect by offset so the stroke stays inside the visible canvas
                maskRect = new Rect(offsetX + (strokeWidth / 2f), (strokeWidth / 2f), maskWidth - strokeWidth, viewHeight - strokeWidth);
            } else {
                // Otherwise the frame is full width and centered vertically: 1080x1080 at 16:9
                // gives height 607.5 and offset 236.25, so the rect is (1, 237.25, 1078, 605.5).
                double maskHeight = viewWidth / targetRatio;
                double offsetY = (viewHeight - maskHeight) / 2;
                maskRect = new Rect(strokeWidth / 2f, offsetY + (strokeWidth / 2f), viewWidth - strokeWidth, maskHeight - strokeWidth);
            }

            // Crosshair
            if (_isCrosshairEnabled) {
                // The crosshair is centered on the view, which is also the frame's center, since
                // both branches center the frame.
                float centerX = (float)viewWidth / 2f;
                float centerY = (float)viewHeight / 2f;
                // Each arm extends 25 units from the center, so each line is 50 units long.
                float hairLength = 25f;
                ds.DrawLine(centerX - hairLength, centerY, centerX + hairLength, centerY, _gridColor, strokeWidth);
                ds.DrawLine(centerX, centerY - hairLength, centerX, centerY + hairLength, _gridColor, strokeWidth);
            }

            // Outline
            if (_isOutlineEnabled) {
                ds.DrawRectangle(maskRect, _gridColor, strokeWidth);
            }

            // Label
            if (_isLabelEnabled) {
                var textFormat = new CanvasTextFormat { FontSize = labelFontSize };
                using (textFormat) {
                    // The label sits 8 units inside the frame's top-left corner, in the grid
                    // color.
                    ds.DrawText(_maskIdentifier, (float)maskRect.X + 8, (float)maskRect.Y + 8, _gridColor, textFormat);
                }
            }
        }

        private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args) {
            // The live canvas draws with the same 2-unit stroke that export uses.
            DrawAspectLogic(args.DrawingSession, sender.ActualWidth, sender.ActualHeight, 2.0f);
        }

        private void UpdateUI() {
            // Null-conditional because the canvas only exists after SetupLayer has run.
            _win2DCanvas?.Invalidate();
            OnPropertyChanged();
        }

        /**
         * Renders the aspect mask to a SoftwareBitmapSource for export/PNG/Video
         */
        public async Task<SoftwareBitmapSource> RenderToBitmap(int width, int height) {

            // An empty or negative size produces null rather than a bitmap.
            if (width <= 0 || height <= 0) return null;

            var device = CanvasDevice.GetSharedDevice();
            // At 96 DPI one device-independent unit equals one pixel, so the drawing's coordinates
            // map directly onto the requested pixel size.
            using (var renderTarget = new CanvasRenderTarget(device, width, height, 96)) {

                using (var ds = renderTarget.CreateDrawingSession()) {
                    DrawAspectLogic(ds, width, height, 2.0f);
                }

                // Win2D Direct Export to SoftwareBitmap
                var softwareBitmap = await SoftwareBitmap.CreateCopyFromSurfaceAsync(renderTarget);

                // Ensure compatibility with WinUI 3 SoftwareBitmapSource
                if (softwareBitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8 || 
                    softwareBitmap.BitmapAlphaMode == BitmapAlphaMode.Straight) {
                    // SoftwareBitmapSource accepts only BGRA8 with premultiplied alpha or no
                    // alpha, so any other format is converted first.
                    softwareBitmap = SoftwareBitmap.Convert(softwareBitmap, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
                }

                var bitmapSource = new SoftwareBitmapSource();
                await bitmapSource.SetBitmapAsync(softwareBitmap);

                return bitmapSource;
            }
        }

        /**
         * Properties
         */
        public string MaskIdentifier {
            get => _maskIdentifier;
            set {
                _maskIdentifier = value;
                // The ratio is looked up from the identifier through CAAspectRatioOptions before
                // the redraw, so the drawing uses the new ratio.
                _maskRatio = new Stop_Motion_Studio.FrameEditor.ProjectSettings.CAAspectRatioOptions().GetAspectRatio(MaskIdentifier);
                UpdateUI();
            }
        }

        public bool IsOutlineEnabled {
            get => _isOutlineEnabled;
            set { _isOutlineEnabled = value; UpdateUI(); }
        }
        public bool IsCrosshairEnabled {
            get => _isCrosshairEnabled;
            set { _isCrosshairEnabled = value; UpdateUI(); }
        }
        public bool IsLabelEnabled {
            get => _isLabelEnabled;
            set { _isLabelEnabled = value; UpdateUI(); }
        }

        public Color Color {
            get => _gridColor;
            set { _gridColor = value; UpdateUI(); }
        }

        /// <summary>
        /// Restores the same defaults as the field initializers, then triggers a single redraw.
        /// </summary>
        public void Reset() {
            _maskIdentifier = "16:9";
            _maskRatio = (16.0 / 9.0);
            _gridColor = Colors.White;
            _isOutlineEnabled = true;
            _isCrosshairEnabled = true;
            _isLabelEnabled = true;
            UpdateUI();
        }

        /**
         * Serialization / Persistence
         */
        public override async Task Load(Dictionary<string, object> dict) {
            await base.Load(dict);
            // A missing key leaves the current value unchanged; the color is applied only when it
            // is stored as a nested dictionary.
            if (dict.TryGetValue("color", out object colorObj) && colorObj is Dictionary<string, object> colorDict) {
                _gridColor = Util.CAColor.GetColorFromDictonary(colorDict);
            }
            if (dict.TryGetValue("isOutline", out object outVal)) _isOutlineEnabled = Convert.ToBoolean(outVal);
            if (dict.TryGetValue("isCrosshair", out object crossVal)) _isCrosshairEnabled = Convert.ToBoolean(crossVal);
            if (dict.TryGetValue("isLabel", out object labelVal)) _isLabelEnabled = Convert.ToBoolean(labelVal);
            
            UpdateUI();
        }

        public override async Task<Dictionary<string, object>> Encode(bool withData = false) {
            // Adds the color, as a nested dictionary, and the three toggles on top of the base
            // layer's keys, using the names Load reads.
            var dict = await base.Encode(false);
            dict["color"] = Util.CAColor.GetDictionaryForColor(_gridColor);
            dict["isOutline"] = _isOutlineEnabled;
            dict["isCrosshair"] = _isCrosshairEnabled;
            dict["isLabel"] = _isLabelEnabled;
            return dict;
        }

        /// <summary>
        /// Layer thumbnails use the same off-screen render as export.
        /// </summary>
        public override async Task<ImageSource> RenderThumbnail(int width, int height) => await RenderToBitmap(width, height);
        public override CAPainterLayerType GetPainterLayerType() => CAPainterLayerType.GuideAspect;
        public override FrameworkElement GetElementToTransform() => this;
        public override string GetDefaultLayerName() => "Aspect Ratio";
        public override Util.CAIconProvider.CAIcon GetLayerIcon() => Util.CAIconProvider.CAIcon.AspectRatio;
        /// <summary>
        /// Returning true lets a tap on the layer open its settings.
        /// </summary>
        public override bool HandleTapped() => true;
        public override bool CanCopy() => false;
    }
}
