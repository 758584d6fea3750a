/*
 * Shows the credits text as a single list entry. Prepare reads the whole file named by GetFileName
 * as UTF-8, makes it the name of one item, and hands that item to the base page, which builds the
 * table. No setting is stored and no entry is preselected.
 */
using Newtonsoft.Json;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using System.IO;
using System.Text;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace Stop_Motion_Studio.Settings
{
    internal class CASettingsAcknowledgementsViewPage : CASettingsItemsViewPage
    {
        /// <summary>
        /// Virtual so a subclass can point the same page at another file; the path is resolved
        /// against the application base directory.
        /// </summary>
        protected virtual string GetFileName()
        {
            return Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "Assets", "raw",
                "Credits.rtf"
                );
        }

        public override void Prepare()
        {
            String content = "NA";
            // A missing or unreadable file throws here, and since the base constructor calls
            // Prepare, the exception leaves the page constructor.
            using (StreamReader file = new StreamReader(GetFileName(), Encoding.UTF8))
            {
                content = file.ReadToEnd();
            }

            CASelectionItem item_json = new CASelectionItem(true);
            item_json.SetName("\n" + content + "\n");
            items.Add(item_json);
            base.Prepare();
        }
    }
}
