/*
 * Builds the ISO picker as a discrete list with one item per entry of the controller's ISO table,
 * in the dictionary's enumeration order. Each item is identified by the ISO key and labelled with
 * its text. The current ISO is preselected by identifier, and picking an item passes its key to
 * SetISOValue on the stored controller.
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

    public sealed partial class CACameraISOSelectionView : CASliderSelectionViewControl
    {
        private CACameraController mCaptureSource;

        public CACameraISOSelectionView()
        {
            this.InitializeComponent();
            Title = CALocalize.Localize("ISO");
            Icon = Stop_Motion_Studio.Util.CAIconProvider.CAIcon.ISO;
        }

        public void PrepareForCaptureSource(CACameraController captureSource)
        {
            mCaptureSource = captureSource;

            // When the current value is not a table key (the default controller returns 0), no
            // item carries that identifier.
            int currentValue = captureSource.GetISOValue();

            this.mValue = currentValue;
            this.mIsContinous = false;

            var selectionItems1 = new List<CASelectionItem>();
            var values = mCaptureSource.GetISOValues();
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
                // The identifier is the ISO key itself, not a list index.
                int value = (int)item.Identifier;
                mCaptureSource.SetISOValue(value);
            };
        }
    }
}
