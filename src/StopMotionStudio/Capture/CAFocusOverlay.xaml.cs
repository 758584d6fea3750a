/*
 * Draws a tap-to-focus indicator over a camera preview: four corner brackets sized from the
 * preview, plus a light button placed beside them. A small state machine moves from Idle to
 * Animating on ShowFocusAt, to Locked when the lock timer fires and to Dismissing on the idle
 * timer or on Dismiss. It returns to Idle when the dismiss storyboard completes. Both
 * DispatcherTimers tick on the UI thread. Each ShowFocusAt stops both timers and the dismiss
 * animation, so a new tap restarts the whole cycle. Tapping the light button raises
 * LightButtonTapped.
 */
using System;
using CommunityToolkit.WinUI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.UI;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace StopMotionStudio.Capture
{
    public sealed partial class CAFocusOverlay : UserControl
    {
        /// <summary>
        /// Idle means hidden. Animating lasts from the tap until the lock timer fires. Locked shows
        /// green brackets and the light button. Dismissing lasts until the fade-out completes.
        /// </summary>
        private enum CameraFocusState { Idle, Animating, Locked, Dismissing }

        private static readonly Color ColorSearching = Color.FromArgb(255, 220, 220, 220);
        private static readonly Color ColorLocked = Color.FromArgb(255, 60, 210, 90);

        /// <summary>
        /// The bracket side is 18% of the preview's shorter side, clamped to 56–120 px. A 1280×720
        /// preview gives 129.6, clamped to 120, and a 400×300 preview gives 54, raised to 56.
        /// </summary>
        private const double RectSizeFraction = 0.18;
        private const double RectMinPx = 56;
        private const double RectMaxPx = 120;
        /// <summary>
        /// Each corner arm is 22% of the side, rounded; a 120 px side gives 26 px arms.
        /// </summary>
        private const double BracketArmFrac = 0.22;
        private const double SunButtonSizePx = 36;
        private const double SunButtonGapPx = 12;
        /// <summary>
        /// Horizontal offset the light button slides in from, toward the side away from the
        /// bracket.
        /// </summary>
        private const double SlideAmountPx = 8.0;
        /// <summary>
        /// The lock timer fires 800 ms after a tap, and the idle timer dismisses the overlay 3000
        /// ms after the lock.
        /// </summary>
        private const int LockDelayMs = 800;
        private const int IdleDelayMs = 3000;

        public event EventHandler? LightButtonTapped;

        private CameraFocusState _state = CameraFocusState.Idle;
        private readonly DispatcherTimer _lockTimer = new();
        private readonly DispatcherTimer _idleTimer = new();

        public CAFocusOverlay()
        {
            InitializeComponent();
            _lockTimer.Tick += OnLockTimerTick;
            _idleTimer.Tick += OnIdleTimerTick;

            ToolTipService.SetToolTip(LightButton, StopMotionStudio.Util.CALocalize.Localize("Measure and adjust brightness and color."));
        }

        public void ShowFocusAt(Point tapPoint, Size previewSize)
        {
            _lockTimer.Stop();
            _idleTimer.Stop();
            DismissStoryboard.Stop();

            double rectSize = Clamp(
                Math.Min(previewSize.Width, previewSize.Height) * RectSizeFraction,
                RectMinPx, RectMaxPx);

            BracketCanvas.Width = rectSize;
            BracketCanvas.Height = rectSize;
            UpdateBracketPaths(rectSize);

            // Keeps the bracket inside the preview; a tap at x = 10 with a 120 px bracket gives
            // −50, clamped to 0. If the preview is narrower than the bracket, Clamp returns the
            // lower bound 0.
            double rectLeft = Clamp(tapPoint.X - rectSize / 2, 0, previewSize.Width - rectSize);
            double rectTop = Clamp(tapPoint.Y - rectSize / 2, 0, previewSize.Height - rectSize);

            Canvas.SetLeft(BracketCanvas, rectLeft);
            Canvas.SetTop(BracketCanvas, rectTop);

            // Light button beside bracket
            double sunCenterY = rectTop + rectSize / 2 - SunButtonSizePx / 2;
            double sunLeft, slideFrom;
            // The button goes right of the bracket if it fits, otherwise left. With a 640 px
            // preview, rectLeft 520 and size 120, 520 + 120 + 12 + 36 = 688 exceeds 640, so it is
            // placed at 472 and slides from −8.
            if (rectLeft + rectSize + SunButtonGapPx + SunButtonSizePx <= previewSize.Width)
            {
                sunLeft = rectLeft + rectSize + SunButtonGapPx;
                slideFrom = +SlideAmountPx;
            }
            else
            {
                sunLeft = rectLeft - SunButtonGapPx - SunButtonSizePx;
                slideFrom = -SlideAmountPx;
            }

            Canvas.SetLeft(LightButton, sunLeft);
            Canvas.SetTop(LightButton, sunCenterY);

            SunSlideAnimation.From = slideFrom;
            SunSlideAnimation.To = 0;
            // Starts the button at the slide offset so it begins displaced when it is later shown.
            LightButtonTranslate.X = slideFrom;

            SetBracketColor(ColorSearching);
            // Scale is centred on the bracket, so the 1.25 starting size stays centred on the tap
            // point.
            BracketScale.ScaleX = 1.25;
            BracketScale.ScaleY = 1.25;
            BracketScale.CenterX = rectSize / 2;
            BracketScale.CenterY = rectSize / 2;

            BracketCanvas.Opacity = 0;
            BracketCanvas.Visibility = Visibility.Visible;
            LightButton.Opacity = 0;
            // The light button stays hidden until the focus locks.
            LightButton.Visibility = Visibility.Collapsed;

            _state = CameraFocusState.Animating;
            AppearStoryboard.Begin();

            _lockTimer.Interval = TimeSpan.FromMilliseconds(LockDelayMs);
            _lockTimer.Start();
        }

        public void Dismiss()
        {
            // Ignored when already idle; a call while dismissing starts the fade-out again.
            if (_state == CameraFocusState.Idle) return;
            _lockTimer.Stop();
            _idleTimer.Stop();
            _state = CameraFocusState.Dismissing;
            DismissStoryboard.Begin();
        }

        private void OnLockTimerTick(object? sender, object e)
        {
            _lockTimer.Stop();
            // Skips the lock if Dismiss or another state change happened during the 800 ms wait.
            if (_state != CameraFocusState.Animating) return;
            _state = CameraFocusState.Locked;
            AnimateLock();
        }

        private void OnIdleTimerTick(object? sender, object e)
        {
            _idleTimer.Stop();
            Dismiss();
        }

        /// <summary>
        /// Fades each bracket to green, reveals the light button and starts the 3 s countdown to
        /// automatic dismissal.
        /// </summary>
        private void AnimateLock()
        {
            AnimateBracketColor(BracketTL);
            AnimateBracketColor(BracketTR);
            AnimateBracketColor(BracketBL);
            AnimateBracketColor(BracketBR);

            LightButton.Visibility = Visibility.Visible;
            SunButtonAppearStoryboard.Begin();

            _idleTimer.Interval = TimeSpan.FromMilliseconds(IdleDelayMs);
            _idleTimer.Start();
        }

        private static void AnimateBracketColor(Path path)
        {
            // The animation targets the Color of a SolidColorBrush, so the stroke must be one for
            // the property path to resolve.
            if (path.Stroke is not SolidColorBrush)
                path.Stroke = new SolidColorBrush(ColorSearching);

            // Each bracket gets its own storyboard; all four run at once over 200 ms.
            var anim = new ColorAnimation
            {
                From = ColorSearching,
                To = ColorLocked,
                Duration = new Duration(TimeSpan.FromMilliseconds(200)),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };

            var storyboard = new Storyboard();
            Storyboard.SetTarget(anim, path);
            Storyboard.SetTargetProperty(anim, "(Shape.Stroke).(SolidColorBrush.Color)");
            storyboard.Children.Add(anim);
            storyboard.Begin();
        }

        /// <summary>
        /// Only here does the state return to Idle, after the fade-out finishes.
        /// </summary>
        private void DismissStoryboard_Completed(object? sender, object e)
        {
            BracketCanvas.Visibility = Visibility.Collapsed;
            LightButton.Visibility = Visibility.Collapsed;
            _state = CameraFocusState.Idle;
        }

        private void UpdateBracketPaths(double size)
        {
            // Each bracket is an open L from the arm tip through the corner to the other tip; with
            // size 120 and arm 26, the top-left one runs (26,0) → (0,0) → (0,26).
            double arm = Math.Round(size * BracketArmFrac);

            BracketTL.Data = MakeCorner(new Point(arm, 0), new Point(0, 0), new Point(0, arm));
            BracketTR.Data = MakeCorner(new Point(size - arm, 0), new Point(size, 0), new Point(size, arm));
            BracketBL.Data = MakeCorner(new Point(0, size - arm), new Point(0, size), new Point(arm, size));
            BracketBR.Data = MakeCorner(new Point(size, size - arm), new Point(size, size), new Point(size - arm, size));

            // The scan line spans the bracket's full width.
            ScanLine.Width = size;
        }

        private static PathGeometry MakeCorner(Point start, Point corner, Point end)
        {
            var figure = new PathFigure { StartPoint = start, IsClosed = false, IsFilled = false };
            figure.Segments.Add(new LineSegment { Point = corner });
            figure.Segments.Add(new LineSegment { Point = end });

            var geo = new PathGeometry();
            geo.Figures.Add(figure);
            return geo;
        }

        private void SetBracketColor(Color color)
        {
            // Each path gets its own brush, so animating one stroke colour changes only that
            // bracket.
            var brush = new SolidColorBrush(color);
            BracketTL.Stroke = brush;
            BracketTR.Stroke = new SolidColorBrush(color);
            BracketBL.Stroke = new SolidColorBrush(color);
            BracketBR.Stroke = new SolidColorBrush(color);
        }

        private void LightButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Marks the tap handled so it does not route further up to ancestor elements.
            e.Handled = true;
            LightButtonTapped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// When min exceeds max, the result is min.
        /// </summary>
        private static double Clamp(double v, double min, double max) =>
            Math.Max(min, Math.Min(max, v));
    }
}
