/*
 * Base for export jobs over a CAProject. Subclasses implement Export and return a result path or
 * null. They share a single cache folder named "rendercache" and a throttled progress reporter.
 * UpdateProgress posts "NotificationDidUpdateProgress" to CANotificationManager with the fraction
 * done. When it runs on a thread with dispatcher access, it also adds a small preview of the frame
 * at that point of the export.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;

using StopMotionStudio.Util;

using Windows.Storage;

namespace Stop_Motion_Studio.Share
{
    public abstract class CAExport
    {
        protected CAProject mProject;
        private CAImageProducer mImageProducer;
        /// <summary>
        /// Time of the last posted update. It starts at construction, so calls in the first 500 ms
        /// after construction are dropped as well.
        /// </summary>
        private long tickMs = Environment.TickCount64;
        public string currentTaskInfo;

        public CAExport(CAProject project) 
        {
            this.mProject = project;
        }

        public abstract Task<string?> Export(System.Threading.CancellationToken ct = default);

        public static async Task<StorageFolder> GetCleanRenderCacheFolderAsync()
        {
            StorageFolder localFolder = await CAFileManager.GetCacheFolderWithNameAsync("rendercache");
            // Deleting the folder removes everything earlier exports left there, including
            // previous archives. The folder is then requested again from CAFileManager.
            await localFolder.DeleteAsync(StorageDeleteOption.PermanentDelete);
            return await CAFileManager.GetCacheFolderWithNameAsync("rendercache");
        }

        public static async Task<StorageFolder> GetRenderCacheFolderAsync()
        {
            return await CAFileManager.GetCacheFolderWithNameAsync("rendercache");
        }

        protected async void UpdateProgress(double progress)
        {
            // At most one notification goes out per 500 ms. Calls in between are lost, not queued,
            // so a final call with 1.0 that comes soon after the previous one is never posted.
            if (Environment.TickCount64 - tickMs < 500)
            {
                return;
            }
            this.tickMs = Environment.TickCount64;
            // The producer is created on first use and reused for every later preview.
            if (mImageProducer == null)
            {
                mImageProducer = new CAImageProducer(this.mProject);
            }

            if (mProject == null || mProject.GetFrameList() == null)
            {
                calvirix.stopmotionstudio.log.DLog.Debug("No project or framelist.");
                return;
            }

            // create the notification dict
            Dictionary<string, object> dict = new() { { "progress", progress } };
            // add a potential new preview image
            int frameindex = (int)(mProject.GetFrameList().Count * progress);

            // Check if it is needed to create an preview image for this thread
            // only on the UI thread
            DispatcherQueue dq = DispatcherQueue.GetForCurrentThread();
            bool hasThreadAccess = dq != null && dq.HasThreadAccess;

            // The index scales progress over the frame count: 40 frames at 0.5 gives 20. At 1.0
            // the index equals the count, so no preview is made. A preview is only rendered when
            // the current thread has dispatcher access.
            if (frameindex < mProject.GetFrameList().Count
                && hasThreadAccess
                )
            {
                // create a new preview image with 400px width
                BitmapImage bi = await mImageProducer.getImageForFrameWithType(mProject.GetFrameList().GetFrameAtIndex(frameindex), CAImageProducer.ImageProducerType.ImageProducerTypePreview, new CASize(400, 225)) as BitmapImage;

                if (bi != null)
                {
                    dict["image"] = bi;
                }
            }
            CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress", dict);
        }
    }
}
