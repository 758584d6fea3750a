/*
 * Builds the exposure-compensation slider for a camera controller. It reads the controller's
 * integer minimum, maximum and current compensation, configures a continuous slider with step 1
 * and adds one labelled tick per step. Moving the slider writes the value back through
 * SetExposureCompensation, and that write-back exists only after PrepareForCaptureSource has
 * stored the controller and assigned the callback.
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
    using calvirix.stopmotionstudio;
    using global::StopMotionStudio.Util;
    using StopMotionStudio.Util;


    // To learn more about WinUI, the WinUI project structure,
    // and more about our project templates, see: http://aka.ms/winui-project-info.

    public sealed partial class CACameraExposureSelectionView : CASliderSelectionViewControl
    {
        /// <summary>
        /// Kept so the change callback can reach the controller.
        /// </summary>
        private CACameraController mCaptureSource;

        public CACameraExposureSelectionView()
        {
            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.Exposure;
            Title = CALocalize.LocalizedString("Exposure Compensation");
        }

        public void PrepareForCaptureSource(CACameraController captureSource)
        {
            mCaptureSource = captureSource;

            var minExposure = captureSource.GetMinExposureCompensation();
            var maxExposure = captureSource.GetMaxExposureCompensation();
            var currentExposure = captureSource.GetCurrentExposureCompensation();
            var step = 1.0f;

            //Continous configuration of this slider.
            this.mMinimumValue = minExposure;
            this.mMaximumValue = maxExposure;
            this.mStepValue = step;
            this.mValue = currentExposure;
            this.mIsContinous = true;

            // With min -2 and max 2, steps is 4 and the loop makes five items, identified 0 to 4
            // and named -2, -1, 0, +1 and +2. Zero and negative values get no plus sign.
            int steps = (int)((maxExposure - minExposure) / step);

            var selectionItems1 = new List<CASelectionItem>();
            for (int i = 0; i <= steps; i++)
            {
                var selectionItem = new CASelectionItem(i);
                if ((int)(minExposure + (i * step)) <= 0)
                {
                    selectionItem.SetName($"{(int)(minExposure + (i * step))}");
                }
                else
                {
                    selectionItem.SetName($"+{(int)(minExposure + (i * step))}");
                }
                selectionItems1.Add(selectionItem);
            }
            SetSelectionItems(selectionItems1);
            SetSelectedValue(this.mValue);

            // The slider value goes straight to the controller, converted to float.
            DidChangeBlock = (value) =>
            {
                mCaptureSource.SetExposureCompensation((float)value);
            };
        }
    }
}
