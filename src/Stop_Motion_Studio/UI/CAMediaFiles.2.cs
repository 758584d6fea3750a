/*
 * Collects the files in one folder, keeping only images, audio or videos of the requested kinds.
 * It skips hidden files, names starting with frame-, preview-, thumb- or canvas-, and the files
 * foreground.png and backdrop.jpg. GetProjectMediaAsync runs this on a project's folder, then
 * replaces each item's generic kind name with the name the project stores for that file, when
 * there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using calvirix.stopmotionstudio;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;

namespace Stop_Motion_Studio.UI
{
    class CAMediaFiles
    {
        public async Task<List<CAMediaItem>> GetProjectMediaAsync(CAProject project, string[] fileTypes = null, string filter = null)
        {
            List<CAMediaItem> items = await GetFilesInPathAsync(project.projectPath, fileTypes, filter);
            foreach (CAMediaItem item in items)
            {
                // Directory.GetFiles returns full paths, so only the bare file name is used to
                // look up the project's stored name.
                string name = System.IO.Path.GetFileName(item.File);
                string metaName = project.GetNameForFile(name);
                // A blank or whitespace name from the project leaves the generic Image, Audio or
                // Video name in place.
                if (!string.IsNullOrWhiteSpace(metaName))
                {
                    item.Name = metaName;
                }
            }
            return items;
        }

        public async Task<List<CAMediaItem>> GetFilesInPathAsync(string atPath, string[] fileTypes, string filter = null, bool preview = true)
        {
            List<CAMediaItem> items = new List<CAMediaItem>();
            // A missing folder, or a null fileTypes array, yields an empty list rather than an
            // error.
            if (System.IO.Directory.Exists(atPath))
            {
                string[] files = System.IO.Directory.GetFiles(atPath);
                foreach (string file in files)
                {
                    string filename = System.IO.Path.GetFileName(file);
                    string extension = System.IO.Path.GetExtension(file).ToLowerInvariant();
                    // The filter is a case-insensitive suffix on the whole file name: filter
                    // ".png" keeps "shot.PNG" and drops "shot.jpg".
                    if (!string.IsNullOrEmpty(filter) && !filename.EndsWith(filter, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    string[] ignorePrefixes = new string[] { "frame-", "preview-", "thumb-", "canvas-" };
                    if (filename.StartsWith(".") || ignorePrefixes.Any(p => filename.StartsWith(p, StringComparison.OrdinalIgnoreCase)) || filename.Equals("foreground.png", StringComparison.OrdinalIgnoreCase) || filename.Equals("backdrop.jpg", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    
                    CAMediaItem item = new CAMediaItem() { File  = file, Extension = extension };
                    // The checks run image, then audio, then video, and the first match sets the
                    // name. A file whose extension fits none of the requested kinds is dropped,
                    // for example an audio file when fileTypes holds only "image".
                    if (fileTypes != null && fileTypes.Contains("image") && CAFileManager.IsImage(extension))
                    {
                        item.Name = "Image";
                        items.Add(item);
                    }
                    else if (fileTypes != null && fileTypes.Contains("audio") && CAFileManager.IsAudio(extension))
                    {
                        item.Name = "Audio";
                        items.Add(item);
                    }
                    else if (fileTypes != null && fileTypes.Contains("video") && CAFileManager.IsVideo(extension))
                    {
                        item.Name = "Video";
                        items.Add(item);
                    }
                }
            }
            // All work above is synchronous, so the returned task is already complete when the
            // method returns.
            return await Task.FromResult(items);
        }
    }
}
