using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using StopMotionStudio.Capture.CACaptureView;
using StopMotionStudio.Painter;
using StopMotionStudio.UI;
using StopMotionStudio.Util;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.FrameEditor.Audio.AudioEditor;
using Stop_Motion_Studio.FrameEditor.Audio.Audiopicker;
using Stop_Motion_Studio.Reporting;
using Stop_Motion_Studio.Util;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Data.Json;
using Windows.Storage;
using Windows.System;
using Windows.UI.Core;
using StopMotionStudio.Configuration;
using Microsoft.UI.Xaml.Shapes;
using StopMotionStudio.Painter;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace StopMotionStudio.FrameEditor;


public sealed partial class CAFrameEditorPage : Page, CACaptureViewListener
{

    private void ToggleBetweenLiveAndFrame()
    {

        // Blinking swaps between the live camera and the last frame before it; on the capture
        // frame it shows the remembered frame, otherwise it remembers the current one and goes
        // live.
        if (mProject.GetFrameList().FrameAtPlayhead.type == CAFrame.FrameType.FrameTypeCapture)
        {
            // The first blink from live has no remembered frame, so it takes the frame just before
            // the capture frame.
            if(_lastFrameForBlink == null)
            {
                _lastFrameForBlink = this.mProject.GetFrameList().FrameAtPlayhead;
                _lastFrameForBlink = mProject.GetFrameList().GetPreviousFrame(_lastFrameForBlink);
            }
            FrameByFrameView.ScrollToFrame(_lastFrameForBlink);
        }
        else
        {
            _lastFrameForBlink = this.mProject.GetFrameList().FrameAtPlayhead;
            HandleShortcutGotoLive();
        }
    }

    // Audio Menu
    private void MenuItemAddAudio_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutAddAudio();
    }

    private void HandleShortcutAddAudio()
    {
        if(ValidateFrameForAudio() == false)
        {
            DLog.Debug("Can't add audio here.");
            return;
        }
        if (!CanPerformAction("add_audio")) return;
        try
        {
            ShowAddAudio();
        }
        catch (Exception ax)
        {
            CAUtil.ShowErrorMessage(ax);
        }
    }

    private void ShowAddAudio()
    {
        if (ValidateFrameForAudio() == false)
        {
            DLog.Debug("Can't add audio here.");
            return;
        }
        var dialog = new CANavigationView();

        var picker = new CAAudioPickerSideBarMenuViewController(mProject);
        picker.SetNavigationView(dialog);
        picker.DidSelectAudioHandler = (audio) => {

            var frame = mProject.GetFrameList().FrameAtPlayhead;
            AddAudioToFrame(frame, audio.File, audio.Name, audio.Metadata.type);
        };
        dialog.Show(picker, ConfigurationAnchor);
    }
    private void FrameEditMenuAudio_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutEditAudio();
    }

    private void HandleShortcutEditAudio()
    {
        if (!CanPerformAction("audio")) return;
        if (mProject.GetFrameList().FrameAtPlayhead.Audio != null)
        {
            EditAudio();
        }
    }

    public void EditAudio()
    {
        var frame = mProject.GetFrameList().FrameAtPlayhead;

        var editViewController = new CAAudioConfigurationViewController();
        editViewController.PrepareForProject(frame, mProject);
        this.mPreviewPlayer.SetTimerController(editViewController);
        // Looping is turned off while editing or recording so playback stops at the end rather
        // than restarting.
        mPreviewPlayer.IsLoopPlayback = false;
        editViewController.DidStartPlayback = () => {

            mPreviewPlayer.Play(-1, -1);
        };
        editViewController.DidStopPlayback = () => {

            mPreviewPlayer.Stop();
        };
        editViewController.DidMovePlayhead = (timeIndex) => {

            FrameByFrameView.ScrollToTimeIndex(timeIndex);
        };


        // The clip is copied through Encode before editing so the values can be compared after the
        // editor closes, since the editor changes frame.Audio directly.
        var orgClip = new CAAudioClip(frame.Audio.Encode());
        this.ShowConfigurationView(editViewController);

        editViewController.Closed += (o, a) =>
        {
            this.HideConfigurationView();
            // The preview player goes back to the page's audio controller whether the edit was
            // cancelled or not.
            this.mPreviewPlayer.SetTimerController(mAudioController);
            if (editViewController.IsCanceled == false)
            {
                var clip = frame.Audio;
                // Saving only happens when a value changed or the clip was removed, which avoids a
                // save when the editor closes unchanged.
                if (clip == null || orgClip.Begin != clip.Begin ||
                          orgClip.End != clip.End ||
                          orgClip.FadeIn != clip.FadeIn ||
                          orgClip.FadeOut != clip.FadeOut ||
                          orgClip.Volume != clip.Volume ||
                          orgClip.Effect != clip.Effect ||
                          orgClip.Pitch != clip.Pitch)
                {
                    UpdateAudioAndSaveProject();
                };
            }
            this.FrameByFrameView.ScrollToFrame(frame);
        };

    }
    private void AddVoiceOverButton_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutVoiceOver();
    }

    private void HandleShortcutVoiceOver()
    {
        if (!CanPerformAction("voiceover")) return;
        try
        {
            RecordVoiceOver();
        }
        catch (Exception ax)
        {
            CAUtil.ShowErrorMessage(ax);
        }
    }

    /// <summary>
    /// The capture frame holds the live camera and has no recorded image, so audio can't be
    /// attached to it.
    /// </summary>
    private bool ValidateFrameForAudio()
    {
        if(mProject.GetFrameList().FrameAtPlayhead.type == CAFrame.FrameType.FrameTypeCapture)
        {

            CAUtil.ShowMessage(this, CALocalize.Localize("Can't add audio here. Select a different frame to add the audio clip."));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true when there is no audio to lose; otherwise only an explicit Replace counts as
    /// consent, and Cancel is the default button.
    /// </summary>
    private async Task<bool> AskUserToReplaceAudio()
    {
        if (mProject.GetFrameList().FrameAtPlayhead.Audio == null)
        {
            return true;
        }
        var dialog = new ContentDialog
        {
            Title = CALocalize.LocalizedString("Replace Audio?")
        };
        dialog.Content = CALocalize.LocalizedString("This frame has audio. Replacing it will remove the current audio.");
        dialog.PrimaryButtonText = CALocalize.LocalizedString("Replace");
        dialog.SecondaryButtonText = CALocalize.LocalizedString("Cancel");
        dialog.DefaultButton = ContentDialogButton.Secondary;
        dialog.PrimaryButtonStyle = (Style)Application.Current.Resources["CADelteButtonStyle"];
        var result = await ShowDialogAsync(this, dialog);
        return result == ContentDialogResult.Primary;
    }

    public async void RecordVoiceOver()
    {

        var frame = mProject.GetFrameList().FrameAtPlayhead;
        if (ValidateFrameForAudio() == false)
        {
            DLog.Debug("Can't add audio here.");
            return;
        }
        // The index comes from the expanded list so frames held for several beats count once per
        // beat, giving the time the frame actually starts in playback.
        var index = mProject.GetFrameList().GetExpandedFrameList().IndexOf(frame);
        var fps = mProject.FPS;
        // One frame lasts 1000/fps milliseconds; at 12 fps that is about 83.3 ms, so expanded
        // index 24 starts at 2000 ms.
        var dt = (1.0/fps)*1000.0;
        // The cast truncates toward zero, so the offset can fall up to one millisecond before the
        // exact start.
        int completeOffset = (int)(index*dt);

        var configurationControls = new List<ICAConfigurationControl>();
        var audioRecorderControl = new CAAudioRecorderControl(completeOffset);

        audioRecorderControl.StartPlaybackBlock = () =>
        {

            mPreviewPlayer.Play(-1, -1);
        };
        audioRecorderControl.StopPlaybackBlock = () =>
        {

            mPreviewPlayer.Stop();
        };
        audioRecorderControl.DidMovePlayheadBlock = (timeIndex) =>
        {

            FrameByFrameView.ScrollToTimeIndex(timeIndex);
        };

        configurationControls.Add(audioRecorderControl); 

        var configurationViewControl = new CAConfigurationViewControl();
        await configurationViewControl.SetConfiguration(configurationControls);
  
        ShowConfigurationView(configurationViewControl);

        configurationViewControl.Closed += (o, a) =>
        {
            this.HideConfigurationView();
            this.mPreviewPlayer.SetTimerController(mAudioController);


            // The view goes back to the frame the recording started on, as playback during
            // recording may have moved it.
            FrameByFrameView.ScrollToFrame(frame);
            if (configurationViewControl.IsCanceled == false)
            {

                var sFile = audioRecorderControl.GetRecordedAudioFile();
                // A recorder closed without recording gives no file, and then nothing is added.
                if (sFile == null) return;
                this.AddAudioToFrame(frame, sFile, sFile.DisplayName, CAAudioClip.AudioClipType.Recording);
            }
        };

        // The recorder drives the preview timer only after the panel is set up and shown.
        this.mPreviewPlayer.SetTimerController(audioRecorderControl);
        mPreviewPlayer.IsLoopPlayback = false;
    }


    async void AddAudioToFrame(CAFrame frame, StorageFile file, String name, CAAudioClip.AudioClipType type)
    {
        mProject.GetFrameList().SetAudio(file, name, type, frame);
    }

    // Edit Menu

    private void FrameEditMenuEdit_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutEditFrame();
    }

    private void HandleShortcutEditFrame()
    {
        if (!CanPerformAction("paint")) return;
        try
        {
            var selectionRange = this.FrameByFrameView.GetSelectionRange();
            var frames = mProject.GetFrameList().SubarrayWithRange(selectionRange);
            OpenPainterForFrame(frames[0]);
            this.FrameByFrameView.ClearSelection();
        }
        catch (Exception e)
        {
            CAUtil.ShowErrorMessage(e);
        }
    }

    void OpenPainterForFrame(CAFrame frame)
    {
        // Only one painter can be embedded at once; a second request while one is open is ignored.
        if (EmbeddedFrame.Content is CAPainterPage) return;
        // The project is saved before the painter opens so the painter starts from the state on
        // disk.
        mProject.Save();
        var param = new Dictionary<string, object>();
        param["project"] = this.mProject;
        param["frame"] = frame;
        param["mode"] = CAPainterViewControllerMode.Paint;
        this.ModalBlockView.Visibility = Visibility.Visible;

        EmbeddedFrame.Navigate(typeof(CAPainterPage), param);
        ((CAPainterPage)EmbeddedFrame.Content).DidCloseHandler = () => {
        
            this.ModalBlockView.Visibility = Visibility.Collapsed;
            // Clearing content and back stack drops the painter page so the check for an open
            // painter lets the next one open.
            EmbeddedFrame.Content = null;
            EmbeddedFrame.BackStack.Clear();
            this.FramePreviewView.UpdateFrame(frame);
        };
    }

    //Erase
    private void FrameEditMenuErase_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutEraseFrame();
    }

    private void HandleShortcutEraseFrame()
    {
        if (!CanPerformAction("erase")) return;
        try
        {
            var selectionRange = this.FrameByFrameView.GetSelectionRange();
            var frames = mProject.GetFrameList().SubarrayWithRange(selectionRange);
            OpenEraseForFrame(frames[0]);
            this.FrameByFrameView.ClearSelection();
        }
        catch (Exception e)
        {
            CAUtil.ShowErrorMessage(e);
        }
    }

    void OpenEraseForFrame(CAFrame frame)
    {
        if (EmbeddedFrame.Content is CAPainterPage) return;
        mProject.Save();

        var param = new Dictionary<string, object>();
        param["project"] = this.mProject;
        param["frame"] = frame;
        param["mode"] = CAPainterViewControllerMode.Mask;

        this.ModalBlockView.Visibility = Visibility.Visible;

        EmbeddedFrame.Navigate(typeof(CAPainterPage), param);
        ((CAPainterPage)EmbeddedFrame.Content).DidCloseHandler = () => {

            this.ModalBlockView.Visibility = Visibility.Collapsed;
            EmbeddedFrame.Content = null;
            EmbeddedFrame.BackStack.Clear();
            this.FramePreviewView.UpdateFrame(frame);
        };
    }

    void OpenAnimationGuideEditor()
    {
        if (EmbeddedFrame.Content is CAPainterPage) return;
        // The guide is drawn over the live view, so the playhead moves to the capture frame first.
        this.HandleShortcutGotoLive();
        // The capture view is moved into the painter and returned later to the same slot of the
        // same parent grid.
        var oldParent = CaptureView.Parent as Grid;
        var position = oldParent.Children.IndexOf(CaptureView);
        mProject.Save();

        var param = new Dictionary<string, object>();
        param["project"] = this.mProject;
        param["size"] = new calvirix.stopmotionstudio.util.CASize(ViewPreviewContainer.ActualWidth, ViewPreviewContainer.ActualHeight);
        param["mode"] = CAPainterViewControllerMode.AnimationGuide;
        this.ModalBlockView.Visibility = Visibility.Visible;

        EmbeddedFrame.Navigate(typeof(CAPainterPage), param);
        var painter = (CAPainterPage)EmbeddedFrame.Content;
        painter.DidCloseHandler = () => {

            this.ModalBlockView.Visibility = Visibility.Collapsed;
            try
            {
                // The finally block clears the embedded frame even if reinserting the capture view
                // throws, so no painter is left blocking the page.
                oldParent.Children.Insert(position, painter.CaptureView);
            } finally
            {
                EmbeddedFrame.Content = null;
                EmbeddedFrame.BackStack.Clear();
            }
            this.AnimationsGuideView.Unload();
            this.AnimationsGuideView.PrepareForProject(mProject);
            DLog.Debug("Set background color from settings");
            var backgroundColorValue = CADataManager.StringValueForKey("previewBackgroundColor", "#000000");
            ViewUpperScreen.Background = new SolidColorBrush(CAColor.FromString(backgroundColorValue));
        };

        // The view is taken from its parent before it is handed to the painter, as a XAML element
        // can only have one parent.
        oldParent.Children.Remove(CaptureView);

        painter.CaptureView = CaptureView;
    }


    private void FrameEditMenuMerge_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutMergeFrame();
    }

    private void HandleShortcutMergeFrame()
    {
        if (!CanPerformAction("merge")) return;
        try
        {
            var selectionRange = this.FrameByFrameView.GetSelectionRange();
            MergeFrames(selectionRange);
            this.FrameByFrameView.ClearSelection();
        }
        catch (Exception e)
        {
            CAUtil.ShowErrorMessage(e);
        }
    }

    private void FrameEditMenuHold_Click(Object sender, RoutedEventArgs e)
    {
        HandleShortcutHoldFrame();
    }

    private void HandleShortcutHoldFrame()
    {
        if (!CanPerformAction("hold")) return;
        try
        {
            var selection = this.FrameByFrameView.GetSelectionRange();
            var frames = mProject.GetFrameList().SubarrayWithRange(selection);
            HoldFrames(frames);
            this.FrameByFrameView.ClearSelection();
        }
        catch (Exception e)
        {
            CAUtil.ShowErrorMessage(e);
        }
    }

    /// <summary>
    /// The project is encoded and loaded again so the selected frames come from a fresh copy; those
    /// frames then replace the list through SetFrames.
    /// </summary>
    async void MergeFrames(NSRange selection)
    {
        var encoder = new CAProjectEncoder();
        encoder.Start((id, current, total) => {

        });
        var undoID = "";
        var file = await encoder.EncodeProject(mProject);

        var project = await mProject.ApplyChanges(file);
        var frames = project.GetFrameList().SubarrayWithRange(selection);

        mProject.GetFrameList().SetFrames(frames, this.mProject);
        mProject.CleanCacheFolder();
        // The earlier awaits may resume off the UI thread, so views are only touched after
        // switching back.
        await Util.CAUIHelper.SwichToUIThread();

        FramePreviewView.UpdateFrameList(mProject.GetFrameList());
        FrameByFrameView.UpdateFrameList(mProject.GetFrameList());
        FrameByFrameView.ClearSelection();
        mProject.Save();

        foreach (var f in frames)
        {
            DLog.Debug("-FRAME_INFO- (Merged Frames) -OF- " + f.File.Name);
        }


        // undoID is captured by the closure and filled in by this assignment, so the undo sees the
        // real ID when it runs.
        undoID = CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Merge Frames"),
        () =>
        {
            UndoMergeFrames(frames, undoID);
        });

        var newframeslist = mProject.GetFrameList().Where(x => x.type == CAFrame.FrameType.FrameTypeCacheUnique).Except(frames).ToList();
        DLog.Debug($"{newframeslist.Count}");
        foreach (var f in newframeslist)
        {
            DLog.Debug("NEW frames -NEW_FRAME_INFO- (Merged Frames Details) -OF- " + f.File.Name);
        }
    }

    async void UndoMergeFrames(List<CAFrame> frames, String undoID)
    {
        var encoder = new CAProjectEncoder();
        encoder.Start((id, current, total) => {

        });
        var file = await encoder.EncodeProject(mProject);

        var project = await this.mProject.ApplyChanges(file);

        mProject.GetFrameList().SetFrames(project.GetFrameList().ToList(), this.mProject, frames);
        mProject.CleanCacheFolder();
        await Util.CAUIHelper.SwichToUIThread();

        FramePreviewView.UpdateFrameList(mProject.GetFrameList());
        FrameByFrameView.UpdateFrameList(mProject.GetFrameList());
        FrameByFrameView.ClearSelection();
        mProject.Save();
        foreach (var f in frames)
        {
            DLog.Debug("-FRAME_INFO- (Unmerged Frames) -OF- " + f.File.Name);
        }
        var undoManager = CAUndoManager.Instance;
        // Merge undo can't be redone, so its entries are removed from both stacks after running.
        undoManager.RemoveUndoForID(undoID);
        undoManager.RemoveRedoForID(undoID);
    }
    async void HoldFrames(List<CAFrame> frames)
    {

        var configurationControls = new List<ICAConfigurationControl>();
        var selectionHoldControl = new CAHoldSelectionViewControl(frames, mProject);
        configurationControls.Add(selectionHoldControl);

        var configurationViewControl = new CAConfigurationViewControl();
        await configurationViewControl.SetConfiguration(configurationControls);

        ShowConfigurationView(configurationViewControl);

        configurationViewControl.Closed += (o, a) =>
        {
            this.HideConfigurationView();
            if (configurationViewControl.IsCanceled == false)
            {
                this.mProject.Save();
                // Holding frames is not registered for undo, so the undo history is cleared after
                // it is saved.
                this.CleanUndo();
            }
        };
    }


    // insert

    private void FrameEditMenuInsertCamera_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutInsertCaptureFrame();
    }

    private void HandleShortcutInsertCaptureFrame()
    {
        if (!CanPerformAction("insert_capture_here")) return;
        try
        {
            var frame = mProject.GetFrameList().FrameAtPlayhead;
            InsertCaptureHere(frame);
        }
        catch (Exception e)
        {
            CAUtil.ShowErrorMessage(e);
        }
    }

    void InsertCaptureHere(CAFrame frame)
    {

        var frameIndex = mProject.GetFrameList().GetIndexOfFrame(frame);
        // On the capture frame the target is the end of the list, which moves the camera to last.
        if (frame.type == CAFrame.FrameType.FrameTypeCapture)
        {
            frameIndex = mProject.GetFrameList().Count;
        }
        var captureIndex = mProject.GetFrameList().CaptureIndex;
        // When the camera is already at the target the move is skipped, so no empty undo step is
        // recorded.
        if (frameIndex == captureIndex)
        {
            DLog.Debug("This is the capture frame.");
            return;
        }
        MoveFrames(new NSRange(captureIndex, 1), frameIndex);
    }
    void MoveFrames(NSRange fromRange, int toIndex)
    {
        // The playhead is remembered by index, not by frame, so after the move the view scrolls to
        // whatever frame now sits at that position.
        var ogplayheadIndex = mProject.GetFrameList().GetIndexOfFrame(mProject.GetFrameList().FrameAtPlayhead);
        String actionName;

        if (fromRange.location == mProject.GetFrameList().CaptureIndex && fromRange.length == 1)
        {
            actionName = CALocalize.LocalizedString("Move Camera");
        }
        else
        {
            actionName = fromRange.length > 1 ? CALocalize.LocalizedString("Move Frames") : CALocalize.LocalizedString("Move Frame");
        }

        NSRange finalUndoRange;
        int finalUndoToIndex;

        // The undo moves the same block back. Moving left from 10 with length 3 to index 4 leaves
        // the block at 4..6, so undo moves range [4:3] to index 13 (10 + 3).
        if (toIndex < fromRange.location)
        {
            finalUndoRange = new NSRange(toIndex, fromRange.length);
            finalUndoToIndex = fromRange.location + fromRange.length;
            DLog.Debug($"Move left undo range:[{finalUndoRange.location}:{finalUndoRange.length}] index:{finalUndoToIndex}");

        }
        else
        {
            // Moving right, the block lands before toIndex once its own length is taken out: range
            // [2:3] moved to 8 sits at 5..7, so undo moves [5:3] back to index 2.
            finalUndoRange = new NSRange(toIndex - fromRange.length, fromRange.length);
            finalUndoToIndex = fromRange.location;
            DLog.Debug($"Move right undo range:[{finalUndoRange.location}:{finalUndoRange.length}] index:{finalUndoToIndex}");
        }

        // Undo is registered before the move so it captures this move's ranges; undoing calls
        // MoveFrames again, which registers the opposite move in turn.
        CAUndoManager.Instance.prepareWithInvocationTarget(actionName,
        () =>
        {
            MoveFrames(finalUndoRange, finalUndoToIndex);
        });
        mProject.GetFrameList().MoveFramesFrom(fromRange, toIndex);
        UpdateGUIWithStatus(true);
        mProject.Save();
        FrameByFrameView.ScrollToFrameAsync(mProject.GetFrameList().GetFrameAtIndex(ogplayheadIndex));
    }


    // reverse
    private void FrameEditMenuReverse_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutReverse();
    }

    private void HandleShortcutReverse()
    {
        if (!CanPerformAction("reverse")) return;
        try
        {
            var selectionRange = this.FrameByFrameView.GetSelectionRange();
            ReverseFrames(selectionRange);
            this.FrameByFrameView.ClearSelection();
        }
        catch (Exception e)
        {
            CAUtil.ShowErrorMessage(e);
        }
    }

    void ReverseFrames(NSRange selection)
    {
        // Reversing is its own inverse, so undo simply reverses the same range again.
        CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Reverse Frames"),
        () =>
        {
            ReverseFrames(selection);
        });

        var index = mProject.GetFrameList().GetIndexOfFrame(mProject.GetFrameList().FrameAtPlayhead);
        mProject.GetFrameList().ReverseFrames(selection);

        UpdateGUIWithStatus(true);
        mProject.Save();
        FrameByFrameView.ScrollToFrameAsync(mProject.GetFrameList().GetFrameAtIndex(index));
    }

    // Cut
    private void FrameEditMenuCut_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutCut();
    }

    private async void HandleShortcutCut()
    {
        if (!CanPerformAction("cut")) return;
        try
        {
            var selection = this.FrameByFrameView.GetSelectionRange();
            // The frame objects are taken before the copy so the delete removes the same frames
            // even if the selection changes while waiting.
            var frames = mProject.GetFrameList().SubarrayWithRange(selection);
            // Frames are copied before deleting, so if copying throws nothing is deleted.
            await CopyFramesAsync(selection);
            DeleteFrames(frames);
            this.FrameByFrameView.ClearSelection();
        }
        catch (Exception e)
        {
            CAUtil.ShowErrorMessage(e);
        }
    }

    public void AddFrames(List<CAFrame> frames, int index)
    {
        var indexes = new List<int>();
        // Frames go into consecutive slots starting at index, e.g. three frames at 5 take 5, 6 and
        // 7.
        for (var i = index; i < index + frames.Count; i++)
        {
            indexes.Add(i);
        }
        AddFrames(frames, indexes);
    }

    public void AddFrames(List<CAFrame> frames, List<int> indexes)
    {
        // Undo removes exactly these frame objects, so it does not depend on the indexes still
        // matching later.
        CAUndoManager.Instance.prepareWithInvocationTarget((frames.Count > 1)? CALocalize.LocalizedString("Add Frames") : CALocalize.LocalizedString("Add Frame"),
        () =>
        {
            DeleteFrames(frames);
        });
        DLog.Debug("Add Frames");
        try
        {
            // The playhead is kept by index; after inserting, the view returns to the same
            // position, not the same frame.
            var playHeadIndex = mProject.GetFrameList().GetIndexOfFrame(mProject.GetFrameList().FrameAtPlayhead);
            mProject.GetFrameList().InsertFrames(frames, indexes);
            UpdateGUIWithStatus(true);
            mProject.Save();
            FrameByFrameView.ScrollToFrameAsync(mProject.GetFrameList().GetFrameAtIndex(playHeadIndex));
        }
        catch (Exception e)
        {
            CAUtil.ShowErrorMessage(e);
        }
    }

    private void FrameEditMenuPaste_Click(object sender, RoutedEventArgs e)
    {
        HandleShortCutPaste();
    }

    private void HandleShortCutPaste()
    {
        if (!CanPerformAction("paste")) return;
        try
        {
            var frame = mProject.GetFrameList().FrameAtPlayhead;
            var index = mProject.GetFrameList().GetIndexOfFrame(frame);
            PasteFrames(index);
            this.FrameByFrameView.ClearSelection();
        }
        catch (Exception e)
        {
            CAUtil.ShowErrorMessage(e);
        }
    }

    private async Task<(String, List<CAFrame>)> GetFramesFromPasteboardAsync()
    {
        try
        {
            return await ReadFramesFromPasteboardAsync();
        }
        catch (System.Runtime.InteropServices.COMException ex)
        {
            DLog.Debug($"Clipboard data not readable: {ex.Message}");
            return (null, null);
        }

    }

    private async Task<(String, List<CAFrame>)> ReadFramesFromPasteboardAsync()
    {
        var content = Clipboard.GetContent();


        // Frames are only read from text holding a JSON array of objects; any other clipboard
        // format throws.
        if (content.Contains(StandardDataFormats.Text))
        {
            String data = await content.GetTextAsync();
            try
            {
                var obj = JsonValue.Parse(data);
                if(obj.ValueType == JsonValueType.Array)
                {
                    var jsonFrames = obj.GetArray();
                    String type = null;
                    var frames = new List<CAFrame>();
                    foreach(var jsonframe in jsonFrames)
                    {
                        if (jsonframe.ValueType != JsonValueType.Object)
                        {
                            DLog.Debug("Clipboard data not readable: array object failed");
                            TelemetryErrorReporting.ReportError("Clipboard data not readable: array object failed");
                            return (null, null);
                        }

                        var jsonframe1 = jsonframe.GetObject();
                        if (jsonframe1 == null)
                        {
                            DLog.Debug("Clipboard data not readable: invalid parent array object");
                            TelemetryErrorReporting.ReportError("Clipboard data not readable: invalid parent array object");
                            return (null, null);
                        }
                        else
                        {
                            // Each element needs a "type1" key; without it the whole paste is
                            // rejected.
                            if (jsonframe1.Keys.Contains("type1"))
                            {
                                // The first element whose "type1" is not "frame" ends reading, and
                                // the frames gathered up to it are returned.
                                if (jsonframe1.GetNamedString("type1") == "frame")
                                {
                                    // TryGetFrame may set type through ref; the type from the
                                    // clipboard goes back with the frames.
                                    var frame = TryGetFrame(ref type, jsonframe1);
                                    if (frame == null)
                                    {
                                        DLog.Debug("Clipboard data not readable: no frame1 object");
                                        TelemetryErrorReporting.ReportError("Clipboard data not readable: no frame1 object");
                                        return (null, null);
                                    }
                                    frames.Add(frame);
                                } else
                                {
                                    return (type, frames);
                                }
                            }
                            else
                            {
                                DLog.Debug("Clipboard data invalid 1");
                                TelemetryErrorReporting.ReportError("Clipboard data invalid 1");

                                return (null, null);
                            }
                        }
                        
                    }
                    DLog.Debug($"Found {frames.Count} frames");
                    return (type, frames);
                } else
                {
                    DLog.Debug("Clipboard data not readable: not array");
                    TelemetryErrorReporting.ReportError("Clipboard data not readable: not array");
                    return (null, null);
                }
            }
            catch (Exception e)
            {
                DLog.Debug("Clipboard data not readable: " + e.Message);
                TelemetryErrorReporting.ReportError("Clipboard data not readable: " + e.Message);
                return (null, null);
            }
        }
        throw new UnauthorizedAccessException("Invalid clipboard type");
    }
}
