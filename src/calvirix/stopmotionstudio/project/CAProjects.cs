/*
 * Keeps the single, process-wide list of projects found in the user's library folder and keeps it
 * in step with the disk. The library location comes from a saved setting, or else from a default
 * folder under Videos or Documents. LoadFromDisk scans that folder for "*.stopmotion" directories
 * holding a stopmotion.meta file, drops list entries whose folder has gone, and adds new ones with
 * only their metadata loaded. ImportProject unzips an archive into a cache folder, rejects newer
 * formats, moves the result into the library and registers it through AddProject. DeleteProject
 * removes the folder first and then the list entry.
 */
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Util;
using Windows.Storage;
using Windows.Storage.AccessCache;
using calvirix.stopmotionstudio.log;
using Windows.ApplicationModel.Contacts;

namespace calvirix.stopmotionstudio.project
{
    public sealed class CAProjects
    {
        /// <summary>
        /// Created eagerly once; the constructor is private, so this is the only instance.
        /// </summary>
        private static readonly CAProjects _instance = new CAProjects();
        public static CAProjects Instance => _instance;
        /// <summary>
        /// ObservableCollection raises change notifications, so listeners see each Add, Remove and
        /// Clear made below.
        /// </summary>
        private ObservableCollection<CAProject> _projectList = new ObservableCollection<CAProject>();
        /// <summary>
        /// Allows one disk scan at a time, so overlapping scans can't both add the same project.
        /// </summary>
        private readonly SemaphoreSlim _loadLock = new SemaphoreSlim(1, 1);

        private CAProjects()
        {
        }

        public ObservableCollection<CAProject> ProjectList => _projectList;

        public async Task DeleteProject(CAProject project)
        {
            await CAFileManager.RemoveFolder(project.projectPath);
            _projectList.Remove(project);
        }

        /// <summary>
        /// For "MyFilm.zip" the cache and library folder name becomes "MyFilm.stopmotion". On an
        /// unzip failure or a newer format the cache folder is deleted and an exception is thrown,
        /// so the library is left untouched.
        /// </summary>
        public async Task<CAProject> ImportProject(StorageFile file, CancellationToken ct = default)
        {
            string projectExtension = "stopmotion";
            string folderNameOfZip = System.IO.Path.GetFileNameWithoutExtension(file.Path);
            string folderNameOfProject = $"{folderNameOfZip}.{projectExtension}";

            StorageFolder tempFolder = await CAFileManager.GetCacheFolderWithNameAsync(folderNameOfProject);
            // The cache folder is removed and made anew so the unzip writes into a fresh folder and
            // no files from an earlier import of the same name are left behind.
            await tempFolder.DeleteAsync();
            tempFolder = await CAFileManager.GetCacheFolderWithNameAsync(folderNameOfProject);

            this.Log($"Create project temp folder at path [{tempFolder.Path}]");

            try
            {
                await CAFileManager.UnZipFile(file, tempFolder, this, ct);
            }
            catch (Exception ex)
            {

                DLog.Exception(ex);
                try { await tempFolder.DeleteAsync(); } catch { }
                // The original exception is logged only; callers get a generic message in its
                // place.
                throw new Exception(
                       "This file is corrupted. Please try restoring a backup or checking if the file was saved correctly.");
            }

            if (CAProject.IsNewerFormat(tempFolder.Path))
            {
                try
                {
                    await tempFolder.DeleteAsync();
                }
                catch { }

                throw new CAProjectNewerFormatException();
            }

            var destinationLibraryFolder = await CAProjects.Instance.GetLibraryPath();
            // GenerateUniqueName picks a free name next to any existing project of the same name,
            // and the folder is then deleted so that only its path is kept.
            var projectFolderOnDisk = await destinationLibraryFolder.CreateFolderAsync(folderNameOfProject, CreationCollisionOption.GenerateUniqueName);
            string sourcePath = tempFolder.Path;
            string destinationPath = projectFolderOnDisk.Path;
            await projectFolderOnDisk.DeleteAsync();

            if (Directory.Exists(sourcePath))
            {
                // Directory.Move needs a destination that does not exist, which is why the
                // reserved folder was deleted first.
                Directory.Move(sourcePath, destinationPath);
            }

            CAProject project = new CAProject(projectFolderOnDisk.Path);
            // The full load is needed for the date update. Unload afterwards frees that data, and
            // the list entry keeps only the metadata that AddProject loaded.
            await project.LoadAsync();
            project.forceUpdateModifiedDateAfterImport();
            await AddProject(project);
            project.Unload();

            return project;
        }
        /// <summary>
        /// Paths are compared exactly here, so two spellings of the same path differing only in
        /// case both pass this check. Metadata is loaded before the Add so that listeners never see
        /// an entry without it.
        /// </summary>
        public async Task AddProject(CAProject project)
        {
            // Prevent duplicates by Path
            foreach (var p in _projectList)
            {
                if (p.projectPath == project.projectPath)
                {
                    return;
                }
            }

            if (!_projectList.Contains(project))
            {
                await project.LoadMetaDataAsync();
                _projectList.Add(project);
            }
        }

        /// <summary>
        /// First tries a folder inside the Videos library, creating it if missing. If any step
        /// there throws, it falls back to the MyVideos special folder, or to MyDocuments when that
        /// path is empty or missing.
        /// </summary>
        private async Task<string> CreateDefaultLibraryFolderAsync()
        {
            string projectFolder = "Stop Motion Studio Library";

            try
            {
                StorageFolder videosFolder = KnownFolders.VideosLibrary;
                StorageFolder libraryFolder;

                try
                {
                    libraryFolder = await videosFolder.GetFolderAsync(projectFolder);
                }
                catch (FileNotFoundException)
                {
                    this.Log($"Folder {projectFolder} not found. Create a new one.");
                    libraryFolder = await videosFolder.CreateFolderAsync(projectFolder);
                }

                return libraryFolder.Path;
            }
            catch (Exception ex)
            {
                this.Log($"Videos library not usable: {ex.Message}");
            }

            string videosPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

            // can't access Videos (Android) so use MyDocuments instead.
            if (string.IsNullOrEmpty(videosPath) || !Directory.Exists(videosPath))
            {
                videosPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }

            string finalPath = Path.Combine(videosPath, projectFolder);
            // CreateDirectory does nothing if the folder already exists, so repeated calls are
            // harmless.
            Directory.CreateDirectory(finalPath);

            return finalPath;
        }
        /// <summary>
        /// A read error on the saved setting counts as no setting, so the default folder is used
        /// and created if needed.
        /// </summary>
        public async Task<StorageFolder> GetLibraryPath()
        {
            string projectPath;
            try
            {
                projectPath = CADataManager.StringValueForKey("project_library_path_bookmarkdata", null);
            } catch
            {
                projectPath = null;
            }

            if (projectPath == null)
            {
                projectPath = await CreateDefaultLibraryFolderAsync();
            }

            return await StorageFolder.GetFolderFromPathAsync(projectPath);
        }

        public void SetLibraryPath(StorageFolder projectFolder)
        {
            CADataManager.SetObject(projectFolder.Path, "project_library_path_bookmarkdata");
            // The list is cleared before the rescan, so every project in the new folder is loaded
            // fresh.
            _projectList.Clear();
            LoadFromDisk();
        }

        /// <summary>
        /// Reconciles rather than rebuilds: entries still on disk keep their objects, and only
        /// missing ones are removed and new ones added.
        /// </summary>
        public async Task LoadFromDisk()
        {
            await _loadLock.WaitAsync();
            try
            {
                var libraryFolder = await this.GetLibraryPath();
                List<string> projects = GetProjectFolders(libraryFolder.Path);

                // 1. Build a HashSet of valid paths (FAST)
                var validDiskPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var pathsToAdd = new List<string>();

                foreach (string f in projects)
                {
                    // Entries from GetProjectFolders are already full paths, and Path.Combine
                    // returns a rooted second argument unchanged, so projectPath equals f.
                    string projectPath = Path.Combine(libraryFolder.Path, f);

                    // A folder without stopmotion.meta is skipped and, if already listed, counts
                    // as gone below.
                    if (System.IO.File.Exists(System.IO.Path.Combine(projectPath, "stopmotion.meta")))
                    {
                        validDiskPaths.Add(projectPath);

                        bool exists = _projectList.Any(p => p.projectPath.Equals(projectPath, StringComparison.OrdinalIgnoreCase));
                        if (!exists)
                        {
                            pathsToAdd.Add(projectPath);
                        }
                    }
                }

                // 2. Identify ghosts (In memory, but NOT on disk)
                var ghosts = _projectList.Where(p => !validDiskPaths.Contains(p.projectPath)).ToList();
                // Ghosts are collected into a list first because _projectList can't be changed
                // while it is being enumerated.
                foreach (var ghost in ghosts)
                {
                    _projectList.Remove(ghost);
                }

                foreach (var path in pathsToAdd)
                {
                    // One unreadable project is logged and skipped so it does not stop the rest
                    // from loading.
                    try
                    {
                        var project = new CAProject(path);
                        await project.LoadMetaDataAsync();
                        _projectList.Add(project);
                    }
                    catch (Exception ex)
                    {
                        DLog.Debug($"Error loading project at {path}: {ex.Message}");
                    }
                }
            }
            finally
            {
                _loadLock.Release();
            }
        }

        /// <summary>
        /// Same scan as LoadFromDisk, without removing gone entries. A project is added only when
        /// its path after the metadata load differs from the scanned path.
        /// </summary>
        public async Task XXXLoadFromDisk()
        {
            await _loadLock.WaitAsync();
            try
            {
                StorageFolder projectFolder = await this.GetLibraryPath();
                List<string> projects = GetProjectFolders(projectFolder.Path);

                foreach (string f in projects)
                {
                    try
                    {
                        if (System.IO.File.Exists(System.IO.Path.Combine(projectFolder.Path, f, "stopmotion.meta")))
                        {
                            String projectPath = System.IO.Path.Combine(projectFolder.Path, f);
                            CAProject project = new CAProject(projectPath);
                            await project.LoadMetaDataAsync();

                            if (project.projectPath != projectPath)
                                _projectList.Add(project);

                        }
                    }
                    catch (Exception ex)
                    {
                        DLog.Debug($"Error loading project: {ex.Message}");
                    }
                }
            }
            finally
            {
                _loadLock.Release();
            }
        }
        /// <summary>
        /// Returns full paths of direct subfolders whose names end in ".stopmotion", in any letter
        /// case. For example, "C:\Lib\A.stopmotion" is kept and "C:\Lib\B" is not. A missing parent
        /// folder or any error gives an empty list.
        /// </summary>
        public List<string> GetProjectFolders(string parentPath)
        {
            try
            {
                if (!Directory.Exists(parentPath))
                {
                    return new List<string>();
                }

                return Directory.GetDirectories(parentPath)
                    .Where(path => path.EndsWith(".stopmotion", StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }
            catch (Exception ex)
            {
                DLog.Debug($"Error getting folders: {ex.Message}");
                return new List<string>();
            }
        }
    }


}
