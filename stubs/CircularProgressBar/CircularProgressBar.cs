// Stands in for DesignInControl.CircularProgressBar, a third-party XAML control no package
// registry serves: a UserControl showing Percentage (0-100) on a determinate ProgressRing.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace DesignInControl
{
    public sealed class CircularProgressBar : UserControl
    {
        public static readonly DependencyProperty PercentageProperty = DependencyProperty.Register(
            nameof(Percentage), typeof(double), typeof(CircularProgressBar),
            new PropertyMetadata(0.0, (d, e) => ((CircularProgressBar)d).ring.Value = (double)e.NewValue));

        private readonly ProgressRing ring = new ProgressRing { IsIndeterminate = false, Minimum = 0, Maximum = 100 };

        public CircularProgressBar()
        {
            Content = ring;
        }

        public double Percentage
        {
            get => (double)GetValue(PercentageProperty);
            set => SetValue(PercentageProperty, value);
        }
    }
}
