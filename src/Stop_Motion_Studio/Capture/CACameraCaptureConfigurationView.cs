/*
 * Offers a slider of capture counts from 1 to 99 and keeps the chosen count in
 * mCaptureMultipleNumberOfImages. The constructor builds the items, selects the passed count and
 * writes the label through UpdateSliderSpeed. Each later selection runs the same method through
 * DidSelectItemBlock, so the field and the label stay in step. Cancel and commit do nothing, so
 * the count lives only in the public field.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using Stop_Motion_Studio.Configuration;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Windows.Foundation;

#nullable disable
namespace Stop_Motion_Studio.Capture
{
  internal class CACameraCaptureConfigurationView : CASliderSelectionViewControl, ICAConfigurationControl, ICAConfigurationCancelable
  {
    public int mCaptureMultipleNumberOfImages;

    public CACameraCaptureConfigurationView(int value)
    {
      this.InitializeComponent();
      this.Title = "Capture Multiple Frames";
      this.mCaptureMultipleNumberOfImages = value;
      this.mIsContinous = false;
      List<CASelectionItem> items = new List<CASelectionItem>();
      // Runs index 1 through 99, and each item's identifier is the count with the same number as
      // its name, e.g. identifier 12 named "12".
      for (int index = 1; index < 100; ++index)
      {
        CASelectionItem caSelectionItem = new CASelectionItem(index, null, string.Format("{0}", index));
        items.Add(caSelectionItem);
      }
      this.SetSelectionItems(items);
      this.SetSelectedIdentifier(this.mCaptureMultipleNumberOfImages);
      this.UpdateSliderSpeed(this.mCaptureMultipleNumberOfImages);
      this.DidSelectItemBlock = item =>
      {
        int identifier = (int) item.Identifier;
        this.UpdateSliderSpeed(identifier);
      };
    }

    private void UpdateSliderSpeed(double value)
    {
      this.mCaptureMultipleNumberOfImages = (int) value;
      // The strings file turns the "%d" of the translation into "{0}" for string.Format.
      string s = string.Format(CALocalize.Localize("Capture %d images at once."), this.mCaptureMultipleNumberOfImages);
      this.Label = s;
    }

    public void CancelConfiguration()
    {
    }

    public void CommitConfiguration()
    {
    }
  }
}
