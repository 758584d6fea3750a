/*
 * Supplies the settings controls for a solid-color layer: color, vertical alignment, rotation and
 * opacity, in that list order. Each control starts from the layer's current value and writes
 * changes straight back to mLayer, which must be set before GetConfigurations is called.
 */
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using System.Collections.Generic;
using Windows.UI;

namespace StopMotionStudio.Painter;

internal class CAPainterSolidColorSettingsView : CAPainterBaseSettingsView
{
    internal CAPainterSolidColorLayer mLayer;

    protected override string GetConfigurationID()
    {
        return "solid-color-settings";
    }

    protected override List<ICAConfigurationControl> GetConfigurations()
    {
        var result = new List<ICAConfigurationControl>();

        var colorView = new CAColorPaletteSelectionView();
        colorView.SetColor(mLayer.GetColor());
        colorView.SetAction(color =>
        {
            // Replaces the brush on the layer's inner grid, so the new color shows at once and is
            // what Encode and Rasterize read next.
            mLayer.SetColor(color);
        });
        result.Add(colorView);

        var alignmentView = new CAPainterVerticalAlignmentSelectionView();
        alignmentView.SetAlignment(mLayer.getVerticalAlignment());
        alignmentView.SetAction(alignment =>
        {
            mLayer.SetVerticalAlignment(alignment);
        });
        result.Add(alignmentView);

        var rotationView = new CAPainterLayerRotationSelectionView();
        rotationView.SetRotation(mLayer.GetAngle());
        rotationView.SetAction(rotation =>
        {
            mLayer.SetAngle(rotation);
        });
        result.Add(rotationView);

        var opacityView = new CAPainterLayerOpacitySelectionView();
        opacityView.SetOpacity(mLayer.Opacity);
        opacityView.SetAction(opacity =>
        {
            mLayer.Opacity = opacity;
        });
        result.Add(opacityView);

        return result;
    }
}
