/*
 * Shows three independent check items for the TV-safe layer's outline, crosshair and label
 * toggles. Each item starts from the layer's current flag. DidChangeBlock maps the item identifier
 * (0, 1 or 2) back to the matching layer property, whose setter redraws the guide.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Util;
using System.Collections.Generic;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    public sealed partial class CAPainterGuideTVSafeSelectionView : CASelectionViewControl
    {
        internal CAPainterGuideTVSafeLayer mLayer;

        public CAPainterGuideTVSafeSelectionView(CAPainterGuideTVSafeLayer layer)
        {
            this.InitializeComponent();

            Icon = CAIconProvider.CAIcon.Square;
            Title = CALocalize.LocalizedString("Settings");
            // Assigned before Prepare because Prepare reads the layer's flags to preselect the
            // items.
            mLayer = layer;
            Prepare();
        }
        public async void Prepare()
        {
            // Multiple selection lets any combination of the three be on at once, instead of one
            // item excluding the others.
            AllowMultipleSelection();
            CAIconProvider icon = new CAIconProvider();

            List<CASelectionItem> items = new List<CASelectionItem>();

            CASelectionItem outline = new CASelectionItem(0);
            outline.Selected = mLayer.IsOutlineEnabled;
            outline.Icon = CAIconProvider.CAIcon.Square;
            outline.Label = CALocalize.Localize("Outlines");
            items.Add(outline);

            CASelectionItem crosshair = new CASelectionItem(1);
            crosshair.Selected = mLayer.IsCrosshairEnabled;
            crosshair.Icon = CAIconProvider.CAIcon.Add;
            crosshair.Label = CALocalize.Localize("Crosshair");
            items.Add(crosshair);

            CASelectionItem label = new CASelectionItem(2);
            label.Selected = mLayer.IsLabelEnabled;
            label.Icon = CAIconProvider.CAIcon.Info;
            label.Label = CALocalize.Localize("Label");
            items.Add(label);

            SetItems(items);

            this.DidChangeBlock = (item) =>
            {
                // Identifiers must match those given to the items above; an unknown identifier
                // falls through the switch and changes nothing.
                switch ((int)item.Identifier)
                {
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
