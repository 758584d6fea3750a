/*
 * A painter image layer for the frame itself: it is named "Frame", shows the selected-frame icon,
 * and refuses both copying and deleting, so the frame layer always stays in place.
 */
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Painter;
using Stop_Motion_Studio.Util;

namespace Stop_Motion_Studio.Painter
{
    class CAPainterFrameLayer : CAPainterImageLayer
    {
        public CAPainterFrameLayer(CASize size)
            : base(size)
        {
            // nothing to do
        }

        public override string GetDefaultLayerName()
        {
            return "Frame";
        }

        public override CAIconProvider.CAIcon GetLayerIcon()
        {
            return CAIconProvider.CAIcon.FrameSelected;
        }

        public override bool CanCopy()
        {
            return false;
        }
        public override bool CanDelete()
        {
            return false;
        }
    }
}
