using System;
using Windows.System;

namespace Stop_Motion_Studio.Util
{
    class CAHelpUtil
    {
        // MARK: Public helper methods
        /**
         * @brief Launch online help - from top level click
         * @note UWP does not have DIRECT HELP so just launches same URL directly from click
         **/
        public static void ShowOnlineHelp()
        {
            ShowOnlineHelp(null, StopMotionStudio.Util.CALocalize.Localize("infocenter_help_url"));
        }

        /**
         * @brief Launch the given help page
         * @param topic    topic description
         * @param page    Page url to lauch
         **/
        public static async void ShowOnlineHelp(string topic, string page)
        {
           // The query is appended directly, so a page URL that already has a '?' ends up with
           // two. async void means launch failures are not seen by callers.
           await Launcher.LaunchUriAsync(new Uri(String.Format(page + "?platform=desktop")));
        }

        /// <summary>
        /// Launches a link to a sms browser landing page that routes users to the appropiate link
        /// </summary>
        /// <param name="link"></param>
        public static async void ShowHelpLink(string link)
        {
            // link is concatenated unescaped into the path.
            await Launcher.LaunchUriAsync(new Uri("https://link.helpcenter.example/" + link + "?platform=desktop"));
        }
    }
}
