/*
 * Lets the user pick a foreground image for a project, either a theme foreground or a PNG from the
 * project media, and previews each pick by posting NotificationDidChangeForeground. The middle
 * buttons switch between the two lists, and Add opens the media library to pick a PNG directly.
 * PrepareForProject must run first because it records the starting choice that cancel and commit
 * compare against. The choice stays in lastSelected until CommitConfiguration copies the file into
 * the project and stores it, or clears the foreground when None was chosen.
 */
using calvirix.stopmotionstudio.project;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.FrameEditor.Theme;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;

using System;
using System.Collections.Generic;
using System.IO;
using calvirix.stopmotionstudio.util;
using Windows.Storage;


namespace StopMotionStudio.FrameEditor.ProjectSettings
{
    public sealed class CAForegroundSelectionViewControl : CASelectionViewControl, ICAConfigurationCancelable
    {
        private CAProject mProject = null;
        /// <summary>
        /// Identifier of the extra first item that means no foreground; it is also used in place of
        /// a null project foreground.
        /// </summary>
        private static string FOREGROUND_NONE = "None";

        /// <summary>
        /// lastSelected is the current preview. originalSelected is the project's value when
        /// prepared and is used to tell whether anything changed.
        /// </summary>
        private string lastSelected    = null;
        private string originalSelected = null;

        public CAForegroundSelectionViewControl()
        {
            this.InitializeComponent();
            this.Icon  = CAIconProvider.CAIcon.Foreground;
            this.Title = CALocalize.LocalizedString("Foreground");

            this.ConfigurationPanel.AddButton(CALocalize.LocalizedString("Foreground"), 0);
            this.ConfigurationPanel.AddButton(CALocalize.LocalizedString("Media"), 1);

            this.ConfigurationPanel.MiddleButtonAction = (identifier) =>
            {
                this.MiddleButtonSelected(identifier);
            };

            // The right button opens the media library; its result flag is not used.
            this.ConfigurationPanel.SetRightButton(CALocalize.LocalizedString("Add"),Stop_Motion_Studio.UI.Configuration.CAConfigurationPanel.CAButtonStyle.CAButtonStyleRegular,(bool result) =>
            {
                this.Import();
            });


        }

        public void MiddleButtonSelected(object identifier)
        {
            if ((int)identifier == 0)
            {
                  this.ShowForegroundItems();
            }
            else
            {
                this.ShowMediaItems();
            }
        }


        private void Import()
        {
            var dialog = new CANavigationView();
            
            var  library = new CAProjectMediaLibraryViewController(this.mProject);
            // Only PNG files are offered.
            library.SupportedMimetypes = new string[] { "image/png" };
            library.SetNavigationView(dialog);
            
            // Picking an item closes the dialog, switches to the Media list, and selects and
            // previews the file.
            library.DidSelectHandler = (item) =>
            {
                dialog.Close();

                this.ConfigurationPanel.SelectButtonWithIdentifier(1);

                string identifier = item.Identifier as string;

                this.SetSelectedIdentifier(identifier);

                this.UpdateForeground(identifier);

            };

            // The dialog is attached to the ancestor named ConfigurationAnchor; without one,
            // nothing is shown.
            FrameworkElement sender = StopMotionStudio.Util.CAVisualTreeHelperExtension.FindAncestor(this,"ConfigurationAnchor");


            if (sender != null)
            {
                var grid = sender as Microsoft.UI.Xaml.Controls.Grid;
                dialog.Show(library, grid);
            }
        }

    
        public void PrepareForProject(CAProject project)
        {
            this.mProject = project;

            // A null project foreground is recorded as None. That way the None item is selected
            // and the later CompareTo calls have a value to work on.
            this.lastSelected     = this.mProject.Foreground != null ? this.mProject.Foreground : FOREGROUND_NONE;
            this.originalSelected = this.lastSelected;

            this.ConfigurationPanel.SelectButtonWithIdentifier(0);
        }

        private void ShowForegroundItems()
        {
            var items = CAThemeAssetProvider.GetForegrounds();
            // None is placed first, ahead of the theme foregrounds.
            var none = new CASelectionItem(FOREGROUND_NONE ) { Identifier = FOREGROUND_NONE, Label = CALocalize.Localize("None") };
            items.Insert(0, none);

            this.SetItems(items);
            this.UnselectAll();
            // The current choice is marked again if it appears in this list.
            this.SetSelectedIdentifier(this.lastSelected);

            // Any pick, None included, is previewed at once.
            this.DidChangeBlock = (item) =>
            {
                string identifier = item.Identifier as string;
                this.UpdateForeground(identifier);
            };

            this.Info = string.Empty;
        }

        private async void ShowMediaItems()
        {
            CAMediaFiles mfSV = new();
            // Loads the project's PNG images. The list is replaced only after this completes.
            var list = await mfSV.GetProjectMediaAsync(this.mProject, new string[] { "image" }, "png");
            var items = new List<CASelectionItem>();

            foreach (var item in list)
            {
                var casItem = new CASelectionItem(Path.GetFileName(item.File), item.File, item.Name);
                items.Add(casItem);
            }

            this.SetItems(items);
            this.UnselectAll();
            this.SetSelectedIdentifier(this.lastSelected);

            this.DidChangeBlock = (item) =>
            {
                string identifier = item.Identifier as string;
                // Items without an identifier are not previewed.
                if (identifier != null && string.IsNullOrEmpty(identifier) == false)
                {
                    this.UpdateForeground(identifier);
                }
            };

            // Shows a hint when there is nothing to pick.
            this.Info = items.Count == 0 ? "Project Media is empty." : string.Empty;
        }

        private void UpdateForeground(string imageName)
        {
            // Only the preview changes here; the project keeps its foreground until commit.
            this.lastSelected = imageName;

            string filepath = imageName;

            CANotificationManager.PostNotification(this, "NotificationDidChangeForeground", new()
            {
                ["foreground"] = filepath
            });
        }

        // ICAConfigurationCancelable

        public void CancelConfiguration()
        {
            // If the choice never changed, there is no preview to revert. A payload without a foreground asks
            // listeners to fall back to the project foreground.
            if (this.originalSelected.CompareTo(this.lastSelected) == 0)
            {
                return;
            }

            CANotificationManager.PostNotification(this, "NotificationDidChangeForeground", new());
        }

        public async void CommitConfiguration()
        {
            if (this.lastSelected == null)
            {
                return;
            }

            // No change since PrepareForProject means there is nothing to write.
            if (this.originalSelected.CompareTo(this.lastSelected) == 0)
            {
                return;
            }

            // Compares against the same text as FOREGROUND_NONE.
            if (this.lastSelected.CompareTo("None") != 0)
            {
                // A theme asset is looked up first, then a project file of that name. If neither
                // resolves, nothing is copied, but the identifier is still stored below.
                string filepath = CAFileManager.GetAssetFile(this.lastSelected);
                if (filepath == null)
                {
                    filepath  = this.mProject.GetFilePath(this.lastSelected);
                }
                if (filepath != null)
                {
                    // The chosen image is copied into the project under the name foreground.png.
                    await this.mProject.CopyFileFromExternal(filepath, "foreground.png");
                }
              
            }
            else
            {
                // None is stored as null, which PrepareForProject turns back into None.
                this.lastSelected = null;
            }

            // Runs only after the copy has finished.
            this.mProject.Foreground = this.lastSelected;
        }
    }
}
