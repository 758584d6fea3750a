/*
 * Lists nine preview background colors, each with a generated swatch icon, identified by its hex
 * string and stored under previewBackgroundColor. Prepare awaits every icon before calling
 * base.Prepare, so the table appears only once all swatches exist, and because the method is async
 * void the page constructor returns before that. A selection stores the hex string and the base
 * page rebuilds, generating the icons again.
 */
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Stop_Motion_Studio.Util;

namespace Stop_Motion_Studio.Settings
{
    internal class CASettingsBackgroundViewController : CASettingsItemsViewPage
    {
        public override async void Prepare()
        {
            CAIconProvider iconProvider = new CAIconProvider();
            var colors = new List<(string Name, string Hex)>
            {
                ("Black", "#000000"),
                ("20%", "#333333"),
                ("40%", "#666666"),
                ("60%", "#999999"),
                ("80%", "#CCCCCC"),
                ("White", "#FFFFFF"),
                ("Red", "#FF0000"),
                ("Green", "#00FF00"),
                ("Blue", "#0000FF"),
            };

            // Item1 is the display name; Item2 is the hex string that serves both as identifier
            // and as the swatch color.
            foreach ((string, string) color in colors)
            {
                CASelectionItem itemBlack = new CASelectionItem(color.Item2);
                itemBlack.SetName(color.Item1);
                itemBlack.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Empty, CAColor.FromString(color.Item2));
                items.Add(itemBlack);
            }

            identifier = "previewBackgroundColor";
            footerText = "Set backgound color for the app.";

            // Matching is exact string equality, so a stored "#ffffff" would mark no row, while
            // the default "#000000" marks Black.
            string color_hex = CADataManager.StringValueForKey(identifier, "#000000");
            selectedItem = GetItemWithIdentifier(color_hex);
            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            // Stored as the identifier object, which for these items is the hex string.
            CADataManager.SetObject(item.GetIdentifier(), identifier);
            base.DidSelectItem(item);
        }
    }
}
