/*
 * Shows two independent toggles, loop playback and short play, whose states are app-wide settings
 * in CADataManager rather than project values. Prepare loads each toggle from its key, defaulting
 * to on for looping and off for short play, and updates the label to describe the toggle that was
 * just changed. CommitConfiguration saves every toggle's state back under its key; until then
 * changes live only in the items, so CancelConfiguration has nothing to undo.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System.Collections.Generic;

namespace StopMotionStudio.FrameEditor.ProjectSettings
{
    public sealed partial class CAPlaybackSelectionViewControl : CASelectionViewControl, Stop_Motion_Studio.Configuration.ICAConfigurationCancelable
    {
        /// <summary>
        /// These strings serve as both the item identifiers and the CADataManager keys, so renaming
        /// one changes which stored setting is read and written.
        /// </summary>
        private const string KeyPlayAsLoop = "PlayAsLoop";
        private const string KeyPlayLastFramesOnly = "PlayLastFramesOnly";

        public CAPlaybackSelectionViewControl()
        {
            this.InitializeComponent();
            Icon = CAIconProvider.CAIcon.PlayWithLive;
            Title = CALocalize.LocalizedString("Playback");
            Label = CALocalize.Localize("Controls how the movie is played back within the editor.");
            Prepare();
        }

        public async void Prepare()
        {
            AllowMultipleSelection();
            new CAIconProvider();

            List<CASelectionItem> controlSelectionItems = new List<CASelectionItem>();

            var playAsLoop = new CASelectionItem(KeyPlayAsLoop);
            playAsLoop.Selected = CADataManager.BoolValueForKey(KeyPlayAsLoop, true);
            playAsLoop.Icon = CAIconProvider.CAIcon.PlayAsLoop;
            playAsLoop.Label = CALocalize.Localize("Loop Playback");
            controlSelectionItems.Add(playAsLoop);

            var playLastFramesOnly = new CASelectionItem(KeyPlayLastFramesOnly);
            playLastFramesOnly.Selected = CADataManager.BoolValueForKey(KeyPlayLastFramesOnly, false);
            playLastFramesOnly.Icon = CAIconProvider.CAIcon.PlayShort;
            playLastFramesOnly.Label = CALocalize.Localize("Short Play");
            controlSelectionItems.Add(playLastFramesOnly);

            SetItems(controlSelectionItems);

            void updateLabel(CASelectionItem item)
            {
                // Identifiers other than the two keys leave the label as it is.
                switch ((string)item.Identifier)
                {
                    case KeyPlayAsLoop:
                        this.Label = item.Selected
                            ? CALocalize.Localize("play_as_loop_enabled")
                            : CALocalize.Localize("play_as_loop_disabled");
                        break;
                    case KeyPlayLastFramesOnly:
                        this.Label = item.Selected
                            ? CALocalize.Localize("play_lastframesonly_enabled")
                            : CALocalize.Localize("play_lastframesonly_disabled");
                        break;
                }
            }

            // The label changes only after the user toggles an item; until then it shows the
            // general description set in the constructor.
            DidChangeBlock = (item) =>
            {
                updateLabel(item);
            };
        }

        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
            foreach (var item in mItems)
            {
                // The value comes first and the key second.
                CADataManager.SetObject(item.Selected, (string)item.Identifier);
            }
        }
    }
}
