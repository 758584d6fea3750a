/*
 * Draws one swatch whose fill, size and opacity mirror a painter tool. SetBrush always stores the
 * latest tool but redraws only while the swatch is visible. A callback on the Visibility property
 * redraws the stored tool each time the control is shown again, so changes made while it was
 * hidden still appear.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;

using WinRT.Interop;
using Windows.Foundation;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI;
using System.Reflection.PortableExecutable;

namespace StopMotionStudio.Painter
{
    public sealed partial class CAPainterBrushPreview : UserControl
    {
        private CATool _currentBrush;
        /// <summary>
        /// Scales the swatch. At the default of 1 the swatch is as wide as the brush.
        /// </summary>
        public double Zoom { get; set; } = 1;

        public CAPainterBrushPreview()
        {
            InitializeComponent();

            RegisterPropertyChangedCallback(UIElement.VisibilityProperty, (sender, dp) =>
            {
                if (Visibility == Visibility.Visible && _currentBrush != null)
                {
                    UpdateUI(_currentBrush);
                }
            });
        }


        internal void SetBrush(CATool brush)
        {
            // A null brush is ignored and the previous brush stays in place.
            if (brush == null)
            {
                return;
            }
            _currentBrush = brush;
            if (Visibility == Visibility.Visible)
            {
                UpdateUI(brush);
            }
        }

        private void UpdateUI(CATool brush)
        {
            // The eraser is always drawn white, whatever its stored color.
            ColorButton.Fill = brush.Type == CATool.CAToolType.CAToolTypeEraser
                ? new SolidColorBrush(Colors.White)
                : new SolidColorBrush(brush.color);

            // For example, width 20 at Zoom 1.5 gives a 30 by 30 swatch.
            double size = brush.width * Zoom;
            ColorButton.Width = size;
            ColorButton.Height = size;
            ColorButton.Opacity = brush.alpha;
        }
    }

    
}
