/*
 * Builds the settings panel for the aspect mask guide: one color palette. The chosen color is kept
 * as a hex string under the "previewBackgroundColor" key in CADataManager, not on a layer.
 */
using System.Collections.Generic;

using calvirix.stopmotionstudio.util;

using StopMotionStudio.Painter;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using StopMotionStudio.UI;

using Windows.UI;

namespace Stop_Motion_Studio.Painter.Animation_Guides {
    class CAPainterGuideAspectMaskSettingsView : CAPainterBaseSettingsView {

        /**
         * configuration identifier
         */
        protected override string GetConfigurationID() {
            return "aspect-mask-settings";
        }

        /**
         * configuration items
         */
        protected override List<ICAConfigurationControl> GetConfigurations() {

            // configurations list
            List<ICAConfigurationControl> configurations = new List<ICAConfigurationControl>();

            // colors
            string key = "previewBackgroundColor";
            // preview background color
            string hexColor = CADataManager.StringValueForKey(key, "#000000");
            // The palette opens with the stored color, or black when nothing is stored yet.
            CAColorPaletteSelectionView bgcolor = new CAColorPaletteSelectionView();
            bgcolor.SetColor(Util.CAColor.FromString(hexColor));
            // Each pick is written back right away as a hex string under the same key.
            bgcolor.SetAction((color) => {
                CADataManager.SetObject(Util.CAColor.ToHexString(color), key);
            });
            configurations.Add(bgcolor);

            return configurations; 
        }
    }
}
