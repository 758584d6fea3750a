/*
 * Code-behind for the round capture button. It shows or hides the circular background with the
 * enabled state, exposes the timer ring as a 0 to 1 progress value, and plays a press animation
 * before raising CaptureButtonTapped.
 */
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using StopMotionStudio.Util;
using WinRT;

namespace StopMotionStudio.Capture
{
    public sealed partial class CACaptureButton : UserControl
    {
        /// <summary>
        /// This property hides the base IsEnabled, so the background toggles only when the value is
        /// set through a CACaptureButton reference.
        /// </summary>
        public bool IsEnabled
        {
            get { return base.IsEnabled; }
            set
            {
                base.IsEnabled = value;
                if (!IsEnabled)
                {
                    CaptureButtonCircleBG.Visibility = Visibility.Collapsed;
                }
                else
                {
                    CaptureButtonCircleBG.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Converts between a 0 to 1 fraction and the ring's 0 to 100 percentage; for example,
        /// setting 0.25 stores 25.
        /// </summary>
        public double Progress
        {
            get { return TimerProgress.Percentage / 100.0; }
            set { TimerProgress.Percentage = value * 100.0; }
        }

        public CACaptureButton()
        {
            this.InitializeComponent();
        }

        public event EventHandler CaptureButtonTapped;

        private void CaptureButton_Click(object sender, RoutedEventArgs e)
        {
            // The animation starts before handlers run, so the press feedback begins even if a
            // handler takes time.
            AnimationCaptureBtn.Begin();
            CaptureButtonTapped(this, EventArgs.Empty);
        }
    }
}
