/*
 * Turns picked image files into new image frames of a project. File names are ordered so that
 * digit runs compare by value, a cropping dialog may be shown, and then each file is decoded,
 * optionally scaled with a border, and stored on the thread pool, with at most four at a time.
 * Results keep the sorted order, and files that fail are dropped. For more than two files a wait
 * dialog is shown that shares this instance's cancellation source, and any cancellation makes the
 * import return null.
 */
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio.ProjectExplorer;
using Stop_Motion_Studio.Util;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Pickers;

namespace Stop_Motion_Studio.FrameEditor
{
    internal class CAImageImportTask
    {
        // MARK: - Members

        private CAProject mProject;
        /// <summary>
        /// Created only when the caller passes no token, replaced on each such import, and handed
        /// to the wait view so it can cancel the import.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// Element whose XamlRoot hosts every dialog this task shows.
        /// </summary>
        private FrameworkElement mContext;

        // MARK: - Constructor

        public CAImageImportTask(FrameworkElement context)
        {
            mContext = context;
        }

        // MARK: - Public

        public static void AddFileFilterForImages(FileOpenPicker openPicker)
        {
            // Extensions need the leading dot to be accepted by FileOpenPicker.
            openPicker.FileTypeFilter.Add(".jpg");
            openPicker.FileTypeFilter.Add(".jpeg");
            openPicker.FileTypeFilter.Add(".png");
            openPicker.FileTypeFilter.Add(".gif");
            openPicker.FileTypeFilter.Add(".bmp");
            openPicker.FileTypeFilter.Add(".tif");
            openPicker.FileTypeFilter.Add(".tiff");
            openPicker.FileTypeFilter.Add(".webp");
            openPicker.FileTypeFilter.Add(".heic");
        }

        private async Task<ContentDialogResult> ShowDialogAsync(FrameworkElement element, ContentDialog dialog)
        {
            // A WinUI 3 ContentDialog must have its XamlRoot set before it can be shown.
            dialog.XamlRoot = element.XamlRoot;
            return await CAUtil.ShowDialogAsync(dialog);
        }

        public async Task<List<CAFrame>> ImportImages(CAProject project, IReadOnlyList<Windows.Storage.StorageFile> files, CancellationToken ct = default)
        {
            // A default token means the caller gave none, so any earlier import from this instance
            // is cancelled and a fresh source is used.
            if (ct == default)
            {
                mCancellationTokenSource?.Cancel();
                mCancellationTokenSource = new CancellationTokenSource();
                ct = mCancellationTokenSource.Token;
            }

            // Each digit run is left-padded to 10 digits for the sort key, so "img2.png" becomes
            // "img0000000002.png" and sorts before "img10.png", which becomes "img0000000010.png".
            var sortedFiles = files.OrderBy(f => Regex.Replace(f.Name, @"\d+", m => m.Value.PadLeft(10, '0'))).ToList();

            mProject = project;
            // An empty selection yields null, not an empty list.
            if (sortedFiles.Count == 0)
            {
                return null;
            }

            var size = mProject.GetProjectImageSize();
            var imageCroppingViewController = new CAImageCroppingViewController(sortedFiles, false, size);
            // The cropping dialog appears only when CheckImage returns true, and the import stops
            // if it then reports it was not shown.
            if (await imageCroppingViewController.CheckImage())
            {
                await ShowDialogAsync(mContext, imageCroppingViewController);
                if (imageCroppingViewController.WasShown == false)
                {
                    return null;
                }
            }
            if (imageCroppingViewController.isCanceled || ct.IsCancellationRequested)
            {
                return null;
            }

            // Ensure for small amounts of images, our thumbnails and view controller don't show up.
            if (sortedFiles.Count > 2)
            {
                ShowWaitView();
            }

            // The code below may take some time, memory and cpu, therefore we may create too many frames
            // at a given time. Let's limit it to a max of 4, balancing memory usage and speed.
            var totalFiles = sortedFiles.Count;
            var finishedCount = 0;

            // Slots are indexed by sorted position, so the order in which tasks finish cannot
            // reorder the frames, and a failed file leaves its slot null.
            var frames = new CAFrame[totalFiles];
            var isCropEnabled = CADataManager.BoolValueForKey("IMAGEPICKER_CROP_IMAGES", false);
            // For example, 2 processors give 2 workers and 8 processors give 4.
            var maxParallel = Math.Min(4, Environment.ProcessorCount);

            using (var semaphore = new SemaphoreSlim(maxParallel))
            {
                var tasks = new List<Task>();
                for (var i = 0; i < totalFiles; i++)
                {
                    try
                    {
                        // A slot is taken before each task starts, which caps concurrency.
                        // Cancellation while waiting stops new tasks, but tasks already started
                        // are still awaited.
                        await semaphore.WaitAsync(ct);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }

                    // A copy is needed because the lambda would otherwise capture the shared loop
                    // variable.
                    var index = i;
                    var file = sortedFiles[i];
                    tasks.Add(Task.Run(async () =>
                    {
                        try
                        {
                            if (ct.IsCancellationRequested)
                            {
                                // Returning early still runs finally, so the slot is released and
                                // the file is counted.
                                return;
                            }
                            var bitmap = await CAFileManager.GetSoftwareBitmapFromFileAsync(file.Path, size);
                            if (bitmap is null || ct.IsCancellationRequested)
                            {
                                return;
                            }
                            if (isCropEnabled)
                            {
                                bitmap = await CAImageUtil.ImageScaledToSizeWithBorder(bitmap, size);
                            }
                            CAImageProducer imageProducer = new (mProject);
                            CAFrame frame = new (CAFrame.FrameType.FrameTypeImage);

                            if (await imageProducer.StoreImageForFrame(bitmap, frame))
                            {
                                // The frame is kept only when the image was stored.
                                frames[index] = frame;
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (Exception e)
                        {
                            DLog.Debug($"Error importing index {index}: {e}");
                        }
                        finally
                        {
                            // Release happens on every path. Progress counts skipped and failed
                            // files too, so the 3rd file of 12 reports 0.25.
                            semaphore.Release();
                            var progress = (double)Interlocked.Increment(ref finishedCount) / totalFiles;
                            CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress", new Dictionary<string, object>
                            {
                                { "progress", progress }
                            });
                        }
                    }));
                }

                // All tasks must finish before the semaphore is disposed at the end of the using
                // block.
                await Task.WhenAll(tasks);
            }

            HideWaitView();
            if (ct.IsCancellationRequested)
            {
                return null;
            }
            // The list may be shorter than the input, or empty, when files fail.
            return frames.Where(f => f != null).ToList();
        }

        // MARK: - Private

        private void ShowWaitView()
        {
            waitView = new CAWaitView();
            waitView.CancellationTokenSource = mCancellationTokenSource;
            // Not awaited, so the import goes on while the dialog is open.
            ShowDialogAsync(mContext, waitView);
        }

        private void HideWaitView()
        {
            waitView?.Hide();
            waitView = null;
        }

        /// <summary>
        /// Current wait dialog, or null when none is shown.
        /// </summary>
        CAWaitView waitView;
    }
}
