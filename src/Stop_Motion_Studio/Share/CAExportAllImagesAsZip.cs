/*
 * Builds a zip archive of a project's images. A uniquely named folder inside the cleared render
 * cache receives a copy of each frame's JPEG, renamed by position. Any "raw-" files are copied
 * too, renamed by the order of their frame IDs. The folder is then zipped to "<project name>.zip"
 * beside it. Cancellation is checked between files and surfaces as OperationCanceledException.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using System;
using System.Collections.Generic;
using Windows.Storage;

namespace Stop_Motion_Studio.Share
{
    class CAExportAllImagesAsZip : CAExport
    {
        internal CAExportAllImagesAsZip(CAProject project) : base(project)
        {
        }

        public override async System.Threading.Tasks.Task<string?> Export(System.Threading.CancellationToken ct = default)
        {
            string projectName = CAFileManager.MakeValidFileName(mProject.Name);

            string exportName = String.Format("{0}.{1}", projectName, "zip");
            CAFrameList framelist = mProject.GetFrameList();
            int framecount = framelist.Count;
            // Clearing the cache means each run starts empty. The copies go into a UUID subfolder,
            // so the archive, which is written to the parent, is not among the files being zipped.
            StorageFolder parent = await CAExport.GetCleanRenderCacheFolderAsync();
            StorageFolder replicaRoot = await parent.CreateFolderAsync(CAUtil.createUUID());
            string imageFolder = replicaRoot.Path;

            try
            {
                for (int i = 0; i < framecount; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    CAFrame frame = framelist.GetFrameAtIndex(i);
                    string srcFn = mProject.GetFilePath(String.Format("frame-{0}.{1}", frame.frameID, "jpg"));
                    // Output names follow list position rather than frame ID and are padded to
                    // five digits, so the files sort in order: index 7 becomes frame-00007.jpg.
                    string desFn = String.Format("frame-{0:D5}.{1}", i, "jpg");
                    string desFilePath = System.IO.Path.Combine(imageFolder, desFn);
                    // Frames whose source JPEG is missing are skipped without error, which leaves
                    // a gap in the numbering.
                    if (System.IO.File.Exists(srcFn))
                    {
                        System.IO.File.Copy(srcFn, desFilePath, true);
                    }

                    DLog.Debug(string.Format("CAImagesExportRenderer: Render frame {0}", i));
                }

                //save RAW images
                var rawList = mProject.GetAllFilesStartsWidth("raw-");
                if (rawList.Count > 0)
                {
                    var expandedList = mProject.GetFrameList().GetExpandedFrameList();
                    List<string> uniqueFrameIDList = new List<string>();
                    // Collects each frame ID from the expanded list once, in first-seen order. A
                    // RAW file's number is the position of its frame ID among these distinct IDs.
                    foreach (var item in expandedList)
                    {
                        if (!uniqueFrameIDList.Contains(item.frameID))
                        {
                            uniqueFrameIDList.Add(item.frameID);
                        }
                    }

                    foreach (var raw in rawList)
                    {
                        ct.ThrowIfCancellationRequested();
                        DLog.Debug("CAImagesExportRenderer: Export RAW " + raw);
                        string srcFn = mProject.GetFilePath(raw);

                        // Stripping the prefix recovers the frame ID: raw-abc.dng gives abc. If
                        // abc is the second distinct ID, the copy is named IMG_00001.dng, keeping
                        // the source extension.
                        string withoutPrefix = System.IO.Path.GetFileNameWithoutExtension(srcFn).Replace("raw-", "");
                        int intIndex = uniqueFrameIDList.IndexOf(withoutPrefix);
                        string extension = System.IO.Path.GetExtension(srcFn);
                        string desFn = String.Format("IMG_{0:D5}{1}", intIndex, extension);
                        string desFilePath = System.IO.Path.Combine(imageFolder, desFn);
                        if (System.IO.File.Exists(srcFn))
                        {
                            System.IO.File.Copy(srcFn, desFilePath, true);
                        }
                    }
                }

                // One last cancellation check before the zip step. ReplaceExisting overwrites any
                // archive with the same name.
                ct.ThrowIfCancellationRequested();
                StorageFile file = await parent.CreateFileAsync(exportName, CreationCollisionOption.ReplaceExisting);
                await CAFileManager.ZipFileAsync(imageFolder, file.Path, this, ct);
                return file.Path;
            }
            catch (System.OperationCanceledException)
            {
                // Both handlers log and rethrow, so the caller still sees the cancellation or
                // failure. The copied files stay in the render cache.
                DLog.Debug("CAExportAllImagesAsZip: Export was cancelled by user.");
                throw;
            }
            catch (Exception e)
            {
                DLog.Error("CAExportAllImagesAsZip: Export failed with error: " + e.Message);
                throw;
            }
        }
    }
}
