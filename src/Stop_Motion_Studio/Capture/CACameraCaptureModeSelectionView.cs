/*
 * Lets the user pick one of four capture modes (Photo, Timer, Timelapse and Multi) and keeps the
 * choice in mCaptureMode. The constructor sets the icon and title, stores the passed mode and
 * calls Prepare, which builds the items, selects that mode and installs DidChangeBlock. On each
 * change the block stores the new mode and sets Label to a localized one-line description of it.
 * Cancel and commit are empty, so the public field is the only result.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Stop_Motion_Studio.Capture
{
    //
    // Summary:
    //     The control view for the capture mode.
    internal class CACameraCaptureModeSelectionView : CASelectionViewControl, ICAConfigurationCancelable
    {

        public CACaptureMode mCaptureMode;


        //
        // Summary:
        //     Constructor.
        public CACameraCaptureModeSelectionView(CACaptureMode mode)
        {
            this.InitializeComponent();
            this.Icon = CAIconProvider.CAIcon.Camera;
            this.Title = CALocalize.LocalizedString("Capture Mode");
            mCaptureMode = mode;
            Prepare();
        }

        /// <summary>
        /// Prepare awaits nothing, so it runs to its end inside the constructor call.
        /// </summary>
        private async void Prepare()
        {
            List<CASelectionItem> modes = new List<CASelectionItem>();
            CAIconProvider icons = new CAIconProvider();
            CASelectionItem imageMode = new CASelectionItem(CACaptureMode.Photo, CALocalize.LocalizedString("Photo"), CAIconProvider.CAIcon.Image);
            modes.Add(imageMode);
            CASelectionItem timerMode = new CASelectionItem(CACaptureMode.Timer, CALocalize.LocalizedString("Timer"), CAIconProvider.CAIcon.Timer);
            modes.Add(timerMode);
            CASelectionItem timelapseMode = new CASelectionItem(CACaptureMode.Timelapse, CALocalize.LocalizedString("Timelapse"), CAIconProvider.CAIcon.Clock);
            modes.Add(timelapseMode);
            CASelectionItem multiMode = new CASelectionItem(CACaptureMode.Multi, CALocalize.LocalizedString("Multi"), CAIconProvider.CAIcon.Images);
            modes.Add(multiMode);
            this.SetItems(modes);
            // DidChangeBlock is assigned only after this call, so this first selection cannot run
            // the block below.
            this.SetSelectedIdentifier(this.mCaptureMode);
            this.DidChangeBlock = name =>
            {
                // The identifiers are the CACaptureMode values given to the items above, so the
                // cast returns the chosen mode.
                this.mCaptureMode = (CACaptureMode)name.Identifier;
                // The dictionary is rebuilt on every change, and it also holds a Video text
                // although no Video item is offered here.
                IReadOnlyDictionary<CACaptureMode, string> labels = new Dictionary<CACaptureMode, string>()
                {
                    {
                        CACaptureMode.Photo,
                        "Single-image capture"
                    },
                    {
                        CACaptureMode.Timelapse,
                        "Continuous image capture with interval"
                    },
                    {
                        CACaptureMode.Timer,
                        "Capture after countdown"
                    },
                    {
                        CACaptureMode.Video,
                        "Record live action"
                    },
                    {
                        CACaptureMode.Multi,
                        "Capture multiple images simultaneously"
                    }
                };
                // The dictionary indexer throws KeyNotFoundException for a mode without an entry,
                // and each of the four offered modes has one. The English text is the key handed
                // to CALocalize.Localize.
                this.Label = CALocalize.Localize(labels[this.mCaptureMode]);
            };
        }



        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
        }

    }
}
