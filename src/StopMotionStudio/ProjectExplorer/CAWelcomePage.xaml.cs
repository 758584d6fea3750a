/*
 * Shows a welcome page with a looping video and a logo, fading its content in on each navigation;
 * Continue stores a seen flag, stops the video and opens the project explorer.
 */
namespace StopMotionStudio.ProjectExplorer;

using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using StopMotionStudio.ProjectExplorer;
using System.Diagnostics;

public sealed partial class CAWelcomePage : Page
{
    public CAWelcomePage()
    {
        InitializeComponent();

        DLog.Debug("Loading welcome view.");

        CALocalize.Localize(WelcomeTitle);
        CALocalize.Localize(WelcomeSubtitle);
        CALocalize.Localize(BtnContinue);

        // Setup video loop
        Player.MediaPlayer.IsLoopingEnabled = true;

        Update();
    }

    private async void Update()
    {
        // Runs without being awaited by the constructor, so the logo appears once the icon has
        // been rendered.
        ImageLogo.Source = await new CAIconProvider().GetIcon(CAIconProvider.CAIcon.Project, Colors.White, new CASize(80, 80), Colors.Transparent);
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // Reset before each fade so the content starts invisible every time the page is shown.
        ContentRoot.Opacity = 0;
        AnimationFadeIn.Begin();
        
        base.OnNavigatedTo(e);
    }

    private void BtnContinue_Click(object sender, RoutedEventArgs e)
    {
        // Store flag so we never show this again
        CADataManager.SetObject(true, "stopmotion_welcome_screen_seen");
        
        // Cleanup video before navigating away
        if (Player != null)
        {
            Player.MediaPlayer.Pause();
            // Clearing the source releases the media before the page is left.
            Player.Source = null;
        }
        
        Frame.Navigate(typeof(CAProjectExplorerPage));
    }
}
