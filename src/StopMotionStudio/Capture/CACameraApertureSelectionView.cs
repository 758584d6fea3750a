/*
 * Shows the camera's aperture choices as a discrete slider selection and sends a chosen value back
 * to the camera controller. PrepareForCaptureSource must run before the control is used, because
 * it stores the controller, fills the items, marks the current value and installs the selection
 * callback.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System.Collections.Generic;

namespace StopMotionStudio.Capture;

public sealed partial class CACameraApertureSelectionView : CASliderSelectionViewControl
{
    private CACameraController mCaptureSource;

    public CACameraApertureSelectionView()
    {
        this.InitializeComponent();
        Title = CALocalize.Localize("Aperture");
        Icon = CAIconProvider.CAIcon.Aperture;
    }

    public void PrepareForCaptureSource(CACameraController captureSource)
    {
        mCaptureSource = captureSource;
        var apertureValue = captureSource.GetApertureValue();
        mValue = apertureValue;
        mIsContinous = false;
        mDefaultLabel = CALocalize.LocalizedString("Aperture");
        var items = new List<CASelectionItem>();
        var values = mCaptureSource.GetApertureValues();
        // Each dictionary key becomes the item identifier. SetSelectedIdentifier matches against
        // that identifier, and the callback later casts it back to int.
        foreach (int shutter in values.Keys)
        {
            var value = values[shutter];
            var item = new CASelectionItem(shutter, null, value);
            items.Add(item);
        }
        SetSelectionItems(items);
        SetSelectedIdentifier(mCaptureSource.GetApertureValue());
        DidSelectItemBlock = item =>
        {
            var newAperture = (int)item.Identifier;
            mCaptureSource.SetApertureValue(newAperture);
        };
    }
}
