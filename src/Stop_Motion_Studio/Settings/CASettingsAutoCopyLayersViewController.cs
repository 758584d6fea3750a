/*
 * Presents five layer-copy choices and keeps the chosen one as an integer under the
 * isAutoCopyBehavior key. Prepare reads the stored number, marks the matching option and lets the
 * base page draw the list. A selection writes the new number, and the base page then clears and
 * rebuilds the list so the new choice is the one marked.
 */
using calvirix.stopmotionstudio.project;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System.Collections.Generic;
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
    internal class CASettingsAutoCopyLayersViewController : CASettingsItemsViewPage
    {
        /// <summary>
        /// Public and static so the same options, with identifiers 0 to 4, can be built outside
        /// this page; each call returns fresh items, so Selected flags from an earlier build do not
        /// carry over.
        /// </summary>
        public static List<CASelectionItem> GetAutoCopyLayerOptions()
        {
            return new List<CASelectionItem>()
            {
                new CASelectionItem(0, null, "Do not copy layers"),
                new CASelectionItem(1, null, "Ask every time"),
                new CASelectionItem(2, null, "Copy all layers"),
                new CASelectionItem(3, null, "Copy visible layers only"),
                new CASelectionItem(4, null, "Copy current layer only"),
            };
        }

        public override async void Prepare()
        {
            new CAIconProvider();
            // Assigns a new list rather than adding to the old one, so the second run of Prepare
            // after a selection never doubles the entries.
            items = GetAutoCopyLayerOptions();

            identifier = "isAutoCopyBehavior";
            footerText = "Select how layers are copied when moving to the next frame.";

            // With no stored value the default 0 marks "Do not copy layers"; a stored number
            // outside 0 to 4 matches no option and leaves nothing marked.
            int autoCopyBehavior = CADataManager.IntValueForKey(identifier, 0);
            selectedItem = GetItemWithIdentifier(autoCopyBehavior);

            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            // The identifier is a boxed int, so the cast recovers the number that is written back
            // under the same key.
            CADataManager.SetObject((int)item.GetIdentifier(), identifier);
            base.DidSelectItem(item);
        }
    }
}
