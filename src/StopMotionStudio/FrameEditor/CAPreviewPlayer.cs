using System.Collections.Generic;
using calvirix.stopmotionstudio.project;
using StopMotionStudio.Util;
using Stop_Motion_Studio.FrameEditor;
using System;
using System.Linq;
using Microsoft.UI.Xaml;

namespace StopMotionStudio.FrameEditor
{
    public sealed class CAPreviewPlayer
    {
        // Stores whether this player is continually looping during playback
        public bool IsLoopPlayback = true;

        // Our timer is used to advance the play head when we are in playback mode only
        private readonly DispatcherTimer _loopTimer = new DispatcherTimer();

        // Whether the player is playing right now
        public bool isPlaying = false;

        // The audio controller that drives the playback time
        private CAPreviewPlayerDelegate mAudioController = null;

        // Storage for the project object passed to us at initialization
        private CAProject _project;
        private CAFrameList _frameList;
        private List<CAFrame> _expandedFrameList; // contains the list of CAFrames in their exploded form
        private bool isPaused = false;
        private double timePerFrameInMillisec;
        public CAFrameByFrameView _timelineControl;

        // Member variables used during playback to record start and stop info and times
        private int _stopTimeIndex;
        private int _startTimeIndex;
        private int _firstStartTimeIndex;

        // Sets the audio controller
        public void SetTimerController(CAPreviewPlayerDelegate audioController)
        {
            mAudioController = audioController;
        }

        // Prepares the player for the given project
        public void PrepareForProject(CAProject project, CAPreviewPlayerDelegate audioController)
        {
            _project = project;
            _frameList = _project.GetFrameList();
            mAudioController = audioController;
            _loopTimer.Tick += LoopTimer_Tick;
        }

        // This is event we call to check the audio and move the play head
        private void LoopTimer_Tick(object sender, object e)
        {
            // As long as we are playing
            if (isPlaying == true)
            {
                // Get the audio player's current time index
                int currentTimeInMillisec = mAudioController.GetCurrentTimeIndex();

                // If we have passed the stop time
                if (currentTimeInMillisec > _stopTimeIndex)
                {
                    // Looping jumps back to _startTimeIndex, not _firstStartTimeIndex, so a run
                    // started at the playhead (from == -1) loops from time 0.
                    if (IsLoopPlayback)
                    {
                        mAudioController.SetCurrentTimeIndex(_startTimeIndex);
                    }
                    else
                    {
                        // Stop playback explicitly or we will get an event lag
                        Stop();
                    }
                }
                else
                {
                    // Calculate the current offset in terms of our list of frames: the last frame
                    // whose truncated start time is not after it, so 83 ms at 12 FPS gives index 1.
                    int deltaCurrentTime = (int)(((currentTimeInMillisec + 1L) * _project.FPS - 1) / 1000);

                    // Advance the play head
                    if (deltaCurrentTime < _expandedFrameList.Count)
                    {
                        // Ticks past the last expanded frame but not yet past the stop time are
                        // ignored, so the playhead stays on the last frame.
                        CAFrame currentFrame = _expandedFrameList[deltaCurrentTime];

                        var payload = new Dictionary<string, object>()
                        {
                          { "FRAME", currentFrame },
                          { "EXPANDED_INDEX", deltaCurrentTime },
                          { "EXPANDED_TOTAL_FRAMES", _expandedFrameList.Count },
                          { "TIME_IN_MS", currentTimeInMillisec}
                        };

                        CANotificationManager.PostNotification(this, "NotificationDidMovePlayhead", payload);
                    }
                }
            }
        }

        // Our method to Play audio and show the timeline moving
        public void Play(int from, int to)
        {
            // A second Play while playing, or while paused, is ignored; Stop must be called first.
            if (isPlaying == true)
                return;

            // Remember that we are playing
            isPlaying = true;

            // Setup data...
            int FPS = _project.FPS;

            // Setup the list of exploded frames
            _expandedFrameList = _frameList.GetExpandedFrameList();

            // Calculate the time per single frame
            timePerFrameInMillisec = 1.0 / FPS * 1000.0;

            // Calculate starting time index and first start
            _startTimeIndex = 0;
            _firstStartTimeIndex = 0;
            if (from != -1)
            {
                // from indexes the regular frame list; IndexOf gives the first slot of that frame
                // in the expanded list.
                int thisIndex = _expandedFrameList.IndexOf(_frameList.GetFrameAtIndex(from));
                // Despite the name this holds milliseconds, e.g. expanded index 12 at 24 fps gives
                // 500 ms.
                int seconds = (int)(thisIndex / (double)FPS * 1_000);

                _startTimeIndex = seconds;
                _firstStartTimeIndex = _startTimeIndex;
            }
            else
            {
                // Without a start frame, only the first pass begins at the playhead; the loop
                // start stays at 0.
                int seconds = (int)(_expandedFrameList.IndexOf(_project.GetFrameList().FrameAtPlayhead) / (double)FPS * 1_000);

                _firstStartTimeIndex = seconds;
            }

            // Calculate stoptime index
            _stopTimeIndex = (int)(timePerFrameInMillisec * _expandedFrameList.Count);
            if (to != -1)
            {
                // Stopping at the start of the frame after to lets frame to play in full; when
                // there is none, the end of the list is used.
                CAFrame toFrame = _frameList.GetFrameAtIndex(to + 1);
                int thisIndex = _expandedFrameList.IndexOf(toFrame);
                if (thisIndex == -1)
                {
                    thisIndex = _expandedFrameList.Count;
                }
                _stopTimeIndex = (int)(timePerFrameInMillisec * thisIndex);
            }

            CANotificationManager.PostNotification(this, "NotificationDidStartPlaying", null);

            // Move to the first frame through switching current time
            mAudioController.SetCurrentTimeIndex(_firstStartTimeIndex);

            // Start timer to track audio playback and scroll
            _loopTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            _loopTimer.Start();

            // Play using delegate
            mAudioController.Play();
        }

        // Method to stop playing and reset
        public void Stop()
        {
            // No longer playing
            isPlaying = false;
            isPaused = false;
            // Listeners are told of the stop before the timer and audio are halted.
            CANotificationManager.PostNotification(this, "NotificationDidStopPlaying", null);

            // Stop/pause everything
            _loopTimer.Stop();
            mAudioController.Stop();
        }

        // Method to stop playing and allow resume
        public void Pause()
        {
            // Pause as long as we are playing
            if (isPlaying)
            {
                // isPlaying stays true and the timer keeps running, so Resume and ScrubTo work and
                // Play remains blocked.
                isPaused = true;

                // Stop/pause everything
                mAudioController.Stop();
            }
        }

        // Method for resuming if paused
        public void Resume()
        {
            // Resume as long as we are playing
            if (isPlaying)
            {
                isPaused = false;

                // Continue playback using audio delegate
                mAudioController.Play();
            }
        }


        // Method for scrubbing
        public void ScrubTo(int timeIndex)
        {
            // Scrub as long as we are paused
            if (isPaused)
            {
                // Scrubbing only moves the clock; while paused, the running timer then moves the
                // playhead to match.
                mAudioController.SetCurrentTimeIndex(timeIndex);
            }
        }
    }
}
