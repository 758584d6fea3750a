/*
 * Builds the brush settings panel from an identifier and a list of controls, which here holds a
 * single opacity selector bound to the draw layer. Callers supply the preview, the layer and the
 * brush through the setters. SetDrawLayer has to run before GetConfigurations, because that method
 * reads the layer's opacity.
 */
using StopMotionStudio.Configuration;
using System.Collections.Generic;


namespace StopMotionStudio.Painter
{
    internal class CAPainterBrushSettingsView : CAPainterBaseSettingsView
    {
        private CAPainterBrushPreview mBrushPreview;
        private CAPainterDrawLayer mDrawLayer;
        private CATool mBrush;
        protected override string GetConfigurationID()
        {
            return "brush-settings";
        }

        protected override List<ICAConfigurationControl> GetConfigurations()
        {
            List<ICAConfigurationControl> configurationControls = new List<ICAConfigurationControl>();

            // The selector starts at the layer's current opacity. Its action writes each new
            // choice straight to the layer, so changes apply immediately.
            var opacityView = new CAPainterLayerOpacitySelectionView();
            opacityView.SetOpacity(mDrawLayer.Opacity);
            opacityView.SetAction((opacity) =>
            {
                mDrawLayer.Opacity = opacity;
            });
            configurationControls.Add(opacityView);
            return configurationControls;
        }

        internal void SetBrushPreview(CAPainterBrushPreview brushPreview)
        {
            mBrushPreview = brushPreview;
        }


        internal void SetDrawLayer(CAPainterDrawLayer layer)
        {
            mDrawLayer = layer;
        }

        internal void SetBrush(CATool brush)
        {
            mBrush = brush;
        }
    }
}
