/*
 * Offers one action item that resets every setting. Selecting it opens a confirmation dialog whose
 * default button is Cancel. On Reset, the stored preferences are cleared but the product key is
 * kept, the cache folder is emptied, and the app requests a restart. No preference identifier is
 * set on this page.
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
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using System.Threading.Tasks;

namespace Stop_Motion_Studio.Settings
{
    class CASettingsResetViewController : CASettingsItemsViewPage
    {
        public override void Prepare() {
            footerText = "Reset all settings to defaults.";
            
            // Reset
            {
                CASelectionItem item = new CASelectionItem("Reset");
                item.SetName("Reset All Settings");
                items.Add(item);
            }
            
            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            // The base selection handling is not called, so picking the item only starts the reset
            // flow.
            ResetAllSettings();
        }
        
        public async void ResetAllSettings() {
            // Confirm select
            var dialog = new ContentDialog(){
                Title = CALocalize.LocalizedString("Reset All Settings"),
                Content = CALocalize.LocalizedString("Reset all settings to defaults."),
                PrimaryButtonText = CALocalize.LocalizedString("Reset"),
                SecondaryButtonText = CALocalize.LocalizedString("Cancel"),
                DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Secondary
            };
            // The Reset button's style is looked up in the application resources under the exact
            // key "CADelteButtonStyle".
            dialog.PrimaryButtonStyle = (Style)Application.Current.Resources["CADelteButtonStyle"];

            var value = await ShowDialogAsync(this, dialog);
            
            if (value == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary) {
                // Save the "product key"
                string productKey = CADataManager.StringValueForKey("stopmotionstudio_product_key", null);
                
                // Clear the perference data
                CADataManager.Clear();
                
                // Reading with a null default tells a missing key apart from a stored one, so a
                // key is written back only if one existed before Clear. The order read, clear,
                // restore is what keeps it.
                if (productKey != null) {
                    CADataManager.SetObject(productKey, "stopmotionstudio_product_key");
                }
                
                // Clear the cache folder
                await CAFileManager.ClearCacheFolderAsync();
                
                // Restart
                var status = Microsoft.Windows.AppLifecycle.AppInstance.Restart("Restarted");
                // Restart returns only when it fails. Unless a restart is already pending, nothing
                // more happens, and the app keeps running with cleared settings.
                if(status != Windows.ApplicationModel.Core.AppRestartFailureReason.RestartPending)
                {
                }
            }
        }
        
        async Task < ContentDialogResult > ShowDialogAsync(FrameworkElement element, ContentDialog dialog)
        {
            // A WinUI 3 ContentDialog needs a XamlRoot before ShowAsync, so it is taken from the
            // element passed in, which here is this page.
            dialog.XamlRoot = element.XamlRoot;
            return await dialog.ShowAsync();
        }        
    }
}
