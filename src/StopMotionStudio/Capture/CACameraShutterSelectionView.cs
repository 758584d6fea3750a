/*
 * Builds the shutter-speed picker as a discrete list from the controller's shutter table, one item
 * per key labelled with its text. Items follow the ascending key order that GetExposureValues
 * produces, so the shortest exposure appears first. The current value is preselected by
 * identifier, and a pick sends its key to SetExposureValue.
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

    public sealed partial class CACameraShutterSelectionView : CASliderSelectionViewControl
    {
        private CACameraController mCaptureSource;

        public CACameraShutterSelectionView()
        {
            this.InitializeComponent();
            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.ShutterSpeed;
            Title = CALocalize.LocalizedString("Shutter");
        }

        public void PrepareForCaptureSource(CACameraController captureSource)
        {
            mCaptureSource = captureSource;

            // The default controller reports 0, which is not a table key, so no item carries that
            // identifier.
            int currentValue = captureSource.GetExposureValue();

            this.mValue = currentValue;
            this.mIsContinous = false;

            var selectionItems1 = new List<CASelectionItem>();
            var values = mCaptureSource.GetExposureValues();
            foreach (var key in values.Keys)
            {
                var value = values[key];
                var selectionItem = new CASelectionItem(key, null, value);
                selectionItems1.Add(selectionItem);
            }
            SetSelectionItems(selectionItems1);
            SetSelectedIdentifier(currentValue);

            DidSelectItemBlock = (item) =>
            {
                // The identifier is the table key itself, so the same number goes back to the
                // controller.
                int value = (int)item.Identifier;
                mCaptureSource.SetExposureValue(value);
            };
        }
    }
}
