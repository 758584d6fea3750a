/*
 * Lets the user pick a hold count from 1 to 99 and, on commit, writes it as the duration of every
 * given frame that can hold. The picker starts at the first holdable frame's duration, or 1 if
 * there is none. A selection only updates lastValue and the label, so frames change only in
 * CommitConfiguration.
 */
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.project;
using Microsoft.UI.Xaml;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.Configuration;
using System.Collections.Generic;

namespace Stop_Motion_Studio.FrameEditor
{
    public sealed class CAHoldSelectionViewControl : CASliderSelectionViewControl, ICAConfigurationControl, ICAConfigurationCancelable
    {
        private readonly CAProject _project;
        private readonly List<CAFrame> _frames;
        /// <summary>
        /// The current hold count, which CommitConfiguration writes to the frames.
        /// </summary>
        private int lastValue = 1;

        public CAHoldSelectionViewControl(List<CAFrame> frames, CAProject project)
        {
            this.InitializeComponent();
            Title = "Hold";
            this.mIsContinous = false;
            _project = project;
            _frames = frames;

            lastValue = 1;

            List<CAFrame> holdFrames = new List<CAFrame>();
            foreach (CAFrame f in _frames)
            {
                if (f.CanHold)
                {
                    holdFrames.Add(f);
                }
            }

            // Both branches take the first holdable frame, so when durations differ the picker
            // shows the first one's value.
            if (holdFrames.Count == 1)
            {
                lastValue = holdFrames[0].duration;
            }
            else if (holdFrames.Count > 1)
            {
                lastValue = holdFrames[0].duration;
            }

            List<CASelectionItem> items = new List<CASelectionItem>();
            // Identifiers and labels run from 1 to 99; 100 is excluded.
            for (var i = 1; i < 100; i++)
            {
                CASelectionItem item = new CASelectionItem(i, null, string.Format("{0}", i));
                items.Add(item);
            }

            this.SetSelectionItems(items);
            this.SetSelectedIdentifier(lastValue);
            this.UpdateSliderSpeed(lastValue);
            this.DidSelectItemBlock = (CASelectionItem item) =>
            {
                int index = (int)item.Identifier;
                this.UpdateSliderSpeed(index);
            };
        }
        private void UpdateSliderSpeed(double value)
        {
            lastValue = (int)value;
            string label = string.Format(CALocalize.Localize("Hold %d times"), lastValue);
            this.Label = label;
        }
        /// <summary>
        /// Nothing to undo, because frames are changed only on commit.
        /// </summary>
        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
            // Frames that cannot hold keep their duration.
            foreach (CAFrame f in _frames)
            {
                if (f.CanHold)
                {
                    f.duration = lastValue;
                }
            }
        }


    }
}
