/*
 * Provides a selection control with three image orientations: None, a horizontal flip and a
 * vertical flip. Each item uses the orientation enum value as its identifier. A selection change
 * casts that identifier back to the enum and passes it to the callback set by SetAction.
 * SetImageOrientation only moves the highlighted item. Committing and cancelling change nothing.
 */
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.Configuration;
using System;
using System.Collections.Generic;
using Windows.UI.Text;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace StopMotionStudio.Painter
{
    internal class CAPainterImageOrientationSelectionView : CASelectionViewControl, ICAConfigurationCancelable
    {
        private Action<CAPainterLayer.CAImageOrientation> mAction;

        public CAPainterImageOrientationSelectionView()
        {
            InitializeComponent();

            Icon = CAIconProvider.CAIcon.Mirror;

            List<CASelectionItem> items = new List<CASelectionItem>();

            items.Add(new CASelectionItem(CAPainterLayer.CAImageOrientation.Up, null, StopMotionStudio.Util.CALocalize.LocalizedString("None"), "\uE14C"));
            // In this list, "Flip Horizontal" maps to UpMirrored and "Flip Vertical" maps to
            // DownMirrored.
            items.Add(new CASelectionItem(CAPainterLayer.CAImageOrientation.UpMirrored, null, StopMotionStudio.Util.CALocalize.LocalizedString("Flip Horizontal"), "\uE8D4"));
            items.Add(new CASelectionItem(CAPainterLayer.CAImageOrientation.DownMirrored, null, StopMotionStudio.Util.CALocalize.LocalizedString("Flip Vertical"), "\uE8D5"));
            SetItems(items);

            Label = StopMotionStudio.Util.CALocalize.Localize("Rotate");

            // The delegate calls mAction without a null check, so SetAction must be called before
            // the user can change the selection.
            DidChangeBlock = delegate (CASelectionItem name)
            {
                CAPainterLayer.CAImageOrientation o = (CAPainterLayer.CAImageOrientation)name.Identifier;
                mAction.Invoke(o);
            };
        }

        protected override void RenderTextBlock(TextBlock textBlock, CASelectionItem item)
        {
            base.RenderTextBlock(textBlock, item);
            // The item style is set after the base rendering, so this style replaces whatever the
            // base applied.
            textBlock.Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["CASelectionViewItemMaterialFontStyle"];
        }

        public void SetAction(Action<CAPainterLayer.CAImageOrientation> action)
        {
            this.mAction = action;
        }

        /// <summary>
        /// Only the highlighted item changes here, and no callback is invoked on its own account.
        /// </summary>
        public void SetImageOrientation(CAPainterLayer.CAImageOrientation orientation)
        {
            SetSelectedIdentifier(orientation);
        }

        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
        }
    }
}
