/*
 * Lets the user pick a folder for the project library, either using it directly or first creating
 * a fixed-name subfolder in it. The two rows, identifiers 0 and 1, map to create true and false.
 * The picked or created folder goes to CAProjects.Instance.SetLibraryPath. Nothing goes through
 * the settings store, and the list is not rebuilt after a pick.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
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
using Windows.Storage.Pickers;

namespace Stop_Motion_Studio.Settings
{
    internal class CASettingsLibraryViewController: CASettingsItemsViewPage
    {
        /// <summary>
        /// Awaits both icons before base.Prepare; because the method is async void, the page
        /// constructor returns before the list is shown.
        /// </summary>
        public override async void Prepare()
        {
            CAIconProvider iconProvider = new CAIconProvider();

            CASelectionItem itemManual = new CASelectionItem(0);
            itemManual.SetName("New Library…");
            itemManual.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Add, CAColor.SytemBlue);
            items.Add(itemManual);

            CASelectionItem itemFAQ = new CASelectionItem(1);
            itemFAQ.SetName("Open Library…");
            itemFAQ.BitmapImage = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Library, CAColor.SytemTeal);
            items.Add(itemFAQ);

            base.Prepare();
        }

        protected override void DidSelectItem(CASelectionItem item)
        {
            switch ((int)item.GetIdentifier())
            {
                case 0:
                    ShowOpenProjectLibraryDialog(true);
                    break;
                case 1:
                    ShowOpenProjectLibraryDialog(false);
                    break;
            }
        }

        /// <summary>
        /// async void, so DidSelectItem returns as soon as the picker opens.
        /// </summary>
        private async void ShowOpenProjectLibraryDialog(bool create)
        {
            // A desktop WinUI app must attach a picker to a window handle before showing it;
            // App.WindowHandle supplies that handle.
            FolderPicker folderPicker = InitializeWithWindow(new FolderPicker(), App.WindowHandle);
            folderPicker.SuggestedStartLocation = PickerLocationId.Desktop;
            // The "*" filter accepts any file type.
            folderPicker.FileTypeFilter.Add("*");

            // A null result means the user canceled the picker.
            Windows.Storage.StorageFolder folder = await folderPicker.PickSingleFolderAsync();
            if (folder != null)
            {
                // For "New Library…" the library becomes a new subfolder inside the chosen folder,
                // not the chosen folder itself.
                if (create)
                {
                    // CreateFolderAsync uses the default FailIfExists behaviour, so running this
                    // again in the same parent folder throws. The exception is logged here.
                    try
                    {
                        folder = await folder.CreateFolderAsync("Stop Motion Studio Library");
                    }
                    catch (Exception e)
                    {
                        DLog.Debug("Could not create library folder: " + e.Message, "ShowOpenProjectLibraryDialog", "src\\Settings\\CASettingsLibraryViewController.cs", 76);
                        // Returning skips SetLibraryPath, so the previous library path stays in
                        // effect.
                        return;
                    }
                }

                // Reached with the picked folder for Open, or with the newly created subfolder for
                // New.
                CAProjects.Instance.SetLibraryPath(folder);
            }
            else
            {
                DLog.Debug("Operation canceled.", "ShowOpenProjectLibraryDialog", "src\\Settings\\CASettingsLibraryViewController.cs", 75);
            }
        }

        /// <summary>
        /// Returns the same picker so the call can wrap its constructor inline.
        /// </summary>
        private static FolderPicker InitializeWithWindow(FolderPicker obj, IntPtr windowHandle)
        {
            WinRT.Interop.InitializeWithWindow.Initialize(obj, windowHandle);
            return obj;
        }
    }
}
