/*
 * An image layer for imported media that reuses the frame layer's image handling but reports the
 * MediaImage layer type, the name "Image" and the image icon.
 */
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Painter;
using Stop_Motion_Studio.Util;
using System.Reflection.Metadata;

namespace Stop_Motion_Studio.Painter
{
    class CAPainterMediaImageLayer : CAPainterFrameLayer
    {
        public CAPainterMediaImageLayer(CASize size)
            : base(size)
        {
            // nothing to do
        }
        public override CAPainterLayer.CAPainterLayerType GetPainterLayerType()
        {
            return CAPainterLayerType.MediaImage;
        }
        public override string GetDefaultLayerName()
        {
            return "Image";
        }

        public override CAIconProvider.CAIcon GetLayerIcon()
        {
            return CAIconProvider.CAIcon.Image;
        }

        /// <summary>
        /// Overrides the frame layer's refusal, so unlike the frame, media image layers can be
        /// copied and deleted.
        /// </summary>
        public override bool CanCopy()
        {
            return true;
        }
        public override bool CanDelete()
        {
            return true;
        }
    }
}
