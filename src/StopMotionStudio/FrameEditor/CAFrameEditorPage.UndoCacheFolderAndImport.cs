/*
 * Manages the undo cache folder and lets the user import images or a video through a file picker.
 * The undo cache lives in a cache folder named "undocache". Each undo step gets its own subfolder,
 * and the whole folder can be cleared at once. Both import handlers first check CanPerformAction,
 * then show a picker tied to the app window, and pass the chosen files to
 * ImportDocumentsFromFiles.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Stop_Motion_Studio;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.FrameEditor.Audio;
using Windows.UI;
using calvirix.stopmotionstudio;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

using Microsoft.UI.Xaml.Media.Imaging;
using System.Runtime.InteropServices.WindowsRuntime;
using StopMotionStudio.Util;
using StopMotionStudio.Capture;
using System.Linq;
using Stop_Motion_Studio.ProjectExplorer;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;

namespace StopMotionStudio.FrameEditor
{
    public sealed partial class CAFrameEditorPage : Page, CACaptureView.CACaptureViewListener
    {
        /// <summary>
        /// Callers cannot await this async void method, so the deletion may still be running when
        /// they continue.
        /// </summary>
        private async void ClearUndoCacheFolder()
        {
            try
            {
                // Failures here or in DeleteAsync, such as a missing folder, are only logged and
                // never shown to the user.
                var folder = await CAFileManager.GetCacheFolderWithNameAsync("undocache");
                await folder.DeleteAsync();
            }
            catch (Exception exp)
            {
                DLog.Error(exp.Message);
            }
        }

        private async Task<StorageFolder> NewCurrentFolder(string undoID)
        {
            StorageFolder currentFolder = await CAFileManager.GetCacheFolderWithNameAsync("undocache");
            // OpenIfExists means a repeated undoID returns the existing subfolder with its earlier
            // contents, instead of throwing or renaming.
            return await currentFolder.CreateFolderAsync(undoID, CreationCollisionOption.OpenIfExists);

        }
        private async void OnImportImagesFromDocumentClick(object sender, RoutedEventArgs e)
        {
            // If the "add_images" action is not allowed, the method returns before any picker is
            // shown.
            if (!CanPerformAction("add_images"))
            {
                return;
            }

            try
            {
                // The picker is given App.WindowHandle through InitializeWithWindow before use.
                var filePicker = InitializeWithWindow(new Windows.Storage.Pickers.FileOpenPicker(), App.WindowHandle);
                filePicker.ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail;
                filePicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;

                CAImageImportTask.AddFileFilterForImages(filePicker);
                var files = await filePicker.PickMultipleFilesAsync();

                // Cancelling the multi-file picker gives an empty list, so this check skips the
                // import.
                if (files != null && files.Count > 0)
                {
                    await ImportDocumentsFromFiles(files);
                }
            }
            catch (Exception exe)
            {
                // Any picker or import failure is shown as an error message tagged with this
                // page's name and a code.
                CAUtil.ShowErrorMessage(exe, "CAFrameEditor", 1474);
            }
        }

        private async void OnImportVideo(object sender, RoutedEventArgs e)
        {
            if (!CanPerformAction("add_video"))
            {
                return;
            }

            try
            {
                var filePicker = InitializeWithWindow(new Windows.Storage.Pickers.FileOpenPicker(), App.WindowHandle);
                filePicker.ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail;
                filePicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;

                CAVideoImportTask.AddFileFilterForVideo(filePicker);
                // Only one video can be picked; cancelling returns null.
                var videoFile = await filePicker.PickSingleFileAsync();

                if (videoFile != null)
                {
                    // The single video goes through the same ImportDocumentsFromFiles path as
                    // images, wrapped in a one-item list.
                    await ImportDocumentsFromFiles(new List<StorageFile> { videoFile });
                }
            }
            catch (Exception exe)
            {
                CAUtil.ShowErrorMessage(exe, "CAFrameEditor", 2187);
            }
        }

    }
}
