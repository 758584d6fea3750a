/*
 * Drives the frame editor's self-timer capture, preview playback, media import, settings panels
 * and frame navigation shortcuts. Most user actions pass through a HandleShortcut method that asks
 * CanPerformAction first, so buttons and keyboard shortcuts share one gate. Settings panels are
 * shown in ConfigurationAnchor behind ModalBlockView, and their values are applied only when the
 * panel closes without being canceled. Every import path ends in AddFrames at the index of the
 * playhead frame. Playback state lives in _isPlaying, and the onion skin slider value is saved
 * when playback starts and restored when it stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.Styles;
using StopMotionStudio.Capture;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Capture;
using Stop_Motion_Studio;
using Stop_Motion_Studio.ProjectExplorer;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.FrameEditor.Theme;

namespace StopMotionStudio.FrameEditor;

public sealed partial class CAFrameEditorPage : Page, CACaptureView.CACaptureViewListener
{
    /// <summary>
    /// Jumps to the live capture position first so the camera view is showing while the
    /// multiple-capture count is edited; the new count is copied back only after a non-canceled
    /// close.
    /// </summary>
    async void OpenCaptureConfigurationSettings ()
    {
        DLog.Debug("Show capture configuration.");

        HandleShortcutGotoLive();
        List<ICAConfigurationControl> sections = new List<ICAConfigurationControl>();
        CACameraCaptureConfigurationView cameraSelectionViewController = new CACameraCaptureConfigurationView (mCaptureMultipleNumberOfImages);
        sections.Add (cameraSelectionViewController);
        StopMotionStudio.Configuration.CAConfigurationViewControl configurationView = new StopMotionStudio.Configuration.CAConfigurationViewControl();
        await configurationView.SetConfiguration(sections);
        ShowConfigurationView(configurationView);
        // The handler is attached after the panel is shown, and it reads the value out of the same
        // view instance that was passed into the section list.
        configurationView.Closed += (o, a) =>
        {        
            HideConfigurationView();
            if (!configurationView.IsCanceled)
            {
                mCaptureMultipleNumberOfImages = cameraSelectionViewController.mCaptureMultipleNumberOfImages;
                UpdateMutipleCaptureSettings();
            }
        };
    }

    /// <summary>
    /// Shows the capture count as a plain decimal number on the button, for example 3 becomes "3".
    /// </summary>
    void UpdateMutipleCaptureSettings ()
    {
        MultipleCaptureButton.Content = string.Format ("{0:D}", mCaptureMultipleNumberOfImages);
    }
    
    
    /// <summary>
    /// Runs on every loop tick, whether or not the self-timer is armed, so the camera information
    /// refresh at the end happens on each tick.
    /// </summary>
    void LoopTimer_Tick(object sender, object e)
    {
        if (isTimerEnabled)
        {
            // Progress is elapsed time over the interval in milliseconds; with a 10000 ms
            // interval, 2500 ms elapsed gives 0.25 on the capture button.
            var interval = DateTimeOffset.Now - lastIntervalTimestamp;
            var percent = interval.TotalMilliseconds / mTimerIntervall;
            BtnCapture.Progress = percent;

            bool isShutterSoundEnabled = CADataManager.BoolValueForKey ("isShutterSoundEnabled", true);

            // The warning sound plays once per countdown, when 3000 ms remain; with a 10000 ms
            // interval it fires after 7000 ms. With an interval of 3000 ms or less the threshold
            // is zero or negative, so it plays on the first tick.
            if (interval.TotalMilliseconds > mTimerIntervall-3000 && !isAudioBeepTimerPlayed)
            {
                isAudioBeepTimerPlayed = true;
                if (isShutterSoundEnabled)
                {
                    CAUISoundPlayer.Play(UISound.CameraTimer);
                }
            }


            // Once the interval has passed, OnCaptureImageTimer stops the timer before capturing,
            // so each StartTimer call yields one photo rather than a repeating series.
            if (interval.TotalMilliseconds > mTimerIntervall)
            {
                DLog.Debug("Timer Capture.");
                lastIntervalTimestamp = DateTimeOffset.Now;
                OnCaptureImageTimer();
                isAudioBeepTimerPlayed = false;
            }
        }
        CaptureView.UpdateCameraInformation();
    }
    
    /// <summary>
    /// Arms the countdown from now and clears the beep flag, so the warning sound can play again
    /// for this run.
    /// </summary>
    void StartTimer()
    {
        isTimerEnabled = true;
        isAudioBeepTimerPlayed = false;
        lastIntervalTimestamp = DateTimeOffset.Now;
        BtnCapture.Progress = 0;
    }

    /// <summary>
    /// Also stops any playing UI sound, which cuts off the countdown beep, and fills the progress
    /// ring to show the timer is idle.
    /// </summary>
    void StopTimer()
    {
        isTimerEnabled = false;
        CAUISoundPlayer.Stop();
        BtnCapture.Progress = 1;
    }

    /// <summary>
    /// StopTimer runs before CapturePhoto, so a capture that takes longer than one tick cannot be
    /// triggered twice.
    /// </summary>
    void OnCaptureImageTimer()
    {
        StopTimer();
        CapturePhoto ();
    }

    void TimerButton_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutTimerSettings();
    }
    
    /// <summary>
    /// Exceptions thrown while building the timer panel are reported through the shared error
    /// message helper instead of escaping the click handler.
    /// </summary>
    void HandleShortcutTimerSettings()
    {
        if (!CanPerformAction("timer_settings")) return;
        try
        {
            TimerSettings();
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex, "CAFrameEditor", 1239);
        }

    }

    /// <summary>
    /// Stops any running countdown before the panel opens, so the timer cannot fire while the
    /// interval is being changed.
    /// </summary>
    async void TimerSettings ()
    {
        StopTimer();
        List<ICAConfigurationControl> sections = new List<ICAConfigurationControl>();
        CACameraTimerSelectionViewControl timerSelectionViewController = new CACameraTimerSelectionViewControl(mTimerIntervall);
        sections.Add(timerSelectionViewController);
        StopMotionStudio.Configuration.CAConfigurationViewControl configurationView = new StopMotionStudio.Configuration.CAConfigurationViewControl();
        await configurationView.SetConfiguration(sections);
        ShowConfigurationView(configurationView);
        configurationView.Closed += (o, a) =>
        {
            HideConfigurationView();
            if (!configurationView.IsCanceled)
            {
                // The chosen interval is in milliseconds, the unit LoopTimer_Tick compares
                // against, and the button shows it formatted as minutes and seconds.
                mTimerIntervall = timerSelectionViewController.mTimerValue;
                TimerButton.Content = CAFormatterUtil.GetFormatedMinuteSecondDurationFromMiliseconds(mTimerIntervall);
            }
        };
    }

    /// <summary>
    /// Disables the rest of the page while a panel is open; HideConfigurationView undoes each of
    /// the three steps.
    /// </summary>
    void ShowConfigurationView(StopMotionStudio.Configuration.CAConfigurationViewControl  configurationViewControl)
    {
        ConfigurationAnchor.Children.Add(configurationViewControl);
        ModalBlockView.Visibility = Visibility.Visible;
        UpdateGUIWithStatus(false);
    }

    /// <summary>
    /// Clears every child of the anchor, not only the panel that was shown, then unblocks the page.
    /// </summary>
    void HideConfigurationView()
    {
        ConfigurationAnchor.Children.Clear();
        ModalBlockView.Visibility = Visibility.Collapsed;
        UpdateGUIWithStatus(true);
    }

    /// <summary>
    /// Only one wait view exists at a time, and a second call while it is showing returns at once.
    /// </summary>
    private async void ShowWaitView()
    {
        if (waitView != null)
        {
            return;
        }

        waitView = new CAWaitView(null);
        // The wait view gets the page's cancellation source, so canceling there reaches whatever
        // work uses mCancellationTokenSource.
        waitView.CancellationTokenSource = mCancellationTokenSource;
        waitView.XamlRoot = ModalBlockView.XamlRoot;
        await waitView.ShowAsync();
    }

    /// <summary>
    /// Clearing the field lets the next ShowWaitView create a fresh view.
    /// </summary>
    void HideWaitView ()
    {
        waitView?.Hide ();
        waitView = null;
    }

    /// <summary>
    /// A WinUI 3 ContentDialog needs a XamlRoot before ShowAsync, so it borrows the root of the
    /// given element.
    /// </summary>
    private async Task<ContentDialogResult> ShowDialogAsync(FrameworkElement element, ContentDialog dialog)
    {
       dialog.XamlRoot = element.XamlRoot;
       return await dialog.ShowAsync();
    }

    /// <summary>
    /// Toggles: starts playback when idle and stops it when playing.
    /// </summary>
    void HandleShortcutPlay()
    {
        if (!CanPerformAction("play")) return;
        if (!_isPlaying)
        {
            Play();
        }
        else
        {
            Pause();
        }
    }

    public void PlayButton_Click (object sender, RoutedEventArgs e)
    {
        HandleShortcutPlay();
    }

    /// <summary>
    /// Plays from index from to index to at the given volume; from and to are passed to the preview
    /// player unchanged, including -1 when no range was chosen.
    /// </summary>
    void Play(int from, int to, double volume, bool loopPlay)
    {
        // A project with zero or one frame is not played at all.
        if (mProject.GetFrameList().Count < 2)
        {
            DLog.Debug("Not enough frames to play. ");
            return;
        }
        
        // If the audio track is shorter than the movie, the audio is rebuilt and the project
        // saved, and this call returns without starting playback.
        if (!_isPlaying)
        {
            int audioLength = mAudioController.GetDuration();
            int movieLength = mProject.DurationInMiliseconds;
            if (audioLength < movieLength)
            {
                DLog.Debug("Audio is shorter than the movie.");
                
                UpdateAudioAndSaveProject();
                return;
            }
        }
        
        // Clears the frame selection, marks the page as playing, switches the button to a pause
        // icon on the accent color and disables the rest of the UI before the player starts.
        if (!_isPlaying)
        {
            DLog.Debug("Start playing.");
            FrameByFrameView.ClearSelection();
            _isPlaying = true;
            PlayButton.Content = new CASymbolIcon() { Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Pause };

            PlayButton.Background = CATheme.Instance.SystemAccentColorBrush;
            UpdateGUIWithStatus(false);      
            // The onion skin overlay is turned off during playback; its old value is kept so Pause
            // can put it back.
            sliderOverlayControlBeforePlay = OnionskinController.Value;
            OnionskinController.Value = 0;
            mAudioController.Volume = volume;
            mPreviewPlayer.IsLoopPlayback = loopPlay;
            mPreviewPlayer.Play(from, to);
        }
    }

    /// <summary>
    /// Reads the playback preferences and picks the range. With "play last frames only" on, it
    /// plays up to the 12 frames before the capture index.
    /// </summary>
    void Play ()
    {
        bool playShort = CADataManager.BoolValueForKey ("PlayLastFramesOnly", false);
        bool playAsLoop = CADataManager.BoolValueForKey ("PlayAsLoop", true);

        int from = -1;
        int to = -1;
        // Worked example: with CaptureIndex 30 the range is 18 to 30; with CaptureIndex 5, from
        // becomes -7 and is clamped to 0, giving 0 to 5. A CaptureIndex of 0 or less leaves both
        // values at -1.
        if (playShort)
        {
            int lenght = mProject.GetFrameList().CaptureIndex;
            if (lenght > 0)
            {
                int short_count = 12; // 12 frames
                to = lenght;                
                from = lenght - short_count;
                from = from >= 0 ? from : 0;
            }
        }
        
        Play (from, to, 1.0, playAsLoop);
    }

    /// <summary>
    /// Does nothing when not playing; otherwise it reverses what Play set up: the UI is enabled
    /// again, the play icon and default background come back, and the player stops.
    /// </summary>
    void Pause()
    {
        if (_isPlaying)
        {
            DLog.Debug("Stop playing.");
            _isPlaying = false;
            UpdateGUIWithStatus(true);
            PlayButton.Content = new CASymbolIcon() { Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Play };
            PlayButton.Background = null;
            mPreviewPlayer.Stop ();

            // The saved onion skin value is put back only when it was neither 0 nor 1; in those
            // two cases the slider keeps the 0 set at playback start.
            if (sliderOverlayControlBeforePlay != 0 &&
                sliderOverlayControlBeforePlay != 1)
            {
                OnionskinController.Value = sliderOverlayControlBeforePlay;
            }
        }
    }

    public void MenuItemAddProjectMedia_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutImportFromProjectMedia();
    }
    
    /// <summary>
    /// Opens the project media library in a navigation view. The selection callback closes that
    /// view first and then acts on the chosen item by its content type.
    /// </summary>
    async void HandleShortcutImportFromProjectMedia()
    {
        if (!CanPerformAction("add_project_media")) return;
        try
        {
            var dialog = new CANavigationView();
            CAProjectMediaLibraryViewController mediaLibraryVC =  new CAProjectMediaLibraryViewController(mProject);
            mediaLibraryVC.SetNavigationView(dialog);
             mediaLibraryVC.DidSelectHandler = async (element) =>
             {
                 dialog.Close(); 
                 if (element == null)
                 {
                     return;
                 }
                 
                 
                 // The item's identifier is the media file's path and its label the name.
                 StorageFile file = await StorageFile.GetFileFromPathAsync((string)element.Identifier);
                 // Audio becomes background music on the playhead frame, and video is split into
                 // frames. Any other content type is ignored.
                 if (file.ContentType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase))
                 {
                     AddAudioToFrame (mProject.GetFrameList().FrameAtPlayhead, file, element.Label, CAAudioClip.AudioClipType.BackgroundMusic);
                 } else if (file.ContentType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
                 {
                     CAVideoImportTask videoTask = new CAVideoImportTask(this);
                     var frameList = await videoTask.ImportVideo(mProject, file);
                     if (frameList != null)
                     {
                         // Imported frames go in at the playhead frame's index; a null result from
                         // the import task adds nothing.
                         AddFrames (frameList, mProject.GetFrameList().GetIndexOfFrame (mProject.GetFrameList().FrameAtPlayhead));
                     }
                 }
                 
            };

             dialog.Show(mediaLibraryVC, ConfigurationAnchor);
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex, "CAFrameEditor", 1915);
        }
    }
    
    public void MenuItemAddFromFile_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutImportFromFiles();
    }

    /// <summary>
    /// Lets the user pick images, videos or audio files. Files without a file-system path are
    /// copied first, and the result goes to the generic document import.
    /// </summary>
    async void HandleShortcutImportFromFiles ()
    {
        try
        {
            string[] allowedFileTypes = null;
            allowedFileTypes = new[] { ".jpg", ".jpeg", ".png", ".mpeg", ".mpg", ".mp4", ".mov", ".wav", ".mp3" };
            var picker = new FileOpenPicker()
            {
                SettingsIdentifier = "ImportFiles",
                SuggestedStartLocation = PickerLocationId.VideosLibrary,
                ViewMode = PickerViewMode.Thumbnail
        };
        
            // Desktop WinUI pickers must be tied to the app window handle before they are shown.
            WinRT.Interop.InitializeWithWindow.Initialize(picker, App.WindowHandle);
            foreach (string ext in allowedFileTypes)
            {
                picker.FileTypeFilter.Add(ext);
            }

            var resultFiles = await picker.PickMultipleFilesAsync();
            // Files that have no file-system path are copied into a local cache folder before
            // import, since later steps work with paths.
            var copiedFiles = await CopyFilesWithoutPathAsync(resultFiles);
            await ImportDocumentsFromFiles (copiedFiles);
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex, "CAFrameEditor");
        }
    }

    /// <summary>
    /// Returns the list as is when every file already has a path. Otherwise each pathless file is
    /// copied into the "Import" cache folder under a unique name, and files with a path are kept;
    /// input order is preserved.
    /// </summary>
    static async Task<IReadOnlyList<StorageFile> > CopyFilesWithoutPathAsync(IReadOnlyList<StorageFile> files)
    {
        // Example: for three picked files where only the second has no path, the result is the
        // first file, a cached copy of the second, and the third.
        if (files.All(f => !String.IsNullOrEmpty(f.Path)))
        {
            return files;
        }
        else
        {

            // Copy all files to cache directory to handle external source
            var cacheFolder = await CAFileManager.GetCacheFolderWithNameAsync("Import");
            var destinationFiles = new List<StorageFile>();

            foreach (var f in files)
            {
                // GenerateUniqueName stops two picked files with the same name from overwriting
                // each other in the cache folder.
                destinationFiles.Add(String.IsNullOrEmpty(f.Path) ? await f.CopyAsync(cacheFolder, f.Name, NameCollisionOption.GenerateUniqueName) : f);
            }

            return destinationFiles;
        }

    }
    
    /// <summary>
    /// Returns at once for an empty list.
    /// </summary>
    async Task ImportDocumentsFromFiles (IReadOnlyList<StorageFile> files)
    {
        if (files.Count < 1)
        {
            return;
        }

        files = await CopyFilesWithoutPathAsync (files);
        
        // Only the first file's content type decides the branch, so a mixed selection is handled
        // as if every file had that type.
        StorageFile file = files[0];
        string mimeType = file.ContentType;
        // For images, every file in the list is imported as frames.
        if (mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
        {
            CAImageImportTask imageTask = new CAImageImportTask (this);
            var frameList = await imageTask.ImportImages (mProject, files);
            if (frameList != null)
            {
                AddFrames (frameList, mProject.GetFrameList().GetIndexOfFrame (mProject.GetFrameList().FrameAtPlayhead));
            }
        }

        // For audio or video, only the first file is used; audio is attached to the playhead frame
        // as background music under the file's display name.
        if (mimeType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase))
        {
            AddAudioToFrame (mProject.GetFrameList().FrameAtPlayhead, file, file.DisplayName, CAAudioClip.AudioClipType.BackgroundMusic);
        }

        if (mimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
        {
            CAVideoImportTask videoTask = new CAVideoImportTask (this);
            var frameList = await videoTask.ImportVideo (mProject, file);
            if (frameList != null)
            {
                AddFrames (frameList, mProject.GetFrameList().GetIndexOfFrame (mProject.GetFrameList().FrameAtPlayhead));
            }
        }
    }
    
    public void AddImagesMenuItem_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutAddImages();
    }
    /// <summary>
    /// The "*" filter accepts any file type, so anything the image import task cannot read has to
    /// be handled there or in the catch below.
    /// </summary>
    async void HandleShortcutAddImages()
    {
        if (!CanPerformAction("add_images")) return;
        try
        {
            var picker = new FileOpenPicker()
            {
                SettingsIdentifier = "PickImages",
                SuggestedStartLocation = PickerLocationId.ComputerFolder,
                ViewMode = PickerViewMode.Thumbnail
            };

            // Ideally this would use `picker.FileTypeFilter.ReplaceAll`, but this method
            // is not being projected properly in c#/winrt.
            //
            //   https://github.com/microsoft/microsoft-ui-xaml/issues/2728
            //
            // To work around this problem, we simply add types to an existing list instead of replacing the list.
            picker.FileTypeFilter.Add ("*");
            WinRT.Interop.InitializeWithWindow.Initialize(picker, App.WindowHandle);
            var files = await picker.PickMultipleFilesAsync();
            var copiedFiles = await CopyFilesWithoutPathAsync(files);

            CAImageImportTask imageTask = new CAImageImportTask (this);
            // Frames are inserted at the current index of the playhead frame, read after the
            // import finishes.
            var frameList = await imageTask.ImportImages(mProject, copiedFiles);
            if (frameList != null)
            {
                var playerPosition = mProject.GetFrameList().GetIndexOfFrame (mProject.GetFrameList().FrameAtPlayhead);
                AddFrames(frameList, playerPosition);
            }
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex, "CAFrameEditor", 2154);
        }
    }

    private static FileOpenPicker InitializeWithWindow(FileOpenPicker obj, nint windowHandle)
    {
        WinRT.Interop.InitializeWithWindow.Initialize(obj, windowHandle);
        return obj;
    }
    
    void MenuItemAddVideo_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutAddVideo();
    }

    /// <summary>
    /// Picks a single .mp4 or .mov file, converts it to frames with the video import task and
    /// inserts them at the playhead frame's index.
    /// </summary>
    async void HandleShortcutAddVideo()
    {
        if (!CanPerformAction("add_video")) return;
        try
        {
            var picker = new FileOpenPicker()
            {
                SettingsIdentifier = "PickVideo",
                SuggestedStartLocation = PickerLocationId.VideosLibrary,
                ViewMode = PickerViewMode.Thumbnail
            };
            picker.FileTypeFilter.Add(".mp4");
            picker.FileTypeFilter.Add(".mov");
            WinRT.Interop.InitializeWithWindow.Initialize(picker, App.WindowHandle);
            var file = await picker.PickSingleFileAsync();

            // The video import task gets the page itself, the same as the other import paths in
            // this file.
            CAVideoImportTask videoTask = new CAVideoImportTask (this);
            var frameList = await videoTask.ImportVideo (mProject, file);
            if (frameList != null)
            {
                
                var playerPosition = mProject.GetFrameList().GetIndexOfFrame (mProject.GetFrameList().FrameAtPlayhead);
                    
                AddFrames(frameList, playerPosition);
            }
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex, "CAFrameEditor");
        }
    }


    void ProjectSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutProjectSettings();
    }
    
    async void HandleShortcutProjectSettings()
    {
        if (!CanPerformAction("project_settings")) return;
        try
        {
            await this.ProjectSettings();
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex, "CAFrameEditor", 1580);
        }
    }

    /// <summary>
    /// Builds the project settings panel: frame rate, fade, mask, foreground, movie effect, quality
    /// and playback. The fade, mask and foreground sections share one preview image taken from the
    /// playhead frame.
    /// </summary>
    async Task ProjectSettings()
    {
        Windows.Graphics.Imaging.SoftwareBitmap bitmap = null;
        var frameForPreview = mProject.GetFrameList().FrameAtPlayhead;

        CAImageProducer imageProducer = new CAImageProducer(mProject);
        BitmapImage previewImage;

        // A real frame at the playhead is rendered for the preview; when the playhead is on the
        // capture slot, the bundled sample thumbnail is used instead.
        if (frameForPreview.type != CAFrame.FrameType.FrameTypeCapture)
        {
            previewImage = await imageProducer.GetImageForFrame(frameForPreview) as BitmapImage;
            
            bitmap = await imageProducer.GetSoftwareBitmapForFrameAsync(frameForPreview,
                CAImageProducer.ImageProducerType.ImageProducerTypeThumb);
        }
        else
        {
            // The bundled asset supplies both the preview BitmapImage and the bitmap that the
            // movie effect section uses.
            string file = CAFileManager.GetAssetFile("thumb_sample.jpg");
            previewImage = new BitmapImage();
            previewImage.UriSource = new Uri(file);

            bitmap = await CAFileManager.GetSoftwareBitmapFromFileAsync(file);
        }


        List<ICAConfigurationControl> sections = new List<ICAConfigurationControl>();
        var fpsSettings = new StopMotionStudio.FrameEditor.ProjectSettings.CAFPSSettingsSettingsViewControl();
        fpsSettings.Project = mProject;
        sections.Add(fpsSettings);

        var fadeSettings = new StopMotionStudio.FrameEditor.ProjectSettings.CAFadeSelectionViewControl();
        fadeSettings.Project = mProject;
        fadeSettings.SetBackgroundItemImage(previewImage);
        sections.Add(fadeSettings);
        
        var maskSettings = new StopMotionStudio.FrameEditor.ProjectSettings.CAMaskSelectionViewControl();
        maskSettings.Project = mProject;
        maskSettings.SetBackgroundItemImage(previewImage);
        sections.Add(maskSettings);

        var foregroundSettings = new StopMotionStudio.FrameEditor.ProjectSettings.CAForegroundSelectionViewControl();
        foregroundSettings.PrepareForProject(mProject);
        foregroundSettings.SetBackgroundItemImage(previewImage);
        sections.Add (foregroundSettings);
        
        var videoEffectSettings = new Stop_Motion_Studio.FrameEditor.ProjectSettings.CAProjectMovieEffectSelectionView();
        videoEffectSettings.PrepareForProject(mProject, bitmap);
        sections.Add (videoEffectSettings);
        
        var qualitySettings = new StopMotionStudio.FrameEditor.ProjectSettings.CAQualitySelectionViewControl();
        qualitySettings.Project = mProject;
        sections.Add(qualitySettings);

        var playbackSettings = new StopMotionStudio.FrameEditor.ProjectSettings.CAPlaybackSelectionViewControl();
        sections.Add(playbackSettings);


        StopMotionStudio.Configuration.CAConfigurationViewControl configurationView = new StopMotionStudio.Configuration.CAConfigurationViewControl();
        configurationView.ConfigurationID = "project-settings";
        await configurationView.SetConfiguration(sections);
        // The frame rate is recorded before the panel opens, so the close handler can tell whether
        // any section changed it.
        int oldFPS = mProject.FPS;
        ShowConfigurationView(configurationView);

        // On a non-canceled close, a frame rate change rebuilds the audio and saves; any other
        // change just saves the project. In both cases the undo history is cleared afterwards.
        configurationView.Closed += (o, a) =>
        {
            HideConfigurationView();
            if (!configurationView.IsCanceled)
            {
                if (oldFPS != mProject.FPS)
                {
                    UpdateAudioAndSaveProject();
                }
                else
                {
                    mProject.Save();
                }

                // Clearing undo here means edits made before the settings change cannot be undone
                // across it.
                CleanUndo();
            }
        };
    }

    void Back_Click (object sender, RoutedEventArgs e)
    {
        On_BackRequested ();
    }

    /// <summary>
    /// Returns true and moves to the project explorer only when the frame has back history;
    /// otherwise it returns false and stays on this page.
    /// </summary>
    bool On_BackRequested()
    {
        if (Frame.CanGoBack)
        {
            NavigateToPage(typeof(ProjectExplorer.CAProjectExplorerPage), null);
            return true;
        }

        return false;
    }
    
    void BlinkButton_Click (object sender, RoutedEventArgs e)
    {
        HandleShortcutToggle();
    }

    void ShortPlayButton_Click (object sender, RoutedEventArgs e)
    {
        HandleShortcutPlayLastFramesOnly();
    }

    void LoopPlayButton_Click (object sender, RoutedEventArgs e)
    {
        HandleShortcutLoopPlayback();
    }

    void PlayToBlackButton_Click (object sender, RoutedEventArgs e)
    {
        HandleShortcutPlayToBlack();
    }
    
    void PreviousFrameButton_Click (object sender, RoutedEventArgs e)
    {
        HandleShortcutPrevFrame();
    }

    void NextFrameButton_Click (object sender, RoutedEventArgs e)
    {
        HandleShortcutNextFrame();
    }
    void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        if (!CanPerformAction("save")) return;
        try
        {
            if (mProject == null) throw new Exception("Project not loaded.");
            Save(mProject);
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex, "CAFrameEditor", 1858);
        }
    }

    void AddThemecardMenuItem_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutAddTheme();
    }

    void HandleShortcutAddTheme()
    {
        if (!CanPerformAction("add_theme")) return;
        
        try
        {
            AddThemecard ();
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex, "CAFrameEditor", 1830);
        }
    }

    /// <summary>
    /// Lets the user pick a theme card in a side menu. The chosen item becomes one new image frame
    /// at the playhead, with an optional drawing canvas that opens in the painter.
    /// </summary>
    async void AddThemecard ()
    {
        var dialog = new CANavigationView();
        CAThemeSelectionSideBarMenuViewController themeVC = new CAThemeSelectionSideBarMenuViewController(mProject);
        themeVC.SetNavigationView(dialog);
        themeVC.DidSelectThemeHandler = async (item) =>
        {
            dialog.Close();
            if (item == null)
            {
                return;
            }
            
            // A theme item with a file is first passed through the normal document import, before
            // the theme frame itself is built.
            if (item.file != null)
            {
                await ImportDocumentsFromFiles (new List<StorageFile> { item.file });
            }

            CAImageProducer imageProducer = new CAImageProducer(mProject);
            // generate the backup thumb for the image
            if (item.bitmap == null)
            {
                // Without a bitmap on the item, the image comes from the playhead frame, or a
                // black image of the project size when the playhead is on the capture slot.
                var frame = mProject.GetFrameList().FrameAtPlayhead;
                if (frame.type != CAFrame.FrameType.FrameTypeCapture)
                {
                    item.bitmap = await imageProducer.GetSoftwareBitmapForFrameAsync(frame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame);
                }
                else
                {
                    item.bitmap = await CAImageUtil.CreateSoftwareBitmapWithColor (mProject.GetProjectImageSize(), Colors.Black);
                }
            }
                

            // import the theme image
            CAFrame f = new CAFrame (CAFrame.FrameType.FrameTypeImage);
            // The theme frame's duration is three times the project FPS, for example 36 at 12 fps.
            f.duration = mProject.FPS * 3;
            await imageProducer.StoreImageForFrame (item.bitmap, f);
            AddFrames (new List<CAFrame> {f}, mProject.GetFrameList().GetIndexOfFrame (mProject.GetFrameList().FrameAtPlayhead));


            // Canvas data is written to a file named after the new frame's ID, then the painter
            // opens on that frame so the card can be edited.
            if (item.dp3 != null)
            {
                string d3File = String.Format("canvas-{0}.cv2", f.frameID);
                mProject.writeDictonaryToFile(item.dp3, d3File, false);
                OpenPainterForFrame(f);
            }

        };

        dialog.Show(themeVC, ConfigurationAnchor);
    }

    void GotoToLiveButton_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutGotoLive();
    }

    void GotoPlayheadButton_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutGotoPlayhead();
    }

    void HandleShortcutGotoPlayhead()
    {
        if (!CanPerformAction("go_to_playhead")) return;
        FrameByFrameView.ScrollToFrame(mProject.GetFrameList().FrameAtPlayhead);
    }
    
    /// <summary>
    /// Scrolls the frame strip to the frame at the capture index, the live capture position.
    /// </summary>
    void HandleShortcutGotoLive()
    {
        if (!CanPerformAction("go_to_live")) return;
        FrameByFrameView.ScrollToFrame(mProject.GetFrameList().GetFrameAtIndex(mProject.GetFrameList().CaptureIndex));
    }

    void GoToBeginningButton_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutGotoBeginning();
    }

    void HandleShortcutGotoBeginning()
    {
        if (!CanPerformAction("go_to_beginning")) return;
        FrameByFrameView.ScrollToFrame(mProject.GetFrameList().GetFrameAtIndex(0));
    }

    /// <summary>
    /// At the first frame the previous frame is null and nothing scrolls; HandleShortcutNextFrame
    /// behaves the same way at the last frame.
    /// </summary>
    void HandleShortcutPrevFrame()
    {
        if (!CanPerformAction("previous_frame")) return;
        var prev = mProject.GetFrameList().GetPreviousFrame(mProject.GetFrameList().FrameAtPlayhead);
        if (prev != null)
        {
            FrameByFrameView.ScrollToFrame(prev);
        }
    }

    void HandleShortcutNextFrame()
    {
        if (!CanPerformAction("next_frame")) return;
        var next = mProject.GetFrameList().GetNextFrame(mProject.GetFrameList().FrameAtPlayhead);
        if (next != null)
        {
            FrameByFrameView.ScrollToFrame(next);
        }
    }

    /// <summary>
    /// Flips the stored preference, which is off by default, and gives the button the accent
    /// background when the new value is on.
    /// </summary>
    void HandleShortcutPlayLastFramesOnly()
    {
        if (!CanPerformAction("last_frames_only")) return;
        bool playLastAsGroup = CADataManager.BoolValueForKey ("PlayLastFramesOnly", false);
        CADataManager.SetObject(!playLastAsGroup, "PlayLastFramesOnly");
        ShortPlayButton.Background = (!playLastAsGroup) ? CATheme.Instance.SystemAccentColorBrush : new SolidColorBrush(Colors.Transparent);
    }

    /// <summary>
    /// Flips the loop preference, which is on by default, using the same button highlight rule as
    /// the short play toggle.
    /// </summary>
    void HandleShortcutLoopPlayback()
    {
        if (!CanPerformAction("loop_playback")) return;
        bool playAsLoop = CADataManager.BoolValueForKey ("PlayAsLoop", true);
        CADataManager.SetObject(!playAsLoop, "PlayAsLoop");
        LoopPlayButton.Background = (!playAsLoop) ? CATheme.Instance.SystemAccentColorBrush : new SolidColorBrush(Colors.Transparent);
    }

    /// <summary>
    /// Flips the stored "PlayAsLoop" preference and leaves every button background unchanged.
    /// </summary>
    void HandleShortcutPlayToBlack()
    {
        if (!CanPerformAction("toggle")) return;
        bool playAsLoop = CADataManager.BoolValueForKey ("PlayAsLoop", true);
        CADataManager.SetObject(!playAsLoop, "PlayAsLoop");
    }
    
    void HandleShortcutMutePlayback()
    {
        if (!CanPerformAction("toggle")) return;
    }
    
    void HandleShortcutToggle()
    {
        if (!CanPerformAction("toggle")) return;
        ToggleBetweenLiveAndFrame();
    }

}
