/*
 * Lets the user turn in-app tooltips on or off, or reset them. Two items carry true and false for
 * the stored "isHelpManagerEnabled" flag, which is true when unset. A third item, with the string
 * identifier "Reset", is kept in a field so a selection can be told apart from the two toggles.
 * Choosing it opens a confirmation dialog and, on Reset, asks CAHelpManager to reset. In that case
 * the flag is left unchanged and the base selection handling is skipped.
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
using Microsoft.UI;

namespace Stop_Motion_Studio.Settings
{
    class CASettingsTooltipsViewPage : CASettingsItemsViewPage
    {
        /// <summary>
        /// Holds the reset item so DidSelectItem can compare against it. It is assigned in Prepare,
        /// before any selection can happen.
        /// </summary>
        CASelectionItem reset;
        
        public async override void Prepare() {
            footerText = "Show toolstips inside the app.";
            
            // Tooltips enabled
            {
                CASelectionItem item = new CASelectionItem(true);
                item.SetName("Show tooltips");
                items.Add(item);
            }
            
            // Tooltips disableds
            {
                CASelectionItem item = new CASelectionItem(false);
                item.SetName("No tooltips");
                items.Add(item);
            }

            // Tooltips reset
            {
                reset = new CASelectionItem("Reset");
                reset.SetName("Reset tooltips");
                items.Add(reset);
            }

            identifier = "isHelpManagerEnabled";
            
            // Select current item
            var setValue = CADataManager.BoolValueForKey(identifier, true);
            selectedItem = GetItemWithIdentifier(setValue);

            base.Prepare();
        }
        
        protected override void DidSelectItem(CASelectionItem item)
        {
            if (item.Equals(reset)) {
                Reset();
            } else {
                // Only the two toggle items reach this branch, so the identifier here is a bool.
                CADataManager.SetObject((bool)item.GetIdentifier(), identifier);
                base.DidSelectItem (item);
            }
        }
        
        async void Reset() {
            var dialog = new ContentDialog(){
                Title = CALocalize.LocalizedString("Reset Toolstips"),
                PrimaryButtonText = CALocalize.LocalizedString("Reset"),
                SecondaryButtonText = CALocalize.LocalizedString("Cancel"),
                DefaultButton = ContentDialogButton.Secondary,
                PrimaryButtonStyle = (Style)Application.Current.Resources["CADelteButtonStyle"],
                XamlRoot = this.XamlRoot
            };

            // XamlRoot is set from this page in the initializer, as ShowAsync needs in WinUI 3.
            // Cancel is the default button, so dismissing the dialog leaves the tooltips as they
            // are.
            var result = await dialog.ShowAsync();
            if (result == ContentDialogResult.Primary) {
                new CAHelpManager().Reset();
            }
        }

    }
}
