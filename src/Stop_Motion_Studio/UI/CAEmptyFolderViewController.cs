/*
 * Shows an icon, a title and a description for an empty view. Both texts are localized, and the
 * icon is loaded asynchronously. SetInfoMessage sets all three and then makes the control visible.
 */
using System;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Util;
using calvirix.stopmotionstudio;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;

using Window = Microsoft.UI.Xaml.Window;

namespace Stop_Motion_Studio.UI
{
    public sealed partial class CAEmptyFolderViewController : Microsoft.UI.Xaml.Controls.UserControl
    {
        public CAEmptyFolderViewController()
        {
            this.InitializeComponent();
        }

		#region Methods

        public void SetInfo(string text)
        {
            this.TextInfo.Text = CALocalize.Localize(text);
        }

        public void SetDescription(string text)
        {
            this.TextDescription.Text = CALocalize.Localize(text);
        }

        /// <summary>
        /// Async void, so callers cannot await it. The image is fetched in grey through the
        /// sidebar-menu icon lookup and is assigned only when that call completes.
        /// </summary>
        public async void SetIcon(CAIconProvider.CAIcon icon)
        {
            CAIconProvider provider = new CAIconProvider();
            BitmapImage img = await provider.GetIconForSidebarMenu(icon, CAColor.Grey);
            this.ImageIcon.Source = img;
        }

        public void SetInfoMessage(CAIconProvider.CAIcon icon, string title, string message)
        {
            this.SetIcon(icon);
            this.SetInfo(title);
            this.SetDescription(message);
            // Runs before the icon has finished loading, because SetIcon is not awaited, so the
            // texts show at once and the image follows.
            this.Visibility = Visibility.Visible;
        }

        #endregion
    }
}
