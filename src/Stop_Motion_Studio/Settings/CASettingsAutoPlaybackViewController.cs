/*
 * Offers an Enabled/Disabled pair whose identifiers are the booleans true and false, stored under
 * isFullScreenAutoPlaybackEnabled. Prepare marks the entry equal to the stored flag. Selecting
 * writes the flag, then the base page clears and rebuilds the list.
 */
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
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
using Stop_Motion_Studio.Util;

namespace Stop_Motion_Studio.Settings
{
    internal class CASettingsAutoPlaybackViewController: CASettingsItemsViewPage
    {
        public override void Prepare()
        {
            CASelectionItem item_enabled = new CASelectionItem(true);
            item_enabled.SetName("Enabled");
            items.Add(item_enabled);
            CASelectionItem item_disabled = new CASelectionItem(false);
            item_disabled.SetName("Disabled");
            items.Add(item_disabled);

            identifier = "isFullScreenAutoPlaybackEnabled";
            footerText = "Playback starts automatically when using the full screen preview.";

            // The default true means the Enabled row is marked until the user picks otherwise.
            bool isFullScreenAutoPlaybackEnabled = CADataManager.BoolValueForKey(identifier, true);
            selectedItem = GetItemWithIdentifier(isFullScreenAutoPlaybackEnabled);

            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            // Written before base.DidSelectItem because the rebuild reads this key again to decide
            // which row is marked.
            CADataManager.SetObject((bool)item.GetIdentifier(), identifier);
            base.DidSelectItem(item);
        }
    }
}
