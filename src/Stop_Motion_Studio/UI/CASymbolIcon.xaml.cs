using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Threading.Tasks;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Util;
using WinRT;

namespace Stop_Motion_Studio.UI
{
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IUIElementOverrides")]
    public sealed partial class CASymbolIcon : UserControl, IComponentConnector
    {
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private global::Microsoft.UI.Xaml.Controls.Image IconImage;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        private bool _contentLoaded;

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(
                nameof(Icon),
                typeof(CAIconProvider.CAIcon),
                typeof(CASymbolIcon),
                new PropertyMetadata(CAIconProvider.CAIcon.None, OnIconChanged));

        public CAIconProvider.CAIcon Icon
        {
            get => (CAIconProvider.CAIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public CASymbolIcon()
        {
            this.InitializeComponent();


            this.IsEnabledChanged += (s, e) =>
            {
                var enabled = (bool)e.NewValue;
                if (this.IconImage != null)
                {
                    this.IconImage.Opacity = enabled ? 1 : 0.4;
                }
            };
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (CASymbolIcon)d;
            self.RenderIconAsync((CAIconProvider.CAIcon)e.NewValue);
        }

        private async void RenderIconAsync(CAIconProvider.CAIcon icon)
        {
            if (icon == CAIconProvider.CAIcon.None)
            {
                this.IconImage.Source = null;
                return;
            }

            try
            {
                var bitmapImage = await IconRenderer.GetBitmapForIconAsync(icon);
                this.IconImage.Source = bitmapImage;
            }
            catch (Exception ex)
            {
                this.IconImage.Source = null;
            }
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            var resourceLocator = new global::System.Uri("ms-appx:///UI/CASymbolIcon.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 2:
                    this.IconImage = target.As<global::Microsoft.UI.Xaml.Controls.Image>();
                    break;

                default:
                    break;
            }
            _contentLoaded = true;
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2604")]
        [DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }
    }

    // Render a symbol icon as a BitmapImage.
    public static class IconRenderer
    {
        public static Task<BitmapImage> GetBitmapForIconAsync(CAIconProvider.CAIcon icon)
        {
            var provider = new CAIconProvider();
            return provider.GetSymbolIcon(icon);
        }
    }
}
