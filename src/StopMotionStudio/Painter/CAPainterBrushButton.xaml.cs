/*
 * Shows a brush as a colour swatch: an eraser is drawn white instead of with its colour, and the
 * brush alpha becomes the swatch opacity.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace StopMotionStudio.Painter
{
    public sealed partial class CAPainterBrushButton : UserControl
    {
        public CAPainterBrushButton() { InitializeComponent(); }

        internal void SetBrush(CATool brush)
        {
            if (brush.Type == CATool.CAToolType.CAToolTypeEraser)
            {
                ColorButton.Fill = new SolidColorBrush(Colors.White);
            }
            else
            {
                ColorButton.Fill = new SolidColorBrush(brush.color);
            }
            // Applied to erasers too, so a translucent eraser shows a faded white swatch.
            ColorButton.Opacity = brush.alpha;
        }
    }
}
