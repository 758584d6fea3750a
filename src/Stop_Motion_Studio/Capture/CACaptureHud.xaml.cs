/*
 * Shows a heads-up panel with an icon, a title and optional info text. The public SetInfo starts
 * loading the icon, fills both text blocks and makes the control visible. SetIcon is async void
 * and is not awaited, so the texts and the visibility are in place before the image arrives, and
 * the image appears when the provider's load completes.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Capture;
using System.Numerics;
using Windows.Foundation;
using Windows.UI.Text.Core;
using static Stop_Motion_Studio.Util.CAIconProvider;

#nullable disable
namespace Stop_Motion_Studio.Capture
{
    //
    // Summary:
    //     The view for hud touch capture.
    public sealed partial class CACaptureHud : UserControl
    {
        //
        // Summary:
        //     Constructor.
        public CACaptureHud()
        {
            this.InitializeComponent();
        }


        private async void SetIcon(CAIconProvider.CAIcon icon)
        {
            CAIconProvider iconProvider = new CAIconProvider();
            BitmapImage iconImage = await iconProvider.GetIconForSidebarMenu(icon, Colors.Transparent);
            this.ImageIcon.Source = iconImage;
        }

        public void SetInfo(CAIconProvider.CAIcon icon, string title, string info = null)
        {
            this.SetIcon(icon);
            // Calls the private one-argument overload, so a call made without info passes null to
            // TextInfo.Text.
            this.SetInfo(info);
            this.SetTitle(title);
            this.Visibility = Visibility.Visible;
        }

        private void SetInfo(string text)
        {
            this.TextInfo.Text = text;
        }

        private void SetTitle(string text)
        {
            this.TextTitle.Text = text;
        }
    }
}
