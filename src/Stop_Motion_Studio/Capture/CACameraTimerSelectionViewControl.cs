/*
 * Offers a slider of countdown lengths and keeps the chosen one, in milliseconds, in mTimerValue.
 * The constructor builds 28 items in ascending order, selects the passed value and wires
 * DidSelectItemBlock to UpdateTimer, which stores each new selection. Cancel and commit are empty
 * and no label is written, so the public field is the only result.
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
    //     The control view for the selection of timer setting.
    public sealed class CACameraTimerSelectionViewControl : CASliderSelectionViewControl,

        ICAConfigurationCancelable
    {

        public int mTimerValue;

        //
        // Summary:
        //     Constructor.
        public CACameraTimerSelectionViewControl(int timerValue)
        {
            this.InitializeComponent();
            this.Icon = CAIconProvider.CAIcon.Timer;
            this.Title = CALocalize.LocalizedString("Timer");
            mTimerValue = timerValue;
            List<CASelectionItem> items1 = new List<CASelectionItem>();
            // Covers one to four seconds, giving identifiers 1000 to 4000 ms with names formatted
            // from the seconds.
            for (int index = 1; index < 5; ++index)
            {
                CASelectionItem caSelectionItem = new CASelectionItem(index * 1000);
                caSelectionItem.SetName(CAFormatterUtil.GetFormatedMinuteSecondDuration(index));
                items1.Add(caSelectionItem);
            }
            // Covers 5 to 90 seconds in steps of five, 18 items; it stops at 90 because 95 fails
            // the test. For example, index 45 gives identifier 45000.
            for (int index = 5; index < 95; index += 5)
            {
                CASelectionItem caSelectionItem = new CASelectionItem(index * 1000);
                caSelectionItem.SetName(CAFormatterUtil.GetFormatedMinuteSecondDuration(index));
                items1.Add(caSelectionItem);
            }
            // Covers 5 to 30 minutes in steps of five, six items; index 5 gives identifier 300000
            // ms and a name formatted from 300 seconds.
            for (int index = 5; index < 35; index += 5)
            {
                CASelectionItem caSelectionItem = new CASelectionItem(index * 60 * 1000);
                caSelectionItem.SetName(CAFormatterUtil.GetFormatedMinuteSecondDuration(index * 60));
                items1.Add(caSelectionItem);
            }
            this.SetSelectionItems(items1);
            // mTimerValue has to use the same milliseconds as the identifiers to match an item,
            // e.g. 10000 for ten seconds.
            this.SetSelectedIdentifier(this.mTimerValue);
            this.DidSelectItemBlock = item =>
            {
                int identifier = (int)item.Identifier;
                this.UpdateTimer(identifier);
            };
        }

        private void UpdateTimer(double value)
        {
            // The cast truncates toward zero, and the int identifiers pass through unchanged.
            this.mTimerValue = (int)value;
        }
        //
        // Summary:
        //     Cancel the config.
        public void CancelConfiguration()
        {
        }

        //
        // Summary:
        //     Commit the current config.
        public void CommitConfiguration()
        {
        }


    }
}
