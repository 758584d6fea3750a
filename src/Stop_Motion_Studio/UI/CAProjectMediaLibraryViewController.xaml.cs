/*
 * Lists the project's image, audio and video files in a grid and lets the user import, paste,
 * copy, preview, rename and delete them, passing a picked item to DidSelectHandler. The
 * constructor localizes the dialog texts, shows a loading placeholder and starts LoadFiles.
 * LoadFiles refills mMediaItems and then calls LoadThumbnails, which fills in each item's
 * ThumbImage and, when SupportedMimetypes is set, its Enabled flag. A right-tap stores the tapped
 * item in mSelectedItem, and the flyout and dialog handlers all act on that field, so a right-tap
 * must come before them. Imports and pastes copy files into the project through mProject and then
 * reload or append items.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Popups;

namespace Stop_Motion_Studio.UI
{
    /// <summary>
    /// This view controller handles the project media library.
    /// </summary>
    public sealed partial class CAProjectMediaLibraryViewController : UserControl
    {
        /// <summary>
        /// Project that every file operation here goes through: copying files in, removing them and
        /// mapping user labels to file names.
        /// </summary>
        private calvirix.stopmotionstudio.project.CAProject mProject;

        /// <summary>
        /// The handler when the user selects a media item.
        /// </summary>
        public Action<StopMotionStudio.Configuration.CASelectionItem> DidSelectHandler;

        /// <summary>
        /// Counter raised by each LoadThumbnails call; a running loop stops once the value differs
        /// from the one it captured. For example, a loop starts with 1, a paste starts a new loop
        /// with 2, and the first loop breaks before its next item.
        /// </summary>
        private int mThumbnailGeneration = 0;
        /// <summary>
        /// Items listed by this view: cleared and refilled by LoadFiles, appended to by paste and
        /// shrunk by delete.
        /// </summary>
        private ObservableCollection<CAMediaItem> mMediaItems = new();
        /// <summary>
        /// Item last right-tapped; set in Grid_RightTapped and read by the copy, preview, rename
        /// and delete handlers.
        /// </summary>
        private CAMediaItem mSelectedItem = null;

        /// <summary>
        /// The ctor.
        /// </summary>
        /// <param name="project">The StopMotionStudio App.Current project.</param>
        public CAProjectMediaLibraryViewController(calvirix.stopmotionstudio.project.CAProject project)
        {
            // Must run first, because the dialogs and controls used below are created by the XAML
            // load.
            InitializeComponent();
            
            // The dialog texts in XAML pass through the localizer here. Title is typed as object,
            // hence the cast to string.
            DeleteDialog.Title = StopMotionStudio.Util.CALocalize.Localize(DeleteDialog.Title as string); 
            DeleteDialog.PrimaryButtonText = StopMotionStudio.Util.CALocalize.Localize(DeleteDialog.PrimaryButtonText);
            DeleteDialog.SecondaryButtonText = StopMotionStudio.Util.CALocalize.Localize(DeleteDialog.SecondaryButtonText);
            DeleteDialogInfo.Text = StopMotionStudio.Util.CALocalize.Localize(DeleteDialogInfo.Text);

            RenameDialog.Title = StopMotionStudio.Util.CALocalize.Localize(RenameDialog.Title as string);
            RenameDialog.PrimaryButtonText = StopMotionStudio.Util.CALocalize.Localize(RenameDialog.PrimaryButtonText);
            RenameDialog.SecondaryButtonText = StopMotionStudio.Util.CALocalize.Localize(RenameDialog.SecondaryButtonText);

            PreviewDialog.Title = StopMotionStudio.Util.CALocalize.Localize(PreviewDialog.Title as string);
            PreviewDialog.PrimaryButtonText = StopMotionStudio.Util.CALocalize.Localize(PreviewDialog.PrimaryButtonText);

            mProject = project;

            // Setup the empty folder message.
            this.EmptyFolderViewController.SetIcon(Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Project);
            // This placeholder stays until LoadFiles either collapses it or replaces its text with
            // the empty-folder message.
            this.EmptyFolderViewController.SetInfo("Loading...");
            this.EmptyFolderViewController.SetDescription("");

        // Load the files.
        LoadFiles();
        }

        /// <summary>
        /// Set the navigation bar.
        /// </summary>
        /// <param name="navigationView">The navigation to update.</param>
        public void SetNavigationView(CANavigationView navigationView)
        {
            navigationView.Title = "Project Media";
        }

        /// <summary>
        /// Supported mime types, called my the extensin that wraps this class.
        /// </summary>
        public String[] SupportedMimetypes { get; internal set; }

        /// <summary>
        /// Load the media files.
        /// </summary>
        private async void LoadFiles()
        {              
            var mediaFiles = new CAMediaFiles();
            // LoadFiles is async void, so the constructor returns before this finishes and the
            // grid fills later. The result replaces the whole current list.
            List<CAMediaItem> items = await mediaFiles.GetProjectMediaAsync(mProject , ["image", "audio", "video"] );

            // Clear the items.
            mMediaItems.Clear();

            foreach ( var item in items )
             {
                mMediaItems.Add( item );
             }

            // The placeholder is collapsed only when files were found. Otherwise it stays visible
            // with new text.
            if (items.Count > 0)
            {
                this.EmptyFolderViewController.Visibility = Visibility.Collapsed;
            }
            else
             {
                 this.EmptyFolderViewController.SetInfo("Project Media is empty.");
                 this.EmptyFolderViewController.SetDescription("Project media files will appear here.");
             }

            // Items that already have a ThumbImage are skipped there, so calling this after every
            // reload costs little for thumbnails that are already loaded.
            LoadThumbnails();
        }

        /// <summary>
        /// Create the thumbnails.
        /// </summary>
        private async void LoadThumbnails()
        {
            // Increate a generation this stops multiple loads if the user changes something.
           mThumbnailGeneration += 1;
           // Local copy of this call's generation, compared with the field before each item.
           int generation = mThumbnailGeneration;
            
            // Always load in a copy to stop the collection changing.
            List<CAMediaItem> items = mMediaItems.ToList();

            // Each file is awaited in turn, so other handlers can run between items and start a
            // newer generation that ends this loop.
            foreach ( var item in items )
             {
              // Stop generation if the user changes something.
              if ( generation != mThumbnailGeneration ) 
                break;

              // Check if we already have it.
              if ( item.ThumbImage != null )
                   continue;

              try {

                  // A missing or unreadable path throws here and lands in the catch, which gives
                  // the item the question-mark image.
                  var storageFile = await StorageFile.GetFileFromPathAsync(item.File);
                  
                  // Add enable state for sound effects.
                  if ( SupportedMimetypes != null )
                   {
                       // Enabled is decided by an exact MIME match first and then by the top-level
                       // type. With SupportedMimetypes ["audio"] and "audio/mpeg", the exact check
                       // fails and the split gives "audio", so the item is enabled. When
                       // SupportedMimetypes is null, Enabled is left as it was.
                       var mimeType = storageFile.ContentType;
                       bool enabled = SupportedMimetypes.Contains(mimeType);
                       
                       // Check for partial match like audio or image for those types.
                       if ( !enabled )
                        {
                          // A content type with no '/' splits into one part, so types[0] is the
                          // whole string.
                          var types = mimeType.Split('/');
                          enabled = SupportedMimetypes.Contains( types[0] );
                        }

                       item.Enabled = enabled;
                   }

                  // Asks the system for a picture-style thumbnail with a requested size of 200.
                  var thumbnail = await storageFile.GetThumbnailAsync(Windows.Storage.FileProperties.ThumbnailMode.PicturesView, 200);
                  BitmapImage bitmapImage = new BitmapImage();
                  await bitmapImage.SetSourceAsync(thumbnail);
                  item.ThumbImage = bitmapImage;
                 
              } catch {

                // The fallback image also sets ThumbImage, so later LoadThumbnails calls skip this
                // item and don't retry it.
                BitmapImage bitmapImage = new BitmapImage(new Uri(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "images", "questionmark.png")));
                item.ThumbImage = bitmapImage;
                calvirix.stopmotionstudio.log.DLog.Debug("Error getting thumbnail.");
              }

            }
     }

     #region Controller Actions.

    /// <summary>
    /// Items that LoadThumbnails marked disabled are ignored, so when SupportedMimetypes is set,
    /// only matching kinds reach DidSelectHandler as a selection item that carries the path and
    /// display name.
    /// </summary>
    private void GridMedia_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var item = GridMedia.SelectedItem as CAMediaItem;
        if (item == null) return;
        if (!item.Enabled) return;

        var selectionItem = new StopMotionStudio.Configuration.CASelectionItem(item.File)
        {
            Label = item.Name,
        };

        this.DidSelectHandler?.Invoke(selectionItem);
    }

    private async void ActionAdd()
    {
        // In a desktop WinUI app a picker must be tied to the window handle before it is shown, or
        // the call fails.
        var openPicker = InitializeWithWindow(new FileOpenPicker(), App.WindowHandle);
        openPicker.ViewMode = PickerViewMode.Thumbnail;
        openPicker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;

        // Each import task adds the file types it accepts, so the picker offers images, audio and
        // video together.
        Stop_Motion_Studio.FrameEditor.CAImageImportTask.AddFileFilterForImages(openPicker);
        Stop_Motion_Studio.FrameEditor.Audio.CAAudioImportTask.AddFileFilterForAudio(openPicker);
        Stop_Motion_Studio.FrameEditor.CAVideoImportTask.AddFileFilterForVideo(openPicker);

        // If the user cancels, the result is empty and nothing is imported.
        var files = await openPicker.PickMultipleFilesAsync();

        if(files != null && files.Count > 0)
            ImportDocuments(files);
    }

    /// <summary>
    /// The DataContext of the tapped element is the item under the pointer. It is stored before the
    /// flyout opens so that the flyout actions know their target.
    /// </summary>
    private void Grid_RightTapped(object sender, Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs e)
    {
        var element = sender as FrameworkElement;
        mSelectedItem = element?.DataContext as CAMediaItem;

        if (mSelectedItem == null) return;

        // Marks the event handled so that it does not bubble further once an item was hit.
        e.Handled = true;
        
        // Update the UI items.
        StopMotionStudio.Util.CALocalize.Localize(this.FlyoutPreview);
        
        // Flyout
        this.FlyoutPreview.ShowAt(element, e.GetPosition(element));
    }

    /// <summary>
    /// Returns the same picker so it can be configured inline at its creation.
    /// </summary>
    private static Windows.Storage.Pickers.FileOpenPicker InitializeWithWindow(Windows.Storage.Pickers.FileOpenPicker obj, nint windowHandle)
    {
        WinRT.Interop.InitializeWithWindow.Initialize(obj, windowHandle);
        return obj;
    }

    /// <summary>
    /// Handle the open action event.
    /// </summary>
    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
        ActionAdd();
    }

    /// <summary>
    /// Import document to the project.
    /// </summary>
    /// <param name="storageFile">The file to import to the project.</param>
    /// <param name="label">The label to set the final imporatant status.</param>
    /// <returns>Completion status.</returns>   
    private async Task<bool> ImportDocumentAsync(StorageFile storageFile, string label = null)
    {
        // Find a unique name.
        var name = calvirix.stopmotionstudio.util.CAFileManager.GetSuggestedName(storageFile.ContentType);
        // The file name comes from a suggestion based on the content type, with the source's
        // extension swapped in. For example, a suggested "clip" and the extension "mp3" give
        // "clip.mp3". ChangeExtension returns null only for null input, so the ?? keeps the
        // suggestion in that case.
        var ext = calvirix.stopmotionstudio.util.CAFileManager.GetExtension(storageFile.Name);
        name = Path.ChangeExtension(name, ext) ?? name;
        // With no label passed, the source's display name is shown to the user.
        string userLabel = label != null ? label : storageFile.DisplayName;

        // Set the initial name of the file.
        mProject.SetNameForFile(userLabel, name);

        // Copy the file to the project.
        var projectFile = await mProject.CopyFileFromExternal(storageFile, name);

        // Success means only that the copy returned a file.
        return ( projectFile != null );
    }

    /// <summary>
    /// Import documents to the project.
    /// </summary>
    /// <param name="files">A list of documents to import.</param>
    private async void ImportDocuments(IReadOnlyList<StorageFile> files)
    {
        // One failed file does not stop the rest; the flag only decides whether the message is
        // shown at the end.
        bool success = true;
         
        foreach (StorageFile storageFile in files)
        {
            // Files are imported one after another, each copy awaited before the next starts.
            if (!await ImportDocumentAsync(storageFile))
            {
                success = false;
            }

        }

         // Reload the files.
         LoadFiles();

        // LoadFiles is async void, so this message can appear before the grid has refreshed.
        if (!success )
        {
            calvirix.stopmotionstudio.util.CAUtil.ShowMessage(this, "One or more of the items may have been deleted or are no longer available.");
        }
    }

    /// <summary>
    /// Handle the past button action.
    /// </summary>
    private async void PasteButton_Click(object sender, RoutedEventArgs e) 
    {
        // The own item format made by CopyButton_Click is checked first, then plain files, and
        // otherwise the user is told that nothing was found.
        var dataPackageView = Windows.ApplicationModel.DataTransfer.Clipboard.GetContent();
        var customFormatId = "com.calvirix.projectmediaitem";
        if (dataPackageView.Contains(customFormatId))
        {
            // Any failure in this branch, such as a missing key, a bad cast or a failed copy, is
            // swallowed without a message.
            try {
                // The XML is the name and file dictionary written by CopyButton_Click.
                var xml = await dataPackageView.GetDataAsync(customFormatId) as string;
                if ( xml != null )
                 {     
                    // Use the file location and copy the Xml info.
                    Dictionary<string,Object> item = calvirix.stopmotionstudio.util.CAFileManager.GetDictonaryFromXML(xml);
                    // GetFileName keeps only the last path segment: "a/b/c.png" becomes "c.png".
                    // If that is unusable, the source file's own name is tried.
                    string name = Path.GetFileName((string)item["name"]);
                    string source = (string)item["file"];

                    // The destination is always a plain file name inside the project.
                    if (String.IsNullOrWhiteSpace(name) || name == "." || name == "..")
                        name = Path.GetFileName(source);

                    // If neither the label nor the source gives a usable name, the paste ends
                    // quietly.
                    if (String.IsNullOrWhiteSpace(name) || name == "." || name == "..")
                        return;

                    // Import into the media folder.
                    var storageFile = await mProject.CopyFileFromExternal(source, name);
    
                    // The new item has no thumbnail yet; the LoadThumbnails call below fills it in
                    // and restarts the generation.
                    CAMediaItem newItem = new CAMediaItem
                     {
                        Name = storageFile.DisplayName,
                        File = storageFile.Path,
                     };

                     // Add item to the collection.
                    mMediaItems.Add(newItem);
                    LoadThumbnails();

                 }
            }
            catch (Exception)
            {
                // Show nothing.
            }
        }
        else if (dataPackageView.Contains(StandardDataFormats.StorageItems))
        {
            // Only files are pasted; folders and other storage items are passed over.
            var items = await dataPackageView.GetStorageItemsAsync();
            foreach (var item in items)
            {
               if ( item is StorageFile storageFile)
               {
                    // Get Filename.
                    var fileName = Path.GetFileName(storageFile.Path);
                    StorageFile projFile;
                    try
                    {
                        // Each file keeps its own file name in the project. A failed copy skips
                        // that file and moves on to the next.
                        projFile = await mProject.CopyFileFromExternal(storageFile.Path, fileName);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    CAMediaItem newItem = new CAMediaItem
                     {
                        Name = projFile.DisplayName,
                        File = projFile.Path,
                     };  

                     // Add item to the collection.
                    mMediaItems.Add(newItem);
                    // Calling this for each file raises the generation each time, so earlier loops
                    // stop and the newest one covers every item.
                    LoadThumbnails();
               }  
            }  
        }
        else 
        {
           // No items in clipboard.
           calvirix.stopmotionstudio.util.CAUtil.ShowMessage(this, "No items found in pasteboard");
        }
    }

    /// <summary>
    /// Handle the copy button action.
    /// </summary>
    private async void CopyButton_Click(object sender, RoutedEventArgs e)
    {
       // Dictionary for package.
       Dictionary<string,Object> item = new Dictionary<string,Object>();
       // The clipboard carries only the label and the path, not the file's content; a paste later
       // copies from that path.
       item["name"] = mSelectedItem.Name;
       item["file"] = mSelectedItem.File;
       string xml = calvirix.stopmotionstudio.util.CAFileManager.GetXMLFromDictionary(item);
       
       // Marks the package as a copy operation.
       var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage() { RequestedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy };
       dataPackage.SetData("com.calvirix.projectmediaitem", xml );
       
       try
       {
          // Clipboard errors are shown to the user rather than thrown out of this async void
          // handler.
          await calvirix.stopmotionstudio.util.CAUtil.SetClipboardContentAsync(dataPackage);
       }
       catch (Exception ex)
       {
          calvirix.stopmotionstudio.util.CAUtil.ShowErrorMessage(ex, "CAProjectMediaLibrary", 443); 
       }
    
}

    /// <summary>
    /// Handle the preview button action.
    /// </summary>
    private void PreviewButton_Click(object sender, RoutedEventArgs e)
    {
        // Make sure we have a media player.
        if(MediaPreview.MediaPlayer == null)
         {
            // The player is created once and reused for every later preview.
            Windows.Media.Playback.MediaPlayer _mediaPlayer = new Windows.Media.Playback.MediaPlayer();
            MediaPreview.SetMediaPlayer(_mediaPlayer);
         }

        string sourceFile = mSelectedItem.File;
        // Lowercased so that the kind checks see ".PNG" as ".png".
        string ext = Path.GetExtension(sourceFile).ToLowerInvariant();
        // An absolute local path becomes a file URI for the image or media source.
        Uri uri = new Uri(sourceFile);

        // Reset the preview options.
        ImagePreview.Visibility = Visibility.Collapsed;
        MediaPreview.Visibility = Visibility.Collapsed;
        // Clearing the previous preview first keeps the last item's image or media from showing. A
        // file of no known kind leaves the dialog empty.
        MediaPreview.Source = null;

        // Set the preview options.
        if (calvirix.stopmotionstudio.util.CAFileManager.IsImage(ext))
        {
          ImagePreview.Visibility = Visibility.Visible;
          ImagePreview.Source = new BitmapImage(uri);
        }
        else if (calvirix.stopmotionstudio.util.CAFileManager.IsAudio(ext))
        {
          // Audio has no picture of its own, so the grid thumbnail is shown alongside the player.
          ImagePreview.Visibility = Visibility.Visible; 
          ImagePreview.Source = mSelectedItem.ThumbImage;
                   
          MediaPreview.Visibility = Visibility.Visible;
          MediaPreview.Source = Windows.Media.Core.MediaSource.CreateFromUri(uri);
        }
        else if (calvirix.stopmotionstudio.util.CAFileManager.IsVideo(ext))
        {
          MediaPreview.Visibility = Visibility.Visible;
          MediaPreview.Source = Windows.Media.Core.MediaSource.CreateFromUri(uri);
        }
       
        // Not awaited; the handler returns while the dialog is open, and the cleanup happens in
        // PreviewDialog_Closed.
        PreviewDialog.ShowAsync();
    }

    /// <summary>
    /// Handle the close action.
    /// </summary>
    private void PreviewDialog_Closed(ContentDialog sender, ContentDialogClosedEventArgs args)
    {
        // Dropping the source and pausing stops playback after the dialog closes; the player
        // itself is kept for reuse.
        if (MediaPreview.Source != null ) {
            MediaPreview.Source = null;
        }

        if (MediaPreview.MediaPlayer != null) {
            MediaPreview.MediaPlayer.Pause();
        }
    }

    /// <summary>
    /// Delete media item.
    /// </summary>
    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        // The expanded frame list is searched for frame audio that names this file. Any match
        // blocks the delete and shows a message instead of the dialog.
        var fileName = Path.GetFileName(mSelectedItem.File);
        var frames = mProject.GetFrameList().GetExpandedFrameList();
        foreach(var frame in frames)
         {
            var fAudio = frame.Audio;

            if (fAudio != null && !String.IsNullOrEmpty(fAudio.FileName))
            {
                // The comparison ignores case, so "Clip.MP3" matches "clip.mp3".
                if (String.Compare(fAudio.FileName, fileName, true) == 0)
                {
                    calvirix.stopmotionstudio.util.CAUtil.ShowMessage(this, "The file is being used in the project. Remove the media from the project first.");
                    return;
               }
            }
         }

         // Not awaited; the actual removal happens in DeleteDialog_DeleteButtonClick when the user
         // confirms.
         DeleteDialog.ShowAsync();
    }

    /// <summary>
    /// Perform the delete action.
    /// </summary>
    private async void DeleteDialog_DeleteButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        calvirix.stopmotionstudio.log.DLog.Debug("Delete file.");
        
        var filename = Path.GetFileName(mSelectedItem.File);

        // The file is removed by its name inside the project, and the item leaves the grid only
        // after that call completes.
        await mProject.RemoveFile(filename);

        mMediaItems.Remove(mSelectedItem);
    }

    /// <summary>
    /// Perform the action when the user presses the Rename button.
    /// </summary>
    private void RenameButton_Click(object sender, RoutedEventArgs e)
    {
        // Fills the text box with the current label so the user can edit it.
        txtNewLayerName.Text = mSelectedItem.Name;

        RenameDialog.ShowAsync();
    }

    /// <summary>
    /// Rename item.
    /// </summary>
    private void RenameDialog_RenameButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        var fileName = Path.GetFileName(mSelectedItem.File);
        String userFilename = txtNewLayerName.Text;
        
        // Blank input is ignored. Only the label changes; the file on disk and the item's File
        // path stay the same.
        if (!String.IsNullOrWhiteSpace(userFilename))
        {
          mProject.SetNameForFile(userFilename, fileName);
          mSelectedItem.Name = userFilename;
        }
    }

    #endregion
    }
}
