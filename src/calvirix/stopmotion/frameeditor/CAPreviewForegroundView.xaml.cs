/*
 * Shows the project's foreground image over the preview and swaps it when a foreground-change
 * notification arrives. An image name is looked up first as a bundled asset and then as a project
 * file. The special name "None" clears the image.
 */
using System;
using System.Collections.Generic;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using StopMotionStudio.Util;
using Windows.Foundation;
using Windows.Storage;

namespace calvirix.stopmotion.frameeditor;

public sealed partial class CAPreviewForegroundView : UserControl
{
    /// <summary>
    /// This name means "no foreground" and is never looked up as a file.
    /// </summary>
    private static string FOREGROUND_NONE = "None";

    private CAProject _project;

    public CAPreviewForegroundView()
    {
        this.InitializeComponent();
    }

    public void PrepareForProject(CAProject project)
    {
        _project = project;
        // The project's current foreground is applied before observing, so the view starts out
        // correct even if no notification arrives.
        UpdateForeground(_project.Foreground);
        CANotificationManager.RegisterObserver(this, "NotificationDidChangeForeground", NotificationDidChangeForeground);
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        CANotificationManager.UnregisterObserver(this, "NotificationDidChangeForeground");
    }

    private async void NotificationDidChangeForeground(object sender, Dictionary<string, object> userData)
    {
        // A "foreground" entry supplies an explicit image name. Without one, the view goes back to
        // the project's stored foreground.
        if (userData.ContainsKey("foreground"))
        {
            string imageName = userData["foreground"] as string;
            UpdateForeground(imageName);
        }
        else
        {
            UpdateForeground(_project.Foreground);
        }
    }

    private void UpdateForeground(string imageName)
    {
        // An empty or whitespace name leaves the current image as it is instead of clearing it.
        if (string.IsNullOrWhiteSpace(imageName))
            return;

        if (imageName == FOREGROUND_NONE)
        {
            ForegroundImageView.Source = null;
        }
        else
        {
            string path = CAFileManager.GetAssetFile(imageName);
            // Asset files take priority over project files with the same name.
            if (path == null) path = _project.GetFilePath(imageName);

            // If neither lookup finds a path, the previous image stays visible.
            if (path != null)
            {
                BitmapImage bmp = new BitmapImage();
                bmp.UriSource = new Uri(path);
                ForegroundImageView.Source = bmp;
            }
        }
    }

}
