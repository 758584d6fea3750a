/*
 * Lets the user choose image, audio and video files in one multi-select picker, passes any chosen
 * files to ImportDocumentsFromFiles, and shows content dialogs over this page.
 */
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.AppLifecycle;
using Newtonsoft.Json;
using Stop_Motion_Studio;
using Stop_Motion_Studio.Capture;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.FrameEditor.Audio;
using Stop_Motion_Studio.ProjectExplorer;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Capture;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Provider;
using Windows.Storage.Streams;
using WinRT;
using DataPackage = Windows.ApplicationModel.DataTransfer.DataPackage;
using DataPackageOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation;
using Symbols = Microsoft.UI.Xaml.Controls.Symbol;

namespace StopMotionStudio.FrameEditor
{
    public sealed partial class CAFrameEditorPage : Page, CACaptureView.CACaptureViewListener
    {
        private async void AddFiles()
        {
            // When CanPerformAction refuses "add_files", the method returns before any picker is
            // shown.
            if (!CanPerformAction("add_files"))
            {
                return;
            }

            try
            {
                // Binds the picker to App.WindowHandle, because a desktop WinUI picker needs an
                // owner window to open.
                FileOpenPicker picker = InitializeWithWindow(new FileOpenPicker(), App.WindowHandle);
                picker.ViewMode = PickerViewMode.Thumbnail;
                picker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;
                // All three filters go on the same picker, so one selection can mix images, audio
                // and video.
                CAImageImportTask.AddFileFilterForImages(picker);
                CAAudioImportTask.AddFileFilterForAudio(picker);
                CAVideoImportTask.AddFileFilterForVideo(picker);

                IReadOnlyList<StorageFile> files = await picker.PickMultipleFilesAsync();
                // Cancelling the picker yields no files, so the import runs only when at least one
                // file was chosen.
                if (files != null && files.Count > 0)
                {
                    await ImportDocumentsFromFiles(files);
                }
            }
            catch (Exception ex)
            {
                // A caller cannot await an async void method, so any failure while picking or
                // importing is reported to the user here.
                CAUtil.ShowErrorMessage(ex, "CAFrameEditor", 1474, null);
            }
        }



        private async Task<ContentDialogResult> ShowDialogAsync(ContentDialog dialog)
        {
            // WinUI needs XamlRoot set before ShowAsync, and this page's root puts the dialog in
            // the page's window.
            dialog.XamlRoot = XamlRoot;
            return await dialog.ShowAsync();
        }

    }
}
