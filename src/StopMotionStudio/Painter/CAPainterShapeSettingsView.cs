/*
 * Supplies the settings controls for a shape layer: vertical alignment, text color, rotation and
 * opacity, in that list order. Each control is seeded with the layer's current value and given an
 * action that writes the new value straight back to mShapeLayer, so changes apply as the user
 * makes them.
 */
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System.Collections.Generic;
using System.Numerics;
using Windows.UI;

namespace StopMotionStudio.Painter;

internal class CAPainterShapeSettingsView : CAPainterBaseSettingsView
{
    /// <summary>
    /// Must be assigned before GetConfigurations runs, since every control both reads from and
    /// writes to this layer.
    /// </summary>
    internal CAPainterShapeLayer mShapeLayer;

    protected override string GetConfigurationID()
    {
        // Differs from the solid-color panel's ID, which keeps the two panels apart.
        return "shape-settings";
    }

    protected override List<ICAConfigurationControl> GetConfigurations()
    {
        var result = new List<ICAConfigurationControl>();

        var alignmentView = new CAPainterVerticalAlignmentSelectionView();
        alignmentView.SetAlignment(mShapeLayer.getVerticalAlignment());
        alignmentView.SetAction(alignment =>
        {
            mShapeLayer.SetVerticalAlignment(alignment);
        });
        result.Add(alignmentView);

        var colorView = new CAColorPaletteSelectionView();
        colorView.SetColor(mShapeLayer.GetTextColor());
        colorView.SetAction(color =>
        {
            mShapeLayer.SetTextColor(color);
        });
        result.Add(colorView);

        var rotationView = new CAPainterLayerRotationSelectionView();
        rotationView.SetRotation(mShapeLayer.GetAngle());
        rotationView.SetAction(rotation =>
        {
            mShapeLayer.SetAngle(rotation);
        });
        result.Add(rotationView);

        var opacityView = new CAPainterLayerOpacitySelectionView();
        opacityView.SetOpacity(mShapeLayer.Opacity);
        opacityView.SetAction(opacity =>
        {
            mShapeLayer.Opacity = opacity;
        });
        result.Add(opacityView);


        return result;
    }
}
