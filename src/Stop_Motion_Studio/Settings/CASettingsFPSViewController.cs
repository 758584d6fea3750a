/*
 * Edits the default frame rate for new projects with a slider instead of a list. Prepare sets only
 * the key and the footer, so the base page builds an empty table and then asks GetCustomView for
 * the slider row. Each slider move writes the value at once, and the empty DidSelectItem means
 * this page never rebuilds itself.
 */
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Stop_Motion_Studio.Util;

namespace Stop_Motion_Studio.Settings
{
    internal class CASettingsFPSViewController : CASettingsItemsViewPage
    {
        /// <summary>
        /// Kept as fields because the ValueChanged handler reads the slider and updates the label
        /// after GetCustomView has returned.
        /// </summary>
        private TextBlock valueLabel;
        private Slider fpsSlider;
        public override void Prepare()
        {
            identifier = "defaultProjectFPS";
            footerText = "Customize default settings for new projects.";
            base.Prepare();
        }

        protected override FrameworkElement GetCustomView()
        {
            // Reads the stored rate, 5 when unset, and uses it both as the slider's start value
            // and as the label text.
            int indicator_value = CADataManager.IntValueForKey(identifier, 5);

            StackPanel rootPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Microsoft.UI.Xaml.Thickness(10)
            };


            // The range is 1 to 30. The start Value is set in the initializer, before the handler
            // is attached below, so opening the page does not write the setting back.
            fpsSlider = new Slider
            {
                Minimum = 1,
                Maximum = 30,
                Value = indicator_value,
                Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 450,
                Margin = new Microsoft.UI.Xaml.Thickness(10)
            };
            fpsSlider.ValueChanged += FpsSlider_ValueChanged;

            valueLabel = new TextBlock
            {
                Text = $"{indicator_value}",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center
            };

            Border labelBorder = new Border
            {
                Background = new SolidColorBrush(Microsoft.UI.Colors.Black),
                CornerRadius = new CornerRadius(3),
                Padding = new Microsoft.UI.Xaml.Thickness(0),
                Height = 35,
                Width = 35,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            labelBorder.Child = valueLabel;

            rootPanel.Children.Add(labelBorder);
            rootPanel.Children.Add(fpsSlider);

            return rootPanel;
        }

        private void FpsSlider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            // Slider.Value is a double and the cast truncates, so 12.7 becomes 12; that integer is
            // what the label shows and the store receives.
            int fps = (int)fpsSlider.Value;
            valueLabel.Text = $"{fps}";
            if(fps  >= 0)
            {
                // The key is written as a literal rather than through identifier, but both hold
                // the same string.
                CADataManager.SetObject(fps, "defaultProjectFPS");
            }
        }

        /// <summary>
        /// Left empty so the base clear-and-rebuild never runs; the slider is the only input.
        /// </summary>
        protected override void DidSelectItem(CASelectionItem item)
        {
        }
    }
}
