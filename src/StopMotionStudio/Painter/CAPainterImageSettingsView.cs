/*
 * Provides the image layer's settings panel, which holds four controls in this order: rotation,
 * vertical alignment, movie effect and opacity. Each control is seeded from the layer's current
 * value. Its callback writes changes back to the layer straight away, so no commit step applies
 * them. mImageLayer must be assigned before the configurations are requested, because every step
 * reads it without a null check.
 */
using System.Collections.Generic;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using calvirix.stopmotionstudio.log;

namespace StopMotionStudio.Painter
{
    internal class CAPainterImageSettingsView : CAPainterBaseSettingsView
    {
        /// <summary>
        /// The layer is set from outside after construction.
        /// </summary>
        internal CAPainterImageLayer mImageLayer;

        protected override string GetConfigurationID()
        {
            return "image-settings";
        }

        protected override List<ICAConfigurationControl> GetConfigurations()
        {
            List<ICAConfigurationControl> conigurationControls = new List<ICAConfigurationControl>();

            CAPainterLayerRotationSelectionView rotationSettingsView = new CAPainterLayerRotationSelectionView();
            // The rotation control starts at the layer's current angle and sets the angle on each
            // change.
            rotationSettingsView.SetRotation(this.mImageLayer.GetAngle());
            rotationSettingsView.SetAction((double rotation) =>
            {
                this.mImageLayer.SetAngle(rotation);
            });
            conigurationControls.Add(rotationSettingsView);


            CAPainterVerticalAlignmentSelectionView verticalAlignmentSettingsView = new CAPainterVerticalAlignmentSelectionView();
            verticalAlignmentSettingsView.SetAlignment(this.mImageLayer.getVerticalAlignment());
            verticalAlignmentSettingsView.SetAction((CAPainterLayer.CAAlignment alignment) =>
            {
                this.mImageLayer.SetVerticalAlignment(alignment);
            });
            conigurationControls.Add(verticalAlignmentSettingsView);

            // Choosing an effect calls SetFilter, which rebakes the layer's bitmap at once.
            CAMovieEffectSelectionViewController movieEffectSelectionView = new CAMovieEffectSelectionViewController();
            movieEffectSelectionView.SetAction((string filter) =>
            {
                this.mImageLayer.SetFilter(filter);
            });
            // The effect control gets the layer's unfiltered source image and then its current
            // filter name, in that order.
            movieEffectSelectionView.PrepareControl(this.mImageLayer.GetImage());
            movieEffectSelectionView.SetFilter(this.mImageLayer.GetFilter());
            conigurationControls.Add(movieEffectSelectionView);

            CAPainterLayerOpacitySelectionView opacitySelectionView = new CAPainterLayerOpacitySelectionView();
            opacitySelectionView.SetOpacity(this.mImageLayer.Opacity);
            opacitySelectionView.SetAction((double opacity) =>
            {
                // Opacity is set directly on the layer element.
                this.mImageLayer.Opacity = opacity;
            });
            conigurationControls.Add(opacitySelectionView);

            return conigurationControls;
        }
    }
}
