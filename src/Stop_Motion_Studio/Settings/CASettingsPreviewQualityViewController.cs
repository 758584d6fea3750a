/*
 * Lets the user choose preview quality as an integer level: 0 is Default, 1 is High and 2 is Full.
 * The stored "previewQuality" value, 0 when unset, selects the matching item, and a pick saves its
 * level back. This page shows a help link instead of a footer.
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
    class CASettingsPreviewQualityViewController : CASettingsItemsViewPage
    {
        public override void Prepare() {
            {
                CASelectionItem item = new CASelectionItem(0);
                item.SetName("Default");
                items.Add(item);
            }
            {
                CASelectionItem item = new CASelectionItem(1);
                item.SetName("High");
                items.Add(item);
            }
            {
                CASelectionItem item = new CASelectionItem(2);
                item.SetName("Full");
                items.Add(item);
            }

            identifier = "previewQuality";

            helpLinkLabel = "Learn more about preview quality settings.";
            helpLink = "preview_quality";

            // Select current item
            var screenType = CADataManager.IntValueForKey(identifier, 0);
            selectedItem = GetItemWithIdentifier(screenType);
            
            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            // The item identifiers are boxed ints, so unboxing with (int) matches them. For
            // example, picking Full saves the integer 2.
            CADataManager.SetObject((int)item.GetIdentifier(), identifier);
            base.DidSelectItem (item);
        }
    }
}
