/*
 * Builds the TV-safe settings panel from a percent slider for the safe-area size, the toggle list,
 * a colour palette and an opacity control. Each is bound to mLayer through callbacks that write
 * back to the layer, so mLayer must be set before GetConfigurations runs.
 */
using Microsoft.UI.Xaml.Media;
using StopMotionStudio.Configuration;
using StopMotionStudio.Painter;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Util;
using System.Collections.Generic;
using Windows.UI;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    class CAPainterGuideTVSafeSettingsView : CAPainterBaseSettingsView
    {
        internal CAPainterGuideTVSafeLayer mLayer;

        protected override string GetConfigurationID()
        {
            return "tv-safe-settings";
        }

        protected override List<ICAConfigurationControl> GetConfigurations()
        {

            var result = new List<ICAConfigurationControl>();

            CASliderSelectionViewControl safeAreaContol = new CASliderSelectionViewControl();
            safeAreaContol.mMinimumValue = 0;
            safeAreaContol.mMaximumValue = 100;
            safeAreaContol.mStepValue = 5;
            // Zero is only a starting value; the layer's actual size is applied after Prepare.
            safeAreaContol.mValue = 0;
            safeAreaContol.Title = CALocalize.LocalizedString("TV-Safe");
            safeAreaContol.mIsContinous = true;
            safeAreaContol.Icon = CAIconProvider.CAIcon.TVSafe;
            safeAreaContol.Prepare();
            // The layer stores a fraction and the slider shows percent: 0.9 becomes 90 here, and a
            // slider value of 85 is written back as 0.85 in the callback.
            safeAreaContol.SetSelectedValue(mLayer.SafeAreaSize * 100, false);
            safeAreaContol.DidChangeBlock = (value) => {
                mLayer.SafeAreaSize = value * 0.01;
            };
            result.Add(safeAreaContol);

            // The toggle list is handed the layer directly and wires its own callbacks.
            var check = new CAPainterGuideTVSafeSelectionView(mLayer);

            result.Add(check);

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
