/*
 * Assembles the settings panel for one aspect guide layer: the toggle group, a color palette and
 * an opacity control. Each control starts from the layer's current value and writes changes
 * straight back to the layer.
 */
using System.Collections.Generic;

using calvirix.stopmotionstudio.util;

using StopMotionStudio.Painter;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using StopMotionStudio.UI;
using Windows.UI;

namespace Stop_Motion_Studio.Painter.Animation_Guides {
    class CAPainterGuideAspectSettingsView : CAPainterBaseSettingsView {

        /// <summary>
        /// Must be assigned before GetConfigurations runs, because each control reads from it and
        /// writes to it.
        /// </summary>
        internal CAPainterGuideAspectLayer mLayer;

        /**
         * configuration identifier
         */
        protected override string GetConfigurationID() {
            return "aspect-settings";
        }

        /**
         * configuration items
         */
        protected override List<ICAConfigurationControl> GetConfigurations() {

            // configurations list
            List<ICAConfigurationControl> configurations = new List<ICAConfigurationControl>();

            // selection
            CAPainterGuideAspectSelectionView selection = new CAPainterGuideAspectSelectionView(mLayer);
            // The selection view gets the same layer, so its toggles write to it directly.
            configurations.Add(selection);

            // color
            CAColorPaletteSelectionView color = new CAColorPaletteSelectionView();
            color.SetColor(mLayer.Color);
            color.SetAction((color) => {
                // The Color setter redraws the guide in the new color.
                mLayer.Color = color;
            });
            configurations.Add(color);

            // opacity
            CAPainterLayerOpacitySelectionView opacity = new CAPainterLayerOpacitySelectionView();
            opacity.SetOpacity(mLayer.Opacity);
            opacity.SetAction((opacity) => {
                // Opacity is set on the layer element itself, so it applies to the whole guide
                // drawing.
                mLayer.Opacity = opacity;
            });
            configurations.Add(opacity);

            return configurations; 
        }
    }
}
