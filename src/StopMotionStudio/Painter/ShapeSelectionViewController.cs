/*
 * Shows a list of shapes in a selection control, each drawn as its code string in its own font,
 * and reports the picked shape through a callback. Setup wraps each shape as the identifier of one
 * selection item. RenderTextBlock later casts that identifier back to read the code and the font.
 * DidSelectThemeHandler must be assigned before the first selection, because the change block
 * calls it without a null check.
 */
using Microsoft.UI.Xaml.Controls;
using StopMotionStudio.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using calvirix.stopmotionstudio.util;
using System.Diagnostics.Contracts;

/**
 * view controller for selecting shapes
 **/
namespace StopMotionStudio.Painter {
    internal class CAPainterShapeItem
    {

        public string code; // string representing the shape in the shape font
        public string font; // font to be used to render the code (from font folder)
    }

    internal class CAPainterShapeelectionViewController : CASelectionViewControl
    {
        private CASelectionItem mSelectedItem;
        private string mTitle;

        // callback to trigger when a shape is selected
        public Action<CAPainterShapeItem> DidSelectThemeHandler;

        public CAPainterShapeelectionViewController(string title, List<CAPainterShapeItem> shapeItems)
        {
            this.InitializeComponent();
            this.Unloaded += this.CAThemeSelectionControl_Unloaded;
            // Every tile is laid out at 190 by 140.
            this.SetItemSize(new CASize(190, 140));

            this.mTitle = title;

            this.Setup(shapeItems);
        }
        protected override void RenderTextBlock(TextBlock textBlock, CASelectionItem item)
        {
            base.RenderTextBlock(textBlock, item);

            // render the the item as text
            CAPainterShapeItem shapeItem = item.Identifier as CAPainterShapeItem;
            // The identifier is always the shape item that Setup wrapped, so the cast yields it.
            // The code is drawn at a fixed size of 30, whatever the layer later uses.
            textBlock.Text = shapeItem.code;
            textBlock.FontSize = 30;
            textBlock.FontFamily = CAFileManager.GetFontAsset(shapeItem.font, "fonts");
        }

        private void CAThemeSelectionControl_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Drops the remembered selection when the control is unloaded.
            this.mSelectedItem = null;
        }

        private void Setup(List<CAPainterShapeItem> shapeItems)
        {
            // create selection items
            List<CASelectionItem> items = new List<CASelectionItem>();
            foreach (CAPainterShapeItem shapeitem in shapeItems)
            {

                // The shape itself becomes the item's identifier, which RenderTextBlock and the
                // change block both read back.
                CASelectionItem item = new CASelectionItem(shapeitem);
                items.Add(item);
            }

            this.SetItems(items);

            // did select block
            this.DidChangeBlock = async (CASelectionItem item) =>
            {
                this.mSelectedItem = item;
                // Casts the identifier back to the shape and passes it to the caller's handler.
                this.DidSelectThemeHandler((CAPainterShapeItem)item.Identifier);
            };

        }
    }
}
