/*
 * Offers five image formats, JPEG through RAW with identifiers 0 to 4, stored as an integer under
 * defaultImageFormat. Instead of a footer it sets a help link, which the base page shows and, when
 * clicked, opens through helpLink. Selecting writes the number and rebuilds the list.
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
    internal class CASettingsImageFormatViewController : CASettingsItemsViewPage
    {
        public override void Prepare()
        {
            // Identifiers follow list order, so the stored number is the position: 0 is JPEG and 4
            // is RAW.
            CASelectionItem itemJPEG = new CASelectionItem(0);
            itemJPEG.SetName("JPEG");
            items.Add(itemJPEG);

            CASelectionItem itemHEIF = new CASelectionItem(1);
            itemHEIF.SetName("HEIF");
            items.Add(itemHEIF);

            CASelectionItem itemPNG = new CASelectionItem(2);
            itemPNG.SetName("PNG");
            items.Add(itemPNG);

            CASelectionItem itemTIFF = new CASelectionItem(3);
            itemTIFF.SetName("TIFF");
            items.Add(itemTIFF);

            CASelectionItem itemRAW = new CASelectionItem(4);
            itemRAW.SetName("RAW");
            items.Add(itemRAW);

            identifier = "defaultImageFormat";
            helpLinkLabel = "Learn more about image format options.";
            // Passed unchanged to CAHelpUtil.ShowHelpLink when the user clicks the link.
            helpLink = "format_options";

            // Unset defaults to 0, so JPEG is marked.
            int imageFormatSettings = CADataManager.IntValueForKey(identifier, 0);
            selectedItem = GetItemWithIdentifier(imageFormatSettings);

            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            CADataManager.SetObject((int)item.GetIdentifier(), identifier);
            base.DidSelectItem(item);
        }
    }
}
