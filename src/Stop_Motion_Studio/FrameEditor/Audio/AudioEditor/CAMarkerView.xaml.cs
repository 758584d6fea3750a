/*
 * A draggable marker image on a canvas whose position is exposed as its horizontal center. A press
 * captures the pointer and records where it began. Each move shifts the image by the change in X
 * since the last event, clamps its center to Min..Max and reports the new center to
 * MarkerListener, and a release ends the drag. SetMarkerType picks which visual the marker shows.
 */
using System;
using System.Linq;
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
using System.Linq.Expressions;
using Windows.Networking.PushNotifications;

using Microsoft.Graphics.Canvas.UI.Xaml;

namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor
{
    public sealed partial class CAMarkerView : UserControl
    {
        bool isDragging = false;

        public double Dx {
            get {
                // Center of the image: with left 40 and width 20, Dx is 50, and setting Dx to 50
                // puts the left edge back at 40.
                return Canvas.GetLeft(ImageMarker) + ImageMarker.ActualWidth*0.5 ;
            }
            set {
                Canvas.SetLeft(ImageMarker, ( value - ImageMarker.ActualWidth * 0.5) );
            }
        }
        Point startPoint;
        public Action<double> MarkerListener; // Used to tell out panel when were moving around.

        public double Min = 0;
        public double Max;


        public CAMarkerView()
        {
            this.InitializeComponent();
            Min = 0;
            Max = this.ActualWidth;
        }

        /// <summary>
        /// Named values for SetMarkerType; VERTICAL is the playhead line.
        /// </summary>
        public static class MarkerType
        {
            public const int VERTICAL = 5;
        }

        /// <summary>
        /// Only makes the chosen visual visible and never hides the others; values other than 0 to
        /// 3 and VERTICAL change nothing.
        /// </summary>
        public void SetMarkerType(int type) {
            switch (type) {
                case 0:                    
                    TrimLeft.Visibility = Visibility.Visible;
                    break;
                case 1:
                    TrimRight.Visibility = Visibility.Visible;
                    break;
                case 2:
                    FadeLeft.Visibility = Visibility.Visible;
                    break;
                case 3:
                    FadeRight.Visibility = Visibility.Visible;
                    break;
                case MarkerType.VERTICAL:
                    Playhead.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void DraggableImage_PointerPressed(object sender, PointerRoutedEventArgs e)
        {

            isDragging = true;
            (sender as UIElement)?.CapturePointer(e.Pointer);
            startPoint = e.GetCurrentPoint(CanvasMarker).Position;

        }

        private void MyCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (!isDragging)
                return;


            Point currentPoint = e.GetCurrentPoint(CanvasMarker).Position;
            // startPoint is moved forward at the end of each move, so the delta is measured from
            // the previous event and the drag accumulates in steps.
            double delta = currentPoint.X - startPoint.X;




            double newLeft = Canvas.GetLeft(ImageMarker) + delta;

            // Restrict if we are getting too close to the markers left or right of them
            newLeft = Math.Max(Min + ImageMarker.ActualWidth * -0.5, newLeft);

            // A Max of zero is treated as unset and replaced by this control's width. With Min 10,
            // Max 200 and an image 20 wide, the left edge stays within 0 to 190, so the center
            // stays within 10 to 200.
            Max = (Max == 0 ? this.ActualWidth : Max);
            newLeft = Math.Min(Max - ImageMarker.ActualWidth * 0.5, newLeft);



            Canvas.SetLeft(ImageMarker, newLeft);
            MarkerListener?.Invoke(newLeft + ImageMarker.ActualWidth * 0.5);

            startPoint = currentPoint;

        }

        private void DraggableImage_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            isDragging = false;
            (sender as UIElement)?.ReleasePointerCapture(e.Pointer);
        }
    }
}
