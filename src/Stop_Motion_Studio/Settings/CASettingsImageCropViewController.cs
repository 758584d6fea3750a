/*
 * Lets the user pick how imported images and videos are cropped, storing the choice as an integer
 * under isCropImagesDuringImportAskEveryTime. The options come from
 * CAImageCroppingViewController's own list, so this page and that controller share the same
 * choices and identifiers.
 */
using StopMotionStudio.Configuration;
using StopMotionStudio.FrameEditor;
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
    internal class CASettingsImageCropViewController: CASettingsItemsViewPage
    {
        public override void Prepare()
        {
            items = CAImageCroppingViewController.GetCropOptions();

            identifier = "isCropImagesDuringImportAskEveryTime";
            footerText = "Select how images and videos are cropped when imported into the project.";

            // Unset means 0, which marks whichever option in that list has identifier 0.
            int imageCropSettings = CADataManager.IntValueForKey(identifier, 0);
            selectedItem = GetItemWithIdentifier(imageCropSettings);

            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            CADataManager.SetObject((int)item.GetIdentifier(), identifier);
            base.DidSelectItem(item);
        }
    }
}
