/*
 * Builds the aspect-ratio list for new projects: an "Automatic" entry comes first, then one entry
 * per ratio from CAAspectRatioOptions, each with an icon. The entry whose identifier matches the
 * stored "defaultProjectAspectRatioName" value is marked as selected, and a new pick is saved
 * under that key. Item identifiers are the same strings that get saved, so a stored value maps
 * straight back to an item.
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
    class CASettingsMaskViewController : CASettingsItemsViewPage
    {
        public async override void Prepare() {
            CAIconProvider iconProvider = new CAIconProvider();
            
            CAAspectRatioOptions aspectRatioOptions = new CAAspectRatioOptions();
            string[] aspectRatioOrder = aspectRatioOptions.GetAspectRatioOrder();
            
            // Automatic
            CASelectionItem itemAutomatic = new CASelectionItem("Automatic");
            itemAutomatic.SetName("Automatic");
            itemAutomatic.BitmapImage = await iconProvider.GetIcon(CAIconProvider.CAIcon.ModeAuto, Microsoft.UI.Colors.White, new CASize(50, 30), Microsoft.UI.Colors.Transparent);
            items.Add(itemAutomatic);
                        
            // Aspect Ratio
            foreach(var s in aspectRatioOrder)
            {
                CASelectionItem item = new CASelectionItem(s);
                item.SetName(s);
                item.BitmapImage = await aspectRatioOptions.GetImageWithIdentifier(s);
                items.Add(item);
            }

            
            identifier = "defaultProjectAspectRatioName";
            footerText = "Customize default settings for new projects.";
            
            // Select current item
            var screenType = CADataManager.StringValueForKey(identifier, "Automatic");
            // With nothing stored, the default "Automatic" equals the identifier given to the
            // first item, so that entry is selected.
            selectedItem = GetItemWithIdentifier(screenType);
            
            // Prepare is async void, so its caller gets control back at the first await.
            // base.Prepare runs only after every icon has loaded and the items and selection are
            // set.
            base.Prepare();
            
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            // SetObject takes the value first and the key second. Here the chosen ratio string is
            // saved under the page's identifier.
            CADataManager.SetObject(item.GetIdentifier(), identifier);
            base.DidSelectItem (item);
        }
    }
}
