/*
 * Offers three independent toggles (outline, crosshair, label) for one aspect guide layer. Each
 * toggle starts from the layer's current flag and writes the new state straight back, which
 * redraws the guide.
 */
using System.Collections.Generic;

using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Util;

namespace Stop_Motion_Studio.Painter.Animation_Guides {
    public sealed class CAPainterGuideAspectSelectionView : CASelectionViewControl {

        /// <summary>
        /// Set in the constructor before Prepare runs, since Prepare reads its flags.
        /// </summary>
        internal CAPainterGuideAspectLayer mLayer;

        public CAPainterGuideAspectSelectionView(CAPainterGuideAspectLayer layer) : base() {
            InitializeComponent();

            // Icon and title head this group in the settings panel.
            Icon = CAIconProvider.CAIcon.Square;
            Title = StopMotionStudio.Util.CALocalize.LocalizedString("Settings");

            mLayer = layer;
            Prepare();
        }
        public async void Prepare() {
            // Multiple selection lets each toggle turn on or off without affecting the others.
            AllowMultipleSelection();

            // get the icon provider
            CAIconProvider provider = new CAIconProvider();

            // items
            List<CASelectionItem> items = new List<CASelectionItem>();

            // items
            CASelectionItem outline = new CASelectionItem(0) {
                Selected = mLayer.IsOutlineEnabled,
                Icon = CAIconProvider.CAIcon.Square,
                Label = CALocalize.Localize("Outlines")
            };
            items.Add(outline);

            // crosshair
            CASelectionItem crosshair = new CASelectionItem(1) {
                Selected = mLayer.IsCrosshairEnabled,
                Icon = CAIconProvider.CAIcon.Add,
                Label = CALocalize.Localize("Crosshair")
            };
            items.Add(crosshair);

            // label
            CASelectionItem label = new CASelectionItem(2) {
                Selected = mLayer.IsLabelEnabled,
                Icon = CAIconProvider.CAIcon.Info, // Using Info icon for label
                Label = CALocalize.Localize("Label")
            };
            items.Add(label);

            SetItems(items);

            // Identifiers 0, 1 and 2 match the items above; any other value is ignored. Each
            // assignment goes through a layer setter that redraws the guide.
            DidChangeBlock = (item) => {
 
                switch ((int)item.Identifier) {
                    case 0:
                        mLayer.IsOutlineEnabled = item.Selected;
                        break;
                    case 1:
                        mLayer.IsCrosshairEnabled = item.Selected;
                        break;
                    case 2:
                        mLayer.IsLabelEnabled = item.Selected;
                        break;
                }
            };
        }
    }
}
