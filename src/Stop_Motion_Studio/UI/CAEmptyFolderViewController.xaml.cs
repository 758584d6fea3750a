/*
 * Shows an empty-folder message. SetInfoMessage localizes the title and message into the two text
 * blocks, loads a grey sidebar icon into the image and makes the control visible.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;

namespace Stop_Motion_Studio.UI
{
    public sealed partial class CAEmptyFolderViewController : UserControl
    {
        public CAEmptyFolderViewController()
        {
            InitializeComponent();
        }

        public void SetInfo(string text)
        {
            TextInfo.Text = CALocalize.Localize(text);
        }

        public void SetDescription(string text)
        {
            TextDescription.Text = CALocalize.Localize(text);
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. The bitmap is assigned only once
        /// GetIconForSidebarMenu finishes, possibly after SetInfoMessage has returned and the
        /// control is already visible.
        /// </summary>
        public async void SetIcon(CAIconProvider.CAIcon icon)
        {
            var icons = new CAIconProvider();
            var bitmap = await icons.GetIconForSidebarMenu(icon, CAColor.Grey);

            ImageIcon.Source = bitmap;
        }

        public void SetInfoMessage(CAIconProvider.CAIcon icon, string title, string message)
        {
            SetIcon(icon);
            SetInfo(title);
            SetDescription(message);
            this.Visibility = Visibility.Visible;
        }
    }
}
