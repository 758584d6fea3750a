/*
 * Lets the user pick the movie speed from 1 to 30 frames per second and shows, while choosing, how
 * long the movie would run at that speed. The chosen value lives only in mCurrentValue until
 * CommitConfiguration writes it to the project, so CancelConfiguration has nothing to undo.
 * Project must be set before any selection is made, because both the label and the commit read
 * from the project.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;

namespace StopMotionStudio.FrameEditor.ProjectSettings
{
    public sealed partial class CAFPSSettingsSettingsViewControl : CASliderSelectionViewControl, Stop_Motion_Studio.Configuration.ICAConfigurationCancelable
    {
        private int mCurrentValue;
        private CAProject mProject;
        public CAProject Project
        {
            set
            {
                mProject = value;
                mCurrentValue = mProject.FPS;
                SetSelectedIdentifier(mCurrentValue);
                // Each selection only refreshes mCurrentValue and the label; the project's FPS
                // stays unchanged until commit.
                DidSelectItemBlock = (CASelectionItem item) =>
                {
                    int speed = (int)item.Identifier;
                    UpdateSliderSpeed(speed);
                };
                UpdateSliderSpeed(mCurrentValue);
            }
        }

        public CAFPSSettingsSettingsViewControl()
        {
            this.InitializeComponent();
            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Speed;
            Title = CALocalize.LocalizedString("Speed");
            mIsContinous = false;
            mDefaultLabel = Title;

            List<CASelectionItem> items = new List<CASelectionItem>();
            for (int i = 1; i < 31; i++)
            {
                // The identifier is the int frame rate, which the selection callback casts back.
                var item = new CASelectionItem(i, null, string.Format("{0}", i));
                items.Add(item);
            }
            SetSelectionItems(items);
        }

        private void UpdateSliderSpeed(double value)
        {
            try
            {
                mCurrentValue = (int)value;

                // Running time is the expanded frame count divided by the rate; for example, 120
                // frames at 12 fps give 10 seconds.
                var duration = CAUtil.FormatDurationFromSeconds(mProject.GetFrameList().GetExpandedFrameList().Count / value);
                var speedInfo = string.Format("{0} {1} {2} FPS", duration, CALocalize.Localize("at"), value);
                var label = string.Format("{0} {1}", CALocalize.Localize("Movie Speed (frames/sec.)"), speedInfo);
                Label = label;
            }
            catch (Exception ex)
            {
                CAUtil.ShowErrorMessage(ex, "CAFrameEditor");
            }
        }

        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
            // A value of 0 or less is never written.
            if (mCurrentValue > 0) mProject.FPS = mCurrentValue;
        }
    }
}
