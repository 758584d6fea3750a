/*
 * Records a microphone take inside a configuration panel, draws its volume waveform while it is
 * being captured, and lets the user replay it with a movable playhead. Pressing Record runs a
 * three-second countdown. When its fade storyboard completes, capture starts, along with a 100 ms
 * timer that adds one volume sample per tick. Pressing again stops capture and saves a WAV file in
 * the cache folder, which then becomes the playback source. Positions go to the host through the
 * callback fields in milliseconds, offset by the constructor's time index.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using StopMotionStudio.Configuration;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.FrameEditor.Audio.AudioEditor;
using Stop_Motion_Studio.UI.Configuration;
using Stop_Motion_Studio.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace Stop_Motion_Studio.FrameEditor
{
    public sealed partial class CAAudioRecorderControl : UserControl, ICAConfigurationControl, ICAConfigurationCancelable, CAPreviewPlayerDelegate
    {
        /// <summary>
        /// Host callbacks. StartPlaybackBlock is called without a null check when capture or replay
        /// starts, so the host must set it. StopPlaybackBlock runs when capture, replay or the
        /// control ends.
        /// </summary>
        public Action StartPlaybackBlock;
        public Action StopPlaybackBlock;
        /// <summary>
        /// Receives an absolute time index in ms: the constructor's start index plus the offset
        /// inside the take.
        /// </summary>
        public Action<int> DidMovePlayheadBlock;

        /// <summary>
        /// Holds one volume sample per timer tick while recording. It is seeded with a single 0 so
        /// the view has data before the first tick.
        /// </summary>
        List<short> waveform = new List<short>();

        /// <summary>
        /// Unix wall-clock ms taken just before capture starts; GetCurrentTimeIndex subtracts it to
        /// get the elapsed recording time.
        /// </summary>
        long mStartRecordingAtMilliSec;
        Boolean mIsRecording = false;
        /// <summary>
        /// Offset in ms of the take within the host's timeline, added to every position reported
        /// out.
        /// </summary>
        int mStartRecordingAtTimeIndex = 0;

        /// <summary>
        /// The last saved take. It is null during a new recording, and the previous file is deleted
        /// when the next recording is prepared.
        /// </summary>
        StorageFile mRecordFile;

        private CAAudioRecorder mAudioRecorder = null;
        private DispatcherTimer mVolumeLevelTimer = null;
        Button mButtonRecord = null;
        Button mButtonPlay = null;
        /// <summary>
        /// Holds the single fade animation on RecordMarker; its Completed event is what starts
        /// capture.
        /// </summary>
        Microsoft.UI.Xaml.Media.Animation.Storyboard recordAnimtionStoryboard = new Microsoft.UI.Xaml.Media.Animation.Storyboard();
        DispatcherTimer mCountdownTimer = null;
        int mCountdownValue = 3;

        public CAAudioRecorderControl(int startRecordingAtTimeIndex)
        {
            this.InitializeComponent();
            this.mStartRecordingAtTimeIndex = startRecordingAtTimeIndex;

            mVolumeLevelTimer = new DispatcherTimer();
            mVolumeLevelTimer.Tick += VolumeTimer_Tick;
            mVolumeLevelTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);

            mButtonRecord = ConfigurationPanel.SetMiddleLeftButton(CALocalize.LocalizedString("Record"), CAConfigurationPanel.CAButtonStyle.CAButtonStyleWarning, (result) =>
            {
                RecordButton_Clicked();
            });

            mButtonPlay = ConfigurationPanel.SetMiddleRightButton(CALocalize.LocalizedString("Play"), CAConfigurationPanel.CAButtonStyle.CAButtonStyleInfo, (result) =>
            {
                PlayButton_Clicked();
            });

            // Play stays disabled until a take with a positive duration has been saved.
            mButtonPlay.IsEnabled = false;

            //Playhead
            Playhead.SetMarkerType(CAMarkerView.MarkerType.VERTICAL);
            // Converts a playhead pixel offset to ms. A 10000 ms take on a 500 px waveform gives
            // 20 ms per pixel, so pos 100 seeks to 2000 ms and reports 2000 plus the start index.
            Playhead.MarkerListener = (pos) =>
            {
                double WidthInMs = this.AudioPlay.MediaPlayer.NaturalDuration.TotalMilliseconds / this.WaveFormView.ActualWidth;
                double absPos = pos * WidthInMs;
                double relPos = absPos + this.mStartRecordingAtTimeIndex;
                AudioPlay.MediaPlayer.Position = new TimeSpan(0, 0, 0, 0, (int)(absPos));
                DidMovePlayheadBlock((int)(relPos));
            };
            Playhead.Dx = 0;
            Playhead.Visibility = Visibility.Collapsed;
            Playhead.IsEnabled = false;

            AudioPlay.MediaPlayer.MediaEnded += AudioPlay_MediaEnded;

            CreateFadeAnimation(RecordMarker);


        }

        public StorageFile GetRecordedAudioFile()
        {
            return this.mRecordFile;
        }

        /// <summary>
        /// Shared teardown for commit and cancel. Capture is stopped only if it is still running,
        /// and errors from stopping are ignored so the recorder is still disposed.
        /// </summary>
        private async void Close()
        {
            if (this.AudioPlay?.MediaPlayer != null)
            {
                this.AudioPlay.MediaPlayer.MediaEnded -= AudioPlay_MediaEnded;
            }

            recordAnimtionStoryboard.Stop();
            mVolumeLevelTimer.Stop();
            if (mCountdownTimer != null)
            {
                mCountdownTimer.Stop();
            }
            CountdownText.Visibility = Visibility.Collapsed;

            if (mAudioRecorder != null)
            {
                try
                {
                    if (mAudioRecorder.IsRecording)
                    {
                        await mAudioRecorder.StopCapturingAudioAsync();
                    }
                }
                catch { }

                mAudioRecorder.Dispose();
                mAudioRecorder = null;
            }

            if (StopPlaybackBlock != null)
            {
                StopPlaybackBlock();
            }
        }

        private void VolumeTimer_Tick(object sender, object e)
        {
            UpdateAudioTimeline();
        }

        /// <summary>
        /// Builds the marker blink: a 0.5 s fade with auto-reverse makes a 1 s cycle, repeated 3
        /// times, which is about 3 s and matches the countdown. Each call adds another Completed
        /// handler, and each handler starts recording.
        /// </summary>
        public void CreateFadeAnimation(UIElement element)
        {

            element.Opacity = 0.2;
            var fadeAnimation = new Microsoft.UI.Xaml.Media.Animation.DoubleAnimation
            {
                From = 1.0,
                To = 0.2,
                Duration = new Microsoft.UI.Xaml.Duration(TimeSpan.FromSeconds(0.5)),
                AutoReverse = true

            };

            fadeAnimation.RepeatBehavior = new Microsoft.UI.Xaml.Media.Animation.RepeatBehavior(3);
            fadeAnimation.Completed += (s, e) =>
            {
            };

            Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTarget(fadeAnimation, element);
            Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTargetProperty(fadeAnimation, "Opacity");

            recordAnimtionStoryboard.Children.Clear();
            recordAnimtionStoryboard.Children.Add(fadeAnimation);

            // Capture begins when the blink finishes, not when the countdown timer reaches 0.
            recordAnimtionStoryboard.Completed += (s, e) =>
            {
                this.CountdownText.Visibility = Visibility.Collapsed;
                StartRecording();
            };
        }


        /// <summary>
        /// Polls the recorder's volume, truncates it to short, and resends the whole sample list,
        /// so the view always draws the take from its start.
        /// </summary>
        private async void UpdateAudioTimeline()
        {
            double d = await mAudioRecorder.GetVolumeLevelAsync();

            waveform.Add((short)d);
            WaveFormView.SetWaveformData(waveform.ToArray());

        }

        /// <summary>
        /// Creates and initializes the recorder once; later loads reuse it. On failure Record is
        /// disabled, and one specific HResult is shown as the localized microphone-access help
        /// instead.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mAudioRecorder == null)
                {
                    mAudioRecorder = new CAAudioRecorder();
                    await mAudioRecorder.InitializeAsync();
                    mButtonRecord.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                if (ex.HResult == -2147024891)
                {
                    ex = new CAExpectedException(CALocalize.Localize("audioreorder_microphone_access_help"));
                }
                CAUtil.ShowErrorMessage(ex, "CAAudioRecorder");
                mButtonRecord.IsEnabled = false;
            }
        }

        /// <summary>
        /// Starts the countdown and drops the previous take: the playback source is cleared, Play
        /// is disabled, and the old file is deleted without waiting.
        /// </summary>
        private void PrepareRecording()
        {
            AudioPlay.Source = null;

            mCountdownValue = 3;
            CountdownText.Text = mCountdownValue.ToString();
            CountdownText.Visibility = Visibility.Visible;

            recordAnimtionStoryboard.Begin();

            // The timer and its Tick handler are created on first use only, so repeated recordings
            // do not stack handlers.
            if (mCountdownTimer == null)
            {
                mCountdownTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                // Each 1 s tick counts 3 to 2, then 1, then 0 stops the timer, so "1" stays shown
                // until the storyboard hides the text.
                mCountdownTimer.Tick += (s, e) =>
                {
                    mCountdownValue--;
                    if (mCountdownValue > 0)
                    {
                        CountdownText.Text = mCountdownValue.ToString();
                    }
                    else
                    {
                        mCountdownTimer.Stop();
                    }
                };
            }
            mCountdownTimer.Start();

            StorageFile oldFile = mRecordFile;
            mRecordFile = null;
            mButtonPlay.IsEnabled = false;
            if (oldFile != null)
            {
                _ = oldFile.DeleteAsync();
            }
        }

        /// <summary>
        /// Runs from the storyboard's Completed event. If capture fails, the record state, button
        /// label and blink are reset.
        /// </summary>
        private async void StartRecording()
        {
            try
            {
                mStartRecordingAtMilliSec = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                await mAudioRecorder.StartCapturingAudioAsync();

                StartPlaybackBlock();
                StartVolumeLevelTimer();
            }
            catch (Exception ex)
            {
                mIsRecording = false;
                mButtonRecord.Content = (CALocalize.LocalizedString("Record"));
                recordAnimtionStoryboard.Stop();
                CAUtil.ShowErrorMessage(ex, "CAAudioRecorder");
            }
        }

        /// <summary>
        /// Returns before any cleanup if no take is in progress. Past that check, the finally block
        /// always stops host playback, hides the marker, stops sampling and clears mIsRecording,
        /// even when the recorder was not capturing.
        /// </summary>
        public async Task StopRecording()
        {
            recordAnimtionStoryboard.Stop();
            CountdownText.Visibility = Visibility.Collapsed;
            if (!mIsRecording)
            {
                return;
            }

            try
            {
                if (!mAudioRecorder.IsRecording)
                {
                    return;
                }
                await mAudioRecorder.StopCapturingAudioAsync();

                // The UTC timestamp is precise only to the second; with ReplaceExisting, takes
                // saved within the same second share one file.
                string timestamp = DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture);

                string fileName = $"record-{timestamp}.wav";
                var cacacheFolder = await CAFileManager.GetCacheFolderAsync();
                StorageFile fileT = await cacacheFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
                mRecordFile = fileT;

                await mAudioRecorder.SaveToFileAsync(mRecordFile);

                MusicProperties pro = await mRecordFile.Properties.GetMusicPropertiesAsync();
                // A zero-length take leaves Play disabled and the playhead hidden.
                if (pro.Duration.TotalSeconds > 0)
                {
                    AudioPlay.Source = MediaSource.CreateFromUri(new Uri(mRecordFile.Path));
                    mButtonPlay.IsEnabled = true;
                    Playhead.Visibility = Visibility.Visible;
                    Playhead.IsEnabled = true;
                }
            }
            catch (Exception e)
            {
                CAUtil.ShowErrorMessage(e, "StopRecording");
            }
            finally
            {
                StopPlaybackBlock();
                this.RecordMarker.Opacity = 0;
                StopVolumeLevelTimer();
                mIsRecording = false;
            }
        }

        public void StopVolumeLevelTimer()
        {
            mVolumeLevelTimer.Stop();

        }

        private void StartVolumeLevelTimer()
        {
            mVolumeLevelTimer.Start();
        }

        /// <summary>
        /// Pauses any replay first, then either stops the current take or starts a new one.
        /// </summary>
        private async void RecordButton_Clicked()
        {
            AudioPlay.MediaPlayer.Pause();
            if (mIsRecording)
            {
                await StopRecording();
                mButtonRecord.Content = (CALocalize.LocalizedString("Record"));
            }
            else
            {
                mIsRecording = true;
                mButtonPlay.IsEnabled = false;
                mButtonRecord.Content = (CALocalize.LocalizedString("Stop"));
                Playhead.Visibility = Visibility.Collapsed;
                Playhead.IsEnabled = false;

                // Moves the host back to where the take will be placed before the countdown
                // starts.
                DidMovePlayheadBlock(mStartRecordingAtTimeIndex);

                waveform.Clear();
                waveform.Add(0);
                WaveFormView.SetWaveformData(waveform.ToArray());
                PrepareRecording();
            }
        }

        private void PlayButton_Clicked()
        {
            if (AudioPlay.MediaPlayer.CurrentState == MediaPlayerState.Playing)
            {
                mButtonPlay.Content = (CALocalize.LocalizedString("Play"));
                AudioPlay.MediaPlayer.Pause();
                StopPlaybackBlock();
            }
            else
            {
                mButtonPlay.Content = (CALocalize.LocalizedString("Stop"));
                AudioPlay.MediaPlayer.Play();
                StartPlaybackBlock();
            }

        }

        /// <summary>
        /// MediaPlayer raises this event off the UI thread, so the button and playhead updates are
        /// enqueued on the control's dispatcher queue.
        /// </summary>
        private void AudioPlay_MediaEnded(MediaPlayer sender, object args)
        {
            base.DispatcherQueue.TryEnqueue(new DispatcherQueueHandler(() =>
            {
                mButtonPlay.Content = (CALocalize.LocalizedString("Play"));
                Playhead.Dx = 0;
                StopPlaybackBlock?.Invoke();
                DLog.Debug("Playback ended naturally.");


            }));
        }

        private CAConfigurationPanel ConfigurationPanel
        {
            get
            {
                return this.ConfigurationPanelInternal;
            }
        }

        /// <summary>
        /// While recording, the result is wall-clock time since capture started; during replay, the
        /// player position replaces it. When not recording, the playhead also moves: at 2000 ms
        /// with 20 ms per pixel, Dx becomes 100. When neither case applies, the result is the start
        /// index.
        /// </summary>
        public int GetCurrentTimeIndex()
        {
            int d = 0;
            if (mIsRecording)
            {
                d = (int)(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - mStartRecordingAtMilliSec);
            }
            if (AudioPlay != null && AudioPlay.MediaPlayer.CurrentState == MediaPlayerState.Playing)
            {
                d = (int)AudioPlay.MediaPlayer.Position.TotalMilliseconds;
            }

            if (!mIsRecording)
            {
                double WidthInMs = this.AudioPlay.MediaPlayer.NaturalDuration.TotalMilliseconds / this.WaveFormView.ActualWidth;
                double relPos = (d / WidthInMs);
                Playhead.Dx = relPos;
            }

            return d + mStartRecordingAtTimeIndex;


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
        /// <summary>
        /// Closes the control, then deletes the saved take; the delete is not awaited.
        /// </summary>
        public void CancelConfiguration()
        {
            this.Close();

            if (this.mRecordFile != null)
            {
                try
                {
                    this.mRecordFile.DeleteAsync(StorageDeleteOption.Default);
                }
                catch (Exception e)
                {
                    DLog.Debug(e.ToString());
                }
            }

        }
        /// <summary>
        /// Keeps mRecordFile so the caller can fetch it through GetRecordedAudioFile.
        /// </summary>
        public void CommitConfiguration()
        {
            this.Close();
        }
        public CAIconProvider.CAIcon GetIcon()
        {
            return CAIconProvider.CAIcon.MirrorVertical;
        }

        public string GetTitle()
        {
            return "Record Audio";
        }



    }
}
