/*
 * Lets the user pick one of five timing curves for a guide curve layer, and each item shows its
 * curve as a thumbnail. A private preview layer draws the thumbnails. A choice is cast back to the
 * timing enum and handed to the SetAction callback. The panel's Play button plays the layer being
 * edited.
 */
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.UI.Configuration;
using Stop_Motion_Studio.Util;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
	internal class CAPainterGuideCurveTimingSelectionView : CASelectionViewControl, ICAConfigurationCancelable
	{
		calvirix.stopmotionstudio.util.CASize size = new calvirix.stopmotionstudio.util.CASize(152, 88);
		private CAPainterGuideCurveLayer curveLayer;
		private System.Action<CAPainterGuideCurveLayer.CAMediaTimingFunction> mAction;
		public CAPainterGuideCurveTimingSelectionView(CAPainterGuideCurveLayer pathLayer)
		{
			this.InitializeComponent();

			Icon = CAIconProvider.CAIcon.AnimationTiming;
			Title = CALocalize.LocalizedString("Timing");

			// This is a preview layer only and never the edited one, so rendering thumbnails
			// leaves the user's curve untouched.
			curveLayer = new CAPainterGuideCurveLayer(size);
			curveLayer.Increments = 5;
			curveLayer.LineColor = Microsoft.UI.Colors.White;
			var items = new List<CASelectionItem>();

			CASelectionItem item;

			item = new CASelectionItem(CAPainterGuideCurveLayer.CAMediaTimingFunction.Linear, Label: "Linear");
			items.Add(item);

			item = new CASelectionItem(CAPainterGuideCurveLayer.CAMediaTimingFunction.EaseIn, Label: "Ease In");
			items.Add(item);

			item = new CASelectionItem(CAPainterGuideCurveLayer.CAMediaTimingFunction.EaseOut, Label: "Ease Out");
			items.Add(item);

			item = new CASelectionItem(CAPainterGuideCurveLayer.CAMediaTimingFunction.EaseInEaseOut, Label: "Ease In and Out");
			items.Add(item);

			item = new CASelectionItem(CAPainterGuideCurveLayer.CAMediaTimingFunction.EaseOutEaseIn, Label: "Ease Out and In");
			items.Add(item);

			// Labels are localized in place before SetItems so the list receives the translated
			// text.
			foreach (CASelectionItem itemToLocalize in items)
			{
				itemToLocalize.Label = CALocalize.Localize(itemToLocalize.Label);
			}

			SetItems(items);
			// mAction is read when a choice is made rather than when this block is built, so
			// SetAction may be called after construction.
			DidChangeBlock = (CASelectionItem item) =>
			{
				CAPainterGuideCurveLayer.CAMediaTimingFunction identifier = (CAPainterGuideCurveLayer.CAMediaTimingFunction)item.Identifier;
				mAction(identifier);
			};

			// Plays the pathLayer given to the constructor, not the preview; if that layer is null
			// the button does nothing, and the bool result is ignored.
			ConfigurationPanel.SetRightButton(CALocalize.LocalizedString("Play"), CAConfigurationPanel.CAButtonStyle.CAButtonStyleRegular, (bool result) =>
			{
				pathLayer?.Play();
			});
		}

		/// <summary>
		/// One preview layer serves every item, so its timing function is switched to this item's
		/// before it renders at 152 by 88.
		/// </summary>
		protected async override void RenderImageBlock(Image imageView, CASelectionItem item)
		{
			CAPainterGuideCurveLayer.CAMediaTimingFunction identifier = (CAPainterGuideCurveLayer.CAMediaTimingFunction)item.Identifier;
			curveLayer.TimingFunction = identifier;
			imageView.Source = await curveLayer.RenderThumbnail((int)size.Width, (int)size.Height);
			return;
		}

		public void SetAction(Action<CAPainterGuideCurveLayer.CAMediaTimingFunction> action)
		{
			mAction = action;
		}

		public void SetTiming(CAPainterGuideCurveLayer.CAMediaTimingFunction timing)
		{
			SetSelectedIdentifier(timing);
		}

		public void CancelConfiguration()
		{
		}

		public void CommitConfiguration()
		{
		}
	}
}
