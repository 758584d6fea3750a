/*
 * Brush opacity selector that reuses the layer opacity selection view as it is, with nothing
 * added.
 */
using Stop_Motion_Studio.Configuration;
using StopMotionStudio.Configuration;

namespace StopMotionStudio.Painter
{
    internal class CAPainterBrushOpacitySelectionView : CAPainterLayerOpacitySelectionView, ICAConfigurationCancelable
    {
    }
}
