/*
 * Edits a copy of one frame's audio clip and plays it back, so that trim, fade, volume, speed and
 * effect changes can be heard before they are written to the frame. PrepareForProject builds the
 * controls through GetConfigurationForAudio, loads the cached wave file into the trim view and a
 * MediaPlayer, and starts a 20 ms timer. While mIsPlaying is set, that timer feeds the player
 * position into SyncAll. Speed and effect changes only set needsRendering, and ActionPlay renders
 * through CAAudioFilter before it plays. Close sets mIsClosed, which PrepareForProject checks
 * after each await, and CommitConfiguration copies the edited clip back to the frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.FrameEditor.Audio.Filter;
using Stop_Motion_Studio.Util;
using StopMotionStudio;
using StopMotionStudio.Configuration;
using StopMotionStudio.FrameEditor;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using StopMotionStudio.UI;
using Stop_Motion_Studio.UI.Configuration;
using StopMotionStudio.Util;
using Windows.Foundation;

namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor
{
    class CAAudioConfigurationViewController : CAConfigurationViewControl, ICAConfigurationCancelable, CAPreviewPlayerDelegate
    {
        CATrimViewController mTrimViewController;
        CASliderSelectionViewControl mVolumeSelectionView;
        CASliderSelectionViewControl mSpeedSelectionView;
        CAAudioEffectSelectionViewController mAudioEffectSelectionViewController;

        CAProject mProject;
        CAFrame mFrame;
        /// <summary>
        /// Working copy of the frame's clip, which Delete sets to null.
        /// </summary>
        CAAudioClip mAudioClip;

        /// <summary>
        /// Set when speed or effect changes, so the next ActionPlay renders a new file before it
        /// plays.
        /// </summary>
        bool needsRendering = false;
        /// <summary>
        /// Start of this frame within the expanded movie, in milliseconds; it is added to clip
        /// positions when the playhead is reported.
        /// </summary>
        int mStartRecordingAtTimeIndex;
        /// <summary>
        /// Length of the whole movie in milliseconds, used as the upper bound for positions sent
        /// through DidMovePlayhead.
        /// </summary>
        int mMovieStopTimeIndex;
        private MediaPlayer mMediaPlayer;

        /// <summary>
        /// Callbacks for the host; DidMovePlayhead receives a movie time in milliseconds.
        /// </summary>
        public Action DidStartPlayback;
        public Action DidStopPlayback;
        public Action<int> DidMovePlayhead;

        CAConfigurationPanel mConfigurationPanel;
        Button mButtonPlay;
        Button mButtonDelete;

        /// <summary>
        /// True from a Play press until ActionStop; the loop timer reads the player only while it
        /// is set.
        /// </summary>
        bool mIsPlaying = false;
        /// <summary>
        /// Set by Close, so async steps that resume afterwards return instead of creating the
        /// player or timer.
        /// </summary>
        bool mIsClosed = false;

        DispatcherTimer _loopTimer;

        /// <summary>
        /// Only logs when the object is finalized; the player and timer are released in Close.
        /// </summary>
        ~CAAudioConfigurationViewController()
        {
            DLog.Debug("Dealloc");
        }

        /// <summary>
        /// Async void: callers cannot await it, and Close() may run while the files load; the
        /// player and timer are then not created.
        /// </summary>
        public async void PrepareForProject(CAFrame frame, CAProject project)
        {
            mFrame = frame;
            mProject = project;

            CAAudioClip currentAudioClip = frame.Audio;
            // Edits go to a copy made through Encode, so the frame keeps its old clip until
            // CommitConfiguration.
            mAudioClip = new CAAudioClip(currentAudioClip.Encode());

            int indexOfFrame = mProject.GetFrameList().GetExpandedFrameList().IndexOf(frame);
            var fps = mProject.FPS;
            var frameTimeInterval = ((1.0 / fps) * 1000.0);
            // Example: at 12 fps a frame lasts about 83.33 ms, so frame index 24 starts at 2000
            // ms.
            mStartRecordingAtTimeIndex = (int)(indexOfFrame * frameTimeInterval);
            // Example: 48 expanded frames at 12 fps give 4000 ms.
            mMovieStopTimeIndex = (int)(mProject.GetFrameList().GetExpandedFrameList().Count / fps * 1000.0);

            ConfigurationID = "audioeditor-settings";
            // GetConfigurationForAudio creates mTrimViewController, which is used further down, so
            // this call has to come first.
            await SetConfiguration(GetConfigurationForAudio());

            mConfigurationPanel = new CAConfigurationPanel();
            this.OptionalContent.Content = mConfigurationPanel;

            // Delete clears the working clip before closing, so a CommitConfiguration after that
            // stores null as the frame's audio.
            mButtonDelete = mConfigurationPanel.SetLeftButton("Delete", CAConfigurationPanel.CAButtonStyle.CAButtonStyleWarning, result =>
            {
                mAudioClip = null;
                Close();
            });
            mButtonPlay = mConfigurationPanel.SetRightButton("Play", CAConfigurationPanel.CAButtonStyle.CAButtonStyleRegular, action: result => {
                ActionPlay();
            });
            // Stays disabled until MediaPlayer_MediaOpened enables it, so ActionPlay cannot run
            // before a player exists.
            mButtonPlay.IsEnabled = false;

            var newFile = await CAAudioController.GetWaveFileFromCache(mAudioClip.FileName);
            // Close may have run while the file was loading; returning here means nothing is
            // created for a closed editor.
            if (mIsClosed)
            {
                return;
            }

            if (newFile == null)
            {
                CAUtil.ShowMessage(App.Window.Content as FrameworkElement, "This sound is still being prepared. Try again in a moment.");
                Close();
                return;
            }

            var effectFile = await CAAudioController.GetRenderedWaveFileFromCache(mAudioClip.FileNameForRenderedAudio);

            // With no rendered file in the cache, the player starts on the original sound.
            if (effectFile == null)
            {
                effectFile = newFile;
            }
            if (mIsClosed)
            {
                return;
            }

            mMediaPlayer = new MediaPlayer();
            mMediaPlayer.Source = MediaSource.CreateFromStorageFile(effectFile);
            mMediaPlayer.MediaOpened += MediaPlayer_MediaOpened;
            mMediaPlayer.MediaEnded += MediaPlayer_MediaEnded;
            // The trim view is prepared from the original file, not from the rendered one.
            await mTrimViewController.PrepareAudioAsync(newFile);
            if (mIsClosed)
            {
                return;
            }

            // Polls the player every 20 ms to move the playhead and apply the fades.
            _loopTimer = new DispatcherTimer();
            _loopTimer.Tick += LoopTimer_Tick;
            _loopTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            _loopTimer.Start();
        }

        /// <summary>
        /// The player position is in milliseconds from the start of the file, the same scale as
        /// Begin and End.
        /// </summary>
        private void LoopTimer_Tick(object? sender, object e)
        {
            if (mIsPlaying)
            {
                int currentIndex = (int)mMediaPlayer.PlaybackSession.Position.TotalMilliseconds;
                SyncAll(currentIndex);
            }
        }

        protected override bool IsCancelSupportedByControls()
        {
            return true;
        }
        /// <summary>
        /// Builds four controls in display order: trim, volume, speed and effect. Each control's
        /// callback writes into mAudioClip and stops playback where the change alters the sound.
        /// </summary>
        private List<ICAConfigurationControl> GetConfigurationForAudio()
        {
            var iconProvider = new CAIconProvider();

            mTrimViewController = new CATrimViewController();
            mTrimViewController.Prepare(mAudioClip.Begin, mAudioClip.End, mAudioClip.Duration, mAudioClip.FadeIn, mAudioClip.FadeOut);
            // Receives trim values in milliseconds of the file; playback stops, and both the host
            // playhead and the player move to the new playhead.
            mTrimViewController.TrimListener = (playhead, begin, end, duration, fadeIn, fadeOut) =>
            {
                mAudioClip.Begin = begin;
                mAudioClip.End = end;
                mAudioClip.FadeIn = fadeIn;
                mAudioClip.FadeOut = fadeOut;

                ActionStop();

                if (this.DidMovePlayhead != null)
                {
                    // Converts a file position to movie time. Example: start 2000, playhead 1500
                    // and begin 500 give 3000, which is then kept at or below mMovieStopTimeIndex.
                    int newPosition = mStartRecordingAtTimeIndex + playhead - begin;
                    newPosition = Math.Min(newPosition, mMovieStopTimeIndex);
                    this.DidMovePlayhead(newPosition);
                }
                if (mMediaPlayer != null)
                {
                    mMediaPlayer.PlaybackSession.Position = TimeSpan.FromMilliseconds(playhead);
                }
            };

            mVolumeSelectionView = new CASliderSelectionViewControl();
            mVolumeSelectionView.mMinimumValue = 0;
            mVolumeSelectionView.mMaximumValue = 100;
            mVolumeSelectionView.mStepValue = 5;
            mVolumeSelectionView.mValue = 0;
            mVolumeSelectionView.Title = CALocalize.LocalizedString("Volume");
            mVolumeSelectionView.mDefaultLabel = CALocalize.LocalizedString("Volume");
            mVolumeSelectionView.mIsContinous = true;
            mVolumeSelectionView.Icon = CAIconProvider.CAIcon.Volume;
            mVolumeSelectionView.Prepare();
            // The clip stores volume from 0 to 1 and the slider shows 0 to 100, so 0.4 appears as
            // 40.
            mVolumeSelectionView.SetSelectedValue(mAudioClip.Volume * 100);
            mVolumeSelectionView.DidChangeBlock = value =>
            {
                // Volume is applied to the running player without rendering, so playback does not
                // stop.
                mAudioClip.Volume = value / 100.0;
                if (mMediaPlayer != null)
                {
                    mMediaPlayer.Volume = mAudioClip.Volume;
                }
            };

            mSpeedSelectionView = new CASliderSelectionViewControl();
            mSpeedSelectionView.mMinimumValue = -100;
            mSpeedSelectionView.mMaximumValue = 100;
            mSpeedSelectionView.mStepValue = 10;
            mSpeedSelectionView.mValue = 0;
            mSpeedSelectionView.Title = CALocalize.LocalizedString("Speed");
            mSpeedSelectionView.mDefaultLabel = CALocalize.LocalizedString("Speed");
            mSpeedSelectionView.mIsContinous = true;
            mSpeedSelectionView.Icon = CAIconProvider.CAIcon.Speed;
            mSpeedSelectionView.Prepare();
            // The slider value is the pitch divided by ten: pitch 200 shows as 20, and moving the
            // slider to -30 stores -300.
            mSpeedSelectionView.SetSelectedValue(mAudioClip.Pitch * 0.1f);
            mSpeedSelectionView.DidChangeBlock = value =>
            {
                mAudioClip.Pitch = value * 10;
                // A pitch change is only heard after rendering, so the next Play renders first.
                needsRendering = true;
                ActionStop();
            };

            mAudioEffectSelectionViewController = new CAAudioEffectSelectionViewController(mAudioClip.Effect);
            mAudioEffectSelectionViewController.DidChangeBlock = item =>
            {
                // The identifier is the index in the effect list, and 0 means no effect.
                mAudioClip.Effect = (int)item.Identifier;
                needsRendering = true;
                ActionStop();
            };

            var result = new List<ICAConfigurationControl>();
            result.Add(mTrimViewController);
            result.Add(mVolumeSelectionView);
            result.Add(mSpeedSelectionView);
            result.Add(mAudioEffectSelectionViewController);


            return result;
        }

        /// <summary>
        /// Marks the editor closed first, then stops the timer so no tick reads a disposed player,
        /// then detaches and disposes the player before the base close runs.
        /// </summary>
        public override void Close()
        {
            CANotificationManager.UnregisterObserver(this);
            mIsClosed = true;
            if (_loopTimer != null)
            {
                _loopTimer.Stop();
                _loopTimer.Tick -= LoopTimer_Tick;
                _loopTimer = null;
            }
            if (mMediaPlayer != null)
            {
                try
                {
                    mMediaPlayer.MediaOpened -= MediaPlayer_MediaOpened;
                    mMediaPlayer.MediaEnded -= MediaPlayer_MediaEnded;
                    mMediaPlayer.Pause();
                    mMediaPlayer.Dispose();
                }
                catch
                {
                    // Ignore disposal failures during teardown.
                }
                mMediaPlayer = null;
            }

            base.Close();
        }

        /// <summary>
        /// Posts to the main dispatcher queue, so the stop and the button text change happen there.
        /// </summary>
        private void MediaPlayer_MediaEnded(MediaPlayer sender, object args)
        {
            App.MainDispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () => {
                ActionStop();
            });
        }

        private void MediaPlayer_MediaOpened(MediaPlayer sender, object args)
        {
            App.MainDispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
            {
                // The player may finish opening after Delete or Close has cleared these fields.
                if (mAudioClip == null || mMediaPlayer == null)
                {
                    return;
                }

                // -1 marks an unknown length, which is filled in from the opened media.
                if (mAudioClip.Duration == -1)
                {
                    double d = mMediaPlayer.PlaybackSession.NaturalDuration.TotalMilliseconds;
                    mAudioClip.Duration = (int)d;
                }

                // Starts at the trim begin, so the first Play skips the trimmed part.
                mMediaPlayer.PlaybackSession.Position = TimeSpan.FromMilliseconds(mAudioClip.Begin);

                mButtonPlay.IsEnabled = true;
            });
        }

        /// <summary>
        /// Works before the player or button exist, and it raises DidStopPlayback even when nothing
        /// was playing.
        /// </summary>
        private void ActionStop()
        {
            mIsPlaying = false;
            if (mMediaPlayer != null)
            {
                if (mMediaPlayer.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
                {
                    mMediaPlayer.Pause();
                }
            }
            this.DidStopPlayback?.Invoke();
            if (mButtonPlay != null)
            {
                mButtonPlay.Content = CALocalize.LocalizedString("Play");
            }
        }

        /// <summary>
        /// Toggles playback: a press while playing stops it. Any needed rendering is awaited first,
        /// and a stop during that wait ends the call.
        /// </summary>
        private async void ActionPlay()
        {
            if (mIsPlaying)
            {
                ActionStop();
                return;
            }
            mIsPlaying = true;

            if (needsRendering)
            {
                bool success = false;
                try
                {
                    success = await RenderAudioEffect();
                }
                catch (Exception e1)
                {
                    DLog.Exception(e1);
                }
                if (!success)
                {
                    ActionStop();
                    return;
                }
                // ActionStop may have run during rendering, for example from the Play button or a
                // speed or effect change.
                if (!mIsPlaying)
                {
                    return;
                }
            }

            // Rewinds when the position is within 500 ms of the trim end. Example: with End 3000,
            // a position of 2600 restarts at Begin.
            if (mMediaPlayer.PlaybackSession.Position.TotalMilliseconds > (mAudioClip.End - 500))
            {
                mMediaPlayer.PlaybackSession.Position = TimeSpan.FromMilliseconds(mAudioClip.Begin);
            }

            DLog.Debug("Playback Start at:" + mMediaPlayer.PlaybackSession.Position.TotalSeconds);
            // Volume is set again because the fades in SyncAll may have lowered it during the last
            // playback.
            mMediaPlayer.Volume = mAudioClip.Volume;
            mMediaPlayer.IsLoopingEnabled = false;
            mMediaPlayer.Play();

            mButtonPlay.Content = CALocalize.LocalizedString("Stop");
            this.DidStartPlayback?.Invoke();
        }

        /// <summary>
        /// Moves the trim playhead and sets the fade volume from a player position in milliseconds;
        /// it stops at the trim end unless End is -1.
        /// </summary>
        private void SyncAll(int timeInMS)
        {

            if (mAudioClip.End != -1 && timeInMS >= mAudioClip.End)
            {
                // Stop and Move slider to the end
                ActionStop();
                mTrimViewController.SetPlayheadToTimeIndex(mAudioClip.End);
            }
            else
            {
                mTrimViewController.SetPlayheadToTimeIndex(timeInMS);
            }

            // Check if playback needs to fade in / out
            float fullVolume = (float)mAudioClip.Volume;
            if (mAudioClip.FadeIn > 0)
            {
                int fadeIn = mAudioClip.FadeIn;
                if (timeInMS >= 0 && timeInMS < fadeIn)
                {
                    // Example: FadeIn 800 at time 200 gives 0.25 of the clip volume.
                    float volume = (float)(timeInMS) / fadeIn;
                    if (volume >= 0 && mMediaPlayer.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
                    {
                        mMediaPlayer.Volume = fullVolume * volume;
                    }
                }
            }
            if (mAudioClip.FadeOut > 0)
            {
                int fadeOut = mAudioClip.FadeOut;
                int audioEnd = mAudioClip.End;
                // Example: End 3000, FadeOut 1000 and time 2500 give (3000 - 2500) / 1000 = 0.5 of
                // the clip volume; past End the ratio is negative and is ignored.
                if (timeInMS > (audioEnd - fadeOut))
                {
                    // Lown volume on the last few milliseconds
                    // 1000 ms =  1 sec
                    float volume = (float)(audioEnd - timeInMS) / fadeOut;
                    if (volume >= 0 && mMediaPlayer.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
                    {
                        mMediaPlayer.Volume = fullVolume * volume;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the player source. With no effect and a pitch under 100 in size, it plays the
        /// original file. Otherwise it filters the original into the rendered cache file, creating
        /// that file if it is absent. If the filter fails it returns false, leaving the old source
        /// and needsRendering in place.
        /// </summary>
        private async Task<bool> RenderAudioEffect()
        {
            var fileCached = await CAAudioController.GetWaveFileFromCache(mAudioClip.FileName);
            if (mAudioClip.Effect == 0 && Math.Abs(mAudioClip.Pitch) < 100)
            {
                var newSource = MediaSource.CreateFromStorageFile(fileCached);
                mMediaPlayer.Source = newSource;
                needsRendering = false;
                return true;
            }
            StorageFile fileRendered = await CAAudioController.GetWaveFileFromCache(mAudioClip.FileNameForRenderedAudio);
            if (fileRendered == null)
            {
                fileRendered = await CAAudioController.CreateWaveFileInCache(mAudioClip.FileNameForRenderedAudio);
            }
            CAAudioFilter filter = new CAAudioFilter();
            var success = await filter.ApplyFilterAsync(fileCached, fileRendered, mAudioClip.Effect, mAudioClip.Pitch);
            if (!success)
            {
                return false;
            }
            var newSource2 = MediaSource.CreateFromStorageFile(fileRendered);
            mMediaPlayer.Source = newSource2;
            needsRendering = false;
            return true;
        }

        /// <summary>
        /// Returns movie time in milliseconds: the frame's start plus, while playing, the position
        /// past the trim begin; when not playing it is just the frame's start.
        /// </summary>
        public int GetCurrentTimeIndex()
        {
            int current = 0;
            if (mMediaPlayer != null)
            {
                if (mMediaPlayer.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
                {
                    // The player position counts from the clip's start, so the trimmed part is
                    // taken off, as in the trim listener.
                    current = (int)mMediaPlayer.PlaybackSession.Position.TotalMilliseconds - mAudioClip.Begin;
                }
            }
            return current + mStartRecordingAtTimeIndex;
        }

        public void SetCurrentTimeIndex(int ms)
        {
        }


        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void CancelConfiguration()
        {
        }

        /// <summary>
        /// Writes the working clip to the frame, or null after Delete.
        /// </summary>
        public void CommitConfiguration()
        {
            mFrame.Audio = mAudioClip;
        }
    }
}
