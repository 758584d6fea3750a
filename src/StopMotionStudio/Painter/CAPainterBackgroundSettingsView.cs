/*
 * Builds the settings panel for the background layer: a colour palette, background and foreground
 * asset pickers, a rotation slider and an opacity slider. Each control's callback writes straight
 * to mBackgroundLayer, which must be set before the panel is built. Because the layer holds one
 * image, choosing a colour, a background or a foreground each replaces the previous choice.
 */
using StopMotionStudio.Configuration;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Storage;

namespace StopMotionStudio.Painter
{
    class CAPainterBackgroundSettingsView : CAPainterBaseSettingsView
    {
        internal CAPainterBackgroundLayer mBackgroundLayer;

        protected override string GetConfigurationID()
        {
            return "background-settings";
        }

        protected override List<ICAConfigurationControl> GetConfigurations()
        {
            List<ICAConfigurationControl> configurations = new List<ICAConfigurationControl>();
            // The palette is not seeded with the current colour; a pick turns the layer into a 1×1
            // solid-colour image.
            CAColorPaletteSelectionView colorView = new CAColorPaletteSelectionView();
            colorView.SetAction((Windows.UI.Color color) =>
            {
                mBackgroundLayer.SetImageBackgroundColor(color);
            });
            configurations.Add(colorView);
            CAPainterBackgroundSelectionView backView = new CAPainterBackgroundSelectionView(GetBackgroundImages(), CAIconProvider.CAIcon.Background, CALocalize.LocalizedString("Background"));
            backView.SetAction((string name) =>
            {
                mBackgroundLayer.SetImageBackgroundName(name);
            });
            configurations.Add(backView);

            // This uses the same setter as the background picker, so a foreground pick replaces
            // the background image instead of being stacked on it.
            CAPainterBackgroundSelectionView foregroundView = new CAPainterBackgroundSelectionView(GetForegroundImages(), CAIconProvider.CAIcon.Foreground, CALocalize.LocalizedString("Foreground"));
            foregroundView.SetAction((string name) =>
            {
                mBackgroundLayer.SetImageBackgroundName(name);
            });
            configurations.Add(foregroundView);

            // Seeded from the layer's current angle so the slider opens at the existing rotation.
            CAPainterLayerRotationSelectionView rotationView = new CAPainterLayerRotationSelectionView();
            rotationView.SetRotation(mBackgroundLayer.GetAngle());
            rotationView.SetAction((double rotation) =>
            {
                mBackgroundLayer.SetAngle(rotation);
            });
            configurations.Add(rotationView);


            CAPainterLayerOpacitySelectionView opacityView = new CAPainterLayerOpacitySelectionView();
            opacityView.SetOpacity(mBackgroundLayer.Opacity);
            opacityView.SetAction((double opacity) =>
            {
                mBackgroundLayer.Opacity = opacity;
            });
            configurations.Add(opacityView);

            return configurations;
        }

        /// <summary>
        /// Ranges 1–7, 44–93, 100–120 and 140–150, giving 89 items. For example, i = 7 produces
        /// "background_07.jpg" as the first argument and "background_07" as the second; unlike the
        /// face pickers, no label or colour is set.
        /// </summary>
        List<CASelectionItem> GetBackgroundImages()
        {
            List<CASelectionItem> items = new List<CASelectionItem>();

            for (int i = 1; i < 8; i++)
            {
                string name = string.Format("background_{0:00}", i);
                CASelectionItem item = new CASelectionItem(string.Format("background_{0:00}.jpg", i), name, null);
                items.Add(item);
            }
            for (int i = 44; i < 94; i++)
            {
                string name = string.Format("background_{0:00}", i);
                CASelectionItem item = new CASelectionItem(string.Format("background_{0:00}.jpg", i), name, null);
                items.Add(item);
            }
            for (int i = 100; i < 121; i++)
            {
                string name = string.Format("background_{0:00}", i);
                CASelectionItem item = new CASelectionItem(string.Format("background_{0:00}.jpg", i), name, null);
                items.Add(item);
            }
            for (int i = 140; i < 151; i++)
            {
                string name = string.Format("background_{0:00}", i);
                CASelectionItem item = new CASelectionItem(string.Format("background_{0:00}.jpg", i), name, null);
                items.Add(item);
            }


            return items;
        }


        /// <summary>
        /// Covers 21–39 only, so 19 items such as "foreground_21_bg.png" with the name
        /// "foreground_21".
        /// </summary>
        List<CASelectionItem> GetForegroundImages()
        {
            List<CASelectionItem> items = new List<CASelectionItem>();

            for (int i = 21; i < 40; i++)
            {
                string name = string.Format("foreground_{0:00}", i);
                CASelectionItem item = new CASelectionItem(string.Format("foreground_{0:00}_bg.png", i), name, null);
                items.Add(item);
            }

            return items;
        }
    }
}
