/*
 * Offers grid counts 2 through 6 as a picker whose thumbnails are drawn by a private grid layer,
 * and passes the chosen count to the SetAction callback; SetGrid selects a count.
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
	internal class CAPainterGuideGridSelectionView : CASelectionViewControl, ICAConfigurationCancelable
	{
		calvirix.stopmotionstudio.util.CASize size = new calvirix.stopmotionstudio.util.CASize(152, 88);
		private CAPainterGuideGridLayer guideGridView;
		private System.Action<int> mAction;
		public CAPainterGuideGridSelectionView()
		{
			this.InitializeComponent();

			Icon = CAIconProvider.CAIcon.TextAlignmentCenter;
			Title = CALocalize.LocalizedString("Grid");

			guideGridView = new CAPainterGuideGridLayer(size);

			var items = new List<CASelectionItem>();

			// Each item carries only its integer count as identifier and has no label.
			for (int i = 2; i <= 6; i++){
				var item = new CASelectionItem(i);
				items.Add(item);
			}

			SetItems(items);
			DidChangeBlock = (CASelectionItem item) =>
			{
				int identifier = (int)item.Identifier;
				mAction(identifier);
			};
		}

		/// <summary>
		/// The one preview layer is reset to this item's count before rendering. It is never shown
		/// itself, only drawn into a 152 by 88 bitmap.
		/// </summary>
		protected async override void RenderImageBlock(Image imageView, CASelectionItem item)
		{
			guideGridView.SetRowsAndColumns((int)item.Identifier);
			imageView.Source = await guideGridView.RenderToBitmap((int)size.Width, (int)size.Height);
			return;
		}

		public void SetAction(Action<int> action)
		{
			mAction = action;
		}

		public void SetGrid(int rowsAndColums)
		{
			SetSelectedIdentifier(rowsAndColums);
		}

		public void CancelConfiguration()
		{
		}

		public void CommitConfiguration()
		{
		}
	}
}
