using calvirix.stopmotionstudio.animation;
using calvirix.stopmotionstudio.cameracontroller;
using calvirix.stopmotionstudio.cameramodel;
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.library;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.log.ui;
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
using Stop_Motion_Studio.FrameEditor.Effect;
using Stop_Motion_Studio.Library;
using Stop_Motion_Studio.ProjectExplorer;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Capture;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.FrameEditor.Animatic;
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
using Info = Stop_Motion_Studio.FrameEditor.CAInfoPanelData;
using Symbols = Microsoft.UI.Xaml.Controls.Symbol;

namespace StopMotionStudio.FrameEditor
{
    public sealed partial class CAFrameEditorPage : Page, CACaptureView.CACaptureViewListener
    {
        private async void AddFiles()
        {
            if (!CanPerformAction("add_files"))
            {
                return;
            }

            try
            {
                FileOpenPicker picker = InitializeWithWindow(new FileOpenPicker(), App.WindowHandle);
                picker.ViewMode = PickerViewMode.Thumbnail;
                picker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;
                CAImageImportTask.AddFileFilterForImages(picker);
                CAAudioImportTask.AddFileFilterForAudio(picker);
                CAVideoImportTask.AddFileFilterForVideo(picker);

                IReadOnlyList<StorageFile> files = await picker.PickMultipleFilesAsync();
                if (files != null && files.Count > 0)
                {
                    await ImportDocumentsFromFiles(files);
                }
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAFrameEditor", 1474, null);
            }
        }

        /// <summary>
        /// Replaces every non-capture frame in the selection with a blend of itself and up to two
        /// preceding frames. Each original image is first saved to an undo folder shared by the
        /// whole run, so a single undo restores every frame changed here.
        /// </summary>
        private async void MergeFrames(NSRange selection)
        {
            string undoID = CAUtil.createUUID();
            List<CAFrame> undoFrames = new List<CAFrame>();
            CAImageProducer imageProducer = new CAImageProducer(mProject);

            for (int i = 0; i < selection.length; i++)
            {
                CAFrame frame = mProject.GetFrameList().GetFrameAtIndex(selection.location + i);
                // Capture frames stay as they are. They are also never used as blend sources
                // below, so a capture neighbour counts as missing.
                if (frame.type == CAFrame.FrameType.FrameTypeCapture)
                {
                    continue;
                }

                SoftwareBitmap image = await imageProducer.GetSoftwareBitmapForFrameAsync(frame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame, null);

                // Either earlier image may remain null. This happens for the first frames of the
                // list or beside capture frames, and MergeImage receives the nulls as they are.
                SoftwareBitmap previousImage = null;
                CAFrame previousFrame = mProject.GetFrameList().GetPreviousFrame(frame);
                if (previousFrame != null && previousFrame.type != CAFrame.FrameType.FrameTypeCapture)
                {
                    previousImage = await imageProducer.GetSoftwareBitmapForFrameAsync(previousFrame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame, null);
                }

                SoftwareBitmap secondPreviousImage = null;
                // The second earlier frame is looked up even when the first earlier one is a
                // capture frame. Only the capture frame's own image is skipped.
                if (previousFrame != null)
                {
                    CAFrame secondPreviousFrame = mProject.GetFrameList().GetPreviousFrame(previousFrame);
                    if (secondPreviousFrame != null && secondPreviousFrame.type != CAFrame.FrameType.FrameTypeCapture)
                    {
                        secondPreviousImage = await imageProducer.GetSoftwareBitmapForFrameAsync(secondPreviousFrame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame, null);
                    }
                }

                SoftwareBitmap mergedImage = await CAImageUtil.MergeImage(image, previousImage, secondPreviousImage);

                // The original image is written before the merged one is stored. If saving fails,
                // the frame is left unchanged instead of losing its only copy.
                StorageFolder undoFolder = await GetUndoCacheWithID(undoID, true);
                // Undo files are named by frame ID, so each frame has one file in this undo
                // folder. ReplaceExisting overwrites any file left behind.
                StorageFile undoFile = await undoFolder.CreateFileAsync(frame.frameID, CreationCollisionOption.ReplaceExisting);
                await CAFileManager.SaveSoftwareBitmapToFileAsync(image, undoFile.Path, CACaptureImageFormatDefinition.CACaptureImageFormat.PNG, 1d, mProject.GetProjectImageSize());
                undoFrames.Add(frame);

                await imageProducer.StoreImageForFrame(mergedImage, frame);
            }

            // The undo action is registered after the loop only. If an exception stops the loop
            // partway, the frames already merged have no undo entry.
            CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Merge"), () => RestoreFramesFromUndoCache(undoID, undoFrames));
            FrameByFrameView.UpdateFrames(undoFrames);
            FramePreviewView.UpdateFrame(mProject.GetFrameList().FrameAtPlayhead);
        }

        /// <summary>
        /// Returns (null, null) when the clipboard holds no readable data for this format. It
        /// returns the location with an empty list when the data has no frame array. Entries that
        /// are not dictionaries are skipped, so the list can be shorter than what was copied.
        /// </summary>
        private async Task<(string location, List<CAFrame> frames)> ReadFramesFromPasteboardAsync()
        {
            DataPackageView content = Clipboard.GetContent();
            if (!content.Contains("UIPASTEBOARD_STOPMOTIONSTUDIO"))
            {
                DLog.Debug("No valid pasteboard data.");
                return (null, null);
            }

            object data = await content.GetDataAsync("UIPASTEBOARD_STOPMOTIONSTUDIO");
            IRandomAccessStream stream = data as IRandomAccessStream;
            if (stream == null)
            {
                DLog.Debug("Clipboard data is not in expected stream format.");
                return (null, null);
            }

            string xml;
            using (DataReader reader = new DataReader(stream.GetInputStreamAt(0)))
            {
                // Reads the whole stream at once. The size is cast to uint, so this assumes the
                // payload is under 4 GB.
                await reader.LoadAsync((uint)stream.Size);
                byte[] bytes = new byte[stream.Size];
                reader.ReadBytes(bytes);
                xml = Encoding.UTF8.GetString(bytes);
            }

            Dictionary<string, object> dictionary = CAFileManager.GetDictonaryFromXML(xml);
            if (dictionary == null)
            {
                DLog.Debug("Failed to deserialize clipboard XML data.");
                return (null, null);
            }

            // The indexer throws KeyNotFoundException if either key is missing. The "as" casts
            // only handle values of the wrong type.
            string location = dictionary["UIPASTEBOARD_LOCATION"] as string;
            object[] frameEntries = dictionary["UIPASTEBOARD_FRAMES"] as object[];
            if (frameEntries == null)
            {
                DLog.Debug("No frames found in clipboard data.");
                return (location, new List<CAFrame>());
            }

            List<CAFrame> frames = new List<CAFrame>();
            foreach (object entry in frameEntries)
            {
                if (entry is Dictionary<string, object> frameDictionary)
                {
                    frames.Add(new CAFrame(frameDictionary));
                }
                else
                {
                    DLog.Debug("Skipping invalid frame entry: " + (entry?.GetType().Name ?? "null"));
                }
            }

            return (location, frames);
        }

        private async Task<ContentDialogResult> ShowDialogAsync(ContentDialog dialog)
        {
            // A ContentDialog needs the page's XamlRoot in WinUI 3 before ShowAsync can display
            // it.
            dialog.XamlRoot = XamlRoot;
            return await dialog.ShowAsync();
        }

        /// <summary>
        /// Shows at most one wait overlay. Later calls return while one is set. The overlay shares
        /// the page's cancellation source, so cancelling it reaches the running operation.
        /// </summary>
        private async void ShowWaitView()
        {
            if (waitView != null)
            {
                return;
            }

            waitView = new CAWaitView(null);
            waitView.CancellationTokenSource = mCancellationTokenSource;
            waitView.XamlRoot = ModalBlockView.XamlRoot;
            await waitView.ShowAsync();
        }
    }
}
