/*
 * Fills a selection control with one item per export format, each labelled with the format's
 * localized title and image. Each item's text block is then restyled with an app resource style.
 */
using System.Collections.Generic;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Stop_Motion_Studio.Share
{
    public class CAShareFormatTypeSelectionView : CASelectionViewControl
    {
        public CAShareFormatTypeSelectionView() : base()
        {
            this.InitializeComponent();
        }

        internal void Prepare(List<CAExportFormat> exportFormats)
        {
            List<CASelectionItem> items = new List<CASelectionItem>();
            foreach (CAExportFormat exportFormat in exportFormats)
            {
                // The export format itself is the item identifier, so a selection hands back the
                // CAExportFormat directly.
                CASelectionItem selectionItem = new CASelectionItem(exportFormat)
                {
                    Label = CALocalize.LocalizedString(exportFormat.GetShareFormat().GetTitle()),
                    Imagelabel = (exportFormat.GetShareFormat().GetImage())
                };
                items.Add(selectionItem);
            }

            this.SetItems(items);
        }

        protected override void RenderTextBlock(TextBlock textBlock, CASelectionItem item)
        {
            // Base rendering runs first so that the style set next overrides any style it applied.
            base.RenderTextBlock(textBlock, item);
            textBlock.Style = (Style)Application.Current.Resources["CASelectionViewItemMaterialFontStyle"];
        }
    }
}
