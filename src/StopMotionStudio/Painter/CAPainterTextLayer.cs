/*
 * Draws a text layer with Win2D: the text is painted into a CanvasControl that sits inside a Grid,
 * and the Grid is the element the painter moves, scales and rotates. Changing the text, font or
 * font size goes through UpdateTextLayout, which measures the text, resizes the grid and canvas to
 * fit, and then redraws. Changing colour, alignment, style or effect only redraws. The on-screen
 * Draw event, RenderThumbnail and Rasterize all paint through DrawText using the current fields.
 * Load and Encode move the settings through a dictionary and store the font size as a fraction of
 * the layer width.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI;
using Stop_Motion_Studio.Painter;
using Stop_Motion_Studio.Util;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace StopMotionStudio.Painter
{
    public class CAPainterTextLayer : CAPainterLayer
    {
        private string mText;
        private string mTextFont;
        private string mFontSource;
        private double mTextFontSize;
        private Color mTextColor;
        private CATextAlignment mTextAlignment;
        private CATextStyle mTextStyle;
        /// <summary>
        /// Integer effect code. DrawText turns it into a CATextEffect with FromInt, and Encode
        /// stores it unchanged.
        /// </summary>
        private int mTextEffect;

        /// <summary>
        /// GetElementToTransform returns this grid, so its size and CenterPoint decide where moves,
        /// scales and rotations act.
        /// </summary>
        protected Grid mGrid;
        protected CanvasControl mCanvasControl;

        /// <summary>
        /// DrawText builds its layouts on this shared device, while the other methods fetch the
        /// shared device again themselves.
        /// </summary>
        private readonly CanvasDevice mDevice = CanvasDevice.GetSharedDevice();

        public CAPainterTextLayer(CASize size) : base(size)
        {
            Background = new SolidColorBrush(Colors.Transparent);

            mTextFont = "Open Sans";
            mTextColor = Colors.White;
            mTextAlignment = CATextAlignment.Center;
            mTextStyle = CATextStyle.Regular;
            mTextEffect = 0;
            mText = CALocalize.LocalizedString("Double Click to Edit");
            // The starting size is a tenth of the layer width, with a floor of 25. For example,
            // width 400 gives 40 and width 200 gives 25.
            mTextFontSize = Math.Max(25, size.Width * 0.1);

            mGrid = new Grid();
            mGrid.HorizontalAlignment = HorizontalAlignment.Center;
            mGrid.VerticalAlignment = VerticalAlignment.Center;
            mGrid.Width = size.Width;
            mGrid.Height = size.Height;
            mGrid.Background = new SolidColorBrush(Colors.Transparent);
            // The transform pivot sits at the grid's middle, and UpdateTextLayout moves it
            // whenever the grid is resized.
            mGrid.CenterPoint = new Vector3((float)(size.Width / 2.0), (float)(size.Height / 2.0), 0);
            Children.Add(mGrid);

            mCanvasControl = new CanvasControl();
            mCanvasControl.Width = size.Width;
            mCanvasControl.Height = size.Height;
            mCanvasControl.HorizontalAlignment = HorizontalAlignment.Center;
            mCanvasControl.VerticalAlignment = VerticalAlignment.Center;
            // The canvas ignores pointer input, so taps and drags reach the grid and the layer
            // instead.
            mCanvasControl.IsHitTestVisible = false;
            mCanvasControl.Draw += OnDraw;
            mGrid.Children.Add(mCanvasControl);

            // ResolveFontSource has to run first, because UpdateTextLayout and DrawText both read
            // mFontSource.
            ResolveFontSource(mTextFont);
            UpdateTextLayout();
            EncodeDefault();

            OnPropertyChanged();
        }

        public override FrameworkElement GetElementToTransform()
        {
            return mGrid;
        }

        private void ResolveFontSource(string fontName)
        {
            mFontSource = CAFileManager.GetFontAssetPath(fontName, "fonts");
            // If the font has no asset path, drawing and measuring fall back to the system family
            // "Arial".
            if (mFontSource == null)
            {
                mFontSource = "Arial";
            }
        }

        /// <summary>
        /// Lays the text out with wrapping inside width by height and centres it vertically.
        /// </summary>
        private void DrawText(CanvasDrawingSession ds, float width, float height)
        {
            using var format = new CanvasTextFormat()
            {
                FontFamily = mFontSource,
                FontSize = (float)mTextFontSize,
                FontStyle = mTextStyle == CATextStyle.Italic || mTextStyle == CATextStyle.Bold_Italic
                    ? Windows.UI.Text.FontStyle.Italic : Windows.UI.Text.FontStyle.Normal,
                FontWeight = mTextStyle == CATextStyle.Bold || mTextStyle == CATextStyle.Bold_Italic
                    ? Microsoft.UI.Text.FontWeights.Bold : Microsoft.UI.Text.FontWeights.Normal,
                WordWrapping = CanvasWordWrapping.Wrap,
                HorizontalAlignment = mTextAlignment switch
                {
                    CATextAlignment.Left => CanvasHorizontalAlignment.Left,
                    CATextAlignment.Right => CanvasHorizontalAlignment.Right,
                    _ => CanvasHorizontalAlignment.Center
                },
                VerticalAlignment = CanvasVerticalAlignment.Center,
            };

            // The layout is bounded by width by height, so lines wrap at width. The renderer gets
            // the effect, the colour and the pixel size.
            using var layout = new CanvasTextLayout(mDevice, mText, format, width, height);
            CAPainterTextEffectRenderer.Draw(ds, mDevice, layout,
                CATextEffect.FromInt(mTextEffect), mTextColor, (int)width, (int)height);
        }

        private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            // Clearing first stops the previous frame from showing through the transparent
            // background.
            args.DrawingSession.Clear(Colors.Transparent);
            DrawText(args.DrawingSession, (float)sender.ActualWidth, (float)sender.ActualHeight);
        }

        private void Invalidate()
        {
            mCanvasControl?.Invalidate();
        }

        public override async Task<ImageSource> RenderThumbnail(int width, int height)
        {
            var device = CanvasDevice.GetSharedDevice();

            var oldFontSize = mTextFontSize;
            // Scales the font by the thumbnail-to-layer width ratio, capped at 40% of the
            // thumbnail width. For example, size 60, layer width 1000 and thumbnail width 100 give
            // min(6, 40) = 6.
            mTextFontSize = Math.Min(mTextFontSize * width / size.Width, width * 0.4);

            // At 96 DPI one DIP is one pixel, so the target has exactly the width by height pixels
            // later passed to CreateCopyFromBuffer.
            using var rt = new CanvasRenderTarget(device, width, height, 96);
            using (var ds = rt.CreateDrawingSession())
            {
                ds.Clear(Colors.Transparent);
                DrawText(ds, width, height);
            }

            // The real font size is restored straight after drawing, before the method first
            // awaits.
            mTextFontSize = oldFontSize;

            // Convert CanvasRenderTarget -> SoftwareBitmap -> SoftwareBitmapSource for WinUI 3
            var softwareBitmap = SoftwareBitmap.CreateCopyFromBuffer(
                rt.GetPixelBytes().AsBuffer(),
                BitmapPixelFormat.Bgra8,
                width, height,
                BitmapAlphaMode.Premultiplied);

            var bitmapSource = new SoftwareBitmapSource();
            await bitmapSource.SetBitmapAsync(softwareBitmap);

            return bitmapSource;
        }

        // MARK: - Getter & Setter

        public string GetText() => mText;
        public void SetText(String text)
        {
            mText = text;
            // New text changes the measured box, so the grid is re-measured rather than only
            // redrawn.
            UpdateTextLayout();
            OnPropertyChanged();
        }

        public string GetTextFont() => mTextFont;
        public void SetTextFont(String fontName)
        {
            mTextFont = fontName;
            // The asset path is resolved again before measuring, since measuring reads
            // mFontSource.
            ResolveFontSource(fontName);
            UpdateTextLayout();
        }

        /// <summary>
        /// A new size changes the measured size, so the grid is re-measured as well as redrawn.
        /// </summary>
        public void SetTextFontSize(double size)
        {
            mTextFontSize = size;
            UpdateTextLayout();
        }

        public void SetTextColor(Color color)
        {
            mTextColor = color;
            // UpdateTextLayout measures with only family and size, so colour, alignment, style and
            // effect never change the box and only need a redraw.
            Invalidate();
        }

        public Color GetTextColor() => mTextColor;

        public CATextAlignment GetTextAlignment() => mTextAlignment;
        public void SetTextAlignment(CATextAlignment alignment)
        {
            mTextAlignment = alignment;
            Invalidate();
        }

        public CATextStyle GetTextStyle() => mTextStyle;
        public void SetTextStyle(CATextStyle style)
        {
            mTextStyle = style;
            Invalidate();
        }

        public int GetTextEffect() => mTextEffect;

        public void SetTextEffect(int effect)
        {
            mTextEffect = effect;
            Invalidate();
        }

        public void UpdateTextLayout()
        {
            // Measure text to adjust control size
            CanvasDevice device = CanvasDevice.GetSharedDevice();
            using var format = new CanvasTextFormat()
            {
                FontFamily = mFontSource,
                FontSize = (float)mTextFontSize,
                WordWrapping = CanvasWordWrapping.NoWrap,
            };
            // Measures without wrapping, so the width is the longest single line laid out inside
            // the layer's size.
            using var layout = new CanvasTextLayout(device, mText, format, (float)size.Width, (float)size.Height);
            var bounds = layout.LayoutBounds;

            // XamlRoot is null before the control is in a visual tree, and then the scale defaults
            // to 1.0. Dividing the device's pixel limit by the scale gives the limit in DIPs.
            double scale = mCanvasControl.XamlRoot?.RasterizationScale ?? 1.0;
            double maxSize = device.MaximumBitmapSizeInPixels / scale;

            // Each side gets a 20% margin, a minimum of 50 and a maximum of maxSize. For example,
            // a width of 200 becomes 240, and a height of 30 becomes 36 and then 50.
            mGrid.Width = Math.Min(Math.Max(bounds.Width + bounds.Width * 0.2, 50), maxSize);
            mGrid.Height = Math.Min(Math.Max(bounds.Height + bounds.Height * 0.2, 50), maxSize);
            mGrid.CenterPoint = new Vector3((float)(mGrid.Width / 2.0), (float)(mGrid.Height / 2.0), 0);
            mCanvasControl.Width = mGrid.Width;
            mCanvasControl.Height = mGrid.Height;
            Invalidate();
        }

        public override bool HandleDoubleTapped()
        {
            // Only posts a notification with this layer as sender and no payload. Whoever observes
            // it starts the editing.
            CANotificationManager.PostNotification(this, "CAPainterDidStartTextEditingNotification", null);
            return true;
        }

        // MARK: - Data

        public override async Task Load(Dictionary<string, object> dict)
        {
            await base.Load(dict);

            // Load values
            if (dict.ContainsKey("text"))
            {
                mText = dict["text"] as string;
            }

            if (dict.ContainsKey("text-color"))
            {
                mTextColor = CAColor.GetColorFromDictonary((Dictionary<string, object>)dict["text-color"]);
            }

            if (dict.ContainsKey("fontname"))
            {
                mTextFont = dict["fontname"] as string;
            }

            if (dict.ContainsKey("fontsize"))
            {
                // The stored value is a fraction of the layer width, truncated to a whole number.
                // For example, 0.1 with Width 800 gives 80.
                mTextFontSize = (int)(Convert.ToDouble(dict["fontsize"]) * Width);
            }

            if (dict.ContainsKey("text-alignment"))
            {
                // The unbox needs a boxed int or enum, which is what Encode writes.
                mTextAlignment = (CATextAlignment)dict["text-alignment"];
            }

            if (dict.ContainsKey("text-style"))
            {
                mTextStyle = (CATextStyle)dict["text-style"];
            }

            if (dict.ContainsKey("text-effect"))
            {
                mTextEffect = (int)dict["text-effect"];
            }

            // Legacy version
            if (mTextFont.ToLower().Contains("bold"))
            {
                mTextStyle = CATextStyle.Bold;
            }

            // Italic is checked after bold, so a name containing both ends up Italic. Either match
            // overrides any text-style read above.
            if (mTextFont.ToLower().Contains("italic"))
            {
                mTextStyle = CATextStyle.Italic;
            }

            // The font is resolved and measured only after every field has been read, so the grid
            // matches the loaded values.
            ResolveFontSource(mTextFont);
            UpdateTextLayout();
            Invalidate();
            OnPropertyChanged();
        }

        public override async Task<Dictionary<string, object>> Encode(bool withData = false)
        {
            var dict = await base.Encode(withData);

            dict.Add("text", mText);
            dict.Add("text-color", CAColor.GetDictionaryForColor(mTextColor));
            dict.Add("fontname", mTextFont);
            // The grid's scale is folded into the stored fraction. For example, size 50, scale 2
            // and Width 500 store 0.2, which Load turns back into a size of 100 with the scale
            // removed.
            dict.Add("fontsize", mTextFontSize * mGrid.Scale.X / Width);
            dict.Add("text-alignment", (int)mTextAlignment);
            dict.Add("text-style", (int)mTextStyle);
            dict.Add("text-effect", mTextEffect);

            return dict;
        }

        public override async Task<CanvasRenderTarget> Rasterize()
        {
            CanvasDevice device = CanvasDevice.GetSharedDevice();

            var element = GetElementToTransform();
            // Uses the grid's laid-out size, which leaves out its scale and rotation.
            CanvasRenderTarget outputTarget = new CanvasRenderTarget(device, (float)element.ActualWidth, (float)element.ActualHeight, 96);

            // The using declaration disposes the session when the method ends, so drawing is
            // closed before the caller gets the target.
            using var ds = outputTarget.CreateDrawingSession();
            ds.Clear(Colors.Transparent);
            DrawText(ds, (float)element.ActualWidth, (float)element.ActualHeight);

            return outputTarget;
        }

        public override CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayerType.Text;
        }

        public override CAIconProvider.CAIcon GetLayerIcon()
        {
            return CAIconProvider.CAIcon.Text;
        }

        public override string GetDefaultLayerName()
        {
            // An explicit name comes first, then the text itself, then the fixed fallback "Text".
            if (!string.IsNullOrWhiteSpace(mName))
            {
                return mName;
            }

            if (!string.IsNullOrWhiteSpace(mText))
            {
                return mText;
            }

            return "Text";
        }
    }
}
