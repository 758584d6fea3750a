/*
 * Lays out an audio trim-and-fade editor over a waveform, with two trim markers, two fade markers,
 * a playhead and a middle strip for scrubbing. Prepare stores times in milliseconds, wires each
 * marker's listener and triggers a one-time layout in Grid_SizeChanged. That layout converts the
 * times to pixels and fires the listeners, so the blackout panels, fade view and bounds follow.
 * Every move ends in UpdateLabel, which converts pixels back to milliseconds and reports them
 * through TrimListener.
 */
using calvirix.stopmotionstudio.log;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;


namespace Stop_Motion_Studio.FrameEditor.Audio.AudioEditor
{
    public sealed partial class CATrimView : UserControl
    {
        /// <summary>
        /// Arguments are playhead time, trim start, trim end, a start value that is always 0,
        /// fade-in length and fade-out length, each truncated to a whole number of milliseconds.
        /// </summary>
        public Action<int, int, int, int, int, int> TrimListener; // Call this so our editor listens for movement.

        enum CAAudioEditorMode { Trimm, Fade };
        /// <summary>
        /// Starts at Trimm, the enum's default value, so SetTrimmMode does nothing until
        /// SetFadeMode has been called.
        /// </summary>
        CAAudioEditorMode mCurrentMode;


        //MARK: - Trimm
        int mFadeIn;
        int mFadeOut;
        /// <summary>
        /// Fade lengths in pixels, measured inward from the trim markers; mFadeIn and mFadeOut
        /// instead hold the milliseconds passed to Prepare.
        /// </summary>
        float mFadeLeft;
        float mFadeRight;
        int mDuration;
        /// <summary>
        /// mBegin also flags the pending layout: Grid_SizeChanged sets it to -1 once it has placed
        /// the markers.
        /// </summary>
        int mBegin;
        int mEnd;

        public CATrimView()
        {
            this.InitializeComponent();

        }

        private bool _isDataLoaded = false;
        public void PrepareAudio(Int16 [] waveData)
        {
            WaveformView.SetWaveformData(waveData);

        }
        public void Prepare(int begin, int end, int duration, int fadeIn, int fadeOut)
        {
            mDuration = duration;
            mBegin = begin;
            mEnd = end;
            mFadeIn = fadeIn;
            mFadeOut = fadeOut;

            // Setup listners for our markers.
            this.MarkerMiddleView.MarkerListener = (double pos) =>
            {
                Playhead.Dx = pos;
                DidMovePlayhead(pos);
            };

            this.Playhead.SetMarkerType(CAMarkerView.MarkerType.VERTICAL);
            this.Playhead.MarkerListener = (double pos) =>
            {
                DidMovePlayhead(pos);
            };

            this.MarkerTrimLeft.SetMarkerType(0);
            this.MarkerTrimLeft.MarkerListener = (double pos) =>
            {
                // Moving the left trim raises the floor for the right trim and the scrub strip,
                // widens the left blackout to the marker, refits the fades and jumps the playhead
                // to the new edge.
                MarkerTrimRight.Min = pos;
                BlackOutLeft.Width = pos;
                UpdateFadeTrim();
                UpdateFadeView();
                MarkerMiddleView.Min = pos;
                DidMovePlayhead(pos);
            };

            this.MarkerTrimRight.SetMarkerType(1);
            this.MarkerTrimRight.MarkerListener = (double pos) =>
            {
                MarkerTrimLeft.Max = pos;

                Canvas.SetLeft(BlackOutRight, pos);
                BlackOutRight.Width = this.WaveformView.ActualWidth - pos;

                UpdateFadeTrim();
                UpdateFadeView();
                MarkerMiddleView.Max = pos;
                DidMovePlayhead(pos);
            };

            this.MarkerFadeLeft.SetMarkerType(2);
            MarkerFadeLeft.MarkerListener = (double pos) =>
            {
                // Stored as a distance from the trim marker, so UpdateFadeTrim can re-place the
                // fade marker when the trim moves.
                mFadeLeft = (float)(MarkerFadeLeft.Dx - MarkerTrimLeft.Dx);
                MarkerFadeRight.Min = pos;
                DidMovePlayhead(pos);
                UpdateFadeView();
            };

            this.MarkerFadeRight.SetMarkerType(3);
            MarkerFadeRight.MarkerListener = (double pos) =>
            {
                mFadeRight = (float)(MarkerTrimRight.Dx - MarkerFadeRight.Dx);
                MarkerFadeLeft.Max = pos;
                DidMovePlayhead(pos);
                UpdateFadeView();
            };

            _isDataLoaded = true;
            // Runs the layout now if the control already has a positive width; otherwise it
            // returns early and leaves the layout for a later call.
            Grid_SizeChanged(null, null);

        }


        public void SetTrimmMode()
        {
            if (mCurrentMode == CAAudioEditorMode.Trimm)
                return;

            mCurrentMode = CAAudioEditorMode.Trimm;
            this.MarkerFadeLeft.Visibility = Visibility.Collapsed;
            this.MarkerFadeRight.Visibility = Visibility.Collapsed;
            this.MarkerTrimLeft.Visibility = Visibility.Visible;
            this.MarkerTrimRight.Visibility = Visibility.Visible;
        }

        public void SetFadeMode()
        {
            if (mCurrentMode == CAAudioEditorMode.Fade)
                return;

            mCurrentMode = CAAudioEditorMode.Fade;
            this.MarkerFadeLeft.Visibility = Visibility.Visible;
            this.MarkerFadeRight.Visibility = Visibility.Visible;
            this.MarkerTrimLeft.Visibility = Visibility.Collapsed;
            this.MarkerTrimRight.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Refits both fade markers inside the trimmed span and rebuilds the Min/Max chain, so trim
        /// left, fade left, fade right and trim right stay in order and the playhead stays between
        /// the trims.
        /// </summary>
        void UpdateFadeTrim()
        {

            var w = (float)this.FadeView.ActualWidth;

            // When the fades overlap, both are rescaled to fill the width while keeping their
            // ratio. With width 100, left 30 and right 90, the left becomes 100 × 30/120 = 25 and
            // the right becomes 75.
            if (mFadeLeft + mFadeRight > w)
            {
                DLog.Debug("Need to adjust fade for trim.");
                // By what percent do we that that the panel, that is been trimmed, is shorter than the fade.
                if (mFadeRight > mFadeLeft)
                {
                    var x = mFadeLeft / (mFadeRight + mFadeLeft);
                    mFadeLeft = w * x;
                    mFadeRight = w - mFadeLeft;
                }
                // This check runs after the branch above. Once that branch has run, the left fade
                // is the smaller one, so this branch is skipped.
                if (mFadeLeft >= mFadeRight)
                {
                    var x = mFadeRight / (mFadeRight + mFadeLeft);
                    mFadeRight = w * x;
                    mFadeLeft = w - mFadeRight;
                }
            }


            MarkerFadeRight.Dx = MarkerTrimRight.Dx - mFadeRight;
            MarkerFadeLeft.Dx = MarkerTrimLeft.Dx + mFadeLeft;
            // Update the min and max of the fade markers
            MarkerFadeLeft.Min = MarkerTrimLeft.Dx;
            MarkerFadeRight.Min = MarkerFadeLeft.Dx;

            MarkerFadeRight.Max = MarkerTrimRight.Dx;
            MarkerFadeLeft.Max = MarkerFadeRight.Dx;
            Playhead.Min = MarkerTrimLeft.Dx;
            Playhead.Max = MarkerTrimRight.Dx;



        }
        void UpdateFadeView()
        {
            FadeView.df1 = (float)(MarkerFadeLeft.Dx - MarkerTrimLeft.Dx);
            FadeView.df2 = (float)(MarkerFadeRight.Dx - MarkerTrimLeft.Dx);

            // Rounded up to whole pixels; a zero or negative span leaves the previous width in
            // place.
            var w = Math.Ceiling(MarkerTrimRight.Dx - MarkerTrimLeft.Dx);
            if (w > 0)
                FadeView.Width = w;

            Canvas.SetLeft(this.FadeView, MarkerTrimLeft.Dx);

            FadeView.Update();
        }



        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!_isDataLoaded || this.ActualWidth <= 0)
                return;

            // Runs at most once, because mBegin is set to -1 below, and a begin of -1 passed to
            // Prepare skips it. An end of -1 means the full duration.
            if (mBegin != -1)
            {//we need to prepare trim
                double begin = mBegin;
                double end = mEnd == -1 ? mDuration : mEnd;
                double duration = mDuration;

                mBegin = -1;

                var width = this.WaveformView.ActualWidth;
                // Milliseconds to pixels: a begin of 1000 in a 4000 ms clip on an 800 pixel
                // waveform gives 200.
                var pos1 = (double)((float)begin / (float)duration * width);
                var pos2 = (double)((float)end / (float)duration * width);
                MarkerTrimLeft.Dx = pos1;
                MarkerTrimLeft.Min = 0;
                MarkerTrimLeft.Max = pos2;
                // The listeners are called directly, so the blackouts, bounds and fade view update
                // as if the markers had been dragged.
                MarkerTrimLeft.MarkerListener((double)MarkerTrimLeft.Dx);

                MarkerTrimRight.Dx = pos2;
                MarkerTrimRight.Min = pos1;
                MarkerTrimRight.Max = width;
                MarkerTrimRight.MarkerListener((double)MarkerTrimRight.Dx);

                // prepare fading
                double fadeLeftx = (double)(mFadeIn / (float)duration * width);
                MarkerFadeLeft.Dx = MarkerTrimLeft.Dx + fadeLeftx;
                MarkerFadeLeft.MarkerListener((double)MarkerFadeLeft.Dx);

                double fadeRightx = (double)(mFadeOut / (float)duration * width);
                MarkerFadeRight.Dx = MarkerTrimRight.Dx - fadeRightx;
                MarkerFadeRight.MarkerListener((double)MarkerFadeRight.Dx);

                this.MarkerFadeLeft.Visibility = Visibility.Collapsed;
                this.MarkerFadeRight.Visibility = Visibility.Collapsed;

                DidMovePlayhead(pos1);
            }

        }

        private void DidMovePlayhead(double pos)
        {
            Playhead.Dx = pos;
            UpdateLabel(pos, MarkerTrimLeft.Dx, MarkerTrimRight.Dx, MarkerFadeLeft.Dx, MarkerFadeRight.Dx);


        }

        /// <summary>
        /// Only moves the playhead and sends no TrimListener report. For example, 2000 ms of 4000
        /// on an 800 pixel waveform gives 400.
        /// </summary>
        public void SetPlayheadToTimeIndex(int timeIndex)
        {
            var width = (float)this.WaveformView.ActualWidth;
            var x = (timeIndex / (float)mDuration) * width;
            Playhead.Dx = x;

        }


        void UpdateLabel(double playheadPos, double x1, double x2, double f1, double f2)
        {


            var width = this.WaveformView.ActualWidth;
            var px1 = x1 / width;
            var px2 = x2 / width;
            // Pixels back to milliseconds: with duration 4000 and width 800, a trim at 200 is 1000
            // ms, and a fade marker at 300 gives a fade-in of 1500 - 1000 = 500.
            var t1 = mDuration * px1;
            var t2 = mDuration * px2;
            var pf1 = f1 / width;
            var pf2 = f2 / width;
            var fadeIn = (mDuration * pf1) - t1;
            var fadeOut = t2 - (mDuration * pf2);
            var playheadPosMilliSeconds = mDuration * playheadPos / width;
            DLog.Debug(String.Format("{0} : {1} - {2} : {3} - {4}", FormatMilliseconds(mDuration), FormatMilliseconds(t1), FormatMilliseconds(t2), fadeIn, fadeOut));

            int trimmedStart = 0;
            // Return fade duration rather then start/end timestamps....

            TrimListener?.Invoke((int)playheadPosMilliSeconds, (int)t1 ,(int)t2, trimmedStart, (int)fadeIn, (int)fadeOut);
        }

        private string FormatMilliseconds(double milliseconds)
        {
            // Minutes wrap at 60 and are not carried into hours, so 65432 ms gives 01:05:432.
            int seconds = (((int)milliseconds) / 1000) % 60;
            int minutes = (int)((milliseconds / (1000.0 * 60)) % 60);
            return String.Format("{0:D2}:{1:D2}:{2:D3}", minutes, seconds, (((int)milliseconds) % 1000));
        }
    }
}
