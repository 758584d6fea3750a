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
using static calvirix.stopmotionstudio.project.CAFilmStripColorizerAction;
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
        private async void AddAudioToFrame(CAAudioClip.AudioClipType type, Windows.Storage.StorageFile file, string name, CAFrame frame)
        {
            string filePath = null;
            string toFilename = null;
            if (!await AskUserToReplaceAudio())
            {
                DLog.Debug("do not replace audio.");
                return;
            }
            filePath = file.Path;
            try
            {
                if (name != null)
                {
                    toFilename = String.Format("{0}.m4a", name);
                }
                else
                {
                    toFilename = String.Format("audio-{0}.m4a", CAUtil.createUUID());
                }

                // Only a file whose content type is exactly "audio/mp4" (compared
                // case-insensitively) is copied as it is. Any other type, or a null content type,
                // goes through the transcode, so every stored clip gets the .m4a name built above.
                if (file.ContentType != null && file.ContentType.ToLower().Equals("audio/mp4"))
                {
                    DLog.Debug("m4a detected. Skip trancode.");
                }
                else
                {
                    // Transcode
                    var cacheImportFolder = await CAFileManager.GetCacheFolderWithNameAsync("audioimportcache");

                    var ai = new CAAudioImportTask(this);
                    // ReplaceExisting makes a second import with the same name overwrite the
                    // earlier cached transcode instead of failing.
                    var tempExport = await cacheImportFolder.CreateFileAsync(toFilename, CreationCollisionOption.ReplaceExisting);
                    if (await ai.WriteMP4AudioTrack(file, tempExport))
                    {
                        filePath = tempExport.Path;
                    }
                    else
                    {
                        // If the transcode fails, the method stops before anything is copied into
                        // the project, and the frame keeps its old audio. The finally block still
                        // refreshes the GUI.
                        return;
                    }
                }

                // This copies either the original file or the transcoded cache file into the
                // project under toFilename, so the clip's FileName always matches the copied file.
                await this.mProject.CopyFileFromExternal(filePath, toFilename);

                CAAudioClip clip = new CAAudioClip
                {
                    Type = type,
                    Name = name,
                    FileName = toFilename,
                };
                // Setting the new clip replaces any earlier audio on the frame. The user has
                // already agreed to this in the prompt above.
                frame.Audio = clip;
                UpdateAudioAndSaveProject();
                // Cleared after the clip is attached to the frame and the project is saved.
                // Nothing later in this method reads it.
                toFilename = null;

            }
            catch (Exception excp)
            {
                CAUtil.ShowErrorMessage(excp, "CAFrameEditor", 2514);
            }
            finally
            {
                // Runs on success, on a caught error and on the transcode-failure return. It does
                // not run when the user declines the replacement, because that return comes before
                // the try.
                this.UpdateGUIWithStatus(true);
            }
        }
        private async void ClearUndoCacheFolder()
        {
            try
            {
                var folder = await CAFileManager.GetCacheFolderWithNameAsync("undocache");
                // Deletes the whole undo cache folder. NewCurrentFolder asks CAFileManager for
                // this folder again each time it is used.
                await folder.DeleteAsync();
            }
            catch (Exception exp)
            {
                // Errors are only logged, because this async void method has no caller that could
                // handle them.
                DLog.Error(exp.Message);
            }
        }
        private async Task<IReadOnlyList<StorageFile>> ForceCopyAllExternalImportFiles(IReadOnlyList<StorageFile> files)
        {
            // If every file already has a file-system path, the list is returned unchanged.
            // Otherwise only the files with no path are copied into the cache, and the order of
            // the list is kept.
            if (files.All(f => !String.IsNullOrEmpty(f.Path)))
            {
                return files;
            }
            else
            {

                // Copy all files to cache directory to handle external source
                var cacheFolder = await CAFileManager.GetCacheFolderWithNameAsync("Import");
                var destinationFiles = new List<StorageFile>();

                foreach (var f in files)
                {
                    // GenerateUniqueName keeps two picked files that share a name from overwriting
                    // each other in the Import cache.
                    destinationFiles.Add(String.IsNullOrEmpty(f.Path) ? await f.CopyAsync(cacheFolder, f.Name, NameCollisionOption.GenerateUniqueName) : f);
                }

                return destinationFiles;
            }

        }

        private async Task<StorageFolder> NewCurrentFolder(string undoID)
        {
            StorageFolder currentFolder = await CAFileManager.GetCacheFolderWithNameAsync("undocache");
            // OpenIfExists makes repeated calls with the same undoID return the same folder.
            return await currentFolder.CreateFolderAsync(undoID, CreationCollisionOption.OpenIfExists);

        }
        private async void OnImportImagesFromDocumentClick(object sender, RoutedEventArgs e)
        {
            if (!CanPerformAction("add_images"))
            {
                return;
            }

            try
            {
                var filePicker = InitializeWithWindow(new Windows.Storage.Pickers.FileOpenPicker(), App.WindowHandle);
                filePicker.ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail;
                filePicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary;

                CAImageImportTask.AddFileFilterForImages(filePicker);
                var files = await filePicker.PickMultipleFilesAsync();

                if (files != null && files.Count > 0)
                {
                    await ImportDocumentsFromFiles(files);
                }
            }
            catch (Exception exe)
            {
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
                var videoFile = await filePicker.PickSingleFileAsync();

                if (videoFile != null)
                {
                    await ImportDocumentsFromFiles(new List<StorageFile> { videoFile });
                }
            }
            catch (Exception exe)
            {
                CAUtil.ShowErrorMessage(exe, "CAFrameEditor", 2187);
            }
        }

        /// <summary>
        /// Frames whose CanCopy is false are dropped from the selection. If none are left, an empty
        /// frame list is still placed on the clipboard together with the project path.
        /// </summary>
        private async Task CopyFramesAsync(NSRange selection)
        {
            DLog.Debug($"Copy {selection.length} frames from index:{selection.location}");
            var framesToCopy = mProject.GetFrameList().SubarrayWithRange(selection);

            var notCopibleFrames = new List<CAFrame>();
            foreach (var frame in framesToCopy)
            {
                if (!frame.CanCopy)
                {
                    notCopibleFrames.Add(frame);
                }
            }

            // The non-copyable frames are gathered first and removed in a second pass, because
            // removing items while enumerating the same collection would throw.
            foreach (var invalidFrame in notCopibleFrames)
            {
                framesToCopy.Remove(invalidFrame);
            }

            // Build pasteBoard dictionary with framesTo copy, and project folder path
            var framesEncoded = new List<object>();
            foreach (var frame in framesToCopy)
            {
                framesEncoded.Add(frame.encode());
            }

            // The project path goes along with the frames, so a paste can locate the source
            // project's files.
            Dictionary<string, object> pasteBoardItems = new Dictionary<string, object>{
                        { "UIPASTEBOARD_FRAMES" ,framesEncoded},
                        { "UIPASTEBOARD_LOCATION" , this.mProject.projectPath } };

            string plist = CAFileManager.GetXMLFromDictionary(pasteBoardItems);
            Byte[] plistDataInBytes = Encoding.UTF8.GetBytes(plist);

            InMemoryRandomAccessStream dataStream = new InMemoryRandomAccessStream();
            // The writer is disposed after StoreAsync, so the bytes are already committed to
            // dataStream when it is handed to the DataPackage.
            using (DataWriter writer = new DataWriter(dataStream.GetOutputStreamAt(0)))
            {
                writer.WriteBytes(plistDataInBytes);
                await writer.StoreAsync();
            }

            var data = new DataPackage
            {
                RequestedOperation = DataPackageOperation.Copy
            };
            data.SetData("UIPASTEBOARD_STOPMOTIONSTUDIO", dataStream);

            await CAUtil.SetClipboardContentAsync(data);
        }
    }
}
