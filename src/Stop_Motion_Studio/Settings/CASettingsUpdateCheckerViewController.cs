/*
 * Switches the automatic update check on or off, kept as the bool "isUpdateCheckEnabled", which is
 * true when unset. The Enabled and Disabled items carry true and false as their identifiers, so
 * the stored flag selects one directly. A pick is saved back as a bool before the base class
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
    class CASettingsUpdateCheckerViewController : CASettingsItemsViewPage
    {
        public override void Prepare() {
            // On
            {
                CASelectionItem item = new CASelectionItem(true);
                item.SetName("Enabled");
                items.Add(item);
            }

            // Off
            {
                CASelectionItem item = new CASelectionItem(false);
                item.SetName("Disabled");
                items.Add(item);
            }

            identifier = "isUpdateCheckEnabled";
            
            // Select current item
            var setValue = CADataManager.BoolValueForKey(identifier, true);
            selectedItem = GetItemWithIdentifier(setValue);
            
            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            // The value is saved under the identifier set in Prepare, so Prepare has to run before
            // any selection.
            CADataManager.SetObject((bool)item.GetIdentifier(), identifier);
            base.DidSelectItem (item);
        }
    }
}
