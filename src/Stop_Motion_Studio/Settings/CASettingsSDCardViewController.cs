/*
 * Chooses where DSLR captures are saved, stored as the bool "dslrSaveToLocation": true means
 * computer only, false means the camera's SD card and the computer. When unset it is true, so
 * "Save to Computer Only" is selected. A new pick is written back as a bool before the base class
 * handles it.
 */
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
    class CASettingsSDCardViewController : CASettingsItemsViewPage
    {
        public async override void Prepare() {
            // On
            {
                CASelectionItem item = new CASelectionItem(true);
                item.SetName("Save to Computer Only");
                items.Add(item);
            }

            // Off
            {
                CASelectionItem item = new CASelectionItem(false);
                item.SetName("Save to Camera SD Card & Computer");
                items.Add(item);
            }
            
            identifier = "dslrSaveToLocation";
            
            // Select current item
            var value = CADataManager.BoolValueForKey(identifier, true);
            selectedItem = GetItemWithIdentifier(value);
            
            footerText = "Choose where to save images captured from your DSLR.";
            
            // The footer is set after the selection but still before base.Prepare, which runs
            // last.
            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            CADataManager.SetObject((bool)item.GetIdentifier(), identifier);
            base.DidSelectItem (item);
        }
    }
}
