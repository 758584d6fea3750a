/*
 * Offers Enabled and Disabled choices for the "isCreateNewProjectDialogEnabled" flag, using the
 * booleans true and false as the item identifiers. The stored flag, true when unset, picks the
 * selected item. A new pick is written back as a bool before the base class handles the selection.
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
    class CASettingsNewProjectViewController : CASettingsItemsViewPage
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

            identifier = "isCreateNewProjectDialogEnabled";
            footerText = "Show options when creating a new movie.";
                    
            // Select current item
            var setValue = CADataManager.BoolValueForKey(identifier, true);
            selectedItem = GetItemWithIdentifier(setValue);
            
            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            // The cast to bool holds because both items on this page were created with boolean
            // identifiers.
            CADataManager.SetObject((bool)item.GetIdentifier(), identifier);
            base.DidSelectItem (item);
        }
    }
}
