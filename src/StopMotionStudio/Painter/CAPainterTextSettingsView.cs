/*
 * Builds the settings panel for a text layer, along with a picker for its font style.
 * GetConfigurations creates one control per setting, seeds it from the layer's current value and
 * gives it a callback that writes the user's choice straight back to the layer.
 * CAPainterTextStyleSelectionView lists the four CATextStyle values, shows each label in its own
 * style, and passes a change on to the action given through SetAction.
 */
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml.Controls;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System.Collections.Generic;
using Windows.UI;
using Stop_Motion_Studio.Util;
using Stop_Motion_Studio.Configuration;

namespace StopMotionStudio.Painter
{
    class CAPainterTextSettingsView : CAPainterBaseSettingsView
    {
        /// <summary>
        /// Must be assigned before GetConfigurations runs, because seeding each control reads it at
        /// once. The callbacks read the field only when they fire.
        /// </summary>
        internal CAPainterTextLayer mTextLayer;

        protected override string GetConfigurationID()
        {
            return "text-settings";
        }

        protected override List<ICAConfigurationControl> GetConfigurations()
        {
            var configurations = new List<ICAConfigurationControl>
            {
                // Font
                new CAFontSelectionView { }.Then(it =>
                {
                    it.SetTextFont(mTextLayer.GetTextFont());
                    it.SetAction((font) =>
                    {
                        // Going through SetTextFont re-resolves the font and re-measures the
                        // layer's box.
                        mTextLayer.SetTextFont(font);
                    });
                }),

                // Style
                new CAPainterTextStyleSelectionView { }.Then(it =>
                {
                    it.SetTextStyle(mTextLayer.GetTextStyle());
                    it.SetAction((style) =>
                    {
                        // A style change only redraws the layer, because measuring ignores style.
                        mTextLayer.SetTextStyle(style);
                    });
                }),

                // Text alignment
                new CAPainterTextAlignmentSelectionView { }.Then(it =>
                {
                    it.SetTextAlignment(mTextLayer.GetTextAlignment());
                    it.SetAction((alignment) =>
                    {
                        mTextLayer.SetTextAlignment(alignment);
                    });
                }),

                // Text effect
                new CAPainterTextEffectSelectionView { }.Then(it =>
                {
                    it.SetTextEffect(mTextLayer.GetTextEffect());
                    it.SetAction((effect) =>
                    {
                        mTextLayer.SetTextEffect(effect);
                    });
                }),

                // Vertical Alignment
                new CAPainterVerticalAlignmentSelectionView {}.Then(it=>
                {
                    it.SetAlignment(mTextLayer.getVerticalAlignment());
                    it.SetAction((alignment) =>
                    {
                        mTextLayer.SetVerticalAlignment(alignment);
                    });
                }),

                // Color
                new CAColorPaletteSelectionView {}.Then(it=>
                {
                    it.SetColor(mTextLayer.GetTextColor());
                    it.SetAction((color) =>
                    {
                        mTextLayer.SetTextColor(color);
                    });
                }),

                // Rotation
                new CAPainterLayerRotationSelectionView {}.Then(it=>
                {
                    it.SetRotation(mTextLayer.GetAngle());
                    it.SetAction((rotation) =>
                    {
                        // Rotation uses the layer's own angle accessors rather than any text
                        // setting.
                        mTextLayer.SetAngle(rotation);
                    });
                }),

                // Opacity
                new CAPainterLayerOpacitySelectionView{}.Then(it=>
                {
                    it.SetOpacity(mTextLayer.Opacity);
                    it.SetAction((opacity) =>
                    {
                        // Opacity is written straight to the layer's Opacity property, with no
                        // layer method in between.
                        mTextLayer.Opacity = opacity;
                    });
                }),
            };

            return configurations;
        }
    }

    class CAPainterTextStyleSelectionView : CASelectionViewControl, ICAConfigurationCancelable
    {
        private System.Action<CATextStyle> mAction;

        public CAPainterTextStyleSelectionView()
        {
            InitializeComponent();

            Icon = CAIconProvider.CAIcon.TextStyleItalic;
            Title = CALocalize.LocalizedString("Style");

            List<CASelectionItem> items = new List<CASelectionItem>();
            // Each item's identifier is its CATextStyle value, and all four share the sample
            // "ABC", so only the rendered style tells them apart.
            CASelectionItem regular = new CASelectionItem(CATextStyle.Regular, null, CALocalize.Localize("Regular"), "ABC");
            items.Add(regular);
            CASelectionItem italic = new CASelectionItem(CATextStyle.Italic, null, CALocalize.Localize("Italic"), "ABC");
            items.Add(italic);
            CASelectionItem bold = new CASelectionItem(CATextStyle.Bold, null, CALocalize.Localize("Bold"), "ABC");
            items.Add(bold);
            CASelectionItem boldItalic = new CASelectionItem(CATextStyle.Bold_Italic, null, CALocalize.Localize("Bold Italic"), "ABC");
            items.Add(boldItalic);

            SetItems(items);

            // Casts the selected identifier back to a CATextStyle and calls mAction directly, so
            // SetAction must be called before the user can change the selection.
            DidChangeBlock = (name) =>
            {
                CATextStyle style = (CATextStyle)name.Identifier;
                mAction(style);
            };
        }

        /// <summary>
        /// Applies the item's style after the base rendering. Bold and Bold_Italic set the weight,
        /// while Regular and Italic leave it as the base set it.
        /// </summary>
        protected override void RenderTextBlock(TextBlock textBlock, CASelectionItem item)
        {
            base.RenderTextBlock(textBlock, item);

            switch ((CATextStyle)item.Identifier)
            {
                case CATextStyle.Regular:
                    textBlock.FontStyle = Windows.UI.Text.FontStyle.Normal;
                    break;
                case CATextStyle.Italic:
                    textBlock.FontStyle = Windows.UI.Text.FontStyle.Italic;
                    break;
                case CATextStyle.Bold:
                    textBlock.FontStyle = Windows.UI.Text.FontStyle.Normal;
                    textBlock.FontWeight = Microsoft.UI.Text.FontWeights.Bold;
                    break;
                case CATextStyle.Bold_Italic:
                    textBlock.FontStyle = Windows.UI.Text.FontStyle.Italic;
                    textBlock.FontWeight = Microsoft.UI.Text.FontWeights.Bold;
                    break;
            }
        }

        public void SetAction(System.Action<CATextStyle> action)
        {
            mAction = action;
        }

        public void SetTextStyle(CATextStyle style)
        {
            // Marks the item whose identifier equals the given style as selected.
            SetSelectedIdentifier(style);
        }

        /// <summary>
        /// Does nothing, because each choice has already been passed to the action when it was
        /// made.
        /// </summary>
        public void CancelConfiguration()
        {

        }

        public void CommitConfiguration()
        {

        }
    }
}
