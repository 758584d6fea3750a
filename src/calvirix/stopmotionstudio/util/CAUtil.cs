using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Stop_Motion_Studio;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using Windows.ApplicationModel.DataTransfer;
using Windows.Devices.Input;
using Windows.System;

namespace calvirix.stopmotionstudio.util
{
    public static class CAUtil
    {
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static string createUUID()
        {
            return Guid.NewGuid().ToString().ToUpperInvariant();
        }

        /// <summary>
        /// MD5 of the dictionary written as JSON, as 32 lower-case hex digits. Equal content in
        /// the same key order gives the same hash, so a changed project file can be told apart.
        /// </summary>
        public static string md5Hash(Dictionary<string, object> dict)
        {
            string json = JsonConvert.SerializeObject(dict);
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(json));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// Seconds since 1 January 1970 UTC.
        /// </summary>
        public static double TimeWithIntervalSince1970(DateTime date)
        {
            return (date.ToUniversalTime() - EPOCH).TotalSeconds;
        }

        /// <summary>
        /// The local time that lies the given seconds after 1 January 1970 UTC.
        /// </summary>
        public static DateTime DateTimeWithIntervalSince1970(double seconds)
        {
            return EPOCH.AddSeconds(seconds).ToLocalTime();
        }

        public static string GetPrettyDate(DateTime date)
        {
            return date.ToString("D", CultureInfo.CurrentCulture);
        }

        public static string FormatDate(DateTime date)
        {
            return date.ToString("g", CultureInfo.CurrentCulture);
        }

        public static string FormatDurationFromSeconds(double seconds)
        {
            return CAFormatterUtil.GetFormatedMinuteSecondDuration(seconds);
        }

        public static string FormatDurationFromMiliSeconds(int miliseconds)
        {
            return CAFormatterUtil.GetFormatedMinuteSecondDurationFromMiliseconds(miliseconds);
        }

        /// <summary>
        /// A remote camera ID is its IPv4 address with dashes for dots ("192-168-0-1"); an
        /// optional ":port" is kept. Either form gives the address ("192.168.0.1"), anything
        /// else null.
        /// </summary>
        public static string ConvertRemoteIDtoURL(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }
            string url = id.Trim().Replace('-', '.');
            string host = url;
            int colon = url.IndexOf(':');
            if (colon >= 0)
            {
                host = url.Substring(0, colon);
                if (!ushort.TryParse(url.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out ushort port) || port == 0)
                {
                    return null;
                }
            }
            string[] parts = host.Split('.');
            if (parts.Length != 4)
            {
                return null;
            }
            foreach (string part in parts)
            {
                if (part.Length == 0 || part.Length > 3 || !byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out _))
                {
                    return null;
                }
            }
            return url;
        }

        public static string ConvertRemoteURLtoID(string url)
        {
            return url?.Replace('.', '-');
        }

        public static bool IsMousePresent()
        {
            return new MouseCapabilities().MousePresent != 0;
        }

        public static Task SetClipboardContentAsync(DataPackage package)
        {
            Clipboard.SetContent(package);
            Clipboard.Flush();
            return Task.CompletedTask;
        }

        public static async Task<ContentDialogResult> ShowDialogAsync(ContentDialog dialog)
        {
            if (dialog.XamlRoot == null)
            {
                dialog.XamlRoot = App.Window?.Content?.XamlRoot;
            }
            return await dialog.ShowAsync();
        }

        /// <summary>
        /// Shows the message in a dialog on the element's window; source and code, when given,
        /// are shown under it so a report can name where it came from.
        /// </summary>
        public static void ShowMessage(FrameworkElement ctx, string msg, string source = null, int code = 0)
        {
            ShowDialog(ctx, msg, source, code, null);
        }

        /// <summary>
        /// Logs the error and shows its message on the main window; with a help URL the dialog
        /// offers a Help button that opens it.
        /// </summary>
        public static void ShowErrorMessage(Exception ex, string source = null, int code = 0, string helpUrl = null)
        {
            DLog.Exception(ex);
            // The window's content is read on the UI thread; errors are often caught off it.
            App.MainDispatcherQueue?.TryEnqueue(() =>
            {
                ShowDialog(App.Window?.Content as FrameworkElement, ex?.Message, source, code, helpUrl);
            });
        }

        private static void ShowDialog(FrameworkElement ctx, string msg, string source, int code, string helpUrl)
        {
            if (ctx == null)
            {
                DLog.Error("No window to show the message: {0}", msg);
                return;
            }
            ctx.DispatcherQueue.TryEnqueue(async () =>
            {
                string content = msg;
                if (source != null)
                {
                    content += code != 0 ? string.Format("\n\n({0} {1})", source, code) : string.Format("\n\n({0})", source);
                }
                ContentDialog dialog = new ContentDialog()
                {
                    Content = content,
                    CloseButtonText = CALocalize.Localize("OK"),
                    XamlRoot = ctx.XamlRoot
                };
                if (helpUrl != null)
                {
                    dialog.PrimaryButtonText = CALocalize.Localize("Help");
                }
                try
                {
                    ContentDialogResult result = await dialog.ShowAsync();
                    if (result == ContentDialogResult.Primary && helpUrl != null)
                    {
                        await Launcher.LaunchUriAsync(new Uri(helpUrl));
                    }
                }
                catch (Exception e)
                {
                    // Only one dialog can be open at a time; a second message is logged instead.
                    DLog.Error("Message not shown: {0} ({1})", msg, e.Message);
                }
            });
        }
    }
}
