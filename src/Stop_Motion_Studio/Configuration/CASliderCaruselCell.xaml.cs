/*
 * Lays out a row of child elements across the control's current width and redoes it on every
 * layout pass. The LayoutUpdated handler calls UpdateLayoutx, which places First at 0 and Last at
 * the full width. A2 through A9 and Middle go at the tenths in between. It collapses First and A2
 * to A5 when isFirst is set, and Last and A6 to A9 when isLast is set, so callers set these flags
 * before layout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;

namespace Stop_Motion_Studio.Configuration
{
    public sealed partial class CASliderCaruselCell : UserControl
    {
        /// <summary>
        /// Read on every layout pass; when true, First and A2 to A5 are collapsed.
        /// </summary>
        public bool isFirst = false;
        public bool isLast = false;

        public CASliderCaruselCell()
        {
            this.InitializeComponent();
        }

        public string Label
        {
            get => TextLabel.Text;
            set => TextLabel.Text = value;
        }

        /// <summary>
        /// Runs after each layout pass. An ObjectDisposedException thrown while repositioning is
        /// caught and ignored, so it does not escape the handler.
        /// </summary>
        private void UserControl_LayoutUpdated(object sender, object e)
        {
            try
            {
                this.UpdateLayoutx();
            }
            catch(System.ObjectDisposedException ex)
            {
                
            }
        }

        private void UpdateLayoutx()
        {
            double width = this.ActualWidth;

            this.First.RenderTransform = new TranslateTransform { X = 0, Y = 0 };
            var visibility = Visibility.Collapsed;

            // hide some of the items if they are the first or last one
            if (isFirst)
            {
                this.First.Visibility = A2.Visibility = visibility;
                A3.Visibility = visibility;
                A4.Visibility = visibility;
                A5.Visibility = visibility;
            }
            if (isLast)
            {
                this.Last.Visibility = visibility;
                A6.Visibility = visibility;
                A7.Visibility = visibility;
                A8.Visibility = visibility;
                A9.Visibility = visibility;
            }

            // Offsets are fractions of ActualWidth: a width of 300 puts A2 at 30, Middle at 150
            // and Last at 300, and a width of 0 puts every element at 0.
            A2.RenderTransform = new TranslateTransform { X = width * 0.1, Y = 0 };
            A3.RenderTransform = new TranslateTransform { X = width * 0.2, Y = 0 };
            A4.RenderTransform = new TranslateTransform { X = width * 0.3, Y = 0 };
            A5.RenderTransform = new TranslateTransform { X = width * 0.4, Y = 0 };
            Middle.RenderTransform = new TranslateTransform { X = width * 0.5, Y = 0 };
            A6.RenderTransform = new TranslateTransform { X = width * 0.6, Y = 0 };
            A7.RenderTransform = new TranslateTransform { X = width * 0.7, Y = 0 };
            A8.RenderTransform = new TranslateTransform { X = width * 0.8, Y = 0 };
            A9.RenderTransform = new TranslateTransform { X = width * 0.9, Y = 0 };
            Last.RenderTransform = new TranslateTransform { X = width, Y = 0 };
        }
    }
}
