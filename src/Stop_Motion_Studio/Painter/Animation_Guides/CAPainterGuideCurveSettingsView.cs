/*
 * Builds the settings panel for a guide curve layer as a list of controls, each seeded from
 * mLayer's current value and wired to write any change straight back to it. The point-count slider
 * goes through SetHandleCount, which resamples the curve. The other controls set properties that
 * redraw the layer. mLayer has to be assigned before GetConfigurations runs.
 */
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Painter;
using StopMotionStudio.Util;
using System.Collections.Generic;
using Windows.UI;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    internal class CAPainterGuideCurveSettingsView : CAPainterBaseSettingsView
    {
        internal CAPainterGuideCurveLayer mLayer;

        protected override string GetConfigurationID()
        {
            return "path-settings";
        }

        protected override List<ICAConfigurationControl> GetConfigurations()
        {
            List<ICAConfigurationControl> items = new List<ICAConfigurationControl>();

            // Control point count
            CASliderSelectionViewControl pointsControl = new CASliderSelectionViewControl();
            // The minimum of 2 matches the lowest count SetHandleCount accepts. mValue matches the
            // four handles a new layer starts with, and the layer's real count is selected
            // afterwards.
            pointsControl.mMinimumValue = 2;
            pointsControl.mMaximumValue = 10;
            pointsControl.mStepValue = 1;
            pointsControl.mValue = 4;
            pointsControl.Title = CALocalize.LocalizedString("Control points");
            pointsControl.mIsContinous = false;
            pointsControl.Icon = CAIconProvider.CAIcon.ControlPoints;
            pointsControl.Prepare();
            pointsControl.SetSelectedIdentifier(mLayer.GetHandleCount());
            pointsControl.DidSelectItemBlock = (item) =>
            {
                // Picking the count already in use does nothing, because SetHandleCount returns
                // early in that case.
                mLayer.SetHandleCount((int)item.Identifier);
            };
            items.Add(pointsControl);

            // Increments (tick count)
            CASliderSelectionViewControl incrementsControl = new CASliderSelectionViewControl();
            // The minimum of 3 stays above the two-tick cutoff in DrawTicks. With 3 ticks there is
            // one at each end and one at eased t = 0.5, for example at a quarter of the length
            // with EaseIn.
            incrementsControl.mMinimumValue = 3;
            incrementsControl.mMaximumValue = 30;
            incrementsControl.mStepValue = 1;
            incrementsControl.mValue = 10;
            incrementsControl.Title = CALocalize.LocalizedString("Increments");
            incrementsControl.mIsContinous = false;
            incrementsControl.Icon = CAIconProvider.CAIcon.Path;
            incrementsControl.Prepare();
            incrementsControl.SetSelectedIdentifier(mLayer.Increments);
            incrementsControl.DidSelectItemBlock = (item) =>
            {
                mLayer.Increments = (int)item.Identifier;
            };
            items.Add(incrementsControl);

            // Timing function selection
            CAPainterGuideCurveTimingSelectionView timingView = new CAPainterGuideCurveTimingSelectionView(mLayer);
            timingView.SetTiming(mLayer.TimingFunction);
            // Setting the layer's TimingFunction redraws its ticks at once.
            timingView.SetAction((timing) => { mLayer.TimingFunction = timing; });
            items.Add(timingView);

            // Color selection inside path settings
            CAColorPaletteSelectionView colorPaletteView = new CAColorPaletteSelectionView();
            colorPaletteView.SetColor(mLayer.LineColor);
            colorPaletteView.SetAction((color) =>
            {
                mLayer.LineColor = color;
            });
            items.Add(colorPaletteView);

            // Opacity
            CAPainterLayerOpacitySelectionView opacityView = new CAPainterLayerOpacitySelectionView();
            opacityView.SetOpacity(mLayer.Opacity);
            opacityView.SetAction((opacity) =>
            {
                mLayer.Opacity = opacity;
            });
            items.Add(opacityView);

            return items;
        }
    }
}
