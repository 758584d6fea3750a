using System;

using Microsoft.UI.Xaml;

using calvirix.stopmotionstudio.util;

using StopMotionStudio.Painter;
using StopMotionStudio.Configuration;

namespace Stop_Motion_Studio.Painter.Animation_Guides {
    /**
     * CAPainterGuideAspectMaskLayer
     * Layer to display an aspect ratio mask over the preview.
     */

    class CAPainterGuideAspectMaskLayer : CAPainterLayer {

        public CAPainterGuideAspectMaskLayer(CASize size) : base(size) {
            // Raised once at construction so observers pick up the new layer.
            OnPropertyChanged();
        }

        /**
         * Type of this layer
         */
        public override CAPainterLayerType GetPainterLayerType() {
            return CAPainterLayerType.GuideAspectMask;
        }

        /**
         * Returns the element which should be transform by the scale/translation/rotate elements
         */
        public override FrameworkElement GetElementToTransform() {
            return this; 
        }

        /**
         * Default name for this layer
         */
        public override string GetDefaultLayerName() {
            return "Aspect Mask";
        }

        /**
         * Layer icon
         */
        public override Util.CAIconProvider.CAIcon GetLayerIcon() {
            return Util.CAIconProvider.CAIcon.AspectMask;
        }

        /**
         * return true if tapping this layer should open settings.
         */
        public override bool HandleTapped() {
            return true;
        }

        /**
         * Whether or not this layer can be copied
         */
        public override bool CanCopy() {
            return false;
        }

        /**
         * Whether or not this layer can be deleted
         */
        public override bool CanDelete() {
            return false;
        }
    }
}
