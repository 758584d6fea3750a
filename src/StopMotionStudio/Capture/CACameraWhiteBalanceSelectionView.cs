/*
 * Shows the white-balance presets offered by a camera controller and applies the one the user
 * picks. PrepareForCaptureSource builds one item per key of the controller's value map, selects
 * the current value, and installs a block that passes the chosen integer key to
 * SetWhiteBalanceValue. Keys double as identifiers, so each key must be an int.
 */
using System.Collections.Generic;
using Stop_Motion_Studio.UI.Configuration;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Capture.EDS_Camera;
using StopMotionStudio.Capture.XPC;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using WinRT;

namespace StopMotionStudio.Capture
{
    public class CACameraWhiteBalanceSelectionView : CASelectionViewControl
    {
        private CACameraController mCaptureSource;

        public CACameraWhiteBalanceSelectionView()
        {
            this.InitializeComponent();
            Title = CALocalize.Localize("White Balance");
            this.Icon = CAIconProvider.CAIcon.WhiteBalance;
        }

        public void PrepareForCaptureSource(CACameraController captureSource)
        {
            // Keys are the controller's white-balance values: 1 and 0 map to the auto and locked
            // icons, and 3000 to 8000 map to their own icons.
            var iconMapping = new Dictionary<int, CAIconProvider.CAIcon>();
            iconMapping.Add(1, CAIconProvider.CAIcon.WBAuto);
            iconMapping.Add(0, CAIconProvider.CAIcon.WBLocked);
            iconMapping.Add(3000, CAIconProvider.CAIcon.WB3000);
            iconMapping.Add(4000, CAIconProvider.CAIcon.WB4000);
            iconMapping.Add(5000, CAIconProvider.CAIcon.WB5000);
            iconMapping.Add(6000, CAIconProvider.CAIcon.WB6000);
            iconMapping.Add(7000, CAIconProvider.CAIcon.WB7000);
            iconMapping.Add(8000, CAIconProvider.CAIcon.WB8000);

            mCaptureSource = captureSource;
            var currentValue = captureSource.GetWhiteBalanceValue();
            var theItems = new List<CASelectionItem>();

            var values = mCaptureSource.GetWhiteBalanceValues();

            foreach (var value in values.Keys)
            {
                var text = values[value];
                // XPC and EDS cameras show their text as is, without an icon or localization. All
                // other controllers get localized text plus an icon looked up by key, so a key
                // outside iconMapping throws KeyNotFoundException.
                if (mCaptureSource is CAXPCCamera || mCaptureSource is CAEDSCamera)
                {
                    CASelectionItem item = new CASelectionItem(value, null, null, text);
                    theItems.Add(item);
                }
                else
                {
                    CASelectionItem item = new CASelectionItem(value, CALocalize.LocalizedString(text), iconMapping[value]);
                    theItems.Add(item);
                }
            }

            SetItems(theItems);
            // Selection matches by identifier, so the controller's current value must be one of
            // the listed keys to show as selected.
            this.SetSelectedIdentifier(mCaptureSource.GetWhiteBalanceValue());

            this.DidChangeBlock = (CASelectionItem item) =>
            {
                var value = (int)item.Identifier;
                mCaptureSource.SetWhiteBalanceValue(value);
            };
        }

        protected override void RenderTextBlock(Microsoft.UI.Xaml.Controls.TextBlock textBlock,
            CASelectionItem item)
        {
            base.RenderTextBlock(textBlock, item);
            textBlock.Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["CASelectionViewItemFontSmallStyle"];
        }
    }
}
