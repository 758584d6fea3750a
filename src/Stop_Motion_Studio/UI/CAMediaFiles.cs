/*
 * Lists media files for a project folder. GetFilesInPathAsync scans the top-level files of one
 * directory, drops hidden and reserved names and applies an optional name-suffix filter. It keeps
 * only files whose extension fits a requested category and names each one after that category.
 * GetProjectMediaAsync runs this scan on the project's path and replaces the category name with
 * the project's own name for the file where one exists.
 */
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Stop_Motion_Studio.UI
{
    class CAMediaFiles
    {
        public async Task<List<CAMediaItem>> GetProjectMediaAsync(CAProject project, string[] fileTypes = null, string filter = null)
        {
            List<CAMediaItem> _allItems = await GetFilesInPathAsync(project.projectPath, fileTypes, filter, true);

            // Names are looked up by file name, not full path. A blank or missing name keeps the
            // category word, so an unnamed clip stays "Audio".
            foreach (var item in _allItems)
            {
                string filename = Path.GetFileName(item.File);
                var name = project.GetNameForFile(filename);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    item.Name = name;
                }
            }

            return _allItems;
        }

        /// <summary>
        /// Gets the media files in path asynchronous.
        /// </summary>
        /// <returns>The media files in path async.</returns>
        /// <param name="atPath">Folder.</param>
        /// <param name="fileTypes">File types.</param>
        /// <param name="filter">Filter.</param>
        /// <param name="preview">Show thumb.</param>
        public async Task<List<CAMediaItem>> GetFilesInPathAsync(
            string atPath,
            string[] fileTypes,
            string filter = null,
            bool preview = true)
        {
            List<CAMediaItem> allItems = new List<CAMediaItem>();

            // prevent crash
            if (!Directory.Exists(atPath))
                return allItems;

            // Only files directly in atPath are listed; subfolders are not searched.
            var files = Directory.GetFiles(atPath);

            foreach (var file in files)
            {
                // collect all files, preproccess the type
                var name = Path.GetFileName(file);
                // Lowercased so that ".JPG" and ".jpg" are classified alike.
                var extension = Path.GetExtension(file).ToLowerInvariant();
                // The filter is a case-insensitive suffix test on the whole file name: filter
                // ".wav" keeps "Take1.WAV" but drops "Take1.mp3".
                if (!string.IsNullOrEmpty(filter))
                {
                    if (!name.EndsWith(filter, StringComparison.OrdinalIgnoreCase))
                        continue;
                }

                // filter out hidden files and reserved file names
                // (generated frames, previews, thumbnails, canvas, foreground and backdrop)
                if (name.StartsWith(".")
                    || new[] { "frame-", "preview-", "thumb-", "canvas-" }.Any(
                        p => name.StartsWith(p, StringComparison.OrdinalIgnoreCase))
                    || name.Equals("foreground.png", StringComparison.OrdinalIgnoreCase)
                    || name.Equals("backdrop.jpg", StringComparison.OrdinalIgnoreCase))
                    continue;

                // add to collection
                CAMediaItem item = new CAMediaItem { File = file, Extension = extension };

                // Categories are tried in image, audio, video order, and the first match wins. If
                // fileTypes is null, or the extension fits no requested category, the file is not
                // added.
                if (fileTypes != null && Array.Exists(fileTypes, e => e == "image") && CAFileManager.IsImage(extension))
                {
                    item.Name = "Image";
                    allItems.Add(item);
                }
                else if (fileTypes != null && Array.Exists(fileTypes, e => e == "audio") && CAFileManager.IsAudio(extension))
                {
                    item.Name = "Audio";
                    allItems.Add(item);
                }
                else if (fileTypes != null && Array.Exists(fileTypes, e => e == "video") && CAFileManager.IsVideo(extension))
                {
                    item.Name = "Video";
                    allItems.Add(item);
                }
            }

            // The scan runs synchronously, and the list is returned through an already completed
            // task.
            return await Task.FromResult(allItems);
        }
    }
}
