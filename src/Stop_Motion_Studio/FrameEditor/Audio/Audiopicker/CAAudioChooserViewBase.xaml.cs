/*
 * Shows a list of audio clips that plays a clip when its row is clicked and passes it to
 * DidSelectAudioHandler when the row's Add button is pressed. A single MediaPlayer is shared by
 * all rows. mLastItem records the row whose play icon and Add button are showing, so clicking
 * another row hides those controls before playback moves. Row controls are found through
 * ContainerFromItem and FindName, so the item template needs a Grid root holding "TextPlayIcon"
 * and "AddButton". Rows with no realized container are skipped. Clip durations are read lazily as
 * rows are realized.
 */
using calvirix.stopmotionstudio.log;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio.UI;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;

namespace Stop_Motion_Studio.FrameEditor.Audio.Audiopicker;

public partial class CAAudioChooserViewBase : UserControl
{
    /// <summary>
    /// Called without a null check in AddButton_Click, so it must be assigned before any Add button
    /// is pressed, or a NullReferenceException is thrown.
    /// </summary>
    public Action<CAAudioClip> DidSelectAudioHandler;

    private MediaPlayer _mediaPlayer;
    /// <summary>
    /// Compared by reference with clicked items to tell whether a click hits the row that is
    /// already selected.
    /// </summary>
    CAAudioClip mLastItem = null;

    public CAAudioChooserViewBase()
    {
        InitializeComponent();
        _mediaPlayer = new MediaPlayer();
        _mediaPlayer.MediaEnded += _mediaPlayer_MediaEnded;
    }

    public void Prepare(List<CAAudioClip> audioClips)
    {
        // Rows realized from this list raise ContainerContentChanging, which fills in durations.
        ListAudio.ItemsSource = audioClips;
    }

    private async void _mediaPlayer_MediaEnded(MediaPlayer sender, object args)
    {
        if (mLastItem == null) return;
        // The row's TextBlock is a UI element, so the icon reset is queued on the main dispatcher
        // queue rather than done in the player's event.
        App.MainDispatcherQueue.TryEnqueue(() =>
        {
            if (ListAudio.ContainerFromItem(mLastItem) is ListViewItem listViewItem)
            {
                var listItemContentTemplateRoot = listViewItem.ContentTemplateRoot as Grid;
                var lLabelIcon = listItemContentTemplateRoot.FindName("TextPlayIcon") as TextBlock;
                lLabelIcon.Text = "\uE037";
            }
        });
    }

    /// <summary>
    /// Hides the previous row's icon and Add button. If that row has no realized container, nothing
    /// is hidden.
    /// </summary>
    private void DeselectLastItem()
    {
        // reset last sound effect
        if (mLastItem != null)
        {
            if (ListAudio.ContainerFromItem(mLastItem) is ListViewItem listViewItem)
            {
                var listItemContentTemplateRoot = listViewItem.ContentTemplateRoot as Grid;
                var lLabelIcon = listItemContentTemplateRoot.FindName("TextPlayIcon") as TextBlock;
                lLabelIcon.Visibility = Visibility.Collapsed;
                var lAddButton = listItemContentTemplateRoot.FindName("AddButton") as Button;
                lAddButton.Visibility = Visibility.Collapsed;
            }
        }
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_mediaPlayer != null)
        {
            // Pauses only. The player and its source stay alive for the next load.
            if (_mediaPlayer.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
            {
                _mediaPlayer.Pause();
            }
        }
    }

    protected CAEmptyFolderViewController GetNoMediaFoundView()
    {
        return NoMediaFoundView;
    }

    /// <summary>
    /// A click shows the row's controls. Clicking the row that is playing pauses it and stops
    /// there. Any other case reloads the clip's file and plays it from the start.
    /// </summary>
    private async void ListSoundEffects_ItemClick(object sender, ItemClickEventArgs e)
    {
        CAAudioClip lAudioClip = e.ClickedItem as CAAudioClip;
        ListViewItem lListItem = ListAudio.ContainerFromItem(lAudioClip) as ListViewItem;

        if (lListItem != null)
        {
            var listItemContentTemplateRoot = lListItem.ContentTemplateRoot as Grid;
            var lAddButton = listItemContentTemplateRoot.FindName("AddButton") as Button;
            lAddButton.Visibility = Visibility.Visible;

            var lLabelIcon = listItemContentTemplateRoot.FindName("TextPlayIcon") as TextBlock;
            lLabelIcon.Visibility = Visibility.Visible;
            if (_mediaPlayer.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
            {
                _mediaPlayer.Pause();
                // For example, clicking clip A while A plays pauses it and resets its icon.
                // Clicking B while A plays pauses A and then starts B.
                if (mLastItem == lAudioClip)
                {
                    lLabelIcon.Text = "\uE037";
                    return;
                }
            }

            // The previous row's controls are hidden only when the selection moves, so clicking a
            // paused row keeps them visible.
            if (mLastItem != lAudioClip)
            {
                DeselectLastItem();
            }
            mLastItem = lAudioClip;

            // If the file path cannot be opened, the failure is logged and the clip is not played.
            StorageFile lAudioFile;
            try
            {
                // If the path can't be opened, the icon is reset and no source is set, so the
                // player keeps its old source.
                lAudioFile = await StorageFile.GetFileFromPathAsync(lAudioClip.Path);
            }
            catch (System.Exception ex)
            {
                DLog.Debug($"Cannot open {System.IO.Path.GetFileName(lAudioClip.Path)}: 0x{ex.HResult:X8}");
                lLabelIcon.Text = "\uE037";
                return;
            }
            _mediaPlayer.Source = MediaSource.CreateFromStorageFile(lAudioFile);
            _mediaPlayer.Play();
            lLabelIcon.Text = "\uE034";
        }
    }

    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
        // The button's DataContext is the row's clip from the items source.
        CAAudioClip lAudiClip = (CAAudioClip)((Button)sender).DataContext;
        DidSelectAudioHandler(lAudiClip);
    }

    private void ListAudio_ContainerContentChanging(
        ListViewBase sender,
        ContainerContentChangingEventArgs args
    )
    {
        // Phase 1 returns at once. In other phases the duration read is registered as a callback
        // for a later phase.
        if (args.Phase == 1)
            return;

        var model = args.Item as CAAudioClip;
        // A positive Duration acts as a cache. A clip left at zero, including after a failed read,
        // is read again when its row is realized again.
        if (model is null || model.Duration > 0)
            return;

        args.RegisterUpdateCallback(async (s, e) =>
        {
            // The file read runs on the thread pool through Task.Run.
            int duration = await Task.Run(() => GetDuration(model.Path));
            model.Duration = duration;
        });
    }

    /// <summary>
    /// Returns the duration in whole milliseconds, truncated: 2.5 seconds gives 2500. Any failure
    /// is logged and yields 0.
    /// </summary>
    public async Task<int> GetDuration(string filePath)
    {
        try
        {
            var file = await StorageFile.GetFileFromPathAsync(filePath);
            var props = await file.Properties.GetMusicPropertiesAsync();
            return (int)props.Duration.TotalMilliseconds;
        }
        catch (System.Exception ex)
        {
            DLog.Debug($"No duration for {System.IO.Path.GetFileName(filePath)}: 0x{ex.HResult:X8}");
            return 0;
        }
    }
}
