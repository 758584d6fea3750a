/*
 * A background selection view built from items supplied by the caller; its constructor passes the
 * items, icon and label to the base and then sets Icon and Title from them.
 */
using System.Collections.Generic;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;

namespace StopMotionStudio.Painter;

internal class CAPainter3DFaceBackgroundSelectionView : CAPainterBackgroundSelectionView, ICAConfigurationCancelable
{
    public CAPainter3DFaceBackgroundSelectionView(List<CASelectionItem> items, CAIconProvider.CAIcon icon,
        string label) : base(items, icon, label)
    {
        Icon = icon;
        Title = label;
    }
    

}
