/*
 * Runs the frame editor page's audio and frame-editing commands. Menu clicks and keyboard
 * shortcuts go to HandleShortcut methods, which check CanPerformAction with an action key, read
 * the selection or playhead frame from the project's frame list, and call a worker method. Audio
 * editing and recording open a configuration view and point mPreviewPlayer's timer controller at
 * it; mAudioController is restored when the view closes. Painting, erasing and the animation guide
 * navigate EmbeddedFrame to CAPainterPage with a parameter dictionary, behind ModalBlockView.
 * Merge, move, reverse and add register an inverse action with CAUndoManager, change the frame
 * list, then refresh the views and save.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using static StopMotionStudio.Capture.CACaptureView;
using StopMotionStudio.Painter;
using StopMotionStudio.UI;
using StopMotionStudio.Util;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.FrameEditor.Audio;
using Stop_Motion_Studio.FrameEditor.Audio.AudioEditor;
using Stop_Motion_Studio.FrameEditor.Audio.Audiopicker;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using Stop_Motion_Studio.Capture;
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Data.Json;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Core;
using StopMotionStudio.Configuration;
using Microsoft.UI.Xaml.Shapes;
using StopMotionStudio.Painter;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace StopMotionStudio.FrameEditor;


public sealed partial class CAFrameEditorPage : Page, CACaptureViewListener
{

    /// <summary>
    /// Flips the preview between the live capture frame and the last real frame. On the capture
    /// frame it scrolls to the remembered _lastFrameForBlink. Otherwise it remembers the current
    /// frame and jumps to live. Repeated calls therefore alternate between the same two positions.
    /// </summary>
    private void ToggleBetweenLiveAndFrame()
    {

        if (mProject.GetFrameList().FrameAtPlayhead.type == CAFrame.FrameType.FrameTypeCapture)
        {
            if(_lastFrameForBlink == null)
            {
                // On first use only the predecessor of the capture frame is kept. The capture
                // frame is assigned here merely so it can be passed to GetPreviousFrame.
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
        // Frame validation runs before CanPerformAction, so on a capture frame the user sees the
        // audio message whatever the permission outcome. Exceptions from opening the picker are
        // shown as an error message instead of propagating.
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

    /// <summary>
    /// Opens the audio picker inside a navigation view anchored at ConfigurationAnchor. The
    /// selection handler reads the playhead frame when the user picks, not when the picker opens.
    /// </summary>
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
        picker.DidSelectAudioHandler = async (audio) => {

            var frame = mProject.GetFrameList().FrameAtPlayhead;
            // The handler is an async lambda, so its errors would never reach the caller's catch
            // and must be handled here.
            try
            {
                AddAudioToFrame(frame, await StorageFile.GetFileFromPathAsync(audio.Path), audio.Name, audio.Type);
            }
            catch (Exception ax)
            {
                CAUtil.ShowErrorMessage(ax);
            }
        };
        dialog.Show(picker, ConfigurationAnchor);
    }
    private void FrameEditMenuAudio_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutEditAudio();
    }

    private void HandleShortcutEditAudio()
    {
        // Does nothing when the playhead frame has no clip, so the editor only ever opens on an
        // existing clip.
        if (!CanPerformAction("audio")) return;
        if (mProject.GetFrameList().FrameAtPlayhead.Audio != null)
        {
            EditAudio();
        }
    }

    /// <summary>
    /// Edits the playhead frame's clip in an audio configuration view. While the view is open, the
    /// preview player takes its timing from the editor with looping off. The editor's start, stop
    /// and playhead callbacks are forwarded to the player and the frame strip. Callers must ensure
    /// frame.Audio is not null, because it is encoded immediately.
    /// </summary>
    public void EditAudio()
    {
        var frame = mProject.GetFrameList().FrameAtPlayhead;

        var editViewController = new CAAudioConfigurationViewController();
        editViewController.PrepareForProject(frame, mProject);
        this.mPreviewPlayer.SetTimerController(editViewController);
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


        // Round-trips the clip through Encode to get a separate copy. The closing handler compares
        // the live clip against this copy.
        var orgClip = new CAAudioClip(frame.Audio.Encode());
        this.ShowConfigurationView(editViewController);

        editViewController.Closed += (o, a) =>
        {
            this.HideConfigurationView();
            this.mPreviewPlayer.SetTimerController(mAudioController);
            if (editViewController.IsCanceled == false)
            {
                var clip = frame.Audio;
                // Saves only when the clip is gone or a playback setting differs from the copy.
                // For example, changing Volume from 1.0 to 0.5 triggers UpdateAudioAndSaveProject,
                // while closing without changes does not.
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
            // The strip returns to the edited frame whether or not the edit was cancelled.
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
    /// The capture frame can't hold audio. Returns false after showing the user a localized
    /// message, so callers only log and return.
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
    /// Resolves to true without asking when the playhead frame has no clip. It inspects the
    /// playhead frame rather than taking a frame argument. Otherwise it shows a confirmation where
    /// Cancel is the default button, and only the primary Replace button yields true.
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

    /// <summary>
    /// Records a voice-over that starts at the playhead frame's time. The recorder is given that
    /// time offset and drives the preview player while it is open.
    /// </summary>
    public async void RecordVoiceOver()
    {

        var frame = mProject.GetFrameList().FrameAtPlayhead;
        if (ValidateFrameForAudio() == false)
        {
            DLog.Debug("Can't add audio here.");
            return;
        }
        // The offset in milliseconds is the frame's position in the expanded list times one frame
        // duration. At 12 fps, dt is 83.33 ms, so index 24 gives (int)2000.0 = 2000.
        var index = mProject.GetFrameList().GetExpandedFrameList().IndexOf(frame);
        var fps = mProject.FPS;
        var dt = (1.0/fps)*1000.0;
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

        // On close, timing returns to mAudioController and the strip scrolls back to the frame. A
        // recording is attached only if the view was not cancelled and the recorder produced a
        // file. The clip is named after that file's display name.
        configurationViewControl.Closed += (o, a) =>
        {
            this.HideConfigurationView();
            this.mPreviewPlayer.SetTimerController(mAudioController);


            FrameByFrameView.ScrollToFrame(frame);
            if (configurationViewControl.IsCanceled == false)
            {

                var sFile = audioRecorderControl.GetRecordedAudioFile();
                if (sFile == null) return;
                this.AddAudioToFrame(frame, sFile, sFile.DisplayName, CAAudioClip.AudioClipType.Recording);
            }
        };

        // Timing is handed to the recorder only after its view is shown and the close handler is
        // attached.
        this.mPreviewPlayer.SetTimerController(audioRecorderControl);
        mPreviewPlayer.IsLoopPlayback = false;
    }


    /// <summary>
    /// Imports an audio file as the given frame's clip. The replace question comes before anything
    /// is written. Declining returns before the try, so UpdateGUIWithStatus is not called in that
    /// case. Every path inside the try, including a failed transcode, reaches the finally block and
    /// refreshes the GUI.
    /// </summary>
    async void AddAudioToFrame(CAFrame frame, StorageFile file, String name, CAAudioClip.AudioClipType type)
    {
        string filePath = null;
        string toFilename = null;
        if (!await AskUserToReplaceAudio())
        {
            DLog.Debug("do not replace audio.");
            return;
        }
        filePath = file.Path;
        try
        {
            // Files are always stored as m4a. A name "Birds" becomes "Birds.m4a" whatever the
            // source extension, and an unnamed clip gets "audio-" plus a fresh UUID.
            if (name != null)
            {
                toFilename = String.Format("{0}.m4a", name);
            }
            else
            {
                toFilename = String.Format("audio-{0}.m4a", CAUtil.createUUID());
            }

            // The content type is compared case-insensitively. A null content type takes the
            // transcode path.
            if (file.ContentType != null && file.ContentType.ToLower().Equals("audio/mp4"))
            {
                DLog.Debug("m4a detected. Skip trancode.");
            }
            else
            {
                // Transcode
                var cacheImportFolder = await CAFileManager.GetCacheFolderWithNameAsync("audioimportcache");

                var ai = new CAAudioImportTask(this);
                // ReplaceExisting lets a later import with the same name overwrite an earlier
                // temporary export.
                var tempExport = await cacheImportFolder.CreateFileAsync(toFilename, CreationCollisionOption.ReplaceExisting);
                if (await ai.WriteMP4AudioTrack(file, tempExport))
                {
                    filePath = tempExport.Path;
                }
                else
                {
                    return;
                }
            }

            // The file is copied into the project before the clip refers to it, so the frame never
            // points at a file that wasn't copied.
            await this.mProject.CopyFileFromExternal(filePath, toFilename);

            // Only Type, Name and FileName are set; every other clip property keeps the
            // CAAudioClip default.
            CAAudioClip clip = new CAAudioClip
            {
                Type = type,
                Name = name,
                FileName = toFilename,
            };
            frame.Audio = clip;
            UpdateAudioAndSaveProject();
            toFilename = null;

        }
        catch (Exception excp)
        {
            CAUtil.ShowErrorMessage(excp, "CAFrameEditor", 2514);
        }
        finally
        {
            this.UpdateGUIWithStatus(true);
        }
    }

    // Edit Menu

    private void FrameEditMenuEdit_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutEditFrame();
    }

    private void HandleShortcutEditFrame()
    {
        // Only the first frame of the selection is opened for painting, even when several frames
        // are selected.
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

    /// <summary>
    /// Saves the project, then opens the painter in Paint mode over the page with ModalBlockView
    /// showing. Returns at once if a painter is already embedded, so repeated commands don't stack
    /// pages. The cast right after Navigate relies on Content already holding the new page.
    /// </summary>
    void OpenPainterForFrame(CAFrame frame)
    {
        if (EmbeddedFrame.Content is CAPainterPage) return;
        mProject.Save();
        var param = new Dictionary<string, object>();
        param["project"] = this.mProject;
        param["frame"] = frame;
        param["mode"] = CAPainterViewControllerMode.Paint;
        this.ModalBlockView.Visibility = Visibility.Visible;

        EmbeddedFrame.Navigate(typeof(CAPainterPage), param);
        ((CAPainterPage)EmbeddedFrame.Content).DidCloseHandler = () => {
        
            // Clearing Content and the back stack lets the next Navigate start a fresh painter.
            // The preview is then redrawn for the edited frame.
            this.ModalBlockView.Visibility = Visibility.Collapsed;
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

    /// <summary>
    /// Same flow as OpenPainterForFrame, but in Mask mode, which the erase command uses.
    /// </summary>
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

    /// <summary>
    /// Opens the painter in AnimationGuide mode on the live view. Switches to live first, then
    /// lends the page's CaptureView control to the painter. A XAML element can have only one
    /// parent, so it is removed from its Grid and its child index is remembered. The size passed is
    /// the preview container's current actual size.
    /// </summary>
    void OpenAnimationGuideEditor()
    {
        if (EmbeddedFrame.Content is CAPainterPage) return;
        this.HandleShortcutGotoLive();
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
                // Reinserts the view the painter holds at its old index, keeping the Grid's child
                // order. The finally block clears the embedded page even if the insert throws.
                oldParent.Children.Insert(position, painter.CaptureView);
            } finally
            {
                EmbeddedFrame.Content = null;
                EmbeddedFrame.BackStack.Clear();
            }
            // After the guide is edited, the guide view reloads from the project. The upper screen
            // background is reset from the stored previewBackgroundColor setting, which defaults
            // to black.
            this.AnimationsGuideView.Unload();
            this.AnimationsGuideView.PrepareForProject(mProject);
            DLog.Debug("Set background color from settings");
            var backgroundColorValue = CADataManager.StringValueForKey("previewBackgroundColor", "#000000");
            ViewUpperScreen.Background = new SolidColorBrush(CAColor.FromString(backgroundColorValue));
        };

        // Detaching happens after the painter exists, and the saved position still points at the
        // original slot.
        oldParent.Children.Remove(CaptureView);

        painter.CaptureView = CaptureView;
    }


    private void FrameEditMenuMerge_Click(object sender, RoutedEventArgs e)
    {
        HandleShortcutMergeFrame();
    }

    /// <summary>
    /// Awaiting MergeFrames inside the try means merge failures are shown here. The selection is
    /// cleared only after the merge finishes.
    /// </summary>
    private async void HandleShortcutMergeFrame()
    {
        if (!CanPerformAction("merge")) return;
        try
        {
            var selectionRange = this.FrameByFrameView.GetSelectionRange();
            await MergeFrames(selectionRange);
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
            // HoldFrames is async void. The selection is cleared as soon as the hold view is
            // shown, not when it closes.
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
    /// Blends each non-capture frame in the selection with up to two frames before it and stores
    /// the result as the frame's image. For a selection at location 5 with length 3, indexes 5, 6
    /// and 7 are processed, and frame 5 blends with frames 4 and 3. Each frame's original image is
    /// first saved as a PNG named by frameID in an undo folder shared by the whole merge.
    /// </summary>
    private async Task MergeFrames(NSRange selection)
    {
        string undoID = CAUtil.createUUID();
        List<CAFrame> undoFrames = new List<CAFrame>();
        CAImageProducer imageProducer = new CAImageProducer(mProject);

        for (int i = 0; i < selection.length; i++)
        {
            CAFrame frame = mProject.GetFrameList().GetFrameAtIndex(selection.location + i);
            if (frame.type == CAFrame.FrameType.FrameTypeCapture)
            {
                continue;
            }

            SoftwareBitmap image = await imageProducer.GetSoftwareBitmapForFrameAsync(frame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame, null);

            // A capture-frame predecessor contributes no image. The second predecessor is still
            // looked up through it, so secondPreviousImage can be set while previousImage is null.
            SoftwareBitmap previousImage = null;
            CAFrame previousFrame = mProject.GetFrameList().GetPreviousFrame(frame);
            if (previousFrame != null && previousFrame.type != CAFrame.FrameType.FrameTypeCapture)
            {
                previousImage = await imageProducer.GetSoftwareBitmapForFrameAsync(previousFrame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame, null);
            }

            SoftwareBitmap secondPreviousImage = null;
            if (previousFrame != null)
            {
                CAFrame secondPreviousFrame = mProject.GetFrameList().GetPreviousFrame(previousFrame);
                if (secondPreviousFrame != null && secondPreviousFrame.type != CAFrame.FrameType.FrameTypeCapture)
                {
                    secondPreviousImage = await imageProducer.GetSoftwareBitmapForFrameAsync(secondPreviousFrame, CAImageProducer.ImageProducerType.ImageProducerTypeFrame, null);
                }
            }

            SoftwareBitmap mergedImage = await CAImageUtil.MergeImage(image, previousImage, secondPreviousImage);

            StorageFolder undoFolder = await GetUndoCacheWithID(undoID, true);
            StorageFile undoFile = await undoFolder.CreateFileAsync(frame.frameID, CreationCollisionOption.ReplaceExisting);
            // The unmerged image is what gets saved, so undo can restore the frame exactly as it
            // was before blending.
            await CAFileManager.SaveSoftwareBitmapToFileAsync(image, undoFile.Path, CACaptureImageFormatDefinition.CACaptureImageFormat.PNG, 1d, mProject.GetProjectImageSize());
            undoFrames.Add(frame);

            await imageProducer.StoreImageForFrame(mergedImage, frame);
        }

        // One undo action covers the whole merge and restores only the frames that were actually
        // changed. Skipped capture frames are not in undoFrames.
        CAUndoManager.Instance.prepareWithInvocationTarget(CALocalize.LocalizedString("Merge"), () => RestoreFramesFromUndoCache(undoID, undoFrames));
        FrameByFrameView.UpdateFrames(undoFrames);
        FramePreviewView.UpdateFrame(mProject.GetFrameList().FrameAtPlayhead);
    }

    /// <summary>
    /// Reads each saved PNG back by frameID at the project's image size and stores it as the frame
    /// image. A missing file stops the loop, and frames restored before it stay restored. The
    /// finally block refreshes the views in every case.
    /// </summary>
    private async void RestoreFramesFromUndoCache(string undoID, List<CAFrame> frames)
    {
        var imageProducer = new CAImageProducer(mProject);
        try
        {
            StorageFolder imageCacheFolder = await GetUndoCacheWithID(undoID,false);
           
            foreach (var frame in frames)
            {
                // Get the image bytes from the Undo stack
                var file = await imageCacheFolder.GetFileAsync(frame.frameID);
                var bitmap = await CAFileManager.GetSoftwareBitmapFromFileAsync(file.Path,mProject.GetProjectImageSize());
                await imageProducer.StoreImageForFrame(bitmap, frame);
           }
        }
        catch (Exception e)
        {
            CAUtil.ShowErrorMessage(e, "CAFrameEditor");
        }
        finally
        {
            FrameByFrameView.UpdateFrames(frames);
            FramePreviewView.UpdateFrame(mProject.GetFrameList().FrameAtPlayhead);
        }
    }
    /// <summary>
    /// The hold edits are made by CAHoldSelectionViewControl. Confirming saves the project and
    /// calls CleanUndo; cancelling does neither.
    /// </summary>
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

    /// <summary>
    /// Moves the capture frame to the given frame's position so new captures land there. When the
    /// given frame is the capture frame itself, the target is Count, the end of the list. If the
    /// target equals the capture index, the camera is already there and nothing moves.
    /// </summary>
    void InsertCaptureHere(CAFrame frame)
    {

        var frameIndex = mProject.GetFrameList().GetIndexOfFrame(frame);
        if (frame.type == CAFrame.FrameType.FrameTypeCapture)
        {
            frameIndex = mProject.GetFrameList().Count;
        }
        var captureIndex = mProject.GetFrameList().CaptureIndex;
        if (frameIndex == captureIndex)
        {
            DLog.Debug("This is the capture frame.");
            return;
        }
        MoveFrames(new NSRange(captureIndex, 1), frameIndex);
    }
    /// <summary>
    /// Moves a range of frames and registers the opposite move with the undo manager. Afterwards it
    /// scrolls to whatever frame now sits at the playhead's old index, not to the frame that was
    /// under the playhead.
    /// </summary>
    void MoveFrames(NSRange fromRange, int toIndex)
    {
        var ogplayheadIndex = mProject.GetFrameList().GetIndexOfFrame(mProject.GetFrameList().FrameAtPlayhead);
        String actionName;

        // Moving exactly the capture frame is labelled "Move Camera" in the undo menu.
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

        // Both branches treat toIndex as a position counted before the range is removed. Moving
        // left, for example [5,2] to 2, puts the frames at 2 and 3, so undo moves [2,2] to 7.
        // Moving right, for example [2,2] to 7, puts them at 5 and 6, so undo moves [5,2] to 2.
        if (toIndex < fromRange.location)
        {
            finalUndoRange = new NSRange(toIndex, fromRange.length);
            finalUndoToIndex = fromRange.location + fromRange.length;
            DLog.Debug($"Move left undo range:[{finalUndoRange.location}:{finalUndoRange.length}] index:{finalUndoToIndex}");

        }
        else
        {
            finalUndoRange = new NSRange(toIndex - fromRange.length, fromRange.length);
            finalUndoToIndex = fromRange.location;
            DLog.Debug($"Move right undo range:[{finalUndoRange.location}:{finalUndoRange.length}] index:{finalUndoToIndex}");
        }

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

    /// <summary>
    /// Reversing the same range twice restores the original order, so undo simply calls
    /// ReverseFrames again. The playhead keeps its index: reversing [0,4] with the playhead at 1
    /// leaves it on the frame that was at 2.
    /// </summary>
    void ReverseFrames(NSRange selection)
    {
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
            // The frames are captured before copying so deletion targets the same objects.
            // Deletion happens only after the copy completes, so a copy that throws removes
            // nothing.
            var frames = mProject.GetFrameList().SubarrayWithRange(selection);
            await CopyFramesAsync(selection);
            DeleteFrames(frames);
            this.FrameByFrameView.ClearSelection();
        }
        catch (Exception e)
        {
            CAUtil.ShowErrorMessage(e);
        }
    }

    /// <summary>
    /// Builds consecutive indexes starting at index. Three frames at index 4 go to [4, 5, 6].
    /// </summary>
    public void AddFrames(List<CAFrame> frames, int index)
    {
        var indexes = new List<int>();
        for (var i = index; i < index + frames.Count; i++)
        {
            indexes.Add(i);
        }
        AddFrames(frames, indexes);
    }

    public void AddFrames(List<CAFrame> frames, List<int> indexes)
    {
        // Undo deletes the same frame objects that were inserted.
        CAUndoManager.Instance.prepareWithInvocationTarget((frames.Count > 1)? CALocalize.LocalizedString("Add Frames") : CALocalize.LocalizedString("Add Frame"),
        () =>
        {
            DeleteFrames(frames);
        });
        DLog.Debug("Add Frames");
        try
        {
            // The playhead's index is read before insertion. If frames are inserted in front of
            // the playhead, the view scrolls to the frame now at that index rather than following
            // the original frame.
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
            // Pastes at the playhead frame's index.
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

    /// <summary>
    /// COM errors from reading the clipboard are logged and returned as (null, null), the same
    /// result as no frame data. Other exceptions propagate to the caller.
    /// </summary>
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

    /// <summary>
    /// Reads frames from the custom clipboard format, which holds a stream of UTF-8 XML. That XML
    /// parses to a dictionary with a location string and an array of per-frame dictionaries.
    /// Returns (null, null) when the format is absent, the data is not a stream, or the XML doesn't
    /// parse.
    /// </summary>
    private async Task<(string location, List<CAFrame> frames)> ReadFramesFromPasteboardAsync()
    {
        DataPackageView content = Clipboard.GetContent();
        if (!content.Contains("UIPASTEBOARD_STOPMOTIONSTUDIO"))
        {
            DLog.Debug("No valid pasteboard data.");
            return (null, null);
        }

        object data = await content.GetDataAsync("UIPASTEBOARD_STOPMOTIONSTUDIO");
        IRandomAccessStream stream = data as IRandomAccessStream;
        if (stream == null)
        {
            DLog.Debug("Clipboard data is not in expected stream format.");
            return (null, null);
        }

        string xml;
        // The whole stream is read from position 0, so the result doesn't depend on where the
        // stream's current position was left.
        using (DataReader reader = new DataReader(stream.GetInputStreamAt(0)))
        {
            await reader.LoadAsync((uint)stream.Size);
            byte[] bytes = new byte[stream.Size];
            reader.ReadBytes(bytes);
            xml = Encoding.UTF8.GetString(bytes);
        }

        Dictionary<string, object> dictionary = CAFileManager.GetDictonaryFromXML(xml);
        if (dictionary == null)
        {
            DLog.Debug("Failed to deserialize clipboard XML data.");
            return (null, null);
        }

        // Direct indexing throws KeyNotFoundException if either key is missing. A present key of
        // the wrong type becomes null through the as cast.
        string location = dictionary["UIPASTEBOARD_LOCATION"] as string;
        object[] frameEntries = dictionary["UIPASTEBOARD_FRAMES"] as object[];
        if (frameEntries == null)
        {
            DLog.Debug("No frames found in clipboard data.");
            // A missing or non-array frame list yields the location with an empty list rather than
            // null frames.
            return (location, new List<CAFrame>());
        }

        List<CAFrame> frames = new List<CAFrame>();
        foreach (object entry in frameEntries)
        {
            // Entries that are not dictionaries are skipped and logged, so one bad entry doesn't
            // discard the rest.
            if (entry is Dictionary<string, object> frameDictionary)
            {
                frames.Add(new CAFrame(frameDictionary));
            }
            else
            {
                DLog.Debug("Skipping invalid frame entry: " + (entry?.GetType().Name ?? "null"));
            }
        }

        return (location, frames);
    }
}
