/*
 * Builds the manual-focus slider from the controller's lens range. The minimum, maximum and
 * current lens position set up a continuous slider whose step comes from GetStepValue, with one
 * labelled tick per step. Moving the slider locks the focus mode and then applies the new lens
 * position through the controller stored by PrepareForCaptureSource.
 */
namespace StopMotionStudio.Capture
{
    using System.Collections.Generic;
    using Microsoft.UI;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Documents;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Navigation;
    using StopMotionStudio.Capture;
    using StopMotionStudio.Configuration;

    using StopMotionStudio.Util;

    // To learn more about WinUI, the WinUI project structure,
    // and more about our project templates, see: http://aka.ms/winui-project-info.

    public sealed partial class CACameraFocusSelectionView : CASliderSelectionViewControl
    {
        private CACameraController mCaptureSource;

        public CACameraFocusSelectionView()
        {
            this.InitializeComponent();
            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Focus;
            Title = CALocalize.Localize("Focus");
        }

        public void PrepareForCaptureSource(CACameraController captureSource)
        {
            mCaptureSource = captureSource;

            var minFocus = captureSource.GetMinLensPosition();
            var maxFocus = captureSource.GetMaxLensPosition();
            var currentFocus = captureSource.GetCurrentLensPosition();
            float step = GetStepValue(maxFocus - minFocus);

            //Continous configuration of this slider.
            this.mMinimumValue = minFocus;
            this.mMaximumValue = maxFocus;
            this.mStepValue = step;
            this.mValue = currentFocus;
            this.mIsContinous = true;

            int steps = (int)((maxFocus - minFocus) / step);

            var selectionItems1 = new List<CASelectionItem>();
            for (int i = 0; i <= steps; i++)
            {
                // Each item is identified by its lens position truncated to int and named by its
                // step index. A range of 0 to 10 with step 2 gives positions 0, 2, … 10, named 0
                // to 5.
                var selectionItem = new CASelectionItem((int)(minFocus + (i * step)));
                selectionItem.SetName($"{i}");
                selectionItems1.Add(selectionItem);
            }
            SetSelectionItems(selectionItems1);
            SetSelectedValue(this.mValue);

            DidChangeBlock = (value) =>
            {
                // Focus is set to Locked before the position is sent, so the controller is in
                // locked focus when the new lens position arrives.
                mCaptureSource.SetFocusMode(CAFocusMode.Locked);
                mCaptureSource.SetLensPosition((float)value);
            };
        }
    }
}
