/*
 * Imports a video file into a project as a list of image frames, plus its audio track when one can
 * be extracted. ImportVideo runs its steps in order: it reads the video properties, shows a trim
 * dialog for begin and end times, may show a crop dialog, then samples evenly spaced thumbnails in
 * parallel and stores each one as a frame through an image producer. While sampling runs, a wait
 * dialog shares the instance's cancellation token source, so cancelling it stops the remaining
 * work. Extracted audio is copied into the project and attached to the first frame.
 */
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio.ProjectExplorer;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.ViewManagement;
using Windows.UI.Popups;

using calvirix.stopmotionstudio.log;
using StopMotionStudio.UI;
using Windows.Graphics.Imaging;
using Windows.Media.Editing;

namespace Stop_Motion_Studio.FrameEditor;

internal class CAVideoImportTask
{
    private CAProject mProject;
    /// <summary>
    /// A new source replaces this one on each call that passes no token, and the previous source is
    /// cancelled first, so a new import stops an unfinished one started by the same instance.
    /// </summary>
    private CancellationTokenSource? mCancellationTokenSource;
    private FrameworkElement mContext;
    private CAWaitView? waitView;

    public CAVideoImportTask(FrameworkElement context)
    {
        mContext = context;
    }

    internal static void AddFileFilterForVideo(FileOpenPicker openPicker)
    {
        openPicker.FileTypeFilter.Add(".mp4");
        openPicker.FileTypeFilter.Add(".mov");
        openPicker.FileTypeFilter.Add(".wmv");
        openPicker.FileTypeFilter.Add(".flv");
        openPicker.FileTypeFilter.Add(".avi");
        openPicker.FileTypeFilter.Add(".mpeg");
        openPicker.FileTypeFilter.Add(".mp4v");
        openPicker.FileTypeFilter.Add(".ogv");
        openPicker.FileTypeFilter.Add(".mkv");
        openPicker.FileTypeFilter.Add(".webm");
        openPicker.FileTypeFilter.Add(".3gp");
        openPicker.FileTypeFilter.Add(".3g2");
        openPicker.FileTypeFilter.Add(".hevc");
        openPicker.FileTypeFilter.Add(".avchd");
        openPicker.FileTypeFilter.Add(".wmp");
    }

    async private Task<ContentDialogResult> ShowDialogAsync(FrameworkElement element, ContentDialog dialog)
    {
        dialog.XamlRoot = element.XamlRoot;
        var result = await dialog.ShowAsync();
        return result;
    }

    /// <summary>
    /// Returns null when the file is null, when the trim or crop dialog is dismissed, or when
    /// cancellation is requested. Otherwise it returns the frames that were stored, in time order.
    /// Throws when the video reports zero duration or zero width.
    /// </summary>
    async public Task<List<CAFrame>?> ImportVideo(CAProject project, StorageFile file, CancellationToken ct = default)
    {
        // A caller-supplied token is used as given, so the wait view, which receives
        // mCancellationTokenSource, can cancel this import only when no token was passed.
        if (ct == default(CancellationToken))
        {
            mCancellationTokenSource?.Cancel();
            mCancellationTokenSource = new CancellationTokenSource();
            ct = mCancellationTokenSource.Token;
        }
        if (file == null)
        {
            return null;
        }
        var videoProperties = await file.Properties.GetVideoPropertiesAsync();
        var duration = videoProperties.Duration;
        if (duration.TotalMilliseconds == 0 || videoProperties.Width == 0)
        {
            throw new Exception("This video file appears to be damaged or is in an unsupported format. Please try converting the video to a MP4.");
        }

        int beginInMS = -1;
        int endInMS = -1;

        CAVideoTrimmViewController trimmingViewController = new CAVideoTrimmViewController(file);
        ContentDialogResult result = await ShowDialogAsync(mContext, trimmingViewController);

        if (result != ContentDialogResult.Primary)
        {
            return null;
        }
        beginInMS = trimmingViewController.Begin;
        endInMS = trimmingViewController.End;

        mProject = project;

        var projectSize = mProject.GetProjectImageSize();
        List<Windows.Storage.StorageFile> filesToProcess = new();
        filesToProcess.Add(file);

        CAImageCroppingViewController cropView = new CAImageCroppingViewController(filesToProcess, true, projectSize);
        // The crop dialog is shown only when CheckImage returns true.
        if (await cropView.CheckImage())
        {
            _ = await ShowDialogAsync(mContext, cropView);
        }
        if (cropView.isCanceled || ct.IsCancellationRequested)
        {
            return null;
        }

        ShowWaitView();
        try
        {
            var mediaClip = await MediaClip.CreateFromFileAsync(file).AsTask(ct);
            var mediaComposition = new Windows.Media.Editing.MediaComposition();
            mediaComposition.Clips.Add(mediaClip);

            // Get video properties for FPS and dimensions
            duration = mediaComposition.Duration;
            int totalDurationInMS = (int)duration.TotalMilliseconds;
            int fps = mProject.FPS;
            int maxFramesPerClip = 300; // Maximum frames to extract per clip to handle ~1 min videos at 5 FPS

            // Default to full video if not specified
            beginInMS = beginInMS == -1 ? 0 : beginInMS;
            endInMS = endInMS == -1 ? totalDurationInMS : endInMS;
            int durationInMS = endInMS - beginInMS;

            // Calculate number of frames to import based on FPS and clip duration
            // Cap at maxFramesPerClip to handle longer videos
            int calculatedFrames = (int)((durationInMS / 1000.0) * fps);
            // For example, a 4000 ms range at 12 FPS gives 48 frames and an interval of 4000 / 48
            // = 83 ms by integer division. A 90 s range at 5 FPS gives 450, which is clamped to
            // 300. A 50 ms range at 12 FPS gives 0, which is raised to 1.
            int numberOfFramesToImport = Math.Clamp(calculatedFrames, 1, maxFramesPerClip);

            // Interval between frames based on calculated total frames
            long interval = durationInMS / numberOfFramesToImport;

            var size = mProject.GetProjectImageSize();
            var isCropEnabled = CADataManager.BoolValueForKey("IMAGEPICKER_CROP_IMAGES", false);
            int maxDimension = (int)Math.Max(size.Width, size.Height);

            // Pre-allocate results array, results are inserted at correct index to preserve frame order
            var results = new CAFrame[numberOfFramesToImport];
            // Only tasks that reach the end of sampling increment this, whether or not storing
            // succeeded, and it drives the progress value.
            int completedCount = 0;

            // Limit concurrency to avoid overwhelming device
            int maxConcurrency = Math.Min(4, Environment.ProcessorCount);
            // Each iteration takes a slot before starting its task, and that task's finally block
            // returns the slot, so at most maxConcurrency frames decode at once.
            using var semaphore = new SemaphoreSlim(maxConcurrency);

            var tasks = new List<Task>();
            for (var i = 0; i < numberOfFramesToImport; i++)
            {
                // Waiting here throttles task creation itself. A cancellation during the wait
                // throws OperationCanceledException, which ends the import with null.
                await semaphore.WaitAsync(ct);
                // Copies the loop variable so each closure keeps its own index.
                int index = i;

                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        if (ct.IsCancellationRequested)
                        {
                            return;
                        }

                        // For example, with begin 2000 ms, interval 83 ms and index 3, the frame
                        // is sampled at 2249 ms.
                        var currentTime = TimeSpan.FromMilliseconds(beginInMS + index * interval);
                        var imageStream = await mediaComposition.GetThumbnailAsync(currentTime, maxDimension, 0, Windows.Media.Editing.VideoFramePrecision.NearestFrame).AsTask(ct);
                        var decoderer = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(imageStream).AsTask(ct);
                        var bitmap = await decoderer.GetSoftwareBitmapAsync().AsTask(ct);

                        if (bitmap == null) return;

                        if (isCropEnabled)
                        {
                            bitmap = await CAImageUtil.ImageScaledToSizeWithBorder(bitmap, size);
                        }

                        CAImageProducer producer = new CAImageProducer(mProject);
                        CAFrame frame = new CAFrame(CAFrame.FrameType.FrameTypeImage);
                        var success = await producer.StoreImageForFrame(bitmap, frame);
                        if (success)
                        {
                            // Each task writes only its own slot, which keeps time order whatever
                            // order tasks finish in. A failed store leaves the slot null, and it
                            // is filtered out at the end.
                            results[index] = frame;
                        }

                        // Interlocked is needed because tasks finish concurrently. For example,
                        // the 12th completion of 48 reports progress 0.25.
                        int completed = Interlocked.Increment(ref completedCount);
                        double progress = (double)completed / numberOfFramesToImport;
                        CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress", new Dictionary<string, object> { { "progress", progress } });
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception e) { DLog.Exception(e); }
                    finally
                    {
                        semaphore.Release();
                    }
                }, ct));
            }
            // Exceptions are caught inside each task, so failed frames don't fault the whole set.
            // A task cancelled before it starts makes this await throw, and the outer catch turns
            // that into null.
            await Task.WhenAll(tasks);

            if (ct.IsCancellationRequested)
            {
                return null;
            }

            DLog.Debug("Start audio import for video file.");
            var folder = await CAFileManager.GetCacheFolderWithNameAsync("Audio");
            var audioFileName = CAFileManager.GetSuggestedName("audio");
            var newFile = await folder.CreateFileAsync(audioFileName + ".mp4").AsTask(ct);

            bool hasAudio;
            try
            {
                // Any exception other than cancellation counts as having no audio. Deletion of the
                // temporary file is started without being awaited, and frame import continues.
                hasAudio = await new Stop_Motion_Studio.FrameEditor.Audio.CAAudioImportTask(null).WriteMP4AudioTrack(file, newFile, ct);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                DLog.Debug("Video has no usable audio, importing frames only: " + e.Message);
                hasAudio = false;
                _ = newFile.DeleteAsync();
            }

            // Audio is attached only to the first frame, and only if that frame was stored.
            // Otherwise the extracted file stays in the cache unused.
            if (hasAudio && results.Length > 0 && results[0] != null)
            {
                await mProject.CopyFileFromExternal(newFile, audioFileName);
                var audioClip = new CAAudioClip();
                audioClip.Name = file.DisplayName;
                audioClip.FileName = audioFileName;
                results[0].Audio = audioClip;
            }
            DLog.Debug("Finished audio import for video file.");

            return results.Where(f => f != null).ToList();
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        finally
        {
            // Runs on every exit from the try block, so the wait dialog closes on success,
            // cancellation and errors alike.
            HideWaitView();
        }


    }

    /// <summary>
    /// The dialog is shown without being awaited, so the import continues while it is open.
    /// </summary>
    private void ShowWaitView()
    {
        waitView = new CAWaitView(null);
        waitView.CancellationTokenSource = mCancellationTokenSource;
        ShowDialogAsync(mContext, waitView);
    }

    private void HideWaitView()
    {
        waitView?.Hide();
        waitView = null;
    }
}
