/*
 * Builds a sidebar menu of template categories for the painter, split into three sections: titles
 * and credits, foreground, and background. Each row has a label, an icon and a closure stored in
 * its Tag. The closure opens a theme-selection control for that row's category, sized to the
 * project image. Prepare fills the inherited options and headers lists and only then calls
 * base.Prepare. DidSelectThemeHandler is copied into each control when its row's closure runs, not
 * when Prepare runs.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json.Linq;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.UI;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace StopMotionStudio.Painter
{
    class CAPainterThemeSelectionSideBarMenuViewController : CASideBarMenuViewController
    {
        #nullable enable
        /// <summary>
        /// The closures read this field when they run, so a handler assigned after Prepare still
        /// reaches every control opened later.
        /// </summary>
        public Action<CAThemeItem>? DidSelectThemeHandler;
        #nullable disable
        /// <summary>
        /// Only the image size is taken from it, and only once in Prepare.
        /// </summary>
        private calvirix.stopmotionstudio.project.CAProject mProject;

        public CAPainterThemeSelectionSideBarMenuViewController(calvirix.stopmotionstudio.project.CAProject mProject)
        {
            this.mProject = mProject;
        }

        /// <summary>
        /// Writes the title and the right button caption onto a navigation view the caller
        /// supplies; no reference to it is kept.
        /// </summary>
        public void SetNavigationView(CANavigationView navigationView)
        {
            navigationView.Title = "Template";
            navigationView.ButtonRightItem.Content = CALocalize.Localize("Cancel");
        }

        protected override String GetConfigurationTitle()
        {
            return "Template";
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. Icons load one after another, and
        /// base.Prepare runs only after all five have arrived.
        /// </summary>
        public override async void Prepare()
        {
            CAIconProvider iconProvider = new CAIconProvider();
            // Read once and captured by every closure, so a project size change after Prepare does
            // not reach these rows.
            calvirix.stopmotionstudio.util.CASize imageSize = mProject.GetProjectImageSize();

            List<CASelectionItem> titlesAndCredits = new List<CASelectionItem>();
            // The number given here becomes Identifier, which each closure passes as int to
            // CAThemeSelectionControl. The numbers do not follow display order (0, 1, 5, 3, 2, 4).
            CASelectionItem itemTitles = new CASelectionItem(0);
            itemTitles.SetName("Titles");
            // The closure reads Label and Identifier when it runs. It builds a new control on each
            // call and passes it to ShowDetailViewController.
            itemTitles.Tag = () =>
            {
                calvirix.stopmotionstudio.log.DLog.Debug("Show titles");
                CAThemeSelectionControl viewController = new CAThemeSelectionControl(itemTitles.Label, (int)itemTitles.Identifier, imageSize);
                viewController.DidSelectThemeHandler = DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            };
            // Awaited before the row is added, so each list holds only rows whose icon has loaded.
            itemTitles.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Theme, CAColor.SytemOrange);
            titlesAndCredits.Add(itemTitles);

            CASelectionItem itemCredits = new CASelectionItem(1);
            itemCredits.SetName("Credits");
            itemCredits.Tag = () =>
            {
                calvirix.stopmotionstudio.log.DLog.Debug("Show Credits");
                CAThemeSelectionControl viewController = new CAThemeSelectionControl(itemCredits.Label, (int)itemCredits.Identifier, imageSize);
                viewController.DidSelectThemeHandler = DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            };
            itemCredits.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.TOC, CAColor.SytemPurple);
            titlesAndCredits.Add(itemCredits);

            // Each list added to options is one section. Its position pairs it with the string at
            // the same position in headers.
            options.Add(titlesAndCredits);

            List<CASelectionItem> foregrounds = new List<CASelectionItem>();
            CASelectionItem itemForeground = new CASelectionItem(5);
            itemForeground.SetName("Foreground");
            itemForeground.Tag = () =>
            {
                calvirix.stopmotionstudio.log.DLog.Debug("Show Foreground");
                CAThemeSelectionControl viewController = new CAThemeSelectionControl(itemForeground.Label, (int)itemForeground.Identifier, imageSize);
                viewController.DidSelectThemeHandler = DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            };
            itemForeground.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Foreground, CAColor.SytemOrange);
            foregrounds.Add(itemForeground);

            options.Add(foregrounds);

            List<CASelectionItem> backgrounds = new List<CASelectionItem>();
            CASelectionItem itemBackground = new CASelectionItem(3);
            itemBackground.SetName("Background");
            itemBackground.Tag = () =>
            {
                calvirix.stopmotionstudio.log.DLog.Debug("Show Background");
                CAThemeSelectionControl viewController = new CAThemeSelectionControl(itemBackground.Label, (int)itemBackground.Identifier, imageSize);
                viewController.DidSelectThemeHandler = DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            };
            itemBackground.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Background, CAColor.SytemGreen);
            backgrounds.Add(itemBackground);

            // Speech bubbles and color are added to the same list as background, so all three show
            // under the third header.
            CASelectionItem itemSpeach = new CASelectionItem(2);
            itemSpeach.SetName("Speech Bubbles");
            itemSpeach.Tag = () =>
            {
                calvirix.stopmotionstudio.log.DLog.Debug("Show Speech Bubbles");
                CAThemeSelectionControl viewController = new CAThemeSelectionControl(itemSpeach.Label, (int)itemSpeach.Identifier, imageSize);
                viewController.DidSelectThemeHandler = DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            };
            itemSpeach.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.ChatBox, CAColor.SytemIndigo);
            backgrounds.Add(itemSpeach);

            CASelectionItem itemColor = new CASelectionItem(4);
            itemColor.SetName("Color");
            itemColor.Tag = () =>
            {
                calvirix.stopmotionstudio.log.DLog.Debug("Show Color");
                CAThemeSelectionControl viewController = new CAThemeSelectionControl(itemColor.Label, (int)itemColor.Identifier, imageSize);
                viewController.DidSelectThemeHandler = DidSelectThemeHandler;
                this.ShowDetailViewController(viewController);
            };
            itemColor.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Color, CAColor.SytemBlue);
            backgrounds.Add(itemColor);

            options.Add(backgrounds);

            // Three headers for the three option lists, in the same order. A new section needs a
            // header at the matching position.
            headers.AddRange(new List<String>() { "Title and Credits", "Foreground", "Background" });

            // Called last so the base sees the finished options and headers.
            base.Prepare();
        }
    }
}
