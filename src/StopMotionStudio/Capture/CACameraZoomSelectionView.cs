/*
 * Drives a camera's zoom from a continuous slider limited to 1x through the smaller of the device
 * maximum and 10x, in 0.25 steps. The configuration panel gets one button per virtual-device
 * switch-over level. Moving the slider clears those buttons and sets the zoom. Pressing a button
 * moves the slider to that level, passing true to SetSelectedValue.
 */
using System;
using System.Collections.Generic;
using Stop_Motion_Studio.UI.Configuration;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using WinRT;


namespace StopMotionStudio.Capture
{
    public sealed class CACameraZoomSelectionView : CASliderSelectionViewControl
    {
        private CACameraController mCaptureSource;

        public CACameraZoomSelectionView()
        {
            this.InitializeComponent();
            Icon = CAIconProvider.CAIcon.Zoom;
            Title = CALocalize.Localize("Zoom");
        }

        public void PrepareForCaptureSource(CACameraController captureSource)
        {

            mCaptureSource = captureSource;

            var theValue = captureSource.GetCurrentZoomFactor();
            // Zoom values below 1 are raised to 1 so the starting value stays inside the slider
            // range.
            theValue = System.Math.Max(theValue, 1.0f);

            float minValue = 1.0f;
            float maxValue = (captureSource.GetMaxZoomFactor() > 10) ? 10.0f : captureSource.GetMaxZoomFactor();
            // A device reporting 1x or less gets a zero-width range, which yields a single item.
            if (maxValue <= minValue)
            {
                maxValue = minValue;
            }
            var theStepValue = 0.25f;

            // Example: a maximum of 3.0 gives (3.0 - 1.0) / 0.25 = 8, so the loop makes 9 items; a
            // maximum of 10 gives 36 intervals and 37 items.
            var countItems = (int)((maxValue - minValue) / theStepValue);
            
            mMinimumValue = minValue;
            mMaximumValue = maxValue;
            mStepValue = theStepValue;
            mValue = theValue;
            mIsContinous = true;

            var theItems = new List<CASelectionItem>();
            for (var i = 0; i <= countItems; i++)
            {
                var itemSelected = new CASelectionItem((int)(minValue + (i * theStepValue)));
                // Only even steps get a label, so the labels read 1.0x, 1.5x, 2.0x and so on,
                // while odd steps stay blank.
                if (i % 2 == 0)
                {
                    itemSelected.SetName(string.Format("{0:0.0}x", minValue + (i * theStepValue)));
                }
                else
                {
                    itemSelected.SetName("");
                }
                theItems.Add(itemSelected);
            }

            SetSelectionItems(theItems);

            // Button identifiers are the levels as doubles, which MiddleButtonSelected unboxes
            // directly.
            var deviceSwitchLevels = mCaptureSource.GetVirtualDeviceSwitchOverVideoZoomFactors();
            foreach (double level in deviceSwitchLevels)
            {
                ConfigurationPanel.AddButton(String.Format("{0:0.0}x", level), level);
            }

            DidChangeBlock = (value) =>
            {
                ConfigurationPanel.DeselectButtons();
                mCaptureSource.SetZoomFactor((float)value);
            };

            ConfigurationPanel.MiddleButtonAction = (identifier) => { MiddleButtonSelected(identifier); };
        }

        public void MiddleButtonSelected(object identifier)
        {
            double didx = (double)identifier;
            SetSelectedValue(didx, true);
        }
    }
}
