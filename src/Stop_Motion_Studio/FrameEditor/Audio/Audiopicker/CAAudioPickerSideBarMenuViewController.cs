/*
 * Builds the audio picker's sidebar menu. The first group holds three categories, each opening an
 * audio chooser, and the second holds two media entries. Prepare fills the base options and
 * headers lists in matching order and calls base.Prepare at the end. Because it awaits each icon
 * and is async void, callers get control back before the menu is filled. Each chooser is handed
 * DidSelectAudioHandler, so a chosen clip reaches the caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media;

using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;

using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.UI;
using StopMotionStudio.Util;

namespace Stop_Motion_Studio.FrameEditor.Audio.Audiopicker
{
    class CAAudioPickerSideBarMenuViewController : CASideBarMenuViewController
    {
        /// <summary>
        /// Passed on to each chooser when its category is opened, so a handler set later still
        /// reaches choosers opened after that.
        /// </summary>
        public Action<StopMotionStudio.FrameEditor.CAAudioClip>? DidSelectAudioHandler;

        CAProject mProject;

        public void SetNavigationView(CANavigationView navigationView)
        {
            navigationView.Title = "Audio";
            navigationView.ButtonRightItem.Content = CALocalize.Localize("Cancel");
        }

        public CAAudioPickerSideBarMenuViewController(CAProject project)
        {
            mProject = project;
        }

        protected override string GetConfigurationTitle()
        {
            return "Audio";
        }

        public async override void Prepare()
        {
            var iconProvider = new CAIconProvider();

            var titlesAndCredits = new List<CASelectionItem>();
            var itemTitles = new CASelectionItem(0);
            itemTitles.SetName("Sound Effects");
            itemTitles.Tag = () =>
            {
                DLog.Debug("Sound Effects");
                // Opens a chooser for this category with the item's label and identifier, 0 here;
                // the other two categories do the same with 1 and 2.
                var c = new CAAudioChooserView(mProject, itemTitles.Label, (int)itemTitles.Identifier);
                c.DidSelectAudioHandler = this.DidSelectAudioHandler;
                ShowDetailViewController(c);
            };
            itemTitles.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Star, CAColor.SytemCyan);
            titlesAndCredits.Add(itemTitles);

            var itemCredits = new CASelectionItem(1);
            itemCredits.SetName("Theme Music");
            itemCredits.Tag = () =>
            {
                DLog.Debug("Theme Music");
                var c = new CAAudioChooserView(mProject, itemCredits.Label, (int)itemCredits.Identifier);
                c.DidSelectAudioHandler = this.DidSelectAudioHandler;
                ShowDetailViewController(c);
            };
            itemCredits.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Audio, CAColor.SytemPurple);
            titlesAndCredits.Add(itemCredits);

            var itemSpeach = new CASelectionItem(2);
            itemSpeach.SetName("Recordings");
            itemSpeach.Tag = () =>
            {
                DLog.Debug("TRecordings");
                var c = new CAAudioChooserView(mProject, itemSpeach.Label, (int)itemSpeach.Identifier);
                c.DidSelectAudioHandler = this.DidSelectAudioHandler;
                ShowDetailViewController(c);
            };
            itemSpeach.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Microphone, CAColor.SytemGreen);
            titlesAndCredits.Add(itemSpeach);


            // The order of the groups has to match the headers added below: the first group goes
            // under Audio, the second under Media.
            options.Add(titlesAndCredits);

            var media = new List<CASelectionItem>();

            // Identifiers 5 and 6 get no Tag here, so this code gives them nothing to open.
            var itemShared = new CASelectionItem(5);
            itemShared.SetName("Imported");
            itemShared.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Folder, CAColor.SytemBlue);
            media.Add(itemShared);

            var itemProject = new CASelectionItem(6);
            itemProject.SetName("Project Media");
            itemProject.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Project, CAColor.SytemPurple);
            media.Add(itemProject);



            headers.AddRange(new List<string>() { "Audio", "Media" });



            // Runs only after every item and header has been added.
            base.Prepare();
        }

    }
}
