/*
 * Fills a list control with the feature highlights shown on a what's new screen. The constructor
 * starts the async Prepare, which sets the header texts, builds seven selection items whose icons
 * are rendered one after another with the same color and size, localizes each label and
 * description key, and only then binds the list. Because Prepare is async void and not awaited,
 * the view is constructed and can be displayed before the list has any items.
 */
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using calvirix.stopmotionstudio.util;
using System.Collections.Generic;
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Windows.UI;

namespace Stop_Motion_Studio.UI
{
	public sealed partial class CAWhatsNewView : UserControl
	{
		public CAWhatsNewView()
		{
			InitializeComponent();
			// Runs after InitializeComponent so the named controls exist; the constructor returns
			// at the first await, before any icon is ready.
			Prepare();
		}

		public async void Prepare()
		{
			CAIconProvider iconProvider = new CAIconProvider();

			LabelHeader.Text = CALocalize.Localize("What's New in Stop Motion Studio");
			LabelHelpLink.Text = CALocalize.Localize("Learn more");

			List<CASelectionItem> items = new List<CASelectionItem>();

			// One shared color and a 70 by 70 size keep all seven icons uniform.
			Color iconColor = CAColor.SytemYellow;
			CASize iconSize = new CASize(70, 70);
			// Labels and descriptions start as localization keys and are replaced in the loop
			// below, after every icon has been awaited.
			items.Add(new CASelectionItem(1)
			{
				Label = "whatsnew_portrait_mode_title",
				Description = "whatsnew_portrait_mode_desc",
				BitmapImage = await iconProvider.GetIcon(CAIconProvider.CAIcon.IPhone, iconColor, iconSize, Colors.Transparent)
			});
			items.Add(new CASelectionItem(1)
			{
				Label = "whatsnew_chroma_keying_title",
				Description = "whatsnew_chroma_keying_desc",
				BitmapImage = await iconProvider.GetIcon(CAIconProvider.CAIcon.ChromaKeying, iconColor, iconSize, Colors.Transparent)
			});
			items.Add(new CASelectionItem(1)
			{
				Label = "whatsnew_tutorial_videos_title",
				Description = "whatsnew_tutorial_videos_desc",
				BitmapImage = await iconProvider.GetIcon(CAIconProvider.CAIcon.Tips, iconColor, iconSize, Colors.Transparent)
			});
			items.Add(new CASelectionItem(1)
			{
				Label = "whatsnew_rename_layers_title",
				Description = "whatsnew_rename_layers_desc",
				BitmapImage = await iconProvider.GetIcon(CAIconProvider.CAIcon.EditOutline, iconColor, iconSize, Colors.Transparent)
			});
			items.Add(new CASelectionItem(1)
			{
				Label = "whatsnew_text_effect_title",
				Description = "whatsnew_text_effect_desc",
				BitmapImage = await iconProvider.GetIcon(CAIconProvider.CAIcon.TextEffect, iconColor, iconSize, Colors.Transparent)
			});
			items.Add(new CASelectionItem(1)
			{
				Label = "whatsnew_image_layers_title",
				Description = "whatsnew_image_layers_desc",
				BitmapImage = await iconProvider.GetIcon(CAIconProvider.CAIcon.Image, iconColor, iconSize, Colors.Transparent)
			});
			items.Add(new CASelectionItem(1)
			{
				Label = "whatsnew_gif_export_title",
				Description = "whatsnew_gif_export_desc",
				BitmapImage = await iconProvider.GetIcon(CAIconProvider.CAIcon.Share, iconColor, iconSize, Colors.Transparent)
			});

			// Localize
			foreach (CASelectionItem item in items)
			{
				item.Label = CALocalize.Localize(item.Label);
				item.Description = CALocalize.Localize(item.Description);
			}

			// Assigned only after all items are complete, so the list never shows an item without
			// its icon or translated text.
			ListView.ItemsSource = items;
		}
	}
}
