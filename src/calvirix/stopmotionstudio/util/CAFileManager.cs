/*
 * Gathers the app's file-system, asset, image and property-list helpers as static methods that
 * wrap System.IO and Windows.Storage calls. Data and cache folder paths depend on IsPackaged: a
 * packaged app uses its own application-data folders, and an unpackaged one uses a fixed folder
 * under the user's local application data. Bundled asset files are indexed once into the static
 * assetFiles dictionary by GetAllFilesInAssetFolderAndCacheResult, and that call must run before
 * the asset and font lookups, which only read the index. Property-list dictionaries are written to
 * a random temp file and then swapped into place by ReplaceWithBackup with retries. Folder copy,
 * zip and unzip report progress to the given sender as "NotificationDidUpdateProgress"
 * notifications carrying a 0..1 "progress" value.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Claunia.PropertyList;
using calvirix.stopmotionstudio.log;
using Stop_Motion_Studio;
using Stop_Motion_Studio.Capture;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using System.IO;
using Microsoft.UI.Dispatching;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using Windows.Storage.Search;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;

namespace calvirix.stopmotionstudio.util
{
    /// <summary>
    /// Holds only static state: the asset index and the one-time disk-full flag, both shared by
    /// every caller in the process. The private constructor blocks instances.
    /// </summary>
    public sealed class CAFileManager
    {
        /// <summary>
        /// Used by IndexOfExtension; a dot only counts as an extension if no path separator follows
        /// it.
        /// </summary>
        public static char EXTENSION_SEPARATOR = '.';
        /// <summary>
        /// Both separators are checked by IndexOfLastSeparator, so paths in either style split the
        /// same way.
        /// </summary>
        private static char UNIX_SEPARATOR = '/';
        private static char WINDOWS_SEPARATOR = '\\';
        /// <summary>
        /// Set the first time the disk-full message is queued and never cleared, so the message
        /// appears at most once per process run.
        /// </summary>
        private static bool sDiskFullMessageShown;
        private CAFileManager() { }
        /// <summary>
        /// The match is exact and case-sensitive, and ext must include the leading dot: ".jpg"
        /// matches, while ".JPG" and "jpg" do not; GetExtension returns extensions without the dot,
        /// so its result does not fit these checks directly.
        /// </summary>
        public static bool IsImage(string ext) => new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" }.Contains(ext);
        public static bool IsAudio(string ext) => new[] { ".mp3", ".wav", ".wma", ".m4a", ".ogg" }.Contains(ext);
        public static bool IsVideo(string ext) => new[] { ".mp4", ".mov", ".wmv", ".avi", ".mkv" }.Contains(ext);

        /// <summary>
        /// Replaces every run of characters that are invalid in file names, and any run of dots at
        /// the very end of the name, with a single underscore each. Example: "a:b.." becomes
        /// "a_b_", because ':' matches the second alternative and the trailing ".." matches the
        /// first.
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            // Regex.Escape lets the invalid characters sit inside a character class without being
            // read as regex syntax.
            string invalidPattern = Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars()));
            // '*' -> zero or more, '+' -> one or more
            string invalidRegStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidPattern);
            // The first alternative also absorbs invalid characters directly before the trailing
            // dots, so "x?.." collapses to "x_" rather than "x__".
            return Regex.Replace(name, invalidRegStr, "_");
        }

        /// <summary>
        /// Builds a unique name from the major MIME type, compared case-insensitively: "video/mp4"
        /// gives "video_&lt;uuid&gt;", "IMAGE/PNG" gives "image_&lt;uuid&gt;", and anything else
        /// keeps "imported_&lt;uuid&gt;". A null mimeType throws at the first StartsWith call.
        /// </summary>
        public static string GetSuggestedName(string mimeType)
        {
            string suggestedName;
            string suffix = CAUtil.createUUID();
            suggestedName = "imported_" + suffix;
            if (mimeType.StartsWith("image", StringComparison.OrdinalIgnoreCase))
            {
                suggestedName = "image_" + suffix;
            }
            else if (mimeType.StartsWith("video", StringComparison.OrdinalIgnoreCase))
            {
                suggestedName = "video_" + suffix;
            }
            else if (mimeType.StartsWith("audio", StringComparison.OrdinalIgnoreCase))
            {
                suggestedName = "audio_" + suffix;
            }
            return suggestedName;
        }

        /// <summary>
        /// Deletes the folder and its contents through the Storage API. Failures, including a
        /// missing folder, are logged and rethrown, so callers must handle them.
        /// </summary>
        public static async Task RemoveFolder(string folderPath)
        {
            try
            {
                var folder = await StorageFolder.GetFolderFromPathAsync(folderPath);
                await folder.DeleteAsync(StorageDeleteOption.Default);
            }
            catch(Exception ex)
            {
                DLog.Debug($"Folder {folderPath} not found. Error:{ex}");
                throw;
            }
        }

        /// <summary>
        /// Unlike RemoveFolder, this swallows every failure after logging it, so a missing file and
        /// a failed delete look the same to the caller.
        /// </summary>
        public static async Task RemoveFileAsync(string filePath)
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(filePath);
                await file.DeleteAsync();
            }
            catch (Exception ex)
            {
                DLog.Debug($"File {filePath} not found. Error:{ex}");
            }
        }

        /// <summary>
        /// The check is synchronous; File.Exists returns false for a null or malformed path and for
        /// files the process cannot access, not only for missing ones.
        /// </summary>
        public static async Task<bool> CheckIfFileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// Throws if the file cannot be opened; use TryGetFile when absence is expected.
        /// </summary>
        public static async Task<StorageFile> GetFile(string filePath)
        {

            var file = await StorageFile.GetFileFromPathAsync(filePath);
            return file;
        }

        /// <summary>
        /// Returns null on any failure, whether the file is missing, the path is bad or access is
        /// denied.
        /// </summary>
        public static async Task<StorageFile> TryGetFile(string filePath)
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(filePath);
                return file;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Only the directory part of filePath is used; the created file takes fileName. Example:
        /// ("C:\\a\\x.png", "y.png") creates C:\a\y.png. The parent folder must already exist.
        /// </summary>
        public static async Task<StorageFile> CreateFile(string filePath, string fileName)
        {
            var directory = System.IO.Path.GetDirectoryName(filePath);
            var parentFolder = await StorageFolder.GetFolderFromPathAsync(directory);

            // The default collision option makes CreateFileAsync fail if the file already exists.
            return await parentFolder.CreateFileAsync(fileName);
        }

        /// <summary>
        /// For intentional moves where no fallback is wanted.
        /// </summary>
        public static string MoveFile(string srcPath, string dstPath)
        {
            // The comparison is ordinal, so the same file spelled with different casing or
            // separators still goes to File.Move.
            if (srcPath == dstPath)
                return srcPath;

            // overwrite: true replaces any existing destination file.
            System.IO.File.Move(srcPath, dstPath, overwrite: true);
            return dstPath;
        }

        /// <summary>
        /// Mirrors MoveFile: identical strings skip the copy, and an existing destination is
        /// overwritten.
        /// </summary>
        public static string CopyFile(string srcPath, string dstPath)
        {
            if (srcPath == dstPath)
                return dstPath;

            System.IO.File.Copy(srcPath, dstPath, overwrite: true);
            return dstPath;
        }

        /// <summary>
        /// Splits dstPath into its folder, which must exist, and its file name, and replaces any
        /// file already there.
        /// </summary>
        public static async Task<StorageFile> CopyFile(StorageFile srcFile, string dstPath)
        {
            var destinationFolderPath = System.IO.Path.GetDirectoryName(dstPath);
            var destinationFolder = await StorageFolder.GetFolderFromPathAsync(destinationFolderPath);

            return await srcFile.CopyAsync(destinationFolder, System.IO.Path.GetFileName(dstPath), NameCollisionOption.ReplaceExisting);
        }

        /// <summary>
        /// Returns a LocalState folder and creates it if it is missing. Packaged, it sits inside
        /// the app's local data folder; unpackaged, it sits under the user's LocalApplicationData
        /// in a fixed app folder, which also holds the unpackaged appcache folder.
        /// </summary>
        public static string GetLocalFolderPath()
        {
            string basePath;

            if (IsPackaged())
            {
                basePath = ApplicationData.Current.LocalFolder.Path;
            }
            else
            {
                basePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "StopMotionStudio");
            }

            string localStatePath = System.IO.Path.Combine(basePath, "LocalState");

            if (!System.IO.Directory.Exists(localStatePath))
            {
                System.IO.Directory.CreateDirectory(localStatePath);
            }

            return localStatePath;
        }

        /// <summary>
        /// Calls the Win32 package-name query with a zero length and no buffer, so only the return
        /// code matters; any result other than 15700 is treated as running packaged.
        /// </summary>
        public static bool IsPackaged()
        {
            int length = 0;
            return GetCurrentPackageFullName(ref length, null) != 15700L;
        }

        /// <summary>
        /// SetLastError is requested, but the return value alone decides IsPackaged.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        /// <summary>
        /// CopyAsync is called without a collision option, so its default applies and an existing
        /// destination name fails the copy; every failure is logged and reported as false.
        /// </summary>
        public static async Task<bool> CopyFileAsync(string srcFolder, string dstPath, string srcFileName, string dstFileName)
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(System.IO.Path.Combine(srcFolder, srcFileName));
                var destinationFolder = await StorageFolder.GetFolderFromPathAsync(dstPath);
                await file.CopyAsync(destinationFolder, dstFileName);
                return true;
            }
            catch (Exception err)
            {
                DLog.Debug(err.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns bare file names, not paths, from the top level only, sorted with the default
        /// culture-aware string comparer. A missing folder gives an empty list rather than an
        /// exception.
        /// </summary>
        public static List<string> GetAllFilesStartsWith(string sourceFolder, string startsWith)
        {
            if (!System.IO.Directory.Exists(sourceFolder))
                return new List<string>();

            // EnumerateFiles streams names lazily instead of materialising an array.
            return System.IO.Directory
                .EnumerateFiles(sourceFolder, startsWith + "*", System.IO.SearchOption.TopDirectoryOnly)
                .Select(fullPath => System.IO.Path.GetFileName(fullPath))
                .OrderBy(name => name)
                .ToList();
        }

        /// <summary>
        /// The Storage API counterpart of GetAllFilesStartsWith, ordered by the query's name
        /// ordering; the prefix test uses culture-sensitive, case-sensitive StartsWith. Errors are
        /// rethrown unchanged.
        /// </summary>
        public static async Task<List<string>> GetAllFilesStartsWidth(string sourceFolder, string startsWith)
        {
            try
            {
                var folder = await StorageFolder.GetFolderFromPathAsync(sourceFolder);

                var files = await folder.GetFilesAsync(CommonFileQuery.OrderByName);

                var results = new List<string>();
                foreach (var file in files)
                {
                    if (file.Name.StartsWith(startsWith))
                    {
                        results.Add(file.Name);
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists the folder's files through a default file query, skipping names that begin with
        /// '_' or '.' and files whose display name is empty. Errors are rethrown unchanged.
        /// </summary>
        public static async Task<IReadOnlyList<StorageFile>> GetFilesInFolderAsync(string sourceFolder)
        {
            try
            {
                var folder = await StorageFolder.GetFolderFromPathAsync(sourceFolder);
                var query = folder.CreateFileQuery();
                var files = await query.GetFilesAsync();

                // Filter out files starting with '_', '.' or with empty names
                var results = new List<StorageFile>();
                foreach (var file in files)
                {
                    if (file.Name.StartsWith("_") || file.Name.StartsWith(".") || file.DisplayName.Length == 0)
                        continue;
                    results.Add(file);
                }

                return results;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes each file whose name contains srcKey as an ordinal, case-sensitive substring. As
        /// an async void method it returns to the caller at its first await, so later deletions
        /// finish afterwards and cannot be awaited; each failure is logged and the loop moves on.
        /// </summary>
        public static async void DeleteAllFilesInPathContainingKeyAsync(IReadOnlyList<StorageFile> sortedFiles, string srcKey)
        {
            foreach (var file in sortedFiles)
            {
                if (file.Name.Contains(srcKey))
                {
                    try
                    {
                        DLog.Debug(file.Name + ", " + file.DateCreated.ToString());
                        await file.DeleteAsync();
                    }
                    catch (Exception e)
                    {
                        DLog.Debug(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Copies each file whose name contains srcKey, replacing every occurrence of srcKey in the
        /// new name with replaceKey. Example: "take1_0001.jpg" with srcKey "take1" and replaceKey
        /// "take2" becomes "take2_0001.jpg". The result is false if any copy failed, but the
        /// remaining files are still tried.
        /// </summary>
        public static async Task<bool> CopyAllFilesInPathContainingKeyAsync(IReadOnlyList<StorageFile> sortedFiles, string dstPath, string srcKey, string replaceKey)
        {
            // Outside the try, so a missing destination folder throws instead of returning false.
            var destinationFolder = await StorageFolder.GetFolderFromPathAsync(dstPath);

            bool _copied = true;

            foreach (var file in sortedFiles)
            {
                if (file.Name.Contains(srcKey))
                {
                    DLog.Debug(file.Name + ", " + file.DateCreated.ToString());
                    string name_to = file.Name.Replace(srcKey, replaceKey);
                    try
                    {
                        // No collision option is passed, so the default applies and a copy onto an
                        // existing name fails and sets the result to false.
                        await file.CopyAsync(destinationFolder, name_to);
                    }
                    catch (Exception e)
                    {
                        DLog.Debug(e.ToString());
                        _copied = false;
                    }
                }
            }

            return _copied;
        }

        /// <summary>
        /// Runs the blocking CopyFolder on the thread pool; if ct is already cancelled, Task.Run
        /// does not start the work.
        /// </summary>
        public static async Task CopyFolderAsync(
            string sourceFolder,
            string destinationFolder,
            object sender,
            CancellationToken ct = default)
        {
            await Task.Run(() => CopyFolder(sourceFolder, destinationFolder, sender, ct), ct);
        }

        /// <summary>
        /// Copies a folder next to itself under the first free name of the form "name (n)ext".
        /// Example: "C:\\p\\Film.proj" is tried as "Film (1).proj", then "Film (2).proj", and so
        /// on. The first candidate is the source path itself, so the loop runs at least once
        /// whenever the source exists.
        /// </summary>
        public static Task<string> DuplicateFolderAsync(
            string sourceFolder,
            object sender,
            CancellationToken ct = default)
        {
            // GetDirectoryName returns null for a root path; this check throws before any Task is
            // created, so the caller sees the exception synchronously.
            var parentDir = Path.GetDirectoryName(sourceFolder);
            if (parentDir == null)
                throw new InvalidOperationException("Unable to determine parent directory.");

            var folderName = Path.GetFileName(sourceFolder);
            var destinationFolder = Path.Combine(parentDir, folderName);

            // Ensure destination does not exist
            var baseName = Path.GetFileNameWithoutExtension(folderName);
            // Splitting off the extension keeps the suffix in front of it, so a folder with a
            // dotted name keeps its ending.
            var extension = Path.GetExtension(folderName);
            int index = 1;
            while (Directory.Exists(destinationFolder))
            {
                ct.ThrowIfCancellationRequested();
                var newName = $"{baseName} ({index}){extension}";
                destinationFolder = Path.Combine(parentDir, newName);
                index++;
            }

            // The Task result is the folder name that was actually chosen.
            return Task.Run(() => CopyFolder(sourceFolder, destinationFolder, sender, ct), ct);
        }

        /// <summary>
        /// Copies only the top-level files of sourceFolder, not subfolders, overwriting same-named
        /// files, and returns destinationFolder. On cancellation or any other failure it deletes
        /// the whole destination folder, including anything it held before the copy, and rethrows.
        /// </summary>
        private static string CopyFolder(
            string sourceFolder,
            string destinationFolder,
            object sender,
            CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(sourceFolder))
                throw new ArgumentException("Source folder is invalid.", nameof(sourceFolder));

            if (!Directory.Exists(sourceFolder))
                throw new DirectoryNotFoundException("Source folder not found: " + sourceFolder);

            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(destinationFolder);

            try
            {
                // Snapshot file list once — no EnumerateFiles over a live destination
                var files = Directory.GetFiles(sourceFolder);
                int total = files.Length;

                // An empty source still posts a final progress of 1 so listeners can finish.
                if (total == 0)
                {
                    CANotificationManager.PostNotification(sender, "NotificationDidUpdateProgress",
                        new Dictionary<string, object>() { { "progress", 1d } });
                    return destinationFolder;
                }

                int copied = 0;
                var sw = Stopwatch.StartNew();
                // Progress notifications are limited to one per 500 ms; the final file always
                // posts, so listeners always receive 1.0.
                var interval = TimeSpan.FromMilliseconds(500);

                foreach (var file in files)
                {
                    ct.ThrowIfCancellationRequested();

                    var fileName = Path.GetFileName(file);
                    var destFile = Path.Combine(destinationFolder, fileName);

                    File.Copy(file, destFile, overwrite: true);

                    copied++;

                    // Example: ten small files copied within 200 ms post just once, at the tenth
                    // file, with progress 1.0.
                    if (sw.Elapsed >= interval || copied == total)
                    {
                        // Example: 3 of 8 files copied gives 0.375.
                        double progress = (double)copied / total;
                        CANotificationManager.PostNotification(sender, "NotificationDidUpdateProgress",
                            new Dictionary<string, object>() { { "progress", progress } });
                        sw.Restart();
                    }
                }

                return destinationFolder;
            }
            catch (OperationCanceledException)
            {
                // Clean up partial destination on cancel
                try { if (Directory.Exists(destinationFolder)) Directory.Delete(destinationFolder, true); } catch { }
                throw;
            }
            catch
            {
                // Clean up on any failure too
                try { if (Directory.Exists(destinationFolder)) Directory.Delete(destinationFolder, true); } catch { }
                throw;
            }
        }

        /// <summary>
        /// GetCacheFolderPathAsync creates the folder first, so the existence check normally passes
        /// and the whole appcache tree, subfolders included, is deleted. Failures are only logged,
        /// and the result is always true. The folder stays absent until the next
        /// GetCacheFolderPathAsync call recreates it.
        /// </summary>
        public static async Task<bool> ClearCacheFolderAsync()
        {
            string cacheFolderPath = await GetCacheFolderPathAsync();
            if (Directory.Exists(cacheFolderPath))
            {
                try
                {
                    Directory.Delete(cacheFolderPath, true);
                    Console.WriteLine("Deleted folder: " + cacheFolderPath);
                }
                catch (Exception ex)
                {
                    DLog.Debug("Error while deleting " + cacheFolderPath + ": " + ex.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves the appcache folder, creating it if needed, as a StorageFolder.
        /// </summary>
        public static async Task<StorageFolder> GetCacheFolderAsync()
        {
            var cachePath = await GetCacheFolderPathAsync();
            return await StorageFolder.GetFolderFromPathAsync(cachePath);
        }

        /// <summary>
        /// Like GetCacheFolderAsync, but for a named subfolder of appcache, which is created if
        /// missing.
        /// </summary>
        public static async Task<StorageFolder> GetCacheFolderWithNameAsync(string name)
        {
            var cachePath = await GetCacheFolderPathAsync(name);
            return await StorageFolder.GetFolderFromPathAsync(cachePath);
        }
        /// <summary>
        /// Builds appcache under the packaged app's local cache folder, or under the same
        /// unpackaged base folder that GetLocalFolderPath uses. A non-null subfolderName is
        /// appended with Path.Combine, so an absolute subfolderName replaces the whole path.
        /// </summary>
        public static async Task<string> GetCacheFolderPathAsync(string subfolderName = null)
        {
            string basePath;
            
            if (IsPackaged())
            {
                basePath = ApplicationData.Current.LocalCacheFolder.Path;
            }
            else
            {
                basePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                    "StopMotionStudio");
            }

            string cachePath = System.IO.Path.Combine(basePath, "appcache");

            if (subfolderName != null)
                cachePath = System.IO.Path.Combine(cachePath, subfolderName);

            // The existence check and creation run on the thread pool so the calling thread does
            // not block on disk I/O.
            await Task.Run(() =>
            {
                if (!Directory.Exists(cachePath))
                    Directory.CreateDirectory(cachePath);
            });

            return cachePath;
        }

        /// <summary>
        /// Looks up a bundled asset in the cached index and returns its absolute path, or null.
        /// Folders are searched in the dictionary's enumeration order and the first match wins, so
        /// equal names in two folders resolve to the first folder. An empty index, for example
        /// before GetAllFilesInAssetFolderAndCacheResult has run, finds nothing.
        /// </summary>
        public static string GetAssetFile(string fileName)
        {
            string assetPath = GetAssetFolder();
            bool hasExtension = System.IO.Path.HasExtension(fileName);

            foreach (var kvp in assetFiles)
            {
                string folderName = kvp.Key;
                List<string> fileList = kvp.Value;

                string foundFile = null;

                if (hasExtension)
                {
                    // With an extension, either the full relative path or just the file name may
                    // match, case-insensitively: "logo.png" finds "icons/logo.png".
                    foundFile = fileList.FirstOrDefault(f =>
                        f.Equals(fileName, StringComparison.OrdinalIgnoreCase) ||
                        System.IO.Path.GetFileName(f).Equals(fileName, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    // Without an extension, names are compared without theirs, so "logo" finds
                    // "icons/logo.png" or "logo.svg", whichever comes first.
                    foundFile = fileList.FirstOrDefault(f =>
                        System.IO.Path.GetFileNameWithoutExtension(f).Equals(fileName, StringComparison.OrdinalIgnoreCase));
                }

                if (foundFile != null)
                {
                    // The path is rebuilt as folder plus the file's path relative to that folder.
                    return System.IO.Path.Combine(assetPath, folderName, foundFile);
                }
            }

            DLog.Debug("Asset file not found: " + fileName);
            return null;
        }

        /// <summary>
        /// Resolves the asset through GetAssetFile and returns an image object whose decode width
        /// and height are both set from size, truncated to int. The image loads from the file URI
        /// after this returns; a missing asset gives null.
        /// </summary>
        public static async Task<BitmapImage> GetBitmapAsset(string fileName, CASize size)
        {
            string filePath = GetAssetFile(fileName);
            if (filePath == null)
                return null;

            var bitmapImage = new BitmapImage()
            {
                DecodePixelWidth = (int)size.Width,
                DecodePixelHeight = (int)size.Height,
                UriSource = new Uri(filePath)
            };
            return bitmapImage;

        }

        /// <summary>
        /// Maps each top-level asset subfolder name to the paths of all files beneath it, nested
        /// ones included, relative to that subfolder. GetAllFilesInAssetFolderAndCacheResult fills
        /// it; the lookups only read it.
        /// </summary>
        private static Dictionary<string, List<string>> assetFiles = new();


        /// <summary>
        /// The asset root sits in Assets\Assets under the application's base directory.
        /// </summary>
        private static string GetAssetFolder()
        {
            return System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Assets");
        }

        /// <summary>
        /// Throws KeyNotFoundException if the subfolder was not indexed, for example because its
        /// name starts with '_' or '.', or because the index was never built.
        /// </summary>
        public static List<string> GetAllFilesInAssetFolder(string subfolder)
        {
            return assetFiles[subfolder];
        }

        /// <summary>
        /// Matches by file name only, ignoring case, and returns the relative path stored in the
        /// index; a missing folder or no match gives null.
        /// </summary>
        private string GetAssetFileWithName(string subfolder, string name)
        {
            if (assetFiles.TryGetValue(subfolder, out var files))
            {
                return files.FirstOrDefault(path =>
                    System.IO.Path.GetFileName(path).Equals(name, StringComparison.OrdinalIgnoreCase));
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the asset index on the thread pool and returns true; if the asset root is
        /// missing it returns false and leaves the existing index untouched. Files placed directly
        /// in the asset root are not indexed, only those inside its subfolders.
        /// </summary>
        public static async Task<bool> GetAllFilesInAssetFolderAndCacheResult()
        {
            // Get all files in Assets/Assets and organize them by folder
            string assetPath = GetAssetFolder();
            if (!Directory.Exists(assetPath))
                return false;

            await Task.Run(() =>
            {
                // Clearing first means entries for removed folders do not survive a rebuild.
                assetFiles.Clear();

                var baseDir = new DirectoryInfo(assetPath);

                foreach (var subDir in baseDir.GetDirectories())
                {
                    // Subfolders whose names start with '_' or '.' are left out of the index.
                    if (subDir.Name.StartsWith("_") || subDir.Name.StartsWith(".") || String.IsNullOrEmpty(subDir.Name))
                        continue;

                    var files = Directory
                        .EnumerateFiles(subDir.FullName, "*.*", SearchOption.AllDirectories)
                        .Select(f => System.IO.Path.GetRelativePath(subDir.FullName, f))
                        .ToList();

                    assetFiles[subDir.Name] = files;
                }
            });


            return true;
        }

        /// <summary>
        /// Returns the text after the last '/' or '\\'; with no separator the index is -1 and the
        /// whole string comes back. Example: "a/b\\c.png" gives "c.png".
        /// </summary>
        public static string GetName(string filename)
        {
            if (filename == null)
            {
                return null;
            }
            int index = IndexOfLastSeparator(filename);
            return filename.Substring(index + 1);
        }

        /// <summary>
        /// Example: "dir/clip.final.mp4" gives "clip.final", because only the last dot is removed.
        /// </summary>
        public static string GetBaseName(string filename)
        {
            return RemoveExtension(GetName(filename));
        }

        /// <summary>
        /// A name without an extension comes back unchanged.
        /// </summary>
        public static string RemoveExtension(string filename)
        {
            if (filename == null)
            {
                return null;
            }

            int index = IndexOfExtension(filename);
            if (index == -1)
            {
                return filename;
            }
            else
            {
                return filename.Substring(0, index);
            }
        }

        /// <summary>
        /// Takes the later of the two separator positions, so mixed-style paths work; with no
        /// separator the result is -1.
        /// </summary>
        public static int IndexOfLastSeparator(String filename)
        {
            if (filename == null)
            {
                return -1;
            }
            int lastUnixPos = filename.LastIndexOf(UNIX_SEPARATOR);
            int lastWindowsPos = filename.LastIndexOf(WINDOWS_SEPARATOR);
            return Math.Max(lastUnixPos, lastWindowsPos);
        }
        
        /// <summary>
        /// A dot that comes before the last separator belongs to a folder name and is ignored.
        /// Example: "my.dir/file" has its dot at 2 and separator at 6, so the result is -1. With
        /// neither character, both values are -1 and -1 is returned.
        /// </summary>
        public static int IndexOfExtension(String filename)
        {
            if (filename == null)
            {
                return -1;
            }
            int extensionPos = filename.LastIndexOf(EXTENSION_SEPARATOR);
            int lastSeparator = IndexOfLastSeparator(filename);
            return lastSeparator > extensionPos ? -1 : extensionPos;
        }
        
        /// <summary>
        /// Returns the extension without its dot, or "" when there is none. Example:
        /// "archive.tar.gz" gives "gz".
        /// </summary>
        public static string GetExtension(string fileName)
        {
            if (fileName == null)
            {
                return null;
            } 
            int index = IndexOfExtension(fileName);
            if (index == -1)
            {
                return "";
            }
            else
            {
                return fileName.Substring(index + 1);
            }
        }

        /// <summary>
        /// Loads the font file into a private font collection and returns its first family name.
        /// Any failure, such as a missing file or a non-font file, gives null, and the collection
        /// is disposed either way.
        /// </summary>
        public static string? GetInternalFontName(string filePath)
        {

            using (var pfc = new PrivateFontCollection())
            {
                try
                {
                    // Absolute or relative path to your font file
                    pfc.AddFontFile(filePath);

                    var familyName = pfc.Families[0].Name;

                    return familyName;
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a font file in the indexed folder by comparing names with '-', '_' and spaces
        /// removed and letters lowercased, and returns its absolute path plus "#" and the font's
        /// family name, falling back to fontName. Example: "Open Sans" becomes "opensans", which
        /// "OpenSans-Bold.ttf" (normalized to "opensansbold.ttf") contains. The first match in
        /// index order wins, and null is returned when nothing matches.
        /// </summary>
        public static string GetFontAssetPath(string fontName, string folderName = "fonts")
        {
            var fonts = GetAllFilesInAssetFolder(folderName);

            // Normalize the input name to handle dashes and underscores
            var normalized = fontName.Replace("-", "").Replace("_", "").Replace(" ", "").ToLower();

            foreach (var font in fonts)
            {
                var normalizedFile = font.ToLower().Replace("-", "").Replace("_", "").Replace(" ", "");

                // The second test lets a longer requested name match a shorter file: "Roboto
                // Regular" contains "roboto" from "Roboto.ttf".
                if (normalizedFile.Contains(normalized) || normalized.Contains(normalizedFile.Replace(".otf", "").Replace(".ttf", "")))
                {
                    // GetAssetFile searches every indexed folder, so the path comes from the first
                    // folder holding a file with this relative path or name.
                    var internalName = GetInternalFontName(GetAssetFile(font));
                    var fileNameWithoutPath = string.IsNullOrEmpty(internalName) ? fontName : internalName;
                    return GetAssetFile(font) + "#" + fileNameWithoutPath;
                }
            }
            
            DLog.Debug("Font not found: [" + fontName + "]. Falling back to Arial.");
            return null;
        }
        /// <summary>
        /// Uses the same matching as GetFontAssetPath but builds an app-package URI from folderName
        /// and the stored relative path, then appends "#" and the family name. When nothing
        /// matches, it returns an Arial FontFamily rather than null.
        /// </summary>
        public static FontFamily GetFontAsset(string fontName, string folderName = "fonts")
        {
            var fonts = GetAllFilesInAssetFolder(folderName);

            // Normalize the input name to handle dashes and underscores
            var normalized = fontName.Replace("-", "").Replace("_", "").Replace(" ", "").ToLower();

            foreach (var font in fonts)
            {
                var normalizedFile = font.ToLower().Replace("-", "").Replace("_", "").Replace(" ", "");

                if (normalizedFile.Contains(normalized) || normalized.Contains(normalizedFile.Replace(".otf", "").Replace(".ttf", "")))
                {
                    var internalName = GetInternalFontName(GetAssetFile(font));
                    var fileNameWithoutPath = string.IsNullOrEmpty(internalName) ? fontName : internalName;
                    return new FontFamily($"ms-appx:///Assets/Assets/{folderName}/{font}#{fileNameWithoutPath}");
                }
            }
            
            DLog.Debug("Font not found: [" + fontName + "]. Falling back to Arial.");
            return new FontFamily("Arial");
        }
        /// <summary>
        /// Loads an image file fully into a display image, or returns null if the file is missing
        /// or cannot be decoded. The stream is disposed only after SetSourceAsync completes, so the
        /// decoder has finished reading it.
        /// </summary>
        public static async Task<BitmapImage?> GetBitmapImageFromFile(string filePath, CASize? size = null)
        {
            if (!File.Exists(filePath))
            {
                DLog.Debug($"File {filePath} does not exist.");
                return null;
            }

            try
            {
                using FileStream fileStream = new(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                using IRandomAccessStream randomAccessStream = fileStream.AsRandomAccessStream();

                var bitmapImage = new BitmapImage();
                
                if (size != null)
                {
                    // Only the decode dimension for the longer side of size is set, and the image
                    // keeps its aspect ratio. Example: 800x600 sets the width to 800; 500x500 sets
                    // the height to 500. A zero or negative size decodes at full resolution.
                    if (size.Width > 0 && size.Height > 0)
                    {
                        if (size.Width > size.Height)
                        {
                            bitmapImage.DecodePixelWidth = (int)size.Width;
                        }
                        else
                        {
                            bitmapImage.DecodePixelHeight = (int)size.Height;
                        }
                    }
                }
                
                await bitmapImage.SetSourceAsync(randomAccessStream);

                return bitmapImage;
            }
            catch (Exception ex)
            {
                DLog.Debug($"Error loading image from {filePath}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Encodes the bitmap in the chosen format and returns the path actually written, which may
        /// differ from filePath. The extension is added when missing: "shot" as JPEG becomes
        /// "shot.jpg", and "shot.jpeg" becomes "shot.jpeg.jpg" because only ".jpg" is checked.
        /// File.Create overwrites any existing file.
        /// </summary>
        public static async Task<string> SaveSoftwareBitmapToFileAsync(SoftwareBitmap bitmap, string filePath, CACaptureImageFormatDefinition.CACaptureImageFormat format, double quality, CASize size)
        {
            Guid encoderId;
            string fileExtension;

            switch (format)
            {
                case CACaptureImageFormatDefinition.CACaptureImageFormat.JPEG:
                    encoderId = BitmapEncoder.JpegEncoderId;
                    fileExtension = ".jpg";
                    break;
                case CACaptureImageFormatDefinition.CACaptureImageFormat.PNG:
                    encoderId = BitmapEncoder.PngEncoderId;
                    fileExtension = ".png";
                    break;
                case CACaptureImageFormatDefinition.CACaptureImageFormat.TIFF:
                    encoderId = BitmapEncoder.TiffEncoderId;
                    fileExtension = ".tif";
                    break;
                case CACaptureImageFormatDefinition.CACaptureImageFormat.HEIC:
                    encoderId = BitmapEncoder.HeifEncoderId;
                    fileExtension = ".heic";
                    break;
                default:
                    throw new NotSupportedException($"Format {format} is not supported for saving.");
            }

            // Ensure correct file extension
            if (!filePath.EndsWith(fileExtension, StringComparison.OrdinalIgnoreCase))
            {
                filePath = filePath + fileExtension;
            }

            using (FileStream fileStream = File.Create(filePath))
            using (IRandomAccessStream randomAccessStream = fileStream.AsRandomAccessStream())
            {
                var propertySet = new BitmapPropertySet();

                // Only JPEG and HEIC receive the quality setting; PNG and TIFF are encoded with
                // the encoder defaults.
                if (format == CACaptureImageFormatDefinition.CACaptureImageFormat.JPEG || format == CACaptureImageFormatDefinition.CACaptureImageFormat.HEIC)
                {
                    var qualityValue = new BitmapTypedValue(
                        quality, // Quality value (0.0 - 1.0)
                        Windows.Foundation.PropertyType.Single
                    );
                    propertySet.Add("ImageQuality", qualityValue);
                }

                var encoder = await BitmapEncoder.CreateAsync(encoderId, randomAccessStream, propertySet);
                encoder.SetSoftwareBitmap(bitmap);

                // The scale fits the bitmap inside size and is capped at 1, so the bitmap is only
                // ever shrunk, never enlarged, and keeps its aspect ratio.
                if (size != null && size.Width > 0 && size.Height > 0)
                {
                    double widthScale = size.Width / bitmap.PixelWidth;
                    double heightScale = size.Height / bitmap.PixelHeight;
                    double scale = Math.Min(1.0, Math.Min(widthScale, heightScale));

                    encoder.BitmapTransform.ScaledWidth = (uint)(bitmap.PixelWidth * scale);
                    encoder.BitmapTransform.ScaledHeight =
                        (uint)(bitmap.PixelHeight * scale);
                    encoder.BitmapTransform.InterpolationMode = BitmapInterpolationMode.Fant;

                }

                // FlushAsync writes the encoded data; it must finish before the streams are
                // disposed when the using block ends.
                await encoder.FlushAsync();
            }


            return filePath;
        }

        /// <summary>
        /// Decodes a file into a Bgra8 premultiplied bitmap with EXIF orientation applied and
        /// colors converted to sRGB. Errors are not caught, so a missing or undecodable file throws
        /// to the caller.
        /// </summary>
        public static async Task<SoftwareBitmap?> GetSoftwareBitmapFromFileAsync(string filePath, CASize? size = null)
        {
            using FileStream fileStream = File.OpenRead(filePath);
            using IRandomAccessStream randomAccessStream = fileStream.AsRandomAccessStream();
            var decoder = await BitmapDecoder.CreateAsync(randomAccessStream);

            var transform = new BitmapTransform();
            
            if (size != null && size.Width > 0 && size.Height > 0)
            {
                var targetWidth = (uint)size.Width;
                var targetHeight = (uint)size.Height;
            
                double widthScale = (double)targetWidth / decoder.PixelWidth;
                double heightScale = (double)targetHeight / decoder.PixelHeight;
                // Example: a 4000x3000 image with size 1920x1080 gives scales 0.48 and 0.36, so
                // 0.36 is used and the result is 1440x1080; a smaller image keeps its size because
                // of the 1.0 cap.
                double scale = Math.Min(1.0, Math.Min(widthScale, heightScale));
                
                transform.ScaledWidth = (uint)(decoder.PixelWidth * scale);
                transform.ScaledHeight = (uint)(decoder.PixelHeight * scale);
                transform.InterpolationMode = BitmapInterpolationMode.Linear;
            }

            return await decoder.GetSoftwareBitmapAsync(
                BitmapPixelFormat.Bgra8,
                BitmapAlphaMode.Premultiplied,
                transform,
                ExifOrientationMode.RespectExifOrientation,
                ColorManagementMode.ColorManageToSRgb);
        }
        /// <summary>
        /// Encodes the bitmap as PNG into memory and returns the bytes; a null bitmap gives null.
        /// </summary>
        public static async Task<byte[]?> GetPngDataFromSoftwareBitmap(SoftwareBitmap softwareBitmap)
        {
            if (softwareBitmap == null)
                return null;

            using InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream();
            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream);
            encoder.SetSoftwareBitmap(softwareBitmap);
            await encoder.FlushAsync();
            // The encoder leaves the stream position at its end, so it is reset to 0 before reading.
            stream.Seek(0);
            var pngData = new byte[stream.Size];
            // The buffer is sized from the stream length after encoding, so it holds the complete
            // PNG.
            await stream.ReadAsync(pngData.AsBuffer(), (uint)stream.Size, InputStreamOptions.None);
            return pngData;
        }

        /// <summary>
        /// Reverses GetPngDataFromSoftwareBitmap. Because the PNG decoder is requested explicitly,
        /// data in any other format fails to decode. Null or empty input gives null.
        /// </summary>
        public static async Task<SoftwareBitmap?> GetSoftwareBitmapFromPngData(byte[] pngData)
        {
            if (pngData == null || pngData.Length == 0)
                return null;

            using InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream();
            await stream.WriteAsync(pngData.AsBuffer());
            // The write leaves the position at the end; rewinding lets the decoder read from the
            // start.
            stream.Seek(0);
            var decoder = await BitmapDecoder.CreateAsync(BitmapDecoder.PngDecoderId, stream);
            SoftwareBitmap softwareBitmap = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);
            return softwareBitmap;
        }
    
        
        /// <summary>
        /// Decodes a file into a WriteableBitmap, shrinking it to fit maxSize only when the image
        /// exceeds it in either dimension. Example: a 4000x2000 image with maxSize 1000x1000 gives
        /// min(0.25, 0.5) = 0.25, so 1000x500. Any failure gives null.
        /// </summary>
        public static async Task<WriteableBitmap?> GetWriteableBitmapFromFile(string filePath, CASize? maxSize = null)
        {
            try
            {
                using FileStream fileStream = new(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                using IRandomAccessStream randomAccessStream = fileStream.AsRandomAccessStream();
                var decoder = await BitmapDecoder.CreateAsync(randomAccessStream);

                uint decodedWidth = decoder.PixelWidth;
                uint decodedHeight = decoder.PixelHeight;

                if (maxSize != null)
                {
                    if (decoder.PixelWidth > maxSize.Width || decoder.PixelHeight > maxSize.Height)
                    {
                        double widthScale = maxSize.Width / decoder.PixelWidth;
                        double heightScale = maxSize.Height / decoder.PixelHeight;
                        double scale = Math.Min(widthScale, heightScale);
                        decodedWidth = (uint)(decoder.PixelWidth * scale);
                        decodedHeight = (uint)(decoder.PixelHeight * scale);
                    }
                }

                BitmapTransform transform = new()
                {
                    ScaledWidth = decodedWidth,
                    ScaledHeight = decodedHeight,
                    InterpolationMode = BitmapInterpolationMode.Linear
                };

                var pixelData = await decoder.GetPixelDataAsync(
                    BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Premultiplied,
                    transform,
                    ExifOrientationMode.RespectExifOrientation,
                    ColorManagementMode.ColorManageToSRgb);

                // DetachPixelData hands over the decoded Bgra8 bytes, whose dimensions match the
                // transform, and therefore the WriteableBitmap created next.
                byte[] pixels = pixelData.DetachPixelData();

                var writeableBitmap = new WriteableBitmap((int)decodedWidth, (int)decodedHeight);
                using (Stream stream = writeableBitmap.PixelBuffer.AsStream())
                {
                    await stream.WriteAsync(pixels, 0, pixels.Length);
                }

                return writeableBitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses XML property-list text encoded as UTF-8. The cast throws if the root is not a
        /// dictionary, and the result is null if conversion yields another type. Unlike
        /// GetDictonaryFromFile, parse errors are not caught.
        /// </summary>
        public static Dictionary<string, object>? GetDictonaryFromXML(string xml)
        {
            var root = (NSDictionary)PropertyListParser.Parse(System.Text.Encoding.UTF8.GetBytes(xml));
            var dict= root.ToObject() as Dictionary<string, object>;
            return dict;
        }

        /// <summary>
        /// Wraps the dictionary as a property-list object and serializes it to XML text.
        /// </summary>
        public static string GetXMLFromDictionary(Dictionary<string, object> dict)
        {
            var xmlProperties = NSObject.Wrap(dict).ToXmlPropertyList();
            return xmlProperties;
        }
        /// <summary>
        /// Reads a property-list file whose root must be a dictionary; any error, including a
        /// missing file or a wrong root type, is logged and gives null.
        /// </summary>
        public static Dictionary<string, object>? GetDictonaryFromFile(string filePath)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);

                var root = (NSDictionary)PropertyListParser.Parse(fileInfo);
                dict = root.ToObject() as Dictionary<string, object>;
            }
            catch (Exception e)
            {
                DLog.Debug($"Error loading file {filePath}. Error:{e}");
                return null;
            }

            return dict;
        }

        /// <summary>
        /// Saves the dictionary as an XML property list by writing a randomly named temp file in
        /// the target's folder and then swapping it in with ReplaceWithBackup. With
        /// IsSaveWithBackup, the previous file is kept beside it with a ".bak" extension. No
        /// exception reaches the caller; errors are logged, and disk-full errors trigger the
        /// one-time message.
        /// </summary>
        public static void WriteDictonaryToFile(Dictionary<string, object> dict, string filePath, bool IsSaveWithBackup = false)
        {
            try
            {
                var plist = NSObject.Wrap(dict);
                if (IsSaveWithBackup)
                {
                    // The temp file sits in the same folder as the target, so the replace or move
                    // stays on one volume.
                    var tempPath = Path.Combine(
                        Path.GetDirectoryName(filePath),
                        Path.GetRandomFileName() + ".temp");

                    // ChangeExtension swaps the extension: "scene.plist" gives "scene.bak".
                    var backupPath = Path.ChangeExtension(filePath, ".bak");

                    PropertyListParser.SaveAsXml(plist, new FileInfo(tempPath));

                    ReplaceWithBackup(tempPath, filePath, backupPath);
                }
                else
                {
                    // Write to random temp first, then ReplaceFile swaps atomically.
                    // Uses random name to avoid orphan .temp files from prior crashes.
                    var tempPath = Path.Combine(
                        Path.GetDirectoryName(filePath),
                        Path.GetRandomFileName() + ".temp");

                    try
                    {
                        PropertyListParser.SaveAsXml(plist, new FileInfo(tempPath));
                        // A null backup path makes File.Replace keep no copy of the old file.
                        ReplaceWithBackup(tempPath, filePath, bakPath: null);
                    }
                    finally
                    {
                        // After a successful swap the temp name no longer exists, so this delete
                        // only acts when writing or replacing failed.
                        if (File.Exists(tempPath))
                            File.Delete(tempPath);
                    }
                }
            }
            catch (Exception ex)
            {
                DLog.Debug(ex.ToString());

                // HRESULT -2147024784 = ERROR_DISK_FULL, -2147024857 = ERROR_FILE_SYSTEM_LIMITATION
                if (ex.HResult == -2147024784 || ex.HResult == -2147024857)
                {
                    ShowDiskFullMessageOnce();
                }
            }
        }

        /// <summary>
        /// The flag is set before queuing, so the message is attempted only once even if TryEnqueue
        /// fails or the window is missing.
        /// </summary>
        private static void ShowDiskFullMessageOnce()
        {
            if (sDiskFullMessageShown) return;
            sDiskFullMessageShown = true;

            // The message must be shown on the UI thread
            Stop_Motion_Studio.App.MainDispatcherQueue.TryEnqueue(() =>
            {
                CAUtil.ShowMessage(Stop_Motion_Studio.App.Window?.Content as FrameworkElement, "Your disk is full. Free up some space so your changes can be saved.");
            });
        }

        /// <summary>
        /// Replaces a file via File.Replace, retrying Replace up to 4 more times
        /// if a reader has the destination open. Falls back to a plain Move when
        /// there's no destination yet. Throws only if all attempts fail; the
        /// temp source is removed on exhaust.
        /// </summary>
        private static void ReplaceWithBackup(string tempPath, string filePath, string bakPath)
        {
            // With five attempts and 100 ms between them, a locked destination gets about 400 ms
            // of waiting before the last failure is thrown.
            const int maxAttempts = 5;
            const int sleepMs = 100;
            int attempt = 1;

            while (true)
            {
                try
                {
                    // The existence check is repeated on every attempt, so a destination that
                    // appears or disappears between attempts gets the right operation.
                    if (File.Exists(filePath))
                    {
                        // The final true tells File.Replace to ignore merge errors for attributes
                        // and access lists.
                        File.Replace(tempPath, filePath, bakPath, true);
                    }
                    else
                    {
                        // With no destination yet there is nothing to back up, so bakPath goes
                        // unused.
                        File.Move(tempPath, filePath);
                    }
                    return;
                }
                catch (IOException ex) when (attempt < maxAttempts)
                {
                    DLog.Debug($"Replace {Path.GetFileName(filePath)} attempt {attempt} failed: 0x{ex.HResult:X8}");
                    Thread.Sleep(sleepMs);
                }
                catch
                {
                    try { File.Delete(tempPath); } catch { }
                    throw;
                }
                attempt++;
            }
        }

        /// <summary>
        /// Extracts every file entry straight into dstFolder, dropping folder paths: "a/b.png" and
        /// "c/b.png" both become b.png, and the later one replaces the earlier one. Entries that
        /// fail are logged and skipped, and a progress notification follows each file entry.
        /// </summary>
        public static async Task UnZipFile(StorageFile srcFile, StorageFolder dstFolder, object sender, CancellationToken ct = default)
        {
            // Open ZIP archive
            using (var zipStream = await srcFile.OpenStreamForReadAsync())
            {
                using (var archive = new System.IO.Compression.ZipArchive(zipStream, System.IO.Compression.ZipArchiveMode.Read))
                {
                    var entries = archive.Entries;
                    int total = entries.Count;
                    int i = 0;

                    // Extract all entries until cancelled
                    foreach (var entry in entries)
                    {
                        // Cancellation is checked between entries; a cancellation raised while an
                        // entry is being written is caught below like any other error, and the
                        // loop stops at this check on the next entry.
                        ct.ThrowIfCancellationRequested();
                        // Folder entries have an empty Name and are skipped, but they still count
                        // in total and i. Example: with four entries and a folder entry last, the
                        // three files report 0.25, 0.5 and 0.75.
                        if (!String.IsNullOrEmpty(entry.Name))
                        {
                            try
                            {
                                using (var fileData = entry.Open())
                                {
                                    var outputFile = await dstFolder.CreateFileAsync(entry.Name, CreationCollisionOption.ReplaceExisting).AsTask(ct);
                                    using (Stream outputFileStream = await outputFile.OpenStreamForWriteAsync())
                                    {
                                        //Clear is always needed. If you overwrite a file with same name but lesser filesize, there is garbage at the end
                                        outputFileStream.SetLength(0);
                                        // The copy uses an 81920-byte buffer and honours ct.
                                        await fileData.CopyToAsync(outputFileStream, 81920, ct);
                                        await outputFileStream.FlushAsync(ct);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                DLog.Debug("Failed to extract " + entry.Name + ": " + ex.Message);
                            }

                            // Post progress interval
                            double progress = (double)(i + 1) / total;
                            CANotificationManager.PostNotification(sender, "NotificationDidUpdateProgress", new Dictionary<string, object>() { { "progress", progress } });
                        }

                        i++;
                    }

                    DLog.Debug("CAFileManager:UnZipFile: Finish unzip file.");
                }
            }
        }

        /// <summary>
        /// Zips every file under sourceFolderPath, subfolders included, using each file's path
        /// relative to the source folder as the entry name. FileMode.Create replaces any existing
        /// archive. The file list is taken before the archive is created, and progress is posted
        /// after each file that is added.
        /// </summary>
        public static async Task ZipFileAsync(string sourceFolderPath, string destinationZipPath, object sender, CancellationToken ct = default)
        {
            string[] filesToCompress = Directory.GetFiles(sourceFolderPath, "*.*", SearchOption.AllDirectories);

            using (FileStream zipToOpen = new FileStream(
                destinationZipPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, useAsync: true))
            using (var archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
            {
                for (int i = 0; i < filesToCompress.Length; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    string f = filesToCompress[i];
                    var fileInfo = new FileInfo(f);

                    // Check file size before processing
                    if (fileInfo.Length == 0)
                    {
                        DLog.Debug("Filesize is zero! - Name: " + fileInfo.Name);
                        continue; // Skip empty files
                    }

                    string entryName = Path.GetRelativePath(sourceFolderPath, f);

                    // CreateEntry uses the default compression level for each entry.
                    var entry = archive.CreateEntry(entryName);
                    // Open file with read permission and share
                    using (FileStream sourceFileStream = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, useAsync: true))
                    using (Stream entryStream = entry.Open())
                    {
                        await sourceFileStream.CopyToAsync(entryStream, ct);
                    }
                    // Progress counts skipped files too, so it still reaches 1.0 when the last
                    // file is added; if the last file is empty, the final notification falls short
                    // of 1.0.
                    double progress = ((double)(i + 1) / filesToCompress.Length);
                    CANotificationManager.PostNotification(sender, "NotificationDidUpdateProgress",
                    new Dictionary<string, object>() { { "progress", progress } });
                    
                }
            }           
        }
    }
}
