/*
 * Shows a project's frames as a strip of fifteen sampled thumbnails, with a draggable playhead,
 * audio clip markers and a waveform. PrepareForProject must run first. It stores the project and
 * frame list and builds the view, and the pointer, playhead and audio code all read the expanded
 * frame list that UpdateView caches. Dragging maps the pointer's x position to a time and a frame
 * index, sets the frame list's playhead and posts NotificationDidMovePlayhead. The same
 * notification from other senders moves this playhead. Changes to the frame collection only raise
 * NeedsUpdate, so UpdateView must be called again to redraw.
 */
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.FrameEditor.Audio;
using Stop_Motion_Studio.FrameEditor.Audio.AudioEditor;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using calvirix.stopmotionstudio.frameeditor;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;

using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI;

namespace StopMotionStudio.FrameEditor
{
    public sealed partial class CATimelineControl : UserControl
    {
        /// <summary>
        /// Thumbnail size in pixels. UpdateAudioView also uses THUMBWIDTH times the image count, 44
        /// × 15 = 660, as the strip width when placing audio markers.
        /// </summary>
        private const int THUMBWIDTH    = 44;
        private const int THUMBHEIGHT   = 25;
        /// <summary>
        /// The number of thumbnails is fixed whatever the frame count, and UpdateView samples
        /// frames to fill them.
        /// </summary>
        private const int NUMBER_OF_IMAGES = 15;

        /// <summary>
        /// Set when the frame collection changes; this class never clears it and never redraws
        /// because of it.
        /// </summary>
        public bool NeedsUpdate = false;

        private List<Image>        _imageList          = new List<Image>();
        private CAProject          _project            = null;
        private CAFrameList        _frameList          = null;

        private CAImageProducer    _imageProducer      = null;

        private List<CAFrame>      _expandedList = null;


        /// <summary>
        /// Last index the drag reported, so a notification is posted only when the drag reaches a
        /// new frame. It starts at -1 so the first valid index always differs.
        /// </summary>
        private int _lastIndex = -1;

        public CAAudioWaveDataProvider AudioWaveDataProvider = null;

        public CATimelineControl()
        {
            this.InitializeComponent();

            // The image controls are created once and reused; UpdateView only replaces their
            // sources.
            for (int i = 0; i < NUMBER_OF_IMAGES; i++)
            {

                var image = new Image();
                image.Width  = THUMBWIDTH;
                image.Height = THUMBHEIGHT;

                _imageList.Add(image);
                this.StackTimeline.Children.Add(image);
            }

            this.CanvasTimeline.PointerMoved    += CanvasTimeline_PointerMoved;
            this.CanvasTimeline.PointerPressed  += CanvasTimeline_PointerPressed;
            this.CanvasTimeline.PointerReleased += CanvasTimeline_PointerReleased;

            this.AudioWaveformView.WaveFormBackgroundColor = Microsoft.UI.Colors.Transparent;
            this.AudioWaveformView.WaveFormForegroundColor = Microsoft.UI.Colors.Gray;

            // Playhead moves posted by other views also move this one; the handler drops the
            // notifications this control posts itself.
            StopMotionStudio.Util.CANotificationManager.RegisterObserver(this, "NotificationDidMovePlayhead", NotificationDidMovePlayhead);

        }

        private void NotificationDidMovePlayhead(object sender, Dictionary<string, object> userData)
        {
            // Own notifications are skipped because the drag has already drawn the playhead.
            if (sender == (object)this)
            {
                return;
            }

            // A fully transparent timeline is not updated.
            if (this.Opacity == 0)
            {
                return;
            }

            if (userData.ContainsKey("TIME_IN_MS"))
            {
                int timeInMS = (int) userData["TIME_IN_MS"];
            }

            // Only the expanded index is used to place the playhead.
            if (userData.ContainsKey("EXPANDED_INDEX"))
            {
                var index = (int) userData["EXPANDED_INDEX"];
                UpdatePlayhead(index);

            }

        }

        private void CanvasTimeline_PointerReleased(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            CANotificationManager.PostNotification(this, "NotificationDidEndDraggingTimeline", null);

        }

        private void CanvasTimeline_PointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            // A press also counts as a move, so a click without dragging already sets the
            // playhead.
            CANotificationManager.PostNotification(this, "NotificationDidStartDraggingTimeline",null);
            CanvasTimeline_PointerMoved(sender, e);
            
        }

        private void CanvasTimeline_PointerMoved(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            // Moves without the left button held are ignored, so hovering does nothing.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                var currentPoint = e.GetCurrentPoint(this.StackTimeline);
                DLog.Debug($"position {currentPoint.Position.X}");

                int     fps            = _project.FPS;
                double  frameDuration  = 1.0 / fps * 1000.0;
                // This is milliseconds per pixel of the strip. At 10 fps a frame lasts 100 ms, and
                // 50 frames over a 660 px strip give 5000 / 660 ≈ 7.58 ms per pixel. So x = 132
                // maps to 1000 ms and index 10.
                double  positionScale  = (_expandedList.Count * frameDuration)/ this.StackTimeline.ActualWidth;
                double  position       = currentPoint.Position.X * positionScale;
                int     index          =  (int)(position/frameDuration);

                // Positions outside the list, such as a drag past either end, post nothing.
                // Staying on the same frame posts nothing new either.
                if (index != _lastIndex && index >= 0 && index < _expandedList.Count)
                {
                    _lastIndex = index;

                    var changeFrame = _expandedList[index];
                    _frameList.FrameAtPlayhead = changeFrame;

                    CANotificationManager.PostNotification(this, "NotificationDidMovePlayhead", new()
                    {
                        ["FRAME"]                   = changeFrame,
                        ["EXPANDED_INDEX"]          = index,
                        ["EXPANDED_TOTAL_FRAMES"]   = _expandedList.Count,
                        ["TIME_IN_MS"]              = (int) position                       
                    });
                }

                // The playhead is redrawn on every move, even when no notification was posted.
                UpdatePlayhead(index);

            }
        }


        public void ScrollToFrame(CAFrame frame)
        {
            // A frame that is not in the expanded list gives -1, which is passed on unchanged.
            var index = _expandedList.IndexOf(frame);
            UpdatePlayhead(index);
        }

        private void UpdatePlayhead(int index)
        {
            int fps           = _project.FPS;
            // Frame index divided by fps gives a time in seconds. For example, index 25 at 10 fps
            // gives 2.5; it is shown as text and multiplied by 1000 below to get milliseconds.
            double timeInMS   = ((double)index / fps);

            string timeString = calvirix.stopmotionstudio.util.CAUtil.FormatDurationFromSeconds(timeInMS);
            this.TextPlayhead.Text = timeString;

            double  frameDuration  = 1.0 / fps * 1000.0;
            double  positionScale  = (_expandedList.Count * frameDuration) / this.StackTimeline.ActualWidth;
            // Milliseconds divided by the ms-per-pixel scale give the x offset; 2500 ms at 7.58
            // ms/px is about 330 px.
            double  posX           = (timeInMS *1000) / positionScale;

            // Shifts left by half the playhead's width so its centre, not its left edge, sits on
            // the time.
            posX -= (this.Playhead.ActualWidth * 0.5);
            var tf = new TranslateTransform()
            {
                X = posX,
                Y = 0
            };

            this.Playhead.RenderTransform = tf;
        }

        /// <summary>
        /// Lets a producer be supplied. If none is set, UpdateView creates one for the project.
        /// </summary>
        internal CAImageProducer ImageProducer { set { this._imageProducer = value; } }

        public void PrepareForProject(CAProject project)
        {
            _project   = project;
            _frameList = project.GetFrameList();
            UpdateView();

            // Subscribed after the first UpdateView; later changes only raise NeedsUpdate.
            _project.GetFrameList().GetObservableCollection().CollectionChanged += CATimelineControl_CollectionChanged;
        }

        private void CATimelineControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.NeedsUpdate = true;
        }

        public async void UpdateView()
        {
            // Re-read on each call and cached for the pointer and playhead code.
            _expandedList = _frameList.GetExpandedFrameList();

            if (_imageProducer == null)
            {
                _imageProducer = new CAImageProducer(_project);
            }

            // This is frames per thumbnail. With 30 frames the step is 2 and the images show
            // frames 0, 2, …, 28. With 10 frames it is about 0.67, so neighbouring images can show
            // the same frame.
            double step  = ((double)_expandedList.Count / _imageList.Count);
            double value = 0;

            foreach(var image in _imageList)
            {
                int index = (int)Math.Round(value);
                // Math.Round rounds halves to even. An index outside the list is skipped and that
                // image keeps its old source; with an empty list every image does.
                if (index >= 0 && index < _expandedList.Count)
                {
                    var frame = _expandedList[index];
                    image.Source = _imageProducer.GetThumbnailImageForFrame(frame);
                }
                value = value + step;
            }

            UpdateAudioView();
        }

        private void UpdateAudioView()
        {
            int fps = _project.FPS;
            List<CAFrame> expandedFrameList     =_frameList.GetExpandedFrameList();
            List<CAAudioClip> audioClipInTimeline = new();

            // Each clip is placed once, at the first frame that carries it.
            for (int index = 0; index < expandedFrameList.Count; index++)
            {
                var frame = expandedFrameList[index];
                if (frame.Audio != null)
                {
                    CAAudioClip clip = frame.Audio;
                    if (audioClipInTimeline.Contains(clip) == false)
                    {
                        // Start time of that frame in ms, floored to a multiple of 100 below. At
                        // 12 fps, index 5 gives 416.67, rounded to 417, then floored to 400.
                        int offset = (int) Math.Round(1000.0 / fps * index);

                        offset = offset < 0 ? 0 : offset;
                        offset = (offset/100) * 100;

                        // Writes the position back into the clip, so this drawing pass also sets
                        // the clip's time index in the audio track.
                        clip.TimeIndexInAudioTrack = offset;

                        audioClipInTimeline.Add(clip);
                    }
                }
            }

            double  frameDuration   = 1.0 / fps * 1000.0;
            int     micDotSize      = 3;


            double videoLength       = expandedFrameList.Count * frameDuration;
            // Pixels per millisecond, fitting the whole video into 660 px. At 5000 ms the factor
            // is 0.132, so a clip at 400 ms sits at x = 52.
            var factor               = THUMBWIDTH * _imageList.Count / (double)videoLength;

            // Old markers are removed so that each call redraws all of them.
            this.CanvasAudioTimeline.Children.Clear();

            foreach (var clip in audioClipInTimeline)
            {
                int offset = clip.TimeIndexInAudioTrack;
                int realX  = (int)(factor * offset);

                // Cyan is the default. Recordings are green, background music is purple unless its
                // duration exceeds 10000, and sound effects with a duration above 60000 are
                // purple.
                Color color = Stop_Motion_Studio.Util.CAColor.SytemCyan;

                if (clip.Type == CAAudioClip.AudioClipType.Recording)
                {
                    color = Stop_Motion_Studio.Util.CAColor.SytemGreen;
                }

                if (clip.Type == CAAudioClip.AudioClipType.BackgroundMusic)
                {
                    color = Stop_Motion_Studio.Util.CAColor.SytemPurple;
                    if (clip.Duration > 10000 && clip.Duration > 1)
                    {
                        color = Stop_Motion_Studio.Util.CAColor.SytemCyan;
                    }
                }

                if (clip.Type == CAAudioClip.AudioClipType.SoundEffect)
                {
                    if (clip.Duration > 60000)
                    {
                        color = Stop_Motion_Studio.Util.CAColor.SytemPurple;
                    }
                }


                var micDot = new Ellipse();
                micDot.Fill   = new SolidColorBrush(color);
                micDot.Stroke = new SolidColorBrush(color);
                micDot.Width  = micDotSize * 2;
                micDot.Height = micDotSize * 2;

                micDot.SetValue(Canvas.LeftProperty, Convert.ToDouble(realX));
                micDot.SetValue(Canvas.TopProperty, Convert.ToDouble(43.75));

                this.CanvasAudioTimeline.Children.Add(micDot);
            }


            if (this.AudioWaveDataProvider != null)
            {
                // Requests waveform data from 0 to the start of the last frame, in ms. Without a
                // provider the waveform is left as it was.
                short[] header = this.AudioWaveDataProvider.GetWaveformData(0, (int)(videoLength - frameDuration));
                this.AudioWaveformView.SetWaveformData(header);
            }
           
        }

      
    }
}
