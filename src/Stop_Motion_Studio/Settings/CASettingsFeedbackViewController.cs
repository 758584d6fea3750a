/*
 * Builds three action rows (manual, knowledge base, feedback), each with an icon and identified 0,
 * 1 and 2, and runs the matching help action when one is picked. Nothing is stored and no row is
 * preselected. Prepare awaits each icon in turn before handing the list to the base page.
 */
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace Stop_Motion_Studio.Settings
{
    internal class CASettingsFeedbackViewController : CASettingsItemsViewPage
    {
        public override async void Prepare()
        {
            CAIconProvider iconProvider = new CAIconProvider();

            CASelectionItem itemManual = new CASelectionItem(0);
            itemManual.SetName("Open Manual");
            itemManual.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Book, CAColor.SytemBlue);
            items.Add(itemManual);

            // The knowledge base item is built with an icon and added to items, so its case
            // 1 action can be reached from the list.
            CASelectionItem itemFAQ = new CASelectionItem(1);
            itemFAQ.SetName("Knowledge base");
            itemFAQ.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.HelpOutline, CAColor.SytemTeal);
            items.Add(itemFAQ);

            CASelectionItem itemEmail = new CASelectionItem(2);
            itemEmail.SetName("Feedback");
            itemEmail.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Mail, CAColor.SytemGreen);
            items.Add(itemEmail);

            base.Prepare();
        }

        /// <summary>
        /// Does not call the base method, so the list is neither cleared nor rebuilt after a pick;
        /// an identifier outside 0 to 2 does nothing.
        /// </summary>
        protected override void DidSelectItem(CASelectionItem item)
        {
            switch ((int)item.GetIdentifier())
            {
                case 0:
                    // The manual row calls ShowOnlineHelp with no arguments, while rows 1 and 2
                    // pass null first and a page address second.
                    CAHelpUtil.ShowOnlineHelp();
                    break;
                case 1:
                    CAHelpUtil.ShowOnlineHelp(null, "https://help.example/troubleshooting");
                    break;
                case 2:
                    CAHelpUtil.ShowOnlineHelp(null, "https://help.example/contact");
                    break;
            }
        }
    }
}
