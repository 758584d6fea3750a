/*
 * Shows the project library in a grid, with a sidebar that switches between Home (banners plus the
 * most recently modified projects), Library (all projects with a saved sort) and Learn (manuals,
 * tutorials and tips). The constructor shows a modal block view and starts PrepareAsync, which
 * builds the banners, restores the last sidebar view, checks activation, hides the block and loads
 * the projects. mProjects is the shared singleton list: loads, adds and deletes change it, and
 * SortProjects reorders it in place so the bound grid follows. Buttons, menu items and shortcuts
 * go through HandleShortCut methods that first ask CanPerformAction, and most actions work on
 * mProject, the current selection.
 */
using Stop_Motion_Studio;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.ProjectExplorer;
using Stop_Motion_Studio.Settings;
using Stop_Motion_Studio.Share;
using Stop_Motion_Studio.Store;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Util;
using StopMotionStudio.Store;
using StopMotionStudio.MoviePlayer;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.System;
using CommunityToolkit.WinUI;
using System.Linq;
using System.Text.Json;
using System.Collections.ObjectModel;
using System.Web;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.FrameEditor;
using StopMotionStudio.FrameEditor;


namespace StopMotionStudio.ProjectExplorer
{
    public sealed partial class CAProjectExplorerPage : Page
    {
        /// <summary>
        /// Shared by video import and duplicate. Starting either one cancels the previous source
        /// and replaces it. Duplicate also hands this source to the wait view, so the wait view's
        /// cancel can stop the copy.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// Set by grid selection, item clicks and video import. Null disables every action except
        /// "new" in CanPerformAction. A project whose projectPath is null is the add-new cell, not
        /// a real project.
        /// </summary>
        private CAProject mProject;
        /// <summary>
        /// Stops LoadProjects from running twice at once. Window activation can fire again while a
        /// load is still awaiting the disk.
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// The same instance as the singleton's list, so loading, adding, deleting and the in-place
        /// moves done by SortProjects all show up in the bound grid and in the empty-folder check.
        /// </summary>
        private ObservableCollection<CAProject> mProjects = CAProjects.Instance.ProjectList;
        /// <summary>
        /// Key of the last sort applied. It holds one of the strings matched in SortProjects, or
        /// null before the first sort; null makes the first sort run even without force.
        /// </summary>
        private string mLastSort;
        /// <summary>
        /// true means descending: the sorted list is reversed, so the newest, longest or largest
        /// items come first.
        /// </summary>
        private bool mLastSortOrder = true;
        /// <summary>
        /// Used as the limit when a rename sorts the list again.
        /// </summary>
        private int mLastLimit = -1;
        /// <summary>
        /// Limit used for the Home view and after a load, together with the "Date Modified" sort.
        /// </summary>
        private const int MAX_RECENT_PROJECTS = 12;

        /// <summary>
        /// While this is false, CanPerformAction refuses every action.
        /// </summary>
        private bool hasKeyboadControl = true;
        /// <summary>
        /// The wait dialog that is showing, or null. ShowWaitView sets it and HideWaitView hides it
        /// and clears it.
        /// </summary>
        private CAWaitView waitView;

        /// <summary>
        /// Kept so the help toggle can open or close every sidebar tooltip at the same time.
        /// </summary>
        List<ToolTip> mToolTips;

        public CAProjectExplorerPage()
        {
            // Observers are cleared before the page is built, and OnNavigatedFrom unregisters this
            // page again when the user leaves it.
            CANotificationManager.UnregisterAllObservers(null);
            InitializeComponent();
            DLog.Debug("Start init project explorer");
            // The window content extends into the title bar, and AppTitleBar becomes the drag
            // area. SetupBannerItemsAsync may later change TextWindowTitle inside it.
            App.Window.ExtendsContentIntoTitleBar = true;
            App.Window.SetTitleBar(AppTitleBar);
            AddToolsTipsToButtons();

            CALocalize.Localize(SaveButton);
            CALocalize.Localize(SortMenuFlyOut);
            CALocalize.Localize(MostRecentHeader);
            CALocalize.Localize(ShowAllButton);
            CALocalize.Localize(ImportProjectFlyOut);

            // While the block view is visible, CanPerformAction returns false, so shortcuts and
            // menus do nothing until PrepareAsync hides it. PrepareAsync is not awaited, so the
            // constructor returns before setup is done.
            ModalBlockView.Visibility = Visibility.Visible;
  
            this.PrepareAsync();
        }

        /// <summary>
        /// Async void, so nothing catches exceptions that escape it. The collection handler is
        /// hooked up before anything else so the empty-folder view follows every change. The block
        /// view stays visible through the activation check and is hidden only right before the
        /// first load.
        /// </summary>
        private async void PrepareAsync()
        {
            DLog.Debug("Prepare and load projects.");
            mProjects.CollectionChanged += Projects_CollectionChanged;
            await SetupBannerItemsAsync();

            // Written by the three sidebar handlers: 0 for Home, 1 for Library, 2 for Learn. Any
            // other stored value opens Home. For example, a stored 2 opens Learn, which turns off
            // grid selection.
            int userView = CADataManager.IntValueForKey("projectBrowserLastView", 0);
            if (userView == 1)
            {
                LibraryButton_Click(null, null);
            }
            else if (userView == 2)
            {
                LearnButton_Click(null, null);
            }
            else
            {
                HomeButton_Click(null, null);
            }
            // The block view is still visible at this point, so CanPerformAction returns false and
            // the Save button starts disabled until the selection changes.
            UpdateGUI();
            await CheckActivation();
            ModalBlockView.Visibility = Visibility.Collapsed;
            // Starts last, after the view is chosen. The Reset check and the forced sort in
            // LoadProjects then work on the view that has been set up.
            LoadProjects();
        }

        /// <summary>
        /// Runs only after the welcome screen has been seen. If the app is not activated, the
        /// activation view opens. Otherwise license validation starts and is not awaited, so the
        /// block view is hidden without waiting for it.
        /// </summary>
        private async Task CheckActivation()
        {
            DLog.Debug("Check activation status.");
            if (CADataManager.BoolValueForKey("stopmotion_welcome_screen_seen", false))
            {
                if (!await CAActivateViewController.CheckIfActivatedAsync()) {
                    await CheckActivationAsync();           
                }
                else
                {
                    CALicenseCheckInService.ValidateOnLaunchAsync();
                }
            }
        }

        /// <summary>
        /// Hosts the activation controller in a navigation view inside ConfigurationAnchor. While
        /// it is there, the anchor has children and CanPerformAction blocks every action.
        /// </summary>
        private async Task CheckActivationAsync()
        {
            DLog.Debug("Show activation view");
            CAActivateViewController activate = new CAActivateViewController();
            var dialog = new CANavigationView();
            activate.SetNavigationView(dialog);
            dialog.Show(activate, ConfigurationAnchor);
        }


        /// <summary>
        /// Only logs when the page is finalized.
        /// </summary>
        ~CAProjectExplorerPage()
        {
            DLog.Debug("Release ProjectExplorer.");
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Every later activation of the window reloads the library. OnNavigatedFrom removes
            // this handler so a page that has been left stops reloading.
            App.Window.Activated += Current_Activated;
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Sorts out the errors that mean the library location cannot be reached, as opposed to
        /// other failures. DirectoryNotFoundException always counts. Other errors are matched by
        /// HResult, cast to uint so the negative int matches the hex constants; for example, an
        /// HResult of -2147024894 becomes 0x80070002.
        /// </summary>
        static bool IsLibraryUnreachable(Exception ex)
        {
            if (ex is DirectoryNotFoundException) return true;
            switch ((uint)ex.HResult)
            {
                case 0x80070002: // FILE_NOT_FOUND
                case 0x80070003: // PATH_NOT_FOUND
                case 0x80070035: // BAD_NETPATH
                case 0x80070043: // BAD_NET_NAME
                case 0x8007016A: // CLOUD_FILE_PROVIDER_NOT_RUNNING
                case 0x80070490: // NOT_FOUND
                case 0x8007052E: // LOGON_FAILURE
                case 0x80270201:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Async void, started from PrepareAsync and from window activation. A call that arrives
        /// during a load returns at once. Library-location errors show a message in the
        /// empty-folder view instead of a dialog, and any other error shows the error dialog.
        /// isLoading is reset in finally so a failed load does not block later loads.
        /// </summary>
        private async void LoadProjects()
        {
            if (this.isLoading) return;
            this.isLoading = true;

            DLog.Debug("Load Projects");
            try
            {
                await CAProjects.Instance.LoadFromDisk();
                // A library that was empty before the load raises no change, so the count check
                // runs here too.
                Projects_CollectionChanged(this.mProjects, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                // force is true because the sort key is usually unchanged and the freshly loaded
                // order still has to be sorted. If Learn was the restored view, no sort has run
                // yet and mLastSort is null; null falls to the default branch, which leaves the
                // loaded order as it is.
                this.SortProjects(mLastSort, mLastSortOrder, MAX_RECENT_PROJECTS, true);
            }
            catch (System.IO.FileNotFoundException)
            {
                // Missing files, denied access and unreachable locations all end here with the
                // same text, pointing the user to the library settings.
                EmptyFolderViewController.SetInfoMessage(CAIconProvider.CAIcon.File, "Project library not found.", "Go to Settings → Library to select a new location, or to choose an existing one.");
            }
            catch (UnauthorizedAccessException)
            {
                EmptyFolderViewController.SetInfoMessage(CAIconProvider.CAIcon.File, "Project library not found.", "Go to Settings → Library to select a new location, or to choose an existing one.");
            }
            catch (Exception ex) when (IsLibraryUnreachable(ex))
            {
                EmptyFolderViewController.SetInfoMessage(CAIconProvider.CAIcon.File, "Project library not found.", "Go to Settings → Library to select a new location, or to choose an existing one.");
            }
            catch (Exception error)
            {
                CAUtil.ShowErrorMessage(error, "CAProjectExplorer", 888, "https://link.example/4435");
            }
            finally
            {
                this.isLoading = false;
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Removes this page from notifications, window activation and the singleton
            // collection. Those keep living after navigation and would otherwise keep calling back
            // into the old page.
            CANotificationManager.UnregisterObserver(this);
            App.Window.Activated -= Current_Activated;
            if (this.mProjects != null)
            {
                this.mProjects.CollectionChanged -= Projects_CollectionChanged;
            }
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Deactivation is ignored. Any other activation state queues LoadProjects on the main
        /// dispatcher instead of calling it directly, and the isLoading guard drops requests that
        /// overlap.
        /// </summary>
        private void Current_Activated(object sender, WindowActivatedEventArgs e)
        {
            if (e.WindowActivationState != WindowActivationState.Deactivated)
            {
                App.MainDispatcherQueue.TryEnqueue(() => { LoadProjects(); });
            }
        }

      
        private void GridProjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Becomes null when the grid is deselected, which makes CanPerformAction disable every
            // action except "new"; the Save button is then updated to match.
            this.mProject = this.GridProjects.SelectedItem as CAProject;
            this.UpdateGUI();
        }

        /// <summary>
        /// Each HandleShortCut method follows the same pattern: check the action name with
        /// CanPerformAction first, then do the work on mProject.
        /// </summary>
        private void HandleShortCutNew()
        {
            if (!CanPerformAction("new"))
            {
                return;
            }

            CreateNewProject();
        }

        /// <summary>
        /// Reads the saved defaults, with fallbacks of quality 1, 5 fps and 16:9. The saved quality
        /// int is cast straight to the enum. If the saved aspect-ratio name is no longer one of the
        /// offered options, it falls back to "16:9". When the create dialog is turned off, the
        /// project is made at once with these values.
        /// </summary>
        private void CreateNewProject()
        {
            int projectQuality = CADataManager.IntValueForKey("defaultProjectQuality", 1);
            string defaultProjecrName = CADataManager.StringValueForKey("defaultProjectName", CAProject.GetDefaultName());
            int defaultProjectFPS = CADataManager.IntValueForKey("defaultProjectFPS", 5);
            string defaultProjectAspectRatioKey = CADataManager.StringValueForKey("defaultProjectAspectRatioName", "16:9");
            var dict = new CAAspectRatioOptions().GetAspectRatios();
            if (!dict.ContainsKey(defaultProjectAspectRatioKey))
            {
                defaultProjectAspectRatioKey = "16:9";
            }


            if (CADataManager.BoolValueForKey("isCreateNewProjectDialogEnabled", true))
            {
                var formatChooserView = new CAProjectCreateView(defaultProjecrName, (CAProject.CAProjectStoreImageQuality)projectQuality, defaultProjectAspectRatioKey, defaultProjectFPS);

                var dialog = new CANavigationView();
                formatChooserView.SetNavigationView(dialog);

                // The dialog is closed and the grid deselected whether the user confirmed or
                // cancelled. A project is created only when result is true, using the values the
                // user chose in the view.
                formatChooserView.DidCreateHandler = (result) =>
                {
                    dialog.Close();
                    this.GridProjects.DeselectAll();

                    if (result)
                    {
                        this.CreateProject(formatChooserView.ProjectName, formatChooserView.ProjectQuality, formatChooserView.ProjectMaskIdentifier, formatChooserView.ProjectFPS);
                    }
                };
                dialog.Show(formatChooserView, ConfigurationAnchor);
            }
            else
            {
                CreateProject(defaultProjecrName, (CAProject.CAProjectStoreImageQuality)projectQuality, defaultProjectAspectRatioKey, defaultProjectFPS);
            }
        }

        /// <summary>
        /// Checks the library path first: access or reachability errors show a short message and
        /// return before the block view is shown. The project is built with a null path, and
        /// CreateAsync gets the name. Mask, fps and quality are set and saved before navigating, so
        /// the frame editor opens the saved settings. finally hides the block view on both success
        /// and failure.
        /// </summary>
        private async void CreateProject(string projectName, CAProject.CAProjectStoreImageQuality projectQuality, string projectMaskIdentifier, int projectFPS)
        {
            try
            {
                await CAProjects.Instance.GetLibraryPath();
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || IsLibraryUnreachable(ex))
            {
                CAUtil.ShowMessage(this, "Library path not found.");
                return;
            }
            this.ModalBlockView.Visibility = Visibility.Visible;
            try
            {

                var project = new CAProject(null);
                await project.CreateAsync(projectName);
               
                project.MaskRatioName = projectMaskIdentifier;
                project.FPS = projectFPS;
                project.StoreImageQuality = projectQuality;            
                project.Save();
                this.Frame.Navigate(typeof(StopMotionStudio.FrameEditor.CAFrameEditorPage), project);
            }
            catch (Exception error)
            {
                CAUtil.ShowErrorMessage(error, "CAProjectExplorer", 531);
            }
            finally
            {
                this.ModalBlockView.Visibility = Visibility.Collapsed;
            }
        }

        private void Project_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // Clicking the project that is already current does nothing. Opening a project
                // needs a double tap on its image, not a click.
                if (this.mProject == e.ClickedItem)
                {
                    return;
                }

                this.mProject = e.ClickedItem as CAProject;
                // A null projectPath marks the add-new cell, so clicking it starts the create flow
                // instead of selecting a project.
                if (this.mProject.projectPath == null)
                {
                    // This is the add new project cell
                    this.CreateNewProject();
                    return;
                }
            }
            catch (Exception error)
            {
                CAUtil.ShowErrorMessage(error, "CAProjectExplorer", 200);
            }
        }

        private void GridProjectsImage_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            this.OpenProject();
        }

        private void HandleShortCutRename()
        {
            if (!CanPerformAction("rename"))
            {
                return;
            }

            ShowRename();
        }

        /// <summary>
        /// Returns without a dialog when nothing is selected or the add-new cell is current. The
        /// rename runs only if the name is not empty and differs under CompareTo; for example,
        /// confirming an unchanged name does nothing. Any exception from Rename is shown as the
        /// duplicate-name message.
        /// </summary>
        private async void ShowRename()
        {
            if (this.mProject == null || this.mProject.projectPath == null)
            {
                return;
            }

            var renameDialog = new CAProjectRenameDialog(this.mProject.Name);
            if (await this.ShowDialogAsync(this, renameDialog) == ContentDialogResult.Primary)
            {
                string newName = renameDialog.NewName;
                try
                {
                    if (newName.Length > 0 && 0 != newName.CompareTo(this.mProject.Name))
                    {
                        await this.mProject.Rename(newName);
                        // force is true because the sort key is unchanged but the renamed project
                        // may now belong somewhere else, especially under the "Name" sort.
                        this.SortProjects(this.mLastSort, this.mLastSortOrder, this.mLastLimit, true);
                    }
                }
                catch (Exception)
                {
                    string message = CALocalize.LocalizedString("A project with the same name already exists. Please provide a different name.");
                    CAUtil.ShowMessage(this, message, "CAProjectDetail", 709);
                }
            }
        }

        /// <summary>
        /// Async void. The whole cache folder is deleted first, and a failed delete is only logged.
        /// The project is then loaded and validated with the block view visible. A newer-format
        /// error shows its own message, other errors show the error dialog, and both hide the block
        /// and stop. On success the block stays up because the page navigates away.
        /// </summary>
        private async void OpenProject()
        {
            try
            {
                StorageFolder folder = await CAFileManager.GetCacheFolderAsync();
                try
                {
                    await folder.DeleteAsync();
                }
                catch (Exception error)
                {
                    DLog.Error(error.Message);
                }
                try
                {
                    if (this.mProject != null)
                    {
                        this.ModalBlockView.Visibility = Visibility.Visible;
                        await this.mProject.LoadAsync();
                        this.mProject.Validate();
                    }
                }

                catch(CAProjectNewerFormatException ex)
                {
                    CAUtil.ShowMessage(this, ex.Message);
                    this.ModalBlockView.Visibility = Visibility.Collapsed;
                    return;
                }
                catch (Exception error)
                {
                    CAUtil.ShowErrorMessage(error, "CAProjectExplorer,", 460);
                    this.ModalBlockView.Visibility = Visibility.Collapsed;
                    return;
                }

                // The add-new cell has no path, so it is never passed to the frame editor.
                if(this.mProject.projectPath != null)
                {
                    this.Frame.Navigate(typeof(StopMotionStudio.FrameEditor.CAFrameEditorPage), this.mProject);
                }
            }
            catch (Exception error)
            {
                CAUtil.ShowErrorMessage(error, "CAProjectExplorer::OpenProject", 812);
            }
        }

        private void Project_ItemRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            // The tapped item's DataContext tells which project was tapped. Anything that is not a
            // project, such as an empty area, is ignored.
            FrameworkElement senderElement = sender as FrameworkElement;
            CAProject project = senderElement?.DataContext as CAProject;
            if (project == null)
            {
                return;
            }

            // Prevent the deselector trigger
            e.Handled = true;

            // Moves the grid selection to the tapped project so the menu actions, which act on the
            // current project, work on the one that was right-tapped.
            if (this.GridProjects.SelectedItem != project)
            {
                this.GridProjects.SelectedItem = project;
            }

            // Play and Save Movie need a project with more than one frame. The other items in the
            // flyout are not switched here.
            this.MenuItemPlay.IsEnabled = CanPerformAction("play");
            this.MenuItemSaveMovie.IsEnabled = CanPerformAction("share");

            // Localized every time, just before the flyout opens, at the pointer position inside
            // the tapped element.
            CALocalize.Localize(this.FlyoutEdit);
            this.FlyoutEdit.ShowAt(senderElement, e.GetPosition(senderElement));
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutPlay();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutNew();
        }

        private void ExportMovieButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutExportMovie();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutSave();
        }

        private void DuplicateButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutDuplicate();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutDelete();
        }
        
        private void ImportVideoButton_Click(object sender, RoutedEventArgs e)
        {
            ImportVideo();
        }

        private void ImportProjectButton_Click(object sender, RoutedEventArgs e)
        {
            ImportProject();
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var navigationView = new CANavigationView();
            var settingsViewController = new CASettingsViewController();
            settingsViewController.SetNavigationView(navigationView);
            navigationView.Show(settingsViewController, ConfigurationAnchor);
            // Unchecked right away so the toggle does not stay pressed while the settings view is
            // open in ConfigurationAnchor.
            SettingsButton.IsChecked = false;
        }

        /// <summary>
        /// Async void. Builds the new project in a uniquely named cache folder, fills it from the
        /// chosen video, and only then copies it into the library. If the picker is cancelled or
        /// the import returns null, nothing is added to the library. Any failure along the way
        /// shows one error dialog.
        /// </summary>
        private async void ImportVideo()
        {
            try
            {
                //Get folder
                StorageFolder folder = null;
                folder = await CAFileManager.GetCacheFolderWithNameAsync($"import-{CAUtil.createUUID()}");
                CAProject project = new CAProject(folder.Path);
                await project.CreateAsync();

                var picker = InitializeFilePickerWithWindow(new Windows.Storage.Pickers.FileOpenPicker(), App.WindowHandle);
                picker.ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail;
                picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.VideosLibrary;
                CAVideoImportTask.AddFileFilterForVideo(picker);
                StorageFile file = await picker.PickSingleFileAsync();

                if (file != null)
                {
                    // Starting an import cancels any token source still held from a duplicate and
                    // replaces it.
                    this.mCancellationTokenSource?.Cancel();
                    this.mCancellationTokenSource = new CancellationTokenSource();

                    CAVideoImportTask frameTask = new CAVideoImportTask(this);
                    List<CAFrame> frames = await frameTask.ImportVideo(project, file);
                    if (frames != null)
                    {
                        DLog.Debug("Got frames.");

                        List<int> indexes = new List<int>();
                        // Frame i goes to position i. For example, 3 imported frames get indexes
                        // [0, 1, 2], so the video's order is kept from the start of the frame
                        // list.
                        for (int index = 0; index < frames.Count(); index++)
                        {
                            indexes.Add(index);

                        }
                        project.GetFrameList().InsertFrames(frames, indexes);
                        project.Save();

                        // A fresh library folder is created for the project. The content built in
                        // the cache is copied there, and the cache copy is permanently deleted.
                        string projectPath = await CAProject.CreateProjectPathForProject();
                        StorageFolder parentFolder = await StorageFolder.GetFolderFromPathAsync(projectPath);
                        // The copy has to finish before OpenProject runs, because OpenProject
                        // deletes the whole cache folder, including this import folder.
                        await CAFileManager.CopyFolderAsync(folder.Path, parentFolder.Path, this);
                        await folder.DeleteAsync(Windows.Storage.StorageDeleteOption.PermanentDelete);
                          
                        // A new project object is made on the library path, because the cache
                        // project points at a folder that no longer exists. It is added to the
                        // shared list and made current so OpenProject opens it.
                        var projectOpen = new CAProject(projectPath);
                        await CAProjects.Instance.AddProject(projectOpen);
                        this.mProject = projectOpen;
                        this.OpenProject();  
                    }
                }
            }
            catch (Exception error)
            {
                CAUtil.ShowErrorMessage(error, "CAProjectExplorer", 601);
            }
        }

        /// <summary>
        /// In a desktop WinUI app, a picker has to be tied to the window handle before it is shown.
        /// The same object is returned so the call can wrap the constructor.
        /// </summary>
        private static Windows.Storage.Pickers.FileOpenPicker InitializeFilePickerWithWindow(Windows.Storage.Pickers.FileOpenPicker obj, IntPtr windowHandle)
        {
            WinRT.Interop.InitializeWithWindow.Initialize(obj, windowHandle);
            return obj;
        }

        /// <summary>
        /// Async void. The import task does its own picking and adding. A newer-format project
        /// shows its message, and any other error shows the error dialog.
        /// </summary>
        private async void ImportProject()
        {
            try
            {
                var importer = new CAProjectImportTask(this);
                await importer.ImportProject();
            }
            catch (CAProjectNewerFormatException ex)
            {
                CAUtil.ShowMessage(this, ex.Message);
            }
            catch (Exception error)
            {
                CAUtil.ShowErrorMessage(error, "CAProjectExplorer", 601);
            }
        }

        private void HandleShortCutPlay()
        {
            if (!CanPerformAction("play"))
            {
                return;
            }

            // Gated by "play", which needs a current project with more than one frame.
            this.Play(this.mProject);
        }

        /// <summary>
        /// Public so other views can start playback of any project through a share handler tied to
        /// this page.
        /// </summary>
        public void Play(CAProject project)
        {
            CAShareHandler handler = new CAShareHandler(this);
            handler.Play(project, this);
        }

        private void HandleShortCutOpen()
        {
            if (!CanPerformAction("open"))
            {
                return;
            }

            OpenProject();
        }


        private void OpenProjectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutOpen();
        }

        private void RenameProjectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutRename();
        }

        private void RevealProjectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.HandleShortCutReReveal();
        }

        /// <summary>
        /// Async void. After CanPerformAction("reveal"), mProject is not null, so only the add-new
        /// cell's null path still has to be skipped. The parent folder is opened with the project
        /// folder selected in it.
        /// </summary>
        private async void HandleShortCutReReveal()
        {
            if (!CanPerformAction("reveal"))
            {
                return;
            }
            if (mProject.projectPath != null) { 
                try
                {
                    var fileToSelect = await StorageFolder.GetFolderFromPathAsync(this.mProject.projectPath);
                    var parentFolder = await fileToSelect.GetParentAsync();

                    FolderLauncherOptions options = new FolderLauncherOptions();
                    options.ItemsToSelect.Add(fileToSelect);

                    // Like the picker, the launcher options are tied to the window handle before
                    // use.
                    InitializeFolderLauncherWithWindow(options, App.WindowHandle);

                    await Windows.System.Launcher.LaunchFolderAsync(parentFolder, options);
                }
                catch (Exception error)
                {
                    // A project folder moved or removed outside the app can't be found.
                    CAUtil.ShowErrorMessage(error, "CAProjectExplorer", 670);
                }
            }
        }

        private Windows.System.FolderLauncherOptions InitializeFolderLauncherWithWindow(Windows.System.FolderLauncherOptions obj, IntPtr windowHandle)
        {
            WinRT.Interop.InitializeWithWindow.Initialize(obj, windowHandle);
            return obj;
        }

        /// <summary>
        /// Uses the "save" gate, so exporting also needs more than one frame.
        /// </summary>
        private void HandleShortCutExportMovie()
        {
            if (!CanPerformAction("save"))
            {
                return;
            }

            CAShareHandler toolbar = new CAShareHandler(this);
            toolbar.ExportMovie(this.mProject);
        }

        private void HandleShortCutSave()
        {
            if (!CanPerformAction("save"))
            {
                return;
            }

            CAShareHandler toolbar = new CAShareHandler(this);
            // ConfigurationAnchor is passed in so the save flow hosts its view there, which keeps
            // other actions blocked while it is open.
            toolbar.Save2(this.mProject, this.ConfigurationAnchor);
        }

        private void HandleShortCutDuplicate()
        {
            if (!CanPerformAction("duplicate"))
            {
                return;
            }

            this.Duplicate(this.mProject);
        }

        /// <summary>
        /// Public so other views can duplicate a project. Any earlier operation is cancelled, and
        /// the new token goes to both the wait view and the folder copy. A cancel is only logged.
        /// The duplicate is added to the shared list, which puts it in the grid. finally hides the
        /// wait view in every case.
        /// </summary>
        public async void Duplicate(CAProject project)
        {
            this.mCancellationTokenSource?.Cancel();
            this.mCancellationTokenSource = new CancellationTokenSource();
            // ShowWaitView is async void and returns at its first await, so the copy below starts
            // while the wait dialog is open.
            this.ShowWaitView(this.mCancellationTokenSource);

            try
            {
                var path = await CAFileManager.DuplicateFolderAsync(project.projectPath, this, this.mCancellationTokenSource.Token);
                var duplicatedProject = new CAProject(path);
                await CAProjects.Instance.AddProject(duplicatedProject);
            }
            catch (OperationCanceledException)
            {
                DLog.Debug("Operation canceled.");
            }
            catch (Exception error)
            {
                CAUtil.ShowErrorMessage(error, "CAProjectDetail", 375);
            }
            finally
            {
                this.HideWaitView();
            }
        }

        private void HandleShortCutDelete()
        {
            if (!CanPerformAction("delete"))
            {
                return;
            }

            this.Delete(this.mProject);
        }

        /// <summary>
        /// Public so other views can delete a project. Cancel is the default button, so pressing
        /// Enter does not delete. Only the primary button goes on to DeleteHandler, and it uses the
        /// resource style for destructive buttons.
        /// </summary>
        public async void Delete(CAProject project)
        {
            ContentDialog dialog = new ContentDialog()
            {
                Title = CALocalize.LocalizedString("Delete this project?"),
                Content = CALocalize.LocalizedString("Are you sure you want to permanently delete this project?"),
                PrimaryButtonText = CALocalize.LocalizedString("Delete"),
                SecondaryButtonText = CALocalize.LocalizedString("Cancel"),
                DefaultButton = ContentDialogButton.Secondary
            };
            ContentDialog cad = dialog;
            cad.PrimaryButtonStyle = (Style)Application.Current.Resources["CADelteButtonStyle"];
            ContentDialogResult result = await this.ShowDialogAsync(this, cad);

            if (result == ContentDialogResult.Primary)
            {
                await this.DeleteHandler(project);
            }
        }

        /// <summary>
        /// In WinUI, a ContentDialog needs a XamlRoot before ShowAsync, so it is taken from the
        /// given element.
        /// </summary>
        private async Task<ContentDialogResult> ShowDialogAsync(FrameworkElement element, ContentDialog dialog)
        {
            dialog.XamlRoot = element.XamlRoot;
            return await dialog.ShowAsync();
        }

        /// <summary>
        /// The wait view gets no token source here, so the delete cannot be cancelled from it.
        /// finally hides the wait view even if the delete fails.
        /// </summary>
        private async Task DeleteHandler(CAProject project)
        {
            try
            {
                ShowWaitView();
                await CAProjects.Instance.DeleteProject(project);
            }
            catch (Exception error)
            {
                CAUtil.ShowErrorMessage(error, "CAProjectDetail", 743);
            }
            finally
            {
                HideWaitView();
            }
        }

        /// <summary>
        /// Whatever the action, only the final count matters: an empty list shows the "No projects
        /// found" message, and any other count hides the empty-folder view. LoadProjects also calls
        /// this by hand with Reset.
        /// </summary>
        private void Projects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var new_items = e.NewItems;
                    break;

                case NotifyCollectionChangedAction.Remove:
                    break;

                case NotifyCollectionChangedAction.Replace:
                    break;

                case NotifyCollectionChangedAction.Move:
                    break;

                case NotifyCollectionChangedAction.Reset:
                    break;
            }

            if (this.mProjects.Count == 0)
            {
                this.EmptyFolderViewController.Visibility = Visibility.Visible;
                this.EmptyFolderViewController.SetInfoMessage(CAIconProvider.CAIcon.Project, "No projects found.", "Your projects will appear here.");
            }
            else
            {
                this.EmptyFolderViewController.Visibility = Visibility.Collapsed;
            }
        }

        private void HandleShortcutSort(string sortBy)
        {
            // Keeps the current direction. SortProjects does nothing if the key is the same as the
            // last one.
            SortProjects(sortBy, mLastSortOrder);
        }

        private void SortButton_Click(object sender, RoutedEventArgs e)
        {
            // Each sort menu item carries its sort key in Tag, for example "Name". The key is
            // saved under "project_sortby", which LibraryButton_Click reads back.
            string sortKey = (sender as MenuFlyoutItem).Tag as string;
            this.HandleShortcutSort(sortKey);
            CADataManager.SetObject(sortKey, "project_sortby");
        }

        private void SortOrderButton_Click(object sender, RoutedEventArgs e)
        {
            // Flips the direction, saves it under "project_sortorder" and sorts again with the
            // current key. For example, true (descending) becomes false (ascending).
            bool order = !this.mLastSortOrder;
            CADataManager.SetObject(order, "project_sortorder");
            this.SortProjects(this.mLastSort, order);
        }

        private void UpdateSortLabels()
        {
            // When the order is descending (true), the descending indicator shows; otherwise the
            // ascending one shows.
            if (mLastSortOrder)
            {
                this.SortAscending.Visibility = Visibility.Collapsed;
                this.SortDescending.Visibility = Visibility.Visible;
            }
            else
            {
                this.SortAscending.Visibility = Visibility.Visible;
                this.SortDescending.Visibility = Visibility.Collapsed;
            }

            // The sort key doubles as the localization key for the menu label.
            this.SortMenuLabel.Text = CALocalize.Localize(this.mLastSort);
        }

        private void SortProjects(string sortBy, bool sortOrder)
        {
            SortProjects(sortBy, sortOrder, -1);
        }

        /// <summary>
        /// Without force, a call that repeats the last key and direction returns before doing
        /// anything. The new key and direction are stored and the labels updated before the key is
        /// matched. An unmatched key, null included, logs and returns without reordering.
        /// </summary>
        private void SortProjects(string sortBy, bool sortOrder, int limit, bool force = false)
        {
            if (!force && this.mLastSort != null && this.mLastSort == sortBy && this.mLastSortOrder == sortOrder)
            {
                // nothing to do...
                return;
            }

            this.mLastSort = sortBy;
            this.mLastSortOrder = sortOrder;
            UpdateSortLabels();

            List<CAProject> cPojects = null;
            switch (sortBy)
            {
                case "Name":
                    // Names are compared with NaturalOrderComparator and a fixed en-US
                    // CompareInfo, so the order does not depend on the user's culture.
                    cPojects = this.mProjects.OrderBy(c => c.Name, new NaturalOrderComparator(System.Globalization.CompareInfo.GetCompareInfo("en-US"))).ToList();
                    break;
                case "Date Created":
                    cPojects = this.mProjects.OrderBy(c => c.CreatedDate).ToList();
                    break;
                case "Date Modified":
                    cPojects = this.mProjects.OrderBy(c => c.ModifiedDate).ToList();
                    break;

                case "Duration":
                    cPojects = this.mProjects.OrderBy(c => c.Duration).ToList();
                    break;
                case "Frames":
                    cPojects = this.mProjects.OrderBy(c => c.NumberOfFrames).ToList();
                    break;
                default:
                    DLog.Debug("Unknown sort order!");
                    return;
            }

            if (cPojects == null)
            {
                return;
            }
            // Every branch sorts ascending, so descending is made by reversing the list.
            if (mLastSortOrder)
            {
                cPojects.Reverse();
            }

            // See: https://stackoverflow.com/a/3758749/69868
            for (int toIndex = 0; toIndex < cPojects.Count; toIndex++)
            {
                var project = cPojects[toIndex];
                var fromIndex = this.mProjects.IndexOf(project);
                if (fromIndex == -1)
                {
                    continue;
                }
                if (fromIndex != toIndex)
                {
                    this.mProjects.Move(fromIndex, toIndex);
                }
            }
        }

        /// <summary>
        /// The three sidebar toggles that act as one group.
        /// </summary>
        private List<ToggleButton> GetAllSidebarButtons()
        {
            return new List<ToggleButton>() { HomeButton, FilesButton, LearnButton };
        }

        /// <summary>
        /// Works like radio buttons: every other sidebar toggle is unchecked, and the given one is
        /// checked even if it already was.
        /// </summary>
        private void SelectButtonInSidebar(ToggleButton btn)
        {
            foreach (var button in GetAllSidebarButtons())
            {
                if (button != btn)
                {
                    button.IsChecked = false;
                }
            }

            btn.IsChecked = true;
        }

        private void ShowAllButton_Click(object sender, RoutedEventArgs e)
        {
            LibraryButton_Click(null, null);
        }

        /// <summary>
        /// Shows the welcome banners and the recent header and hides the sort controls. It sorts by
        /// date modified, descending, without force, so a view that is already sorted that way is
        /// left alone. The grid is deselected, which clears mProject through the selection handler.
        /// </summary>
        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            SelectButtonInSidebar(HomeButton);

            GridProjects.SelectionMode = ListViewSelectionMode.Single;
            this.GridProjects.DeselectAll();
            this.WelcomeHeaderView.Visibility = Visibility.Visible;
            this.MostRecentHeader.Visibility = Visibility.Visible;
            this.SortProjectsView.Visibility = Visibility.Collapsed;
            this.ViewProjects.Visibility = Visibility.Visible;
            this.ViewLearn.Visibility = Visibility.Collapsed;
            this.ShowAllButton.Visibility = Visibility.Visible;
            SortProjects("Date Modified", true, MAX_RECENT_PROJECTS);

            CADataManager.SetObject(0, "projectBrowserLastView");
        }

        private void LibraryButton_Click(object sender, RoutedEventArgs e)
        {
            SelectButtonInSidebar(FilesButton);

            GridProjects.SelectionMode = ListViewSelectionMode.Single;
            this.GridProjects.DeselectAll();
            // Restores the direction and key saved by the sort menu, defaulting to "Date
            // Modified", descending.
            string sortBy = CADataManager.StringValueForKey("project_sortby", "Date Modified");
            bool sortOrder = CADataManager.BoolValueForKey("project_sortorder", true);
            this.SortProjects(sortBy, sortOrder);
            this.WelcomeHeaderView.Visibility = Visibility.Collapsed;
            this.MostRecentHeader.Visibility = Visibility.Collapsed;
            this.SortProjectsView.Visibility = Visibility.Visible;
            this.ViewProjects.Visibility = Visibility.Visible;
            this.ViewLearn.Visibility = Visibility.Collapsed;
            this.ShowAllButton.Visibility = Visibility.Collapsed;

            CADataManager.SetObject(1, "projectBrowserLastView");
        }

        private void LearnButton_Click(object sender, RoutedEventArgs e)
        {
            // The Learn view turns off selection on the project grid; Home and Library turn it back
            // on.
            GridProjects.SelectionMode = ListViewSelectionMode.None;
            // Deselecting clears mProject, so project actions stay disabled while Learn is
            // showing. The header and sort controls are left as they were, because ViewProjects is
            // hidden.
            this.GridProjects.DeselectAll();
            SelectButtonInSidebar(LearnButton);
            this.ViewProjects.Visibility = Visibility.Collapsed;
            this.ViewLearn.Visibility = Visibility.Visible;

            CADataManager.SetObject(2, "projectBrowserLastView");
        }

        private void UpdateGUI()
        {
            // The Save button uses the "share" gate, so it needs a current project with more than
            // one frame and no open dialog or block view.
            this.SaveButton.IsEnabled = this.CanPerformAction("share");
        }

        /// <summary>
        /// Public so hosted views can ask too. Anything hosted in ConfigurationAnchor or a visible
        /// block view blocks every action. For example, a project with 1 frame can be opened but
        /// not played; with 2 frames it can also be played, saved and shared. Action names that are
        /// not listed return true.
        /// </summary>
        public bool CanPerformAction(string action)
        {
            if (!this.hasKeyboadControl)
            {
                // Someone did take keyboard control...
                return false;
            }
            if (this.ConfigurationAnchor.Children.Count != 0)
            {
                return false;
            }

            if (this.ModalBlockView.Visibility == Visibility.Visible)
            {
                return false;
            }

            switch (action)
            {
                case "new":
                    return true;
                case "play":
                case "save":
                case "share":
                    return (this.mProject != null && this.mProject.NumberOfFrames > 1);
                case "open":
                case "reveal":
                case "rename":
                case "duplicate":
                    return (this.mProject != null);
                case "delete":
                    return (this.mProject != null);
            }

            return true;
        }

        /// <summary>
        /// Async void. Callers go on while the dialog is open. A wait view that is already showing
        /// is only logged; its reference is then replaced, so HideWaitView hides only the newest
        /// one. The optional token source lets the dialog cancel the running operation.
        /// </summary>
        private async void ShowWaitView(CancellationTokenSource cts = null)
        {
            if (waitView != null)
            {
                DLog.Debug("A waitview is already open. Something went wrong.");
            }
            waitView = new CAWaitView();
            waitView.CancellationTokenSource = cts;
            await ShowDialogAsync(this, waitView);
        }

        private void HideWaitView()
        {
            // Clearing the reference lets the next ShowWaitView start without the log message.
            waitView?.Hide();
            waitView = null;
        }

        private void AddToolsTipsToButtons()
        {
            // All sidebar tooltips open to the right and use the light theme. They are kept in
            // mToolTips for the help toggle.
            mToolTips = new List<ToolTip>() {
                AddToolTipToButton(CALocalize.Localize("New Movie"),AddButton, Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right),
                AddToolTipToButton(CALocalize.Localize("Home"),HomeButton,Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right),
                AddToolTipToButton(CALocalize.Localize("Your files"),FilesButton,Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right),
                AddToolTipToButton(CALocalize.Localize("Learn"),LearnButton,Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right),
                AddToolTipToButton(CALocalize.Localize("Import"),ImportButton,Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right),
                AddToolTipToButton(CALocalize.Localize("Settings"),SettingsButton,Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right)};
        }

        private ToolTip AddToolTipToButton(string text, DependencyObject button, Microsoft.UI.Xaml.Controls.Primitives.PlacementMode placementMode)
        {
            var toolTip = new ToolTip();
            toolTip.Content = text;
            toolTip.RequestedTheme = ElementTheme.Light;
            toolTip.Placement = placementMode;
            ToolTipService.SetToolTip(button, toolTip);
            return toolTip;
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // When the help toggle is checked, every sidebar tooltip opens at once; when it is
            // unchecked, they all close.
            bool isChaecked = (sender as ToggleButton).IsChecked.Value;
            foreach (var tt in mToolTips)
            {
                tt.IsOpen = isChaecked;
            }
        }

        /// <summary>
        /// Builds the Home banners, the manuals section, the sections read from learn.plist and a
        /// tips section, all from asset data. Every banner and learn card shares clickHandler,
        /// while tips use their own handler. This runs once from PrepareAsync, before the first
        /// view is chosen.
        /// </summary>
        private async Task SetupBannerItemsAsync()
        {
            // WebURL keywords are checked first and open views inside the app. An item without a
            // keyword plays its MovieURL if it has one, and only then is WebURL treated as a web
            // address. For example, an item with a MovieURL and an ordinary WebURL plays the
            // movie.
            Action<CAProjectHelpItem> clickHandler = item =>
            {
                if (item.WebURL != null)
                {
                    if (item.WebURL == "manual")
                    {
                        CAHelpUtil.ShowOnlineHelp();
                        return;
                    }
                    if (item.WebURL == "update")
                    {
                        // The returned launch task is not awaited, so the handler returns right
                        // away.
                        Launcher.LaunchUriAsync(new Uri("https://link.example/download"));
                        return;
                    }
                    if (item.WebURL == "add_project")
                    {
                        this.HandleShortCutNew();
                        return;
                    }
                    if (item.WebURL == "whatsnew")
                    {
                        var storyView = new CAWhatsNewView();
                        var dialog = new CANavigationView();
                        dialog.Title = "";
                        dialog.Show(storyView, this.ConfigurationAnchor);
                        return;
                    }
                    if (item.WebURL == "welcome")
                    {
                        // The first-steps guide is reset before it is shown, with its eight pages
                        // listed in order.
                        var helpView = new CAHelpManager("first_steps", new List<string>() { "first_steps_1", "first_steps_2", "first_steps_3", "first_steps_4", "first_steps_5", "first_steps_6", "first_steps_7", "first_steps_8" });
                        helpView.Reset();

                        var dialog = new CANavigationView();
                        dialog.Title = "";
                        dialog.Show(helpView, this.ConfigurationAnchor);
                        return;
                    }
                }
                if (item.MovieURL != null)
                {
                    Uri uri = new Uri(item.MovieURL);
                    // The movie player page gets its URI in a dictionary under the "movieURL" key.
                    Dictionary<string, Uri> dict = new Dictionary<string, Uri>(){
                    { "movieURL",  uri}};
                    this.Frame.Navigate(typeof(CAMoviePlayerPage), dict);
                    return;
                }

                if (item.WebURL != null)
                {
                    // The "/en/" part of the address is swapped for the localized value of the
                    // "/en/" key, so the page can open in the user's language.
                    string url = item.WebURL.Replace("/en/", CALocalize.Localize("/en/"));
                    
                    Uri uri = new Uri(url);
                    this.Frame.Navigate(typeof(CAWebViewPage), uri);
                    return;
                }
            };

            CAIconProvider iconProvider = new CAIconProvider();
            ObservableCollection<CAProjectHelpItem> welcome = new ObservableCollection<CAProjectHelpItem>();
            welcome.Add(new CAProjectHelpItem()
            {
                Title = CALocalize.Localize("Begin Your Journey"),
                WebURL = "add_project",
                Icon = await iconProvider.GetIcon(CAIconProvider.CAIcon.AddProject, Colors.White, new CASize(100, 100), Colors.Transparent),
                Subtitle = CALocalize.Localize("Start a new movie.")
            });
            welcome.Add(new CAProjectHelpItem()
            {
                Title = CALocalize.Localize("Let's Make a Movie!"),
                Image = CAFileManager.GetAssetFile("hero_welcome.jpg"),
                WebURL = "welcome",
                Icon = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Project, CAColor.StopMotionStudioProColor),
                Subtitle = CALocalize.Localize("Create your first film with Stop Motion Studio.")
            });


            // When a brand ID is returned, the window title changes and an extra image banner is
            // placed between the welcome banners and What's New. Its click goes through the plain
            // web-address branch, since its WebURL is no keyword.
            var fid = await CAActivateViewController.GetBrandIDAsync();
            if (fid != null)
            {
                this.TextWindowTitle.Text = "Stop Motion Studio for Partner";
                CAProjectHelpItem hueItem = new CAProjectHelpItem()
                {
                    Title = "",
                    Image = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "images", "hue_hero.jpg"),
                    WebURL = "https://partner.example/stopmotionstudio/",
                    Subtitle = "",
                    Icon = null
                };
                welcome.Add(hueItem);
            }

            welcome.Add(new CAProjectHelpItem()
            {
                Title = CALocalize.Localize("What's New"),
                Image = CAFileManager.GetAssetFile("hero_news.jpg"),
                WebURL = "whatsnew",
                Icon = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Love, CAColor.SytemYellow),
                Subtitle = CALocalize.Localize("Discover the Latest Features.")
            });
            // The welcome section goes into the Home header view, so it only shows on Home.
            this.WelcomeHeaderView.SetupSection(clickHandler, CALocalize.Localize("welcome_title"), welcome);


            ObservableCollection<CAProjectHelpItem> manuals = new ObservableCollection<CAProjectHelpItem>();
            manuals.Add(new CAProjectHelpItem()
            {
                Title = CALocalize.Localize("Manuals"),
                Image = CAFileManager.GetAssetFile("hero_help.jpg"),
                WebURL = "manual",
                Icon = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Help, Colors.Transparent),
                Subtitle = CALocalize.Localize("Need more information. Let's check the manual.")

            });
            // Manuals come first in the Learn panel, before the sections read from the file.
            var manualsSection = new CAProjectLearnHeaderView();
            this.ViewLearnStackPanel.Children.Add(manualsSection);
            manualsSection.SetupSection(clickHandler, CALocalize.Localize("Manuals"), manuals);

            // Generate learn items from apple style file
            var apple = CAFileManager.GetDictonaryFromFile(CAFileManager.GetAssetFile("learn.plist"));
            foreach (var dict in new List<object>((object[])apple["Items"]))
            {
                
                string title1 = (string)((Dictionary<string, object>)dict)["Header"];
                var caitems = new List<object>((object[])((Dictionary<string, object>)dict)["Items"]);
                ObservableCollection<CAProjectHelpItem> welcome2 = new ObservableCollection<CAProjectHelpItem>();
                foreach (var dict2 in caitems)
                {
                    string title = (string) ((Dictionary<string,object>)dict2)["Title"];
                    string thumb = (string)((Dictionary<string, object>)dict2)["Image"];
                    CAProjectHelpItem item = new CAProjectHelpItem()
                    {
                        Title = CALocalize.Localize(title),
                        Image = CAFileManager.GetAssetFile(thumb),
                    };
                    if (((Dictionary<string, object>)dict2).ContainsKey("MovieURL"))
                    {
                        item.MovieURL = (string)((Dictionary<string, object>)dict2)["MovieURL"];
                    }

                    if (((Dictionary<string, object>)dict2).ContainsKey("WebURL"))
                    {
                        item.WebURL = (string)((Dictionary<string, object>)dict2)["WebURL"];
                    }
                    welcome2.Add(item);
                }
                CAProjectLearnView view = new CAProjectLearnView();
                this.ViewLearnStackPanel.Children.Add(view);
                // Each file group becomes its own section in the Learn panel, in the order the
                // groups appear in the file.
                view.SetupSection(clickHandler, CALocalize.Localize(title1), welcome2);
            }

            // Generate help section
            ObservableCollection<CAProjectHelpItem> tips = new ObservableCollection<CAProjectHelpItem>();
            foreach (string topic in CAHelpManager.GetHelpTopics())
            {
                // Each help topic becomes one card. For a topic named "x", the title key is
                // "help_info_title_x" and the image is "help_x.jpg". WebURL carries the topic name
                // for helpClickHandler, not an address.
                string title = string.Format("help_info_title_{0}", topic);

                    string thumb = string.Format("help_{0}.jpg", topic);
                tips.Add(new CAProjectHelpItem()
                    {
                        Title = CALocalize.Localize(title),
                        Image = CAFileManager.GetAssetFile(thumb),
                        WebURL = topic
                    });
                }
                var helpship = new CAProjectLearnView();
                this.ViewLearnStackPanel.Children.Add(helpship);
                // Opens the quick-tips help with just the clicked topic, reset and hosted in
                // ConfigurationAnchor, which blocks other actions while it is open.
                Action<CAProjectHelpItem> helpClickHandler = item =>
                {
                    var helpView = new CAHelpManager("project_quicktips", new List<string>() { item.WebURL });
                    helpView.Reset();

                    var dialog = new CANavigationView();
                    dialog.Title = "";
                    dialog.Show(helpView, this.ConfigurationAnchor);
                    return;
                };
                helpship.SetupSection(helpClickHandler, CALocalize.Localize("Tooltips"), tips);
        }
    }
}
