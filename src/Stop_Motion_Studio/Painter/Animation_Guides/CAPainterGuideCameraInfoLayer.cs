/*
 * Shows a live readout of camera settings (mode, ISO, aperture, shutter, white balance, exposure
 * compensation, quality) as a painter layer. The constructor builds a dark rounded panel of
 * caption/value rows, applies the default colour and starts in the disabled look. Run subscribes
 * to "UpdateCameraInformationNotification", and each notification updates the value rows on the UI
 * dispatcher. The value-text colour is the only layer-specific state written by Encode and read
 * back by Load.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using StopMotionStudio.Configuration;
using StopMotionStudio.Painter;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Util;
using System.Collections.Generic;
using System.Globalization;
using Windows.UI;
using Colors = Microsoft.UI.Colors;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    public class CAPainterGuideCameraInfoLayer : CAPainterLayer
    {
        /// <summary>
        /// Each field holds the value TextBlock of one row, returned by AddSlot; the caption
        /// TextBlock is reached only through the panel.
        /// </summary>
        private TextBlock _tbMode;
        private TextBlock _tbIso;
        private TextBlock _tbAperture;
        private TextBlock _tbShutter;
        private TextBlock _tbWB;
        private TextBlock _tbQuality;
        private TextBlock _tbExposureCompensation;
        private readonly StackPanel _panel;
        private Color _gridColor = Colors.White;

        public CAPainterGuideCameraInfoLayer(CASize size) : base(size)
        {
            Background = new SolidColorBrush(Colors.Transparent);
            // Spacing scales with layer width, e.g. 1000 wide gives 50 between rows.
            _panel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Spacing = size.Width * 0.05,
            };
            var border = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(160, 0, 0, 0)),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 6, 8, 6),
                Margin = new Thickness(10),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Child = _panel
            };
            Children.Add(border);
            // Rows must exist before Reset, because the Color setter only recolours rows already
            // in the panel.
            InitializeLabels();
            Reset();
            // Starts dimmed to half opacity and ignores hit testing until Enable(true) is called.
            Enable(false);
            OnPropertyChanged();
        }

        private void InitializeLabels()
        {
            _tbMode = AddSlot("MODE");
            _tbIso = AddSlot("ISO");
            _tbAperture = AddSlot("APERTURE");
            _tbShutter = AddSlot("SHUTTER");
            _tbWB = AddSlot("WB");
            _tbExposureCompensation = AddSlot("EV");
            _tbQuality = AddSlot("QUALITY");
        }

        /// <summary>
        /// Builds one row as a horizontal panel with the caption first and the value second, adds
        /// it to the main panel, and returns the value block. The Color setter relies on that child
        /// order. Sizes follow layer width: width 1000 gives a 20 value font and a 13 caption font.
        /// </summary>
        private TextBlock AddSlot(string caption)
        {
            var value = (float)(size.Width * 0.02);
            var caption_ = new TextBlock
            {
                Text = caption,
                Foreground = new SolidColorBrush(Color.FromArgb(180, 255, 255, 255)),
                TextAlignment = TextAlignment.Left,
                FontSize = value * 0.65f,
                FontWeight = Microsoft.UI.Text.FontWeights.Normal,
                Margin = new Thickness(0, 0, 0, 2)
            };
            var value_ = new TextBlock
            {
                Text = "—",
                Foreground   = new SolidColorBrush(_gridColor),
                TextAlignment = TextAlignment.Left,
                FontWeight   = Microsoft.UI.Text.FontWeights.Bold,
                FontSize     = value
            };
            var slot = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0)
            };
            slot.Children.Add(caption_);
            slot.Children.Add(value_);
            _panel.Children.Add(slot);
            return value_;
        }

        /// <summary>
        /// Registration happens here, not in the constructor, so the readout stays at its
        /// placeholder text until Run is called.
        /// </summary>
        public void Run()
        {
            CANotificationManager.RegisterObserver(this, "UpdateCameraInformationNotification", NotificationUpdateCameraInformationNotification, null);
        }

        /// <summary>
        /// The notification may arrive off the UI thread. The updates are therefore queued on the
        /// main dispatcher, since the TextBlocks may only be touched there.
        /// </summary>
        private void NotificationUpdateCameraInformationNotification(object? sender, Dictionary<string, object>? info)
        {
            App.MainDispatcherQueue.TryEnqueue(new DispatcherQueueHandler(() =>
            {
                // Only keys present in the dictionary change a row; absent keys leave the previous
                // text. Values are cast with 'as', so a non-string value yields null rather than
                // text.
                if (info.TryGetValue("iso", out var iso))
                {
                    _tbIso.Text = iso as string;
                }
                if (info.TryGetValue("aperture", out var aperture))
                {
                    _tbAperture.Text = aperture as string;
                }
                if (info.TryGetValue("wb", out var wb))
                {
                    _tbWB.Text = wb as string;
                }
                if (info.TryGetValue("shutter", out var shutter))
                {
                    _tbShutter.Text = shutter as string;
                }
                if (info.TryGetValue("mode", out var mode))
                {
                    _tbMode.Text = mode as string;
                }
                if (info.TryGetValue("quality", out var quality))
                {
                    _tbQuality.Text = quality as string;
                }
                if (info.TryGetValue("exposureCompensation", out var ec))
                {
                    _tbExposureCompensation.Text = FormatExposureCompensation(ec as string);
                }
            }));
        }

        /// <summary>
        /// Parses with the invariant culture, so "0.33" becomes +0.3 while "abc" is returned
        /// unchanged. The output uses the current culture's decimal separator because the
        /// interpolation is culture-sensitive.
        /// </summary>
        private static string FormatExposureCompensation(string? raw)
        {
            if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                // Always show an explicit sign: "+0.7", "-1.0", "+0.0"
                return $"{(value >= 0 ? "+" : "")}{value:F1}";
            }
            return raw;
        }

        /// <summary>
        /// Setting the colour rebuilds one brush and assigns it to the second child of every row
        /// panel, which is the value block. Captions keep their fixed semi-transparent white.
        /// </summary>
        public Color Color
        {
            get => _gridColor;
            set
            {
                _gridColor = value;
                var brush = new SolidColorBrush(value);
                foreach (UIElement child in _panel.Children)
                {
                    if (child is StackPanel slot && slot.Children[1] is TextBlock tb)
                    {
                        tb.Foreground = brush;
                    }
                }
            }
        }

        public void Enable(bool isEnabled)
        {
            IsHitTestVisible = isEnabled;
            Opacity = isEnabled ? 1.0 : 0.5;
        }

        /// <summary>
        /// Reset only restores the white value colour; row text is left as is.
        /// </summary>
        public void Reset()
        {
            Color = Colors.White;
        }

        /// <summary>
        /// Base state is loaded first, then the colour is applied only if a "color" entry holds a
        /// dictionary. Otherwise the current colour stays.
        /// </summary>
        public async override Task Load(Dictionary<string, object> dict)
        {
            await base.Load(dict);
            if (dict.TryGetValue("color", out var colorDict) && colorDict is Dictionary<string, object> cDict)
            {
                Color = CAColor.GetColorFromDictonary(cDict);
            }
        }

        public async override Task<Dictionary<string, object>> Encode(bool withData = false)
        {
            // The base is always encoded with withData false, and the colour is added under the
            // same "color" key that Load reads.
            var dict = await base.Encode(false);
            dict["color"] = CAColor.GetDictionaryForColor(_gridColor);
            return dict;
        }

        public override bool CanCopy()
        {
            return false;
        }

        public override CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayerType.GuideCameraInfo;
        }

        public override FrameworkElement GetElementToTransform()
        {
            return this;
        }

        public override string GetDefaultLayerName()
        {
            return "Info";
        }

        public override CAIconProvider.CAIcon GetLayerIcon()
        {
            return CAIconProvider.CAIcon.Info;
        }

        public override bool HandleTapped()
        {
            return true;
        }
    }
}
