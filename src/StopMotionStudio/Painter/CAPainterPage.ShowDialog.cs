using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Streams;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;


// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace StopMotionStudio.Painter
{
    /// <summary>
    /// Painter page
    /// </summary>
    public partial class CAPainterPage : Page
    {
        // a dialog is open
        private static bool sDialogOpen = false;

        public async Task<ContentDialogResult> ShowDialogAsync(ContentDialog dialog, FrameworkElement element)
        {
            // The flag is static, so only one dialog can show across all painter pages. A second
            // request returns None without showing anything.
            if (sDialogOpen == true)
            {
                return ContentDialogResult.None;
            }
            
            // present the dialog
            dialog.XamlRoot = element.XamlRoot;
            // The finally block clears the flag even if ShowAsync throws, so later dialogs are not
            // blocked.
            sDialogOpen = true;
            try
            {
                ContentDialogResult result = await dialog.ShowAsync();
                return result;
            }
            finally
            {
                sDialogOpen = false;
            }
        }
    }
}
