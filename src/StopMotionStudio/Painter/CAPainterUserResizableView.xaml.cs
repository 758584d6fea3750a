/*
 * Overlay that draws a frame with handles over a painter layer and lets the user drag the frame to
 * move or uniformly scale that layer. ResizeLayer must run first: it stores the layer and zoom and
 * fits ResizeRect to the layer's rotated bounding box in on-screen units. A press snapshots the
 * frame and layer and registers an undo step. Each move works from that snapshot, writing unzoomed
 * values to the layer and zoomed values to ResizeRect. A handle's Tag string picks both the drag
 * behaviour and the cursor. A tap outside the frame or a double tap hides the overlay.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using System;

namespace StopMotionStudio.Painter
{
    public sealed partial class CAPainterUserResizableView : UserControl
    {
        /// <summary>
        /// Set only by ResizeLayer, and dereferenced by the press, move and double-tap handlers, so
        /// ResizeLayer has to run before any input.
        /// </summary>
        private CAPainterLayer mLayer;

        public CAPainterUserResizableView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Layer values are multiplied by this to place ResizeRect, and on-screen deltas are
        /// divided by it before they are applied to the layer.
        /// </summary>
        private double mZoomScale = 1.0;

        public void ResizeLayer(CAPainterLayer layer, double zoomScale, Grid scrollView)
        {
            mLayer = layer;
            this.mZoomScale = zoomScale;

            var frameworkElement = layer.GetElementToTransform();
            // Size after the layer's own scale but before rotation.
            double baseWidth = frameworkElement.ActualWidth * frameworkElement.Scale.X;
            double baseHeight = frameworkElement.ActualHeight * frameworkElement.Scale.Y;

            // Rotation is in degrees; Math.Sin and Math.Cos need radians.
            double angle = frameworkElement.Rotation * (Math.PI / 180.0);
            // Axis-aligned bounding box of the rotated rectangle. A 100x50 layer at 90 degrees
            // gives 50 wide and 100 tall; at zoom 2 the frame becomes 100x200.
            double scaledWidth = (Math.Abs(baseWidth * Math.Cos(angle)) + Math.Abs(baseHeight * Math.Sin(angle))) * zoomScale;
            double scaledHeight = (Math.Abs(baseWidth * Math.Sin(angle)) + Math.Abs(baseHeight * Math.Cos(angle))) * zoomScale;
            // The overlay covers the whole host grid, so taps outside the frame still reach it.
            this.Width = scrollView.ActualWidth;
            this.Height = scrollView.ActualHeight;

            // The frame is never rotated; it encloses the rotated layer instead of following its
            // angle.
            this.ResizeRect.Rotation = 0;
            this.ResizeRect.Width = scaledWidth;
            this.ResizeRect.Height = scaledHeight;

            // The frame sits at the layer's translation converted to on-screen units.
            float scaledX = (float)(frameworkElement.Translation.X * zoomScale);
            float scaledY = (float)(frameworkElement.Translation.Y * zoomScale);
            this.ResizeRect.Translation = new System.Numerics.Vector3(scaledX, scaledY, 0);

            Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        }

        private void Handle_PointerEntered(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            // Handles are identified by their Tag. A missing or unknown tag gets the arrow cursor
            // from GetCursorForTag.
            if (sender is FrameworkElement fe)
            {
                string? tag = fe.Tag?.ToString();
                var cursor = GetCursorForTag(tag);
                ProtectedCursor = cursor;
            }
        }

        private void Handle_PointerExited(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                ProtectedCursor = Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.Arrow);
            }
        }

        /// <summary>
        /// Drag state. _startPoint is set on press and cleared on exit; while it is null, moves are
        /// ignored.
        /// </summary>
        private System.Nullable<global::Windows.Foundation.Point> _startPoint;
        private string? _activeTag;
        private double _initialWidth;
        private double _initialHeight;
        private System.Numerics.Vector3 _initialTranslation;
        private System.Numerics.Vector3 _initialScale;

        private void Grid_PointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            // Measured in this overlay's space, the same space the move handler uses for its
            // deltas.
            var point = e.GetCurrentPoint(this);
            if (!point.Properties.IsLeftButtonPressed)
                return;
            var element = mLayer.GetElementToTransform();
            // Null when the sender has no Tag, and the move handler then does nothing.
            _activeTag = (sender as FrameworkElement)?.Tag?.ToString();
            _startPoint = point.Position;
            // Move computations are relative to these snapshots rather than to the previous move
            // event, so rounding does not build up during a drag.
            _initialWidth = ResizeRect.Width;
            _initialHeight = ResizeRect.Height;
            _initialTranslation = element.Translation;
            _initialScale = element.Scale;
            // One undo step per press, taken before any change, so it holds the state from before
            // the drag.
            PrepareUndo(element);
            if (sender is FrameworkElement fe)
            {
                // Keeps move events on the handle even when a fast drag leaves the handle's
                // bounds.
                fe.CapturePointer(e.Pointer);
            }
        }

        private void Gird_PointerMoved(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (!_startPoint.HasValue || string.IsNullOrEmpty(_activeTag))
                return;
            var point = e.GetCurrentPoint(this).Position;
            // Offset from the press point in on-screen pixels.
            var deltaX = point.X - _startPoint.Value.X;
            var deltaY = point.Y - _startPoint.Value.Y;

            var element = mLayer.GetElementToTransform();
            // At zoom 2, a 10 pixel drag moves the layer 5 units.
            var inverseZoom = 1.0f / this.mZoomScale;

            // The center handle only moves the layer. The frame follows the pointer in screen
            // space, and the layer moves by the delta converted to layer units.
            if (_activeTag == "HandleCenter")
            {
                ResizeRect.Translation = new System.Numerics.Vector3(
                    (float)(_initialTranslation.X * mZoomScale + deltaX),
                    (float)(_initialTranslation.Y * mZoomScale + deltaY),
                    0);

                element.Translation = new System.Numerics.Vector3(
                    (float)(_initialTranslation.X + (deltaX * inverseZoom)),
                    (float)(_initialTranslation.Y + (deltaY * inverseZoom)),
                    0);
                return;
            }

            double scaleRatio = 1.0;
            double translationX = 0;
            double translationY = 0;

            if (_activeTag == "HandleUpperLeft" || _activeTag == "HandleUpperRight" || _activeTag == "HandleLowerRight" || _activeTag == "HandleLowerLeftCorner")
            {
                // Points from the frame's center toward the dragged corner, so dragging outward
                // gives a positive projection.
                double vectorX, vectorY;
                switch (_activeTag)
                {
                    case "HandleLowerRight":
                        vectorX = _initialWidth;
                        vectorY = _initialHeight;
                        break;
                    case "HandleUpperLeft":
                        vectorX = -_initialWidth;
                        vectorY = -_initialHeight;
                        break;
                    case "HandleUpperRight":
                        vectorX = _initialWidth;
                        vectorY = -_initialHeight;
                        break;
                    case "HandleLowerLeftCorner":
                        vectorX = -_initialWidth;
                        vectorY = _initialHeight;
                        break;
                    default:
                        vectorX = _initialWidth;
                        vectorY = _initialHeight;
                        break;
                }

                double diagonalLength = Math.Sqrt(vectorX * vectorX + vectorY * vectorY);
                double unitX = vectorX / diagonalLength;
                double unitY = vectorY / diagonalLength;

                // For lower-right on a 30x40 frame: the diagonal is 50 and the unit vector is
                // (0.6, 0.8). A drag of (6, 8) projects to 10, giving scaleRatio 60/50 = 1.2.
                // Dragging inward gives less than 1.
                double projection = deltaX * unitX + deltaY * unitY;
                scaleRatio = (diagonalLength + projection) / diagonalLength;

                // Growth in each dimension. Shifting by half of it moves the center toward the
                // dragged corner; in the 1.2 example the growth is (6, 8) and the shift is (3, 4).
                double newWidth = _initialWidth * scaleRatio - _initialWidth;
                double newHeight = _initialHeight * scaleRatio - _initialHeight;

                switch (_activeTag)
                {
                    case "HandleLowerRight":
                        translationX = newWidth / 2.0;
                        translationY = newHeight / 2.0;
                        break;
                    case "HandleUpperLeft":
                        translationX = -newWidth / 2.0;
                        translationY = -newHeight / 2.0;
                        break;
                    case "HandleUpperRight":
                        translationX = newWidth / 2.0;
                        translationY = -newHeight / 2.0;
                        break;
                    case "HandleLowerLeftCorner":
                        translationX = -newWidth / 2.0;
                        translationY = newHeight / 2.0;
                        break;
                }
            }
            else
            {
                // Edge handles change one dimension, but the result is still applied as one
                // uniform scale.
                double newWidth = _initialWidth;
                double newHeight = _initialHeight;

                switch (_activeTag)
                {
                    case "HandleCenterRight":
                        newWidth = _initialWidth + deltaX;
                        translationX = deltaX / 2.0;
                        break;
                    case "HandleCenterLeft":
                        // On the left handle, dragging left gives a negative deltaX, which widens
                        // the frame and moves the center left by half the drag.
                        newWidth = _initialWidth - deltaX;
                        translationX = deltaX / 2.0;
                        break;
                    case "HandleCenterDown":
                        newHeight = _initialHeight + deltaY;
                        translationY = deltaY / 2.0;
                        break;
                    case "HandleCenterUp":
                        newHeight = _initialHeight - deltaY;
                        translationY = deltaY / 2.0;
                        break;
                }

                double scaleX = newWidth / _initialWidth;
                double scaleY = newHeight / _initialHeight;
                // Takes the ratio of whichever dimension changed. A 100-wide frame dragged 20
                // right by the right handle gives 1.2. Up and down handles leave width unchanged,
                // so the height ratio is used.
                scaleRatio = newWidth != _initialWidth ? scaleX : scaleY;
            }

            // Floor of 5 percent. A corner dragged past the opposite corner gives a zero or
            // negative ratio, which this clamps.
            if (scaleRatio < 0.05) scaleRatio = 0.05;

            // Multiplies the starting scale, using the same ratio on X and Y; Z stays 1.
            element.Scale = new System.Numerics.Vector3((float)(_initialScale.X * scaleRatio), (float)(_initialScale.Y * scaleRatio), 1.0f);
            element.Translation = new System.Numerics.Vector3(
                (float)(_initialTranslation.X + (translationX * inverseZoom)),
                (float)(_initialTranslation.Y + (translationY * inverseZoom)),
                0);
            // Sized from the snapshot, not recomputed from rotation as ResizeLayer does.
            ResizeRect.Width = _initialWidth * scaleRatio;
            ResizeRect.Height = _initialHeight * scaleRatio;
            // Derived from the layer's new translation so that frame and layer stay aligned after
            // the move.
            ResizeRect.Translation = new System.Numerics.Vector3(
                (float)(element.Translation.X * mZoomScale),
                (float)(element.Translation.Y * mZoomScale),
                0);
        }

        private Microsoft.UI.Input.InputCursor GetCursorForTag(string? tag)
        {
            return tag switch
            {
                "HandleCenter" => Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeAll),
                "HandleUpperLeft" => Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeNorthwestSoutheast),
                "HandleUpperRight" => Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeNortheastSouthwest),
                "HandleLowerRight" => Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeNorthwestSoutheast),
                "HandleLowerLeftCorner" => Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeNortheastSouthwest),
                "HandleCenterLeft" => Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeWestEast),
                "HandleCenterRight" => Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeWestEast),
                "HandleCenterDown" => Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeNorthSouth),
                "HandleCenterUp" => Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.SizeNorthSouth),
                _ => Microsoft.UI.Input.InputSystemCursor.Create(Microsoft.UI.Input.InputSystemCursorShape.Arrow)
            };
        }

        /// <summary>
        /// Ends the drag; further moves are ignored until the next press.
        /// </summary>
        private void Grid_PointerExited(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            _startPoint = null;
            _activeTag = null;
        }

        #region Undo

        /// <summary>
        /// The undo closure restores only translation and X scale from the captured state.
        /// </summary>
        void PrepareUndo(FrameworkElement element)
        {
            var oldState = new { X = element.Translation.X, Y = element.Translation.Y, S = element.Scale.X, W = element.Width, H = element.Height };
            CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Transform Layer"), () =>
            {
                RestoreState(oldState.X, oldState.Y, oldState.S, element);
            });
        }

        void RestoreState(double x, double y, double scale, FrameworkElement element)
        {
            // Records the current state again before overwriting it, so the restore can itself be
            // reversed through the undo manager.
            PrepareUndo(element);
            element.Translation = new System.Numerics.Vector3((float)x, (float)y, 0);
            // Y scale is restored equal to the saved X scale.
            element.Scale = new System.Numerics.Vector3((float)scale, (float)scale, 1);
            // Hidden because the frame no longer matches the layer.
            Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        }
        #endregion

        private void Grid_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // A tap already handled elsewhere must not hide the overlay.
            if (e.Handled)
            {
                return;
            }
            var p = e.GetPosition(ResizeRect);

            // The position is relative to ResizeRect. A tap exactly on the frame's edge counts as
            // outside; a tap strictly inside leaves the overlay shown.
            if (!(p.X > 0 && p.Y > 0 && p.X < ResizeRect.Width && p.Y < ResizeRect.Height))
            {
                // hide view if clicked outside
                Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            }
        }

        private void Grid_DoubleTapped(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
        {
            // Marks the event handled, then passes the double tap to the layer and hides the
            // overlay.
            e.Handled = true;
            mLayer.HandleDoubleTapped();
            Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        }
    }
}
