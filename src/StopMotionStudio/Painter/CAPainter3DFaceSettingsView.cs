/*
 * Builds the settings panel for a 3D face layer: a tilt slider limited to -90..90, four pickers
 * for mouth, eyes, eyeglasses and facial features, an in-plane rotation slider and an opacity
 * slider. The sliders are seeded from the layer's current values. Every control's callback writes
 * the chosen value straight back to mFaceLayer, so that field must be set before the base class
 * calls GetConfigurations. Each picker's items come from numbered asset-name ranges, end with an
 * item labelled "None", and all get the same highlight colour.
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
    class CAPainter3DFaceSettingsView : CAPainterBaseSettingsView
    {
        /// <summary>
        /// Layer edited by every control built below; GetConfigurations reads from it immediately
        /// (GetXRotation, GetAngle, Opacity), so a null value throws as soon as the panel is built.
        /// </summary>
        internal CAPainter3DFaceLayer mFaceLayer;

        /// <summary>
        /// Returned to the base class, which stores it as the ConfigurationID of the configuration
        /// view control it creates.
        /// </summary>
        protected override string GetConfigurationID()
        {
            return "face3d-settings";
        }

        protected override List<ICAConfigurationControl> GetConfigurations()
        {
            List<ICAConfigurationControl> configurations = new List<ICAConfigurationControl>();


            // Tilt control bound to the X rotation with a -90..90 range, unlike the parameterless
            // rotation view further down.
            CAPainterLayerRotationSelectionView rotationView3d = new CAPainterLayerRotationSelectionView(-90, 90, CAIconProvider.CAIcon.Rotate3D, CALocalize.Localize("Rotate"));
            rotationView3d.SetRotation(mFaceLayer.GetXRotation());
            rotationView3d.SetAction((double rotation) =>
            {
                // The slider reports a double, which is narrowed to float for the X rotation
                // setter.
                mFaceLayer.SetXRotation((float)rotation);
            });
            configurations.Add(rotationView3d);

            // The pickers are not seeded with the layer's current selection; they only push picks
            // to the layer through their callbacks.
            CAPainter3DFaceBackgroundSelectionView faceView = new CAPainter3DFaceBackgroundSelectionView(getMouthImages(), CAIconProvider.CAIcon.Mouth, CALocalize.LocalizedString("Mouth"));
            faceView.SetAction((string name) =>
            {
                mFaceLayer.SetMouthImageName(name);
            });
            configurations.Add(faceView);


            CAPainter3DFaceBackgroundSelectionView eyeView = new CAPainter3DFaceBackgroundSelectionView(getEyeImages(), CAIconProvider.CAIcon.Eyes, CALocalize.LocalizedString("Eyes"));
            eyeView.SetAction((string name) =>
            {
                mFaceLayer.SetEyeImageName(name);
            });
            configurations.Add(eyeView);

            CAPainter3DFaceBackgroundSelectionView eyeglassesView = new CAPainter3DFaceBackgroundSelectionView(getEyeglassesImages(), CAIconProvider.CAIcon.EyeGlasses, CALocalize.LocalizedString("Eyeglasses"));
            eyeglassesView.SetAction((string name) =>
            {
                mFaceLayer.SetEyeGlassImageName(name);
            });
            configurations.Add(eyeglassesView);

            CAPainter3DFaceBackgroundSelectionView facialFeaturesView = new CAPainter3DFaceBackgroundSelectionView(getFaceFeaturesImages(), CAIconProvider.CAIcon.Beard, CALocalize.LocalizedString("Beard"));
            facialFeaturesView.SetAction((string name) =>
            {
                mFaceLayer.SetFacialFeaturesImageName(name);
            });
            configurations.Add(facialFeaturesView);

            // Default-constructed rotation view, bound to the layer's in-plane angle rather than
            // the X tilt above.
            CAPainterLayerRotationSelectionView rotationView = new CAPainterLayerRotationSelectionView();
            rotationView.SetRotation(mFaceLayer.GetAngle());
            rotationView.SetAction((double rotation) =>
            {
                mFaceLayer.SetAngle(rotation);
            });
            configurations.Add(rotationView);

            CAPainterLayerOpacitySelectionView opacityView = new CAPainterLayerOpacitySelectionView();
            opacityView.SetOpacity(mFaceLayer.Opacity);
            opacityView.SetAction((double opacity) =>
            {
                mFaceLayer.Opacity = opacity;
            });
            configurations.Add(opacityView);

            return configurations;
        }

        /// <summary>
        /// Items appear in the order of the loops below, not in numeric order: 1, 400–407, 2–13,
        /// 50–94, 100–112, 200–226, 300–306, then 113 as "None", giving 114 items. The format
        /// {0:00} pads only to two digits, so 1 becomes "mouth_01" while 400 stays "mouth_400". The
        /// same string is passed as both of the first two constructor arguments.
        /// </summary>
        List<CASelectionItem> getMouthImages()
        {
            List<CASelectionItem> items = new List<CASelectionItem>();
            for (int i = 1; i < 2; i++)
            {
                string name = string.Format("mouth_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Mouth";
                items.Add(item);
            }
            for (int i = 400; i < 408; i++)
            {
                string name = string.Format("mouth_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Mouth";
                items.Add(item);
            }
            for (int i = 2; i < 14; i++)
            {
                string name = string.Format("mouth_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Mouth";
                items.Add(item);
            }
            for (int i = 50; i < 95; i++)
            {
                string name = string.Format("mouth_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Mouth";
                items.Add(item);
            }
            for (int i = 100; i < 113; i++)
            {
                string name = string.Format("mouth_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Mouth";
                items.Add(item);
            }
            for (int i = 200; i < 227; i++)
            {
                string name = string.Format("mouth_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Mouth";
                items.Add(item);
            }
            for (int i = 300; i < 307; i++)
            {
                string name = string.Format("mouth_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Mouth";
                items.Add(item);
            }
            // Single-pass loop that appends mouth_113 last with the label "None", so the empty
            // choice sits at the end of the list.
            for (int i = 113; i < 114; i++)
            {
                string name = string.Format("mouth_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "None";
                items.Add(item);
            }

            // The colour is applied after all ranges are built, so every item, including "None",
            // gets the same value.
            foreach (CASelectionItem item in items)
            {
                item.Color = "#f8d028";
            }
            return items;
        }

        /// <summary>
        /// Ranges 1–28, 40–77, 200–217 and 300–306, then eyes_29 labelled "None", for 90 items in
        /// total.
        /// </summary>
        List<CASelectionItem> getEyeImages()
        {
            List<CASelectionItem> items = new List<CASelectionItem>();
            for (int i = 1; i < 29; i++)
            {
                string name = string.Format("eyes_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Eyes";
                items.Add(item);
            }
            for (int i = 40; i < 78; i++)
            {
                string name = string.Format("eyes_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Eyes";
                items.Add(item);
            }
            for (int i = 200; i < 218; i++)
            {
                // 203 and 207 are skipped, so the 200 range adds 16 items instead of 18.
                if (i == 203 || i == 207) { continue; }
                string name = string.Format("eyes_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Eyes";
                items.Add(item);
            }
            for (int i = 300; i < 307; i++)
            {
                string name = string.Format("eyes_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Eyes";
                items.Add(item);
            }
            for (int i = 29; i < 30; i++)
            {
                string name = string.Format("eyes_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "None";
                items.Add(item);
            }

            foreach (CASelectionItem item in items)
            {
                item.Color = "#f8d028";
            }
            return items;
        }

        /// <summary>
        /// Items 1–17 are labelled "Eyeglasses" and 20–27 "Feature", followed by a "None" entry,
        /// for 26 items.
        /// </summary>
        List<CASelectionItem> getEyeglassesImages()
        {
            List<CASelectionItem> items = new List<CASelectionItem>();
            for (int i = 1; i < 18; i++)
            {
                string name = string.Format("eyeglasses_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Eyeglasses";
                items.Add(item);
            }
            for (int i = 20; i < 28; i++)
            {
                string name = string.Format("eyeglasses_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Feature";
                items.Add(item);
            }
            for (int i = 29; i < 30; i++)
            {
                // This entry reuses the name "eyes_29", the same string as the eye picker's "None"
                // entry.
                string name = string.Format("eyes_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "None";
                items.Add(item);
            }

            foreach (CASelectionItem item in items)
            {
                item.Color = "#f8d028";
            }
            return items;
        }


        /// <summary>
        /// Items 1–23 are labelled "Beard" and 24–32 "Feature", followed by the "eyes_29" "None"
        /// entry, for 33 items.
        /// </summary>
        List<CASelectionItem> getFaceFeaturesImages()
        {
            List<CASelectionItem> items = new List<CASelectionItem>();
            for (int i = 1; i < 24; i++)
            {
                string name = string.Format("facialfeature_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Beard";
                items.Add(item);
            }
            for (int i = 24; i < 33; i++)
            {
                string name = string.Format("facialfeature_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "Feature";
                items.Add(item);
            }
            for (int i = 29; i < 30; i++)
            {
                string name = string.Format("eyes_{0:00}", i);
                CASelectionItem item = new CASelectionItem(name, name, null);
                item.Label = "None";
                items.Add(item);
            }

            foreach (CASelectionItem item in items)
            {
                item.Color = "#f8d028";
            }
            return items;
        }
    }
}
