/*
 * Builds the settings panel for a mask brush, made of a brush size slider and an opacity slider.
 * Each slider writes into the shared CATool and then refreshes the brush preview. SetBrush has to
 * run before GetConfigurations reads the brush width, and SetBrushPreview has to run before either
 * slider changes.
 */
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace StopMotionStudio.Painter
{
    class CAPainterMaskSettingsView : CAPainterBaseSettingsView
    {
        CAPainterBrushPreview mBrushPreview;
        CAPainterEraseLayer mDrawLayer;
        CATool mBrush;

        protected override string GetConfigurationID()
        {
            return "mask-settings";
        }
        protected override List<ICAConfigurationControl> GetConfigurations()
        {
            List<ICAConfigurationControl> list = new List<ICAConfigurationControl>();
            
            var brushSizeSelection = new CAPainterBrushSizeSelectionView();
            brushSizeSelection.SetSize(mBrush.width);
            brushSizeSelection.SetAction(size =>
            {
                // Size is truncated to a whole pixel width, so 7.8 becomes 7.
                mBrush.width = (int)size;
                mBrushPreview.SetBrush(mBrush);
            });
            list.Add(brushSizeSelection);

            var opacitySelection = new CAPainterBrushOpacitySelectionView();
            opacitySelection.mDefaultLabel = string.Format("{0} - {1}", CALocalize.LocalizedString("Brush"), CALocalize.LocalizedString("Opacity"));
            opacitySelection.SetOpacity(mBrush.alpha);
            opacitySelection.SetAction(opacity =>
            {
                // Opacity is floored at 0.01, so a slider value of 0 still leaves a faint brush.
                mBrush.alpha = (float)Math.Max(0.01, opacity);
                mBrushPreview.SetBrush(mBrush);
            });
            list.Add(opacitySelection);

            return list;
        }

        internal void SetBrushPreview(CAPainterBrushPreview mBrushPreview)
        {
            this.mBrushPreview = mBrushPreview;
        }

        internal void SetDrawLayer(CAPainterEraseLayer mDrawLayer)
        {
            this.mDrawLayer = mDrawLayer;
        }

        internal void SetBrush(CATool brush)
        {
            this.mBrush = brush;
        }
    }
}
