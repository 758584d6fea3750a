/*
 * Builds the settings panel for a social-media guide layer from three controls that pick its
 * platform, colour and opacity. Each control is seeded from the layer's current value and given a
 * callback that writes the user's choice straight back to the layer. Because of this, mLayer must
 * be assigned before the base view asks for the configurations.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json.Converters;
using StopMotionStudio.Configuration;
using StopMotionStudio.Painter;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Util;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    class CAPainterGuideSocialMediaSettingsView : CAPainterBaseSettingsView
    {
        /// <summary>
        /// Every control built below reads and writes this field, so a null value throws as soon as
        /// GetConfigurations runs.
        /// </summary>
        internal CAPainterGuideSocialMediaLayer mLayer;

        protected override string GetConfigurationID()
        {
            // Returned to the base settings view as this panel's configuration identifier.
            return "social-media-settings";
        }

        protected override List<ICAConfigurationControl> GetConfigurations()
        {

            var result = new List<ICAConfigurationControl>();

            var basicColorView = new CAPainterGuideSocialMediaSelectionView();
            basicColorView.SetPlatform(mLayer.Platform);
            basicColorView.SetAction((platform) =>
            {
                mLayer.Platform = platform;
            });
            result.Add(basicColorView);

            CAColorPaletteSelectionView colorControl = new CAColorPaletteSelectionView();
            colorControl.SetColor(mLayer.Color);
            colorControl.SetAction((color) =>
            {
                mLayer.Color = color;
            });
            result.Add(colorControl);

            CAPainterLayerOpacitySelectionView opacityControl = new CAPainterLayerOpacitySelectionView();
            opacityControl.SetOpacity(mLayer.Opacity);
            opacityControl.SetAction((opacity) =>
            {
                mLayer.Opacity = opacity;
            });
            result.Add(opacityControl);

            return result;
        }
    }
}
