/*
 * Moves frames in and out of the system clipboard, deletes frames, shows help tooltips and opens
 * full-screen playback for the frame editor page. Copy encodes the copyable frames of the
 * selection, together with the source project folder, into an XML string stored under a custom
 * clipboard format. Paste reads that data back, copies each frame's files from the source folder
 * into this project under the new frame's ID, and then inserts the frames. Delete takes frames out
 * of the list, registers an undo that re-adds them, and records them so that
 * DeleteFramesNotUsedAsync can later remove files no frame or clipboard entry still needs. List
 * changes that involve frames with audio restart a 200 ms debounce timer that rebuilds the audio
 * player.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Schema;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using CommunityToolkit.WinUI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json.Linq;
using Stop_Motion_Studio.Share;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Capture;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Util;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.System;
using Process = System.Diagnostics.Process;
using Action = System.Action;
using Exception = System.Exception;
using TimeSpan = System.TimeSpan;
using Object = System.Object;
using Windows.UI.ApplicationSettings;
using System.Diagnostics;

namespace StopMotionStudio.FrameEditor;

public sealed partial class CAFrameEditorPage : Page, CACaptureView.CACaptureViewListener
{
    /// <summary>
    /// Runs as async void, so every failure after the clipboard read is caught here and shown as an
    /// error message. The index is the insertion position handed to AddFrames.
    /// </summary>
    private async void PasteFrames(int index)
    {
        var (srcProjectLocation, framesInPasteBoard) = await GetFramesFromPasteboardAsync();
        // A null list means the clipboard holds nothing usable, and the paste ends silently.
        if (framesInPasteBoard is null)
        {
            return;
        }

        try
        {
            // The wait view is shown only for more than three frames: four frames show it and
            // three do not. HideWaitView is still called on both the success path and the error
            // path.
            if (framesInPasteBoard.Count > 3)
            {
                ShowWaitView();
            }
            
            var resultList = new List<CAFrame>();
            // The source folder is listed once, and that listing is reused for the file copies of
            // every frame.
            var fileCache = await CAFileManager.GetFilesInFolderAsync(srcProjectLocation);
            var i = 0;
            foreach (var srcFrame in framesInPasteBoard)
            {
                var dstFrame = srcFrame.Copy();
                // The files whose names contain the source frame's ID are copied under the copy's
                // ID. If this returns false, the frame is left out, which later triggers the
                // missing-items message.
                if (await CAFileManager.CopyAllFilesInPathContainingKeyAsync(fileCache, mProject.projectPath, srcFrame.frameID, dstFrame.frameID))
                {
                    // The audio file is copied only when pasting from another project folder.
                    // Inside the same project, the copied frame refers to the audio file that is
                    // already there.
                    if (srcFrame.Audio is not null && srcProjectLocation != mProject.projectPath)
                    {
                        await mProject.CopyFileFromExternal(System.IO.Path.Combine(srcProjectLocation, srcFrame.Audio.FileName), srcFrame.Audio.FileName);
                    }
                    
                    resultList.Add(dstFrame);
                }
                
                i++;
                // Progress is counted for skipped frames too, so it always ends at 1.0. For
                // example, after the second of four frames it is 2 / 4 = 0.5.
                var progress = (double)i / framesInPasteBoard.Count;
                CANotificationManager.PostNotification(this, "NotificationDidUpdateProgress",
                    new Dictionary<string, Object>() {{ "progress", progress }});
            }
            
            AddFrames(resultList, index);
            
            HideWaitView();
            
            // A partial paste still inserts the frames that succeeded and only then reports that
            // some were unavailable.
            if (framesInPasteBoard.Count != resultList.Count)
            {
                CAUtil.ShowErrorMessage(new Exception(CALocalize.LocalizedString("One or more of the items may have been deleted or are no longer available.")));
            }
        }
        catch (Exception e)
        {
            HideWaitView();
            CAUtil.ShowErrorMessage(e);
        }
    }

    private async void FrameEditMenuDuplicate_Click(Object sender, RoutedEventArgs e)
    {
        await HandleShortCutDuplicate();
    }
    
    /// <summary>
    /// Duplicate is a copy followed by a paste through the clipboard, so duplicating also replaces
    /// whatever the clipboard held before.
    /// </summary>
    async Task HandleShortCutDuplicate()
    {
        if (!CanPerformAction("copy"))
        {
            return;
        }

        try
        {
            var selection = FrameByFrameView.GetSelectionRange();
            await CopyFramesAsync(selection);
            FrameByFrameView.ClearSelection();
            HandleShortCutPaste();
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex);
        }
    }

    private async void FrameEditMenuCopy_Click(Object sender, RoutedEventArgs e)
    {
        await HandleShortCutCopy();
    }

    async Task HandleShortCutCopy()
    {
        if (!CanPerformAction("copy"))
        {
            return;
        }

        try
        {
            var selection = FrameByFrameView.GetSelectionRange();
            await CopyFramesAsync(selection);
            FrameByFrameView.ClearSelection();
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex);
        }
    }

    /// <summary>
    /// Frames that refuse copying are left out, and the rest are encoded and put on the clipboard,
    /// replacing its contents.
    /// </summary>
    private async Task CopyFramesAsync(NSRange selection)
    {
        DLog.Debug($"Copy {selection.length} frames from index:{selection.location}");
        var framesToCopy = mProject.GetFrameList().SubarrayWithRange(selection);

        // The frames that cannot be copied are collected first and removed in a second loop,
        // because removing items from a list while a foreach walks it would throw.
        var notCopibleFrames = new List<CAFrame>();
        foreach (var frame in framesToCopy)
        {
            if (!frame.CanCopy)
            {
                notCopibleFrames.Add(frame);
            }
        }

        foreach (var invalidFrame in notCopibleFrames)
        {
            framesToCopy.Remove(invalidFrame);
        }

        // Build pasteBoard dictionary with framesTo copy, and project folder path
        var framesEncoded = new List<object>();
        foreach (var frame in framesToCopy)
        {
            framesEncoded.Add(frame.encode());
        }

        // The project path travels with the frames so that a paste, even into another project,
        // knows which folder holds their image and audio files.
        Dictionary<string, object> pasteBoardItems = new Dictionary<string, object>{
                    { "UIPASTEBOARD_FRAMES" ,framesEncoded},
                    { "UIPASTEBOARD_LOCATION" , this.mProject.projectPath } };

        string plist = CAFileManager.GetXMLFromDictionary(pasteBoardItems);
        Byte[] plistDataInBytes = Encoding.UTF8.GetBytes(plist);

        // The UTF-8 bytes of the XML are written into an in-memory stream, which is offered under
        // a custom format identifier rather than as text.
        InMemoryRandomAccessStream dataStream = new InMemoryRandomAccessStream();
        using (DataWriter writer = new DataWriter(dataStream.GetOutputStreamAt(0)))
        {
            writer.WriteBytes(plistDataInBytes);
            await writer.StoreAsync();
        }

        var data = new DataPackage
        {
            RequestedOperation = DataPackageOperation.Copy
        };
        data.SetData("UIPASTEBOARD_STOPMOTIONSTUDIO", dataStream);

        await CAUtil.SetClipboardContentAsync(data);
    }

    private void FrameEditMenuDelete_Click(Object sender, RoutedEventArgs e)
    {
        HandleShortCutDelete();
    }

    void HandleShortCutDelete()
    {
        if (!CanPerformAction("delete"))
        {
            return;
        }

        try
        {
            var selection = FrameByFrameView.GetSelectionRange();
            var framesToDelete = mProject.GetFrameList().SubarrayWithRange(selection);
            DeleteFrames(framesToDelete);
            FrameByFrameView.ClearSelection();
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex);
        }
    }

    /// <summary>
    /// Only frames that allow deletion and are found in the list are removed. If none qualify, the
    /// method returns before any undo registration or save.
    /// </summary>
    void DeleteFrames(List<CAFrame> frames)
    {
        try
        {
            DLog.Debug("deleteFrames");
            var cleanFrames = new List<CAFrame>();
            var indexes = new List<int>();
            foreach (var frame in frames)
            {
                if (frame.CanDelete)
                {
                    var index = mProject.GetFrameList().GetIndexOfFrame(frame);
                    // A frame that is not found in the list (index -1) is left out.
                    if (index >= 0 && index < mProject.GetFrameList().Count)
                    {
                        cleanFrames.Add(frame);
                        indexes.Add(index);
                    }
                }
            }

            if (cleanFrames.Count == 0)
            {
                DLog.Debug("No clean frames to delete. None of the selected frames can be deleted.");
                return;
            }

            // The undo action is registered before the removal and keeps each frame's former
            // index, so undoing puts every frame back where it was.
            CAUndoManager.Instance.prepareWithInvocationTarget(
                cleanFrames.Count > 1 ? CALocalize.LocalizedString("Delete Frames") : CALocalize.LocalizedString("Delete Frame"), 
                () => AddFrames(cleanFrames, indexes));

            // Files are not deleted here. The frames are kept in mFramesToDelete and
            // framesToDelete, so undo and paste can still find their files until
            // DeleteFramesNotUsedAsync runs.
            if (mFramesToDelete == null)
            {
                mFramesToDelete = new List<CAFrame>();
            }

            mFramesToDelete.AddRange(cleanFrames);
            mProject.GetFrameList().RemoveFrames(cleanFrames);
            framesToDelete.AddRange(cleanFrames);
            UpdateGUIWithStatus(true);
            mProject.Save();
            // After the removal, the view scrolls to whichever frame now sits at the playhead.
            FrameByFrameView.ScrollToFrameAsync(mProject.GetFrameList().FrameAtPlayhead);
            CAUISoundPlayer.Play(UISound.Trash);
        }
        catch (Exception ex)
        {
            CAUtil.ShowErrorMessage(ex);
        }
    }

    /// <summary>
    /// Deletes the files of frames recorded as deleted, but only when the frame is no longer in the
    /// project list and its ID is not on the clipboard.
    /// </summary>
    async Task DeleteFramesNotUsedAsync()
    {
        if (framesToDelete == null || framesToDelete.Count == 0)
        {
            return;
        }

        var (_, framesInPasteBoard) = await ReadFramesFromPasteboardAsync();
        // A clipboard without frames counts as an empty list, so only the presence in the project
        // list decides.
        framesInPasteBoard ??= new List<CAFrame>();

        var fileCache = await CAFileManager.GetFilesInFolderAsync(mProject.projectPath);

        foreach (var frame in framesToDelete)
        {
            // Files are kept for a frame that undo has put back, or for a frame that was copied
            // before deletion and could still be pasted.
            if (mProject.GetFrameList().GetIndexOfFrame(frame) == -1 && !ContainsFrameWithSameID(frame, framesInPasteBoard))
            {
                DLog.Debug($"Delete frame: {frame.frameID}");
                CAFileManager.DeleteAllFilesInPathContainingKeyAsync(fileCache, frame.frameID);
            }
        }
    }

    /// <summary>
    /// Frames are matched by frameID, not by reference, because the frames read from the clipboard
    /// are decoded from its data.
    /// </summary>
    bool ContainsFrameWithSameID(CAFrame frame, List<CAFrame> frames)
    {
        foreach (var item in frames)
        {
            if (item.frameID == frame.frameID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A Reset always schedules a rebuild. A Remove checks the old items, and every other action
    /// checks the new items, for a frame with audio.
    /// </summary>
    void FrameListCollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        var doUpdate = e.Action is System.Collections.Specialized.NotifyCollectionChangedAction.Reset;
        if (!doUpdate)
        {
            var items = e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove ? e.OldItems : e.NewItems;
            doUpdate = items?.Cast<CAFrame>().Any(f => f.Audio != null) == true;
        }

        if (doUpdate)
        {
            // The timer is created lazily, with its Tick handler attached only once.
            if (_regenDebounceTimer == null)
            {
                _regenDebounceTimer = new DispatcherTimer();
                _regenDebounceTimer.Interval = TimeSpan.FromMilliseconds(200);
                _regenDebounceTimer.Tick += OnRegenDebounceTimerTick;
            }

            // Stopping and restarting resets the 200 ms countdown, so a burst of changes causes a
            // single rebuild 200 ms after the last one.
            _regenDebounceTimer.Stop();
            _regenDebounceTimer.Start();
        }
    }

    private async void OnRegenDebounceTimerTick(Object sender, Object e)
    {
        // The timer is stopped first so that it fires once per burst instead of repeating.
        _regenDebounceTimer.Stop();
        mAudioController.UpdatePlayer();
        // The preparation task is stored in mRunningTask instead of being awaited here.
        mRunningTask = mAudioController.PreparePlayerForPlaypack();
    }
    
    void AddToolsTipsToButtons()
    {
        // The tooltips are kept in mToolTips so that the help toggle can open or close all of them
        // at once.
        mToolTips = new List<ToolTip>{
            AddToolTipToButton(CALocalize.Localize("Add voice over."), AddVoiceOverButton, PlacementMode.Top),
            AddToolTipToButton(CALocalize.Localize("Add background music."), AddMediaButton, PlacementMode.Bottom),
            AddToolTipToButton(CALocalize.Localize("Project settings."), ProjectSettingsButton, PlacementMode.Top),
            AddToolTipToButton(CALocalize.Localize("Play movie preview."), PlayButton, PlacementMode.Top),
            AddToolTipToButton(CALocalize.Localize("Setup a timer to capture images at a regularly interval."), CaptureModeButton, PlacementMode.Top),
            AddToolTipToButton(CALocalize.Localize("Camera settings."), CameraSettingsButton, PlacementMode.Bottom),
            AddToolTipToButton(CALocalize.Localize("Fullscreen"), FullScreenPreviewButton, PlacementMode.Top),
            AddToolTipToButton(CALocalize.Localize("Capture images."), BtnCapture, PlacementMode.Top),
            AddToolTipToButton(CALocalize.Localize("Overlay or Onion Skin setting."), OnionskinController, PlacementMode.Right),
            AddToolTipToButton(CALocalize.Localize("Back to projects."), BackButton, PlacementMode.Right),
        };
    }

    ToolTip AddToolTipToButton(String text, DependencyObject button, PlacementMode placementMode)
    {
        var tooltip = new ToolTip();
        tooltip.Content = text;
        // The tooltips use the light theme whatever theme the page has.
        tooltip.RequestedTheme = ElementTheme.Light;
        tooltip.Placement = placementMode;
        ToolTipService.SetToolTip(button, tooltip);

        return tooltip;
    }

    void HelpButton_Click(Object sender, RoutedEventArgs e)
    {
        var checkButton = sender as ToggleButton;
        // A checked toggle opens every tooltip, and an unchecked toggle closes them all.
        var isOpen = checkButton.IsChecked.Value;
        foreach (var tooltip in mToolTips)
        {
            tooltip.IsOpen = isOpen;
        }
    }
    
    public void Save(CAProject project)
    {
        // The project saved is mProject, handed to CAShareHandler with ConfigurationAnchor as the
        // anchor element.
        new CAShareHandler(this).Save2(mProject, ConfigurationAnchor);
    }

    private void FullScreenPreviewButton_Click(Object sender, RoutedEventArgs e)
    {
        HandleShortcutPlayFullScreenPlayback();
    }

    void HandleShortcutPlayFullScreenPlayback()
    {
        if (!CanPerformAction("play"))
        {
            return;
        }

        ShowFullScreenplayback();
    }

    void ShowFullScreenplayback()
    {
        FullScreenPlayer.PrepareForProject(mProject);
        // CloseAction reverses the hiding below and restores the timeline's opacity to 1.
        FullScreenPlayer.CloseAction = () =>
        {
            FullScreenPlayer.Visibility = Visibility.Collapsed;
            ViewLowerScreen.Visibility = Visibility.Visible;
            OnionskinController.Visibility = Visibility.Visible;
            AnimationsGuideView.Visibility = Visibility.Visible;
            TimelineView.Opacity = 1;
        };
        FullScreenPlayer.PlayAction = () =>
        {
            HandleShortcutPlay();
        };
        // The timeline is hidden by setting its opacity to 0 rather than by collapsing it.
        TimelineView.Opacity = 0;
        FullScreenPlayer.Visibility = Visibility.Visible;
        ViewLowerScreen.Visibility = Visibility.Collapsed;
        OnionskinController.Visibility = Visibility.Collapsed;
        AnimationsGuideView.Visibility = Visibility.Collapsed;
        // When playback is already running, the auto-play check and the SetIsPlaying call are both
        // skipped.
        if (_isPlaying)
        {
            return;
        }
        
        // When the setting has never been stored, auto-play counts as enabled.
        if (CADataManager.BoolValueForKey("isFullScreenAutoPlaybackEnabled", true))
        {
            HandleShortcutPlay();
        }
        // The state is checked again because HandleShortcutPlay may have started playback, and
        // only then is the full-screen player told that it is playing.
        if (_isPlaying)
        {
            FullScreenPlayer.SetIsPlaying();
        }
    }
}
