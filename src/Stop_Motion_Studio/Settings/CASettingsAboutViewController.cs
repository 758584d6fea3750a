using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using System.IO;
using System.Text;

namespace Stop_Motion_Studio.Settings
{
    class CASettingsAboutViewController : CASettingsItemsViewPage
    {
        /// <summary>
        /// Resolves against the application base directory rather than the working directory, so
        /// the path is the same however the app was launched.
        /// </summary>
        protected virtual string GetFileName()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "raw", "Credits.rtf");
        }

        public override void Prepare()
        {
            string appName = CADevice.GetAppName();
            string appversion = CADevice.GetAppVersionInfo();
            string deviceName = CADevice.GetDeviceName();
            string systemVersion = CADevice.GetSystemVersion();

            string aboutDetails = $"\nVersion: {appName} ({appversion})\nDevice: {deviceName}\nOS Version: {systemVersion}";

            StringBuilder builder = new StringBuilder();
            builder.Append("\n");
            builder.Append(CALocalize.LocalizedString("Stop Motion Studio"));
            builder.Append("\n");
            builder.Append("Stop Motion Studio® is a registered trademark of Calvirix, LLC.\nCopyright © 2010 - 2026 Calvirix™ LLC. All rights reserved.");
            builder.Append("\n\n");
            builder.Append("-------------------------------------------------------");
            builder.Append("\n");
            builder.Append(aboutDetails);
            builder.Append("\n\n");
            // The whole text, with its leading and trailing newlines, becomes the name of one
            // item.
            CASelectionItem aboutTitleItem = new CASelectionItem(true);
            aboutTitleItem.SetName(builder.ToString());
            items.Add(aboutTitleItem);
            base.Prepare();
        }
    }
}
