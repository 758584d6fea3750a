/*
 * Builds the theme sidebar menu for a project out of items whose Tag actions open a
 * CAThemeSelectionControl for one asset section. Prepare gives each item an integer identifier
 * that doubles as the section number the selection control switches on, and loads its icon. It
 * then groups the items into options, adds header titles, and only then calls the base Prepare.
 * DidSelectThemeHandler is passed on to every selection control the menu opens, so whoever sets it
 * here receives the chosen CAThemeItem.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using StopMotionStudio.Configuration;
using StopMotionStudio.UI;
using StopMotionStudio.Util;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using System;
using System.Collections.Generic;
using Color = Windows.UI.Color;

namespace Stop_Motion_Studio.FrameEditor.Theme
{
    class CAThemeSelectionSideBarMenuViewController : CASideBarMenuViewController
    {
        /// <summary>
        /// Forwarded to each selection control that is opened. The Tag actions read it at tap time,
        /// so a handler assigned after Prepare still reaches controls opened later.
        /// </summary>
        public Action<CAThemeItem> DidSelectThemeHandler = null;

        /// <summary>
        /// Supplies the image size at which every opened selection control renders its bitmaps.
        /// </summary>
        private CAProject mProject;

        public CAThemeSelectionSideBarMenuViewController(CAProject mProject)
        {
            this.mProject = mProject;
        }

        public void SetNavigationView(CANavigationView navigationView)
        {
            // The title is a literal string, while the Cancel button text goes through CALocalize.
            navigationView.Title = "Title and Credits";
            navigationView.ButtonRightItem.Content = CALocalize.Localize("Cancel");
        }

        protected override string GetConfigurationTitle()
        {
            return "Theme";
        }

        // Method for preparing the menu options
        public async override void Prepare()
        {
            // Prepare is async void, so the caller continues at the first awaited icon. The menu
            // content reaches base.Prepare only once every icon has loaded.
            var iconProvider = new CAIconProvider();
            
            // Read once and captured by every Tag action, so all detail views use the size from
            // preparation time.
            var imageSize = this.mProject.GetProjectImageSize();

            // Titles and Credits
            var titlesAndCredits = new List<CASelectionItem>();

            // Title Item
            var itemTitles = new CASelectionItem(0);
            // Identifier 0 selects Titles in CAThemeSelectionControl. The label set here becomes
            // the control's title argument.
            itemTitles.SetName("Titles");
            itemTitles.Tag = new Action(() =>
            {
                DLog.Debug("Show titles");
                // The identifier is read back as an int and used as the section number.
                var viewController = new CAThemeSelectionControl( itemTitles.Label, (int)itemTitles.Identifier, imageSize);
                viewController.DidSelectThemeHandler = this.DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            });
            itemTitles.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Theme, CAColor.SytemOrange);
            titlesAndCredits.Add(itemTitles);

            // Credit item
            var itemCredits = new CASelectionItem(1);
            itemCredits.SetName("Credits");
            itemCredits.Tag = new Action(() =>
            {
                DLog.Debug("Show Credits");
                var viewController = new CAThemeSelectionControl( itemCredits.Label, (int)itemCredits.Identifier, imageSize);
                viewController.DidSelectThemeHandler = this.DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            });
            itemCredits.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.TOC, CAColor.SytemPurple);
            titlesAndCredits.Add(itemCredits);

            this.options.Add(titlesAndCredits);

            // Backgrounds
            var backgrounds = new List<CASelectionItem>();

            // Background Item
            var itemBackground = new CASelectionItem(3);
            // Identifier 3 selects Backgrounds. Speech bubbles (2) and Color (4) follow in this
            // group, so the order on screen differs from the section numbers.
            itemBackground.SetName("Background");
            itemBackground.Tag = new Action(() =>
            {
                DLog.Debug("Show Background");
                var viewController = new CAThemeSelectionControl( itemBackground.Label, (int)itemBackground.Identifier, imageSize);
                viewController.DidSelectThemeHandler = this.DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            });
            itemBackground.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Background, CAColor.SytemGreen);
            backgrounds.Add(itemBackground);

            // Speech Bubbles Item
            var itemSpeach = new CASelectionItem(2);
            itemSpeach.SetName("Speech Bubbles");
            itemSpeach.Tag = new Action(() =>
            {
                DLog.Debug("Show Speech Bubbles");
                var viewController = new CAThemeSelectionControl( itemSpeach.Label, (int)itemSpeach.Identifier, imageSize);
                viewController.DidSelectThemeHandler = this.DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            });
            itemSpeach.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.ChatBox, CAColor.SytemIndigo);
            backgrounds.Add(itemSpeach);

            // Color Item
            var itemColor = new CASelectionItem(4);
            itemColor.SetName("Color");
            itemColor.Tag = new Action(() =>
            {
                DLog.Debug("Show Color");
                var viewController = new CAThemeSelectionControl( itemColor.Label, (int)itemColor.Identifier, imageSize);
                viewController.DidSelectThemeHandler = this.DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            });
            itemColor.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Color, CAColor.SytemBlue);
            backgrounds.Add(itemColor);
            this.options.Add(backgrounds);

            // Shared Section
            var media = new List<CASelectionItem>();

            // Shared Item
            var itemShared = new CASelectionItem(5);
            // This item gets an icon but no Tag action, unlike the other items.
            itemShared.SetName("Imported");
            itemShared.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Folder, CAColor.SytemBlue);
            media.Add(itemShared);

            // Project Item
            var itemProject = new CASelectionItem(6);
            itemProject.SetName("Project Media");
            itemProject.Tag = new Action(() =>
            {
                DLog.Debug("Show Project Media");
                // Identifier 6 matches no case in the selection control's Setup, so this detail
                // view starts with an empty grid.
                var viewController = new CAThemeSelectionControl( itemProject.Label, (int)itemProject.Identifier, imageSize);
                viewController.DidSelectThemeHandler = this.DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            });
            itemProject.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Project, CAColor.SytemPurple);
            media.Add(itemProject);

            // set section titles
            this.headers.AddRange(new List<string>{ 
                "Title and Credits",
                "Background",
                "Media",
            });

            // Runs after options and headers are filled, so the base class sees the complete menu.
            base.Prepare();
        }
    }
}
