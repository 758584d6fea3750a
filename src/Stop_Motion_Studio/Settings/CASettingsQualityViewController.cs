/*
 * Builds the default-quality list for new projects with five integer levels, from 0 for low
 * quality up to 4 for 4K with a RAW file, each with a sidebar-style icon. The stored
 * "defaultProjectQuality" value, 1 (Full HD) when unset, selects the matching item, and a new pick
 * is saved as an int. The icons are awaited one after another, so items are added in level order.
 */
using System;
using calvirix.stopmotionstudio.project;
using StopMotionStudio.FrameEditor.ProjectSettings;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.Util;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Util;

namespace Stop_Motion_Studio.Settings
{
    class CASettingsQualityViewController : CASettingsItemsViewPage
    {
        public async override void Prepare() {
            CAIconProvider iconProvider = new CAIconProvider();
            
            // SD
            var itemSD = new CASelectionItem(0);
            itemSD.SetName("Low Quality");
            // Grey is the icon colour for the low, full HD and RAW levels. The best-HD and 4K
            // entries are coloured green and indigo.
            itemSD.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.QualitySD, Stop_Motion_Studio.Util.CAColor.Grey);
            items.Add(itemSD);

            // HD
            var itemHD = new CASelectionItem(1);
            itemHD.SetName("Full HD Quality");
            itemHD.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.QualityHD, Stop_Motion_Studio.Util.CAColor.Grey);
            items.Add(itemHD);

            // HQ
            var itemHQ = new CASelectionItem(2);
            itemHQ.SetName("Best HD Quality");
            itemHQ.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.QualityHQ, Stop_Motion_Studio.Util.CAColor.SytemGreen);
            items.Add(itemHQ);
            
            // 4K
            var item4K = new CASelectionItem(3);
            item4K.SetName("UHDTV 4k Quality");
            // The 4K entry reuses the QualityHQ icon and differs from level 2 only by its indigo
            // colour.
            item4K.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.QualityHQ, Stop_Motion_Studio.Util.CAColor.SytemIndigo);
            items.Add(item4K);
            
            // 4K+ 
            var item4KPlus = new CASelectionItem(4);
            item4KPlus.SetName("4K + RAW file");
            item4KPlus.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Quality4KPlus, Stop_Motion_Studio.Util.CAColor.Grey);
            items.Add(item4KPlus);
            
            identifier = "defaultProjectQuality";
            footerText = "Customize default settings for new projects.";
            
            // Select current item
            var screenType = CADataManager.IntValueForKey(identifier, 1);
            selectedItem = GetItemWithIdentifier(screenType);
            
            // Because Prepare is async void, its caller resumes at the first await above.
            // base.Prepare runs only after all five icons have loaded.
            base.Prepare();
            
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            CADataManager.SetObject((int)item.GetIdentifier(), identifier);
            base.DidSelectItem (item);
        }
    }
}
