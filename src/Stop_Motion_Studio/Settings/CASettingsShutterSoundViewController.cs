/*
 * Toggles the shutter sound, kept as the bool "isShutterSoundEnabled", which is true when unset.
 * The Enabled and Disabled items carry true and false as their identifiers. This page shows a help
 * link instead of a footer, and a pick is saved as a bool before the base class handles it.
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
    class CASettingsShutterSoundViewController : CASettingsItemsViewPage
    {
        public async override void Prepare() {
            helpLinkLabel = "Learn more about shutter sound options.";
            helpLink = "shutter_sound";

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

            identifier = "isShutterSoundEnabled";
            
            // Select current item
            var value = CADataManager.BoolValueForKey(identifier, true);
            selectedItem = GetItemWithIdentifier(value);
            
            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            // Unboxing to bool holds because both items were built with boolean identifiers.
            CADataManager.SetObject((bool)item.GetIdentifier(), identifier);
            base.DidSelectItem (item);
        }
    }
}
