/*
 * Imports a batch of image files as image frames of a project. Files are sorted by name with digit
 * runs zero-padded, checked and optionally shown in a cropping dialog, then decoded and stored in
 * parallel with at most four workers at a time. Each finished file posts a progress notification,
 * and the frames come back in sorted order with failed files dropped. The task's own cancellation
 * token source is shared with the wait view, so the wait view can cancel the import.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Stop_Motion_Studio.ProjectExplorer;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
namespace Stop_Motion_Studio.FrameEditor {
    class CAImageImportTask
    {
        CAProject mProject;
        CancellationTokenSource mCancellationTokenSource;
        Microsoft.UI.Xaml.FrameworkElement mContext;
        CAWaitView waitView;

        public CAImageImportTask(Microsoft.UI.Xaml.FrameworkElement context) {
            mContext = context;
        }

        public static void AddFileFilterForImages(FileOpenPicker openPicker) {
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
		private async Task<ContentDialogResult> ShowDialogAsync(
		    FrameworkElement element,
		    ContentDialog dialog)
		{
		    // A ContentDialog needs a XamlRoot before ShowAsync, so it takes the root of the given
		    // element.
		    dialog.XamlRoot = element.XamlRoot;
		    ContentDialogResult result = await dialog.ShowAsync();
		    return result;
		}

		public async Task<List<CAFrame>> ImportImages(CAProject project, IReadOnlyList<StorageFile> files, CancellationToken ct = default) {
			// With no caller token, any earlier import by this instance is cancelled and a fresh
			// source is made. Only this internal source is handed to the wait view.
			if (ct == default) {
                mCancellationTokenSource?.Cancel();
                mCancellationTokenSource = new CancellationTokenSource();
                ct = mCancellationTokenSource.Token;
            }
            
            // Digit runs are padded to ten digits, so "img2.png" becomes "img0000000002.png" and
            // sorts before "img10.png" ("img0000000010.png").
            var sortedFiles = files.OrderBy(f => Regex.Replace(f.Name, @"\d+", m => m.Value.PadLeft(10, '0'))).ToList();
            this.mProject = project;
            // An empty selection returns null, not an empty list.
            if (sortedFiles.Count == 0) {
                return null;
            }

            var size = this.mProject.GetProjectImageSize();

			var imageCroppingViewController = new StopMotionStudio.FrameEditor.CAImageCroppingViewController(sortedFiles, false, size);
			var fileChecked = await imageCroppingViewController.CheckImage();

			if (fileChecked) {
				ContentDialogResult result = await ShowDialogAsync(mContext, imageCroppingViewController);
			} 
			
			// Closing the cropping dialog with cancel, or a cancelled token, also returns null.
			if (imageCroppingViewController.isCanceled || ct.IsCancellationRequested) {
                return null;
            }
            
            // With one or two files no wait view appears; HideWaitView copes with that because it
            // checks for null.
            if (sortedFiles.Count > 2) {
				ShowWaitView();
            }
			
			int totalFiles = sortedFiles.Count;
			int finishedCount = 0;
			
			// Each worker writes to the slot of its sorted position, so frames keep file order
			// even when they finish out of order.
			var framesArray = new CAFrame[totalFiles];

			var isCropEnabled = CADataManager.BoolValueForKey("IMAGEPICKER_CROP_IMAGES", false);
			
			// For example, eight cores give 4 workers and two cores give 2.
			var maxConcurrency = Math.Min(4, Environment.ProcessorCount);
			using var semaphore = new SemaphoreSlim(maxConcurrency);

			var tasks = new List<Task>();

			for (var i = 0; i < totalFiles; i++) {
			    try {
			        // A slot is taken before each task starts and is released in its finally. If
			        // cancellation comes while waiting, the loop stops, but tasks already started
			        // are still awaited.
			        await semaphore.WaitAsync(ct);
			    }
			    catch (OperationCanceledException) {
			        break;
			    }
			
			    var index = i; 
			    var file = sortedFiles[i];
			
			    // CancellationToken.None makes sure the body always runs, so its finally always
			    // releases the slot and counts progress.
			    tasks.Add(Task.Run(async () => {
			        try {
			            if (ct.IsCancellationRequested) return;
			
			            var bitmap = await CAFileManager.GetSoftwareBitmapFromFileAsync(file.Path, size);
			            // A file that can't be decoded leaves a null slot, which is filtered out
			            // at the end.
			            if (bitmap == null || ct.IsCancellationRequested) return;
			
			            if (isCropEnabled) {
			                bitmap = await CAImageUtil.ImageScaledToSizeWithBorder(bitmap, size);
			            }

			            var producer = new CAImageProducer(mProject);
			            var frame = new CAFrame(CAFrame.FrameType.FrameTypeImage);

			            if (await producer.StoreImageForFrame(bitmap, frame)) {
			                framesArray[index] = frame;
			            }
			        }
			        catch (OperationCanceledException) { }
			        catch (Exception ex) {
			            DLog.Debug($"Error importing index {index}: {ex}");
			        }
			        finally {
			            semaphore.Release();
						// Skipped and failed files count as finished too. For example, 3 of 12
						// files gives a progress of 0.25.
						var currentCount = Interlocked.Increment(ref finishedCount);
			            double progress = (double)currentCount / totalFiles;

						CANotificationManager.PostNotification(
						    this,
						    "NotificationDidUpdateProgress",
						    new Dictionary<string, object> { { "progress", progress } }
						);
			        }
			    }, CancellationToken.None));
			}

			// All workers must end before the semaphore is disposed at method exit.
			await Task.WhenAll(tasks);
			
			HideWaitView();

			if (ct.IsCancellationRequested) {
                return null;
            }
            
            // Nulls are removed, so the list can be empty when every file fails.
            return framesArray.Where(f => f != null).ToList();
		}

		private void ShowWaitView() {
			this.waitView = new CAWaitView(null);
			this.waitView.CancellationTokenSource = this.mCancellationTokenSource;
			// This is not awaited, so the dialog stays open while the import runs, until
			// HideWaitView closes it.
			ShowDialogAsync(mContext, this.waitView);
		}
		private void HideWaitView() {
			this.waitView?.Hide();
			this.waitView = null;
		}
    }
}
