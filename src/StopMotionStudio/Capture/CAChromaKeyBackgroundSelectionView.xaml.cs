/*
 * Lets the user choose the chroma-key replacement background from three lists on the configuration
 * panel: theme backgrounds, theme clips and the project's own image and video media. An Add button
 * opens a media library dialog for importing. Each list fills the selection view, highlights the
 * stored choice and installs a change handler. Every path ends in UpdateBackground, which records
 * the name, saves it to the project and passes it to the capture source. PrepareForCaptureSource
 * must run first, because it supplies the project and capture source that the other methods use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Stop_Motion_Studio.FrameEditor.Theme;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.UI.Configuration;

using CommunityToolkit.WinUI;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Windows.UI;
using Windows.UI.Composition;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.UI.Xaml.Automation;
using Microsoft.Graphics.DirectX;
using calvirix.stopmotionstudio.project;
using StopMotionStudio.Util;
using StopMotionStudio.Configuration;

namespace StopMotionStudio.Capture
{
    public sealed partial class CAChromaKeyBackgroundSelectionView : CASelectionViewControl
    {
        private CAProject? mProject = null;
        private CACaptureChromaKeyDelegate? mCaptureSource = null;
        /// <summary>
        /// Name of the background most recently applied. Each list re-highlights it when it is
        /// shown, so the current choice stays marked across tab switches.
        /// </summary>
        private string lastSelected;

        public CAChromaKeyBackgroundSelectionView()
        {
            InitializeComponent();

            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Background;
            Title = StopMotionStudio.Util.CALocalize.Localize("Background");
        }

        /// <summary>
        /// The button identifiers 0, 1 and 2 added here are the values MiddleButtonSelected
        /// switches on; changing one means changing both.
        /// </summary>
        public async void PrepareForCaptureSource(CAProject project, CACaptureChromaKeyDelegate captureSource)
        {
            mProject = project;
            mCaptureSource = captureSource;

            ConfigurationPanel.AddButton(CALocalize.LocalizedString("Background"), 0);
            ConfigurationPanel.AddButton(CALocalize.LocalizedString("Video"), 1);
            ConfigurationPanel.AddButton(CALocalize.LocalizedString("Media"), 2);

            ConfigurationPanel.MiddleButtonAction = new Action<object>((object identifier) =>
            {
                this.MiddleButtonSelected(identifier);
            });

            ConfigurationPanel.SetRightButton(CALocalize.LocalizedString("Add"), CAConfigurationPanel.CAButtonStyle.CAButtonStyleRegular, (bool result) => // Add action
            {
                this.Import();
            });

            // Set before a tab is selected, because every list reads lastSelected to decide which
            // item to highlight.
            lastSelected = mProject.Background;
            ConfigurationPanel.SelectButtonWithIdentifier(0);
        }

        public void MiddleButtonSelected(object identifier)
        {
            // The identifier is unboxed as an int, so a non-int value throws InvalidCastException;
            // ints other than 0 to 2 match no case and leave the current list unchanged.
            int selectedTag = (int)identifier;
            switch (selectedTag)
            {
                case 0:
                    ShowBackgroundItems();
                    break;

                case 1:
                    ShowClipItems();
                    break;

                case 2:
                    ShowMediaItems();
                    break;
            }
        }

        private void Import()
        {
            CANavigationView dialog = new CANavigationView();

            // The library works on the same project and offers only image and video items, the
            // same kinds the Media tab lists.
            var viewController = new CAProjectMediaLibraryViewController(mProject);
            viewController.SupportedMimetypes = ["image", "video"];
            viewController.SetNavigationView(dialog);

            // Picking an imported item jumps to the Media tab and applies the item identifier
            // directly as the background name.
            viewController.DidSelectHandler = (item) =>
            {
                dialog.Close();
                ConfigurationPanel.SelectButtonWithIdentifier(2);
                string imageName = item.Identifier as string;
                SetSelectedIdentifier(imageName);
                UpdateBackground(imageName);
            };

            // Find parent
            var parent = CAVisualTreeHelperExtension.FindAncestor(this, "ConfigurationAnchor");

            // The dialog appears only when an ancestor named ConfigurationAnchor is found;
            // otherwise Import does nothing visible.
            if (parent != null)
                dialog.Show(viewController, parent as Grid);
        }

        /// <summary>
        /// Theme clips and theme backgrounds behave the same way and differ only in the asset list;
        /// the item identifier is passed unchanged as the background name.
        /// </summary>
        private void ShowClipItems()
        {
            List<CASelectionItem> backgroundItems = CAThemeAssetProvider.GetBackgroundClips();
            SetItems(backgroundItems);
            // Clearing the old highlight first means only the item matching lastSelected, if the
            // new list has one, ends up selected.
            UnselectAll();
            SetSelectedIdentifier(lastSelected);
            DidChangeBlock = (CASelectionItem item) =>
            {
                string imageName = item.Identifier as string;
                UpdateBackground(imageName);
            };
            // Cleared so that the empty-media notice from the Media tab does not stay visible on
            // this tab.
            Info = string.Empty;
        }

        private void ShowBackgroundItems()
        {
            List<CASelectionItem> backgroundItems = CAThemeAssetProvider.GetBackgrounds();
            SetItems(backgroundItems);
            UnselectAll();
            SetSelectedIdentifier(lastSelected);
            DidChangeBlock = (CASelectionItem item) =>
            {
                string imageName = item.Identifier as string;
                UpdateBackground(imageName);
            };
            Info = string.Empty;
        }

        /// <summary>
        /// The list is built only after project media is fetched asynchronously, so it appears
        /// slightly after the Media button is picked.
        /// </summary>
        private async void ShowMediaItems()
        {
            var mediaFiles = new CAMediaFiles();
            var albumItems = await mediaFiles.GetProjectMediaAsync(mProject, ["image", "video"]);

            var mediaItems = new List<CASelectionItem>();
            foreach (var mediaItem in albumItems)
            {
                var item = new CASelectionItem(Path.GetFileName(mediaItem.File), mediaItem.File, mediaItem.Name);
                mediaItems.Add(item);
            }

            SetItems(mediaItems);
            UnselectAll();
            SetSelectedIdentifier(lastSelected);
            DidChangeBlock = (CASelectionItem item) =>
            {
                string identifier = item.Identifier as string;
                if (identifier != null)
                {
                    if (!string.IsNullOrEmpty(identifier))
                    {
                        // Only the file name is stored, so an identifier of "/media/take1.mp4"
                        // becomes "take1.mp4" in the project; null or empty identifiers are
                        // ignored.
                        string imageName = Path.GetFileName(identifier);
                        UpdateBackground(imageName);
                    }
                }
            };

            // A notice replaces the list text when the project has no image or video media.
            if (mediaItems.Count == 0)
            {
                Info = "Project Media is empty.";
            }
            else
            {
                Info = string.Empty;
            }
        }

        /// <summary>
        /// The project must already be set, because it is dereferenced without a check; the capture
        /// source call is skipped when none was given.
        /// </summary>
        private void UpdateBackground(string imageName)
        {
            lastSelected = imageName;
            mProject.Background = imageName;
            mProject.Save();
            mCaptureSource?.DidSelectChangeBackgroundMedia(imageName);
        }
    }
}
