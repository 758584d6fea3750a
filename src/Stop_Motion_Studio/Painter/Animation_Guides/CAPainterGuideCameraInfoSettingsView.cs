using StopMotionStudio.Configuration;
using StopMotionStudio.Painter;
using System.Collections.Generic;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    /// <summary>
    /// Builds the settings controls for a camera info layer; mLayer must be assigned before
    /// GetConfigurations runs.
    /// </summary>
    class CAPainterGuideCameraInfoSettingsView : CAPainterBaseSettingsView
    {
        internal CAPainterGuideCameraInfoLayer mLayer;

        protected override string GetConfigurationID()
        {
            return "camera-info-settings";
        }

        /// <summary>
        /// Each control is seeded from the layer's current colour or opacity. Its callback writes
        /// straight back to the layer, so changes apply immediately without a separate commit step.
        /// </summary>
        protected override List<ICAConfigurationControl> GetConfigurations()
        {
            var configurations = new List<ICAConfigurationControl>();
            {
                CAColorPaletteSelectionView view = new CAColorPaletteSelectionView();
                view.SetColor(mLayer.Color);
                view.SetAction((color) =>
                {
                    mLayer.Color = color;
                });
                configurations.Add(view);
            }
            {
                CAPainterLayerOpacitySelectionView opacityView = new CAPainterLayerOpacitySelectionView();
                opacityView.SetOpacity(mLayer.Opacity);
                opacityView.SetAction((opacity) =>
                {
                    mLayer.Opacity = opacity;
                });
                configurations.Add(opacityView);
            }
            return configurations;
        }
    }
}
