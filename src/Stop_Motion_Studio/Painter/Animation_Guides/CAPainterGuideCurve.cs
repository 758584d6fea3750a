/*
 * Provides a small draggable circular handle that follows the pointer inside its parent. Pressing
 * captures the pointer, moving updates a TranslateTransform, and releasing ends the drag.
 * PositionChanged fires on every drag move and PositionEnded on release. The handle's position is
 * the transform's offset, read through GetPosition.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Stop_Motion_Studio.Painter.Animation_Guides;
using System;
using System.Numerics;
using Windows.UI;
using Colors = Microsoft.UI.Colors;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    class CAPainterGuideCurve : UserControl
    {
        public event EventHandler PositionChanged;
        public event EventHandler PositionEnded;

        private bool _isDragging;

        public CAPainterGuideCurve()
        {
            this.ManipulationMode = Microsoft.UI.Xaml.Input.ManipulationModes.None;
            // Capturing the pointer keeps move events coming even when the pointer leaves the
            // small circle during a fast drag.
            this.PointerPressed += (s, e) =>
            {
                _isDragging = true;
                CapturePointer(e.Pointer);
            };
            this.PointerReleased += (s, e) =>
            {
                _isDragging = false;
                ReleasePointerCapture(e.Pointer);
                // Raised on every release over the control, including a tap without movement.
                PositionEnded?.Invoke(this, EventArgs.Empty);
            };
            this.PointerMoved += (s, e) =>
            {
                if (!_isDragging) return;
                var parent = VisualTreeHelper.GetParent(this) as UIElement;
                if (parent == null) return;
                // The pointer position is taken relative to the parent, so the handle's centre
                // jumps to the pointer rather than keeping the grab offset.
                var point = e.GetCurrentPoint(parent).Position;
                var transform = (TranslateTransform)RenderTransform;
                if (parent is FrameworkElement element)
                {
                    // Keeps the centre at least 10 units inside the parent. For a parent 300 wide,
                    // a pointer at x = -5 gives 10 and x = 400 gives 290.
                    double margin = 10;
                    transform.X = Math.Clamp(point.X, margin, element.ActualWidth - margin);
                    transform.Y = Math.Clamp(point.Y, margin, element.ActualHeight - margin);
                }
                else
                {
                    transform.X = point.X;
                    transform.Y = point.Y;
                }
                PositionChanged?.Invoke(this, EventArgs.Empty);
            };
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;

            var ellipse = new Ellipse
            {
                Width = 20,
                Height = 20,
                Fill = new SolidColorBrush(Color.FromArgb(255, 0, 122, 255)),
                Stroke = new SolidColorBrush(Colors.White),
                StrokeThickness = 3,
                Margin = new Thickness(-10, -10, 10, 10),
            };
            Content = ellipse;
            // Set in the constructor so that the casts in PointerMoved and GetPosition always find
            // a TranslateTransform.
            RenderTransform = new TranslateTransform();
        }

        public Vector2 GetPosition()
        {
            var transform = (TranslateTransform)RenderTransform;
            return new Vector2((float)transform.X, (float)transform.Y);
        }
    }
}
