/*
 * Picks a colour from a snapshot of another element. AttachTo renders the target once into a byte
 * buffer of four bytes per pixel, then shows the overlay and listens for pointer input. Moving
 * fills a preview swatch with the pixel under the pointer and moves the magnifier beside it.
 * Pressing raises ColorSelected when the point lies inside the snapshot, then detaches. Content
 * that changes after AttachTo is not reflected.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.UI;
using System.Runtime.InteropServices.WindowsRuntime; // for ToArray()

namespace StopMotionStudio.Painter
{
    public sealed partial class CAColorPipetteControl : UserControl
    {

        public event Action<Color> ColorSelected;

        /// <summary>
        /// Physical pixels per logical unit; stays 1.0 when the target has no XamlRoot.
        /// </summary>
        private double _rasterScale = 1.0;
        private RenderTargetBitmap _bitmap;
        private byte[] _pixelBytes;
        private int _pixelWidth;
        private int _pixelHeight;

        public CAColorPipetteControl()
        {
            this.InitializeComponent();
            this.Visibility = Visibility.Collapsed;
        }

        public async Task AttachTo(FrameworkElement target)
        {
            _rasterScale = target.XamlRoot?.RasterizationScale ?? 1.0;
            // The capture finishes before the handlers are attached, so sampling never reads a
            // buffer that is not yet filled.
            await CaptureTargetAsync(target);
            EnablePointerTracking();
            this.Visibility = Visibility.Visible;
        }

        public void Detach()
        {
            DisablePointerTracking();
            this.Visibility = Visibility.Collapsed;
        }

        private async Task CaptureTargetAsync(FrameworkElement target)
        {
            _bitmap = new RenderTargetBitmap();
            await _bitmap.RenderAsync(target);

            var p = await _bitmap.GetPixelsAsync();

            _pixelBytes = p.ToArray();

            _pixelWidth = _bitmap.PixelWidth;
            _pixelHeight = _bitmap.PixelHeight;
        }

        private void EnablePointerTracking()
        {
            // Catch pointer events in overlay
            this.RootCanvas.IsHitTestVisible = true;
            this.PointerMoved += OnPointerMoved;
            this.PointerPressed += OnPointerPressed;
        }

        private void DisablePointerTracking()
        {
            // Ignore pointer events in overlay
            this.RootCanvas.IsHitTestVisible = false;
            this.PointerMoved -= OnPointerMoved;
            this.PointerPressed -= OnPointerPressed;
        }

        private void OnPointerMoved(object sender, PointerRoutedEventArgs e)
        {
            Point pos = e.GetCurrentPoint(this).Position;
            UpdateMagnifier(pos);
        }

        private void OnPointerPressed(object sender, PointerRoutedEventArgs e)
        {
            Point pos = e.GetCurrentPoint(this).Position;
            var color = SampleColor(pos);
            if (color.HasValue)
            {
                ColorSelected?.Invoke(color.Value);
            }
            // Runs even when the press falls outside the snapshot, so one press always ends
            // picking.
            Detach();
        }

        private Color? SampleColor(Point position)
        {
            if (_pixelBytes == null) return null;

            // Convert logical point → physical pixel
            int x = (int)Math.Round(position.X * _rasterScale);
            int y = (int)Math.Round(position.Y * _rasterScale);

            if (x < 0 || y < 0 || x >= _pixelWidth || y >= _pixelHeight)
                return null;

            // Rows are stored one after another; with width 100, pixel (16, 30) starts at (30 *
            // 100 + 16) * 4 = 12064.
            int index = (y * _pixelWidth + x) * 4;
            if (index + 3 >= _pixelBytes.Length)
                return null;

            // Bytes arrive in B, G, R, A order and are reordered for FromArgb.
            byte b = _pixelBytes[index + 0];
            byte g = _pixelBytes[index + 1];
            byte r = _pixelBytes[index + 2];
            byte a = _pixelBytes[index + 3];

            return Color.FromArgb(a, r, g, b);
        }

        private void UpdateMagnifier(Point pos)
        {
            var color = SampleColor(pos);
            if (color.HasValue)
            {
                PreviewRect.Fill = new SolidColorBrush(color.Value);
            }
            // The magnifier moves even when no colour was sampled, so the preview then keeps the
            // last colour shown.
            Canvas.SetLeft(Magnifier, pos.X + 15);
            Canvas.SetTop(Magnifier, pos.Y + 15);
        }

    }
}
