/*
 * Welcome dialog shown on activation. The constructor localizes the button and label texts, then
 * starts Update to pick the splash content. When a brand ID exists, it shows a branded image and
 * hides the video and text. Otherwise it shows the default image, a heart icon, and a muted,
 * looping video. The help button opens a web page chosen by the same brand check inside the
 * window's frame, then closes the dialog.
 */
using System;
using Windows.Foundation;
using Windows.UI;
using StopMotionStudio.Util;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Windows.Media;
using Microsoft.UI.Xaml.Navigation;
using calvirix.stopmotionstudio.log;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio;
using Stop_Motion_Studio.Util;
using StopMotionStudio.ProjectExplorer;
using CAIconProvider = Stop_Motion_Studio.Util.CAIconProvider;
namespace StopMotionStudio.Store;
#nullable disable
public sealed partial class CAActivateWelcomeViewController : ContentDialog
{
    public CAActivateWelcomeViewController()
    {
      this.InitializeComponent();
      // PrimaryButtonText is a string, so the localized value is assigned back to it. The other
      // controls are handed to Localize directly.
      this.PrimaryButtonText = CALocalize.Localize(this.PrimaryButtonText);
      CALocalize.Localize(this.HelpButton);
      CALocalize.Localize(this.CancelButton);
      CALocalize.Localize(this.LabelTitle);
      CALocalize.Localize(this.LabelDescription);
      // Update is async void, so the constructor returns before the icon finishes loading.
      this.Update();
    }

    private async void Update()
    {
      if (CAActivateViewController.GetBrandID() != null)
      {
        this.ImageSplash.Source = (ImageSource) new BitmapImage(new Uri("ms-appx:///Assets/images/hue_welcome.jpg"));
        this.VideoSplash.Visibility = Visibility.Collapsed;
        this.TextSplash.Visibility = Visibility.Collapsed;
      }
      else
      {
        this.ImageSplash.Source = (ImageSource) new BitmapImage(new Uri("ms-appx:///Assets/images/sms_welcome.jpg"));
        // Renders the icon at 80×80 in white on a transparent background.
        this.ImageLove.Source = (ImageSource) await new CAIconProvider().GetIcon(CAIconProvider.CAIcon.Love, Microsoft.UI.Colors.White, new calvirix.stopmotionstudio.util.CASize(80, 80), Microsoft.UI.Colors.Transparent);
        this.VideoSplash.MediaPlayer.IsMuted = true;
        this.VideoSplash.MediaPlayer.IsLoopingEnabled = true;
        this.VideoSplash.Visibility = Visibility.Visible;
      }
    }

    private void HelpButton_Click(object sender, RoutedEventArgs e)
    {
      Uri targetWebpage = new Uri("https://help.example/windows/en/");
      if (CAActivateViewController.GetBrandID() != null)
        targetWebpage = new Uri("https://partner.example/animation/");
      (App.Window.Content as Microsoft.UI.Xaml.Controls.Frame).Navigate(typeof (CAWebViewPage), (object) targetWebpage);
      this.Hide();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e) => this.Hide();
}
