/*
 * Runs the startup preparation steps in a fixed order, each awaited before the next. It loads
 * localization and creates an installation ID if none is stored. On first run it imports a bundled
 * sample project archive and then clears the first-run flag. Finally it caches the asset folder
 * listing and empties the cache folder. Errors in the sample import are only logged, and errors in
 * the last two steps are shown to the user, so none of them stops the later steps.
 */
using System;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.Resources;
using Windows.Gaming.Input;
using Windows.UI.Core;
using StopMotionStudio.Util;
using calvirix.stopmotionstudio.project;
using System.IO;
using calvirix.stopmotionstudio.util;

namespace StopMotionStudio.ProjectExplorer
{
    internal class CAAppDelegate
    {

        /// <summary>
        /// Builds the archive path from the app base directory plus the Assets/raw folder and
        /// passes that file to the project importer. Any exception is logged and swallowed.
        /// </summary>
        async Task InstallProject()
        {

            // Installiere Zip Datei im File System
            DLog.Debug("InstallProject");
            try
            {
                var zipfile = await Windows.Storage.StorageFile.GetFileFromPathAsync(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "raw", "Big Fish.zip"));
                await CAProjects.Instance.ImportProject(zipfile, default);
            }
            catch (Exception err)
            {
                DLog.Debug(err.ToString());
            }
        }


        /// <summary>
        /// The default of true means an install that has never stored the flag counts as a first
        /// start.
        /// </summary>
        public bool IsFirstStart()
        {
            return CADataManager.BoolValueForKey("CAAPP_FIRST_RUN", true);
        }


        public async Task PrepareApplication()
        {
            DLog.Debug("Start PrepareApplication");


            // Localize
            DLog.Debug("Init Localization");
            await CALocalize.Prepare();


            // Setup Installation ID
            if (CADataManager.StringValueForKey("Installation_ID", null) == null)
            {
                // Created only when no ID is stored, so the same ID is kept on every later launch.
                CADataManager.SetObject(CAUtil.createUUID(), "Installation_ID");
            }


            #region Check ErstStart und installieren von Projekten
            // Prüffe Erster Start
            if (CADataManager.BoolValueForKey("CAAPP_FIRST_RUN", true))
            {
                DLog.Debug("Install sample project");
                await InstallProject();
                // Runs even if the import failed, because InstallProject catches its own errors,
                // so the sample import is tried only once.
                CADataManager.SetObject(false, "CAAPP_FIRST_RUN");
            }
            #endregion

            #region Lade und Cache alle verfügbaren Asset Files
            try
            {
                DLog.Debug("Get all asset files");
                await CAFileManager.GetAllFilesInAssetFolderAndCacheResult();
            }
            catch (Exception err)
            {
                CAUtil.ShowErrorMessage(err);
            }
            #endregion

            #region Clear Cache Folder
            // Kept in its own try block so a failed asset scan still lets the cache folder be
            // cleared.
            try
            {
                DLog.Debug("Clear cache folder");
                await CAFileManager.ClearCacheFolderAsync();
            }
            catch (Exception err)
            {
                CAUtil.ShowErrorMessage(err);
            }
            #endregion
        }
    }
}
