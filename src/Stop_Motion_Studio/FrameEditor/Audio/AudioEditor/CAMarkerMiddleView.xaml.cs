/*
 * Turns pointer presses and drags on a canvas into horizontal positions for a listener. A press
 * starts a drag, captures the pointer and reports its X. Each move during the drag reports again,
 * and a release ends it. Positions outside Min..Max are dropped rather than clamped, so the owner
 * must keep the range current.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Core;


namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor
{
    public sealed partial class CAMarkerMiddleView : UserControl
    {
        /// <summary>
        /// Receives the pointer's X relative to CanvasMarker, not the center of any marker.
        /// </summary>
        public Action<double> MarkerListener; // Used to tell out panel when were moving around.

        bool isDragging = false;
        public double Min = 0;
        public double Max;

        public CAMarkerMiddleView()
        {
            this.InitializeComponent();
            Min = 0;
            Max = this.ActualWidth;

        }

        private void CanvasMarker_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (!isDragging)
                return;


            var pos = e.GetCurrentPoint(CanvasMarker).Position;
            if (pos.X >= Min && pos.X <= Max) { 
                MarkerListener?.Invoke(pos.X);
            }


        }
        /// <summary>
        /// Capturing the pointer keeps move and release events coming to this element even after
        /// the pointer leaves it.
        /// </summary>
        private void CanvasMarker_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            isDragging = true;
            (sender as UIElement)?.CapturePointer(e.Pointer);

            var pos = e.GetCurrentPoint(CanvasMarker).Position;
            if (pos.X >= Min && pos.X <= Max) { 
                MarkerListener?.Invoke(pos.X);
            }
        }
        private void CanvasMarker_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            isDragging = false;
            (sender as UIElement)?.ReleasePointerCapture(e.Pointer);
        }

    }
}
