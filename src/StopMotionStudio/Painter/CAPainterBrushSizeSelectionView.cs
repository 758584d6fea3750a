/*
 * Offers the brush size as a stepped slider from 0 to 100 and passes each change to an action
 * supplied by the caller. SetAction must be called before the user first changes the value,
 * because the change callback calls the stored action directly. Cancel and commit do nothing, so a
 * new size takes effect as soon as it is chosen.
 */
using Stop_Motion_Studio.Configuration;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;

namespace StopMotionStudio.Painter
{
    internal class CAPainterBrushSizeSelectionView : CASliderSelectionViewControl, ICAConfigurationCancelable
    {
        Action<double> mAction;
        public CAPainterBrushSizeSelectionView()
        {
            InitializeComponent();
            Icon = CAIconProvider.CAIcon.BrushSize;
            mMinimumValue = 0;
            mMaximumValue = 100;
            mStepValue = 5;
            mValue = 1;
            mIsContinous = true;

            mDefaultLabel = String.Format("{0} - {1}", CALocalize.LocalizedString("Brush"), CALocalize.LocalizedString("Size"));

            // (100 - 0) / 5 gives 20, so the loop creates 21 items with values 0, 5, … 100,
            // labeled by their index "0" to "20".
            int numberOfItems = (int)((mMaximumValue - mMinimumValue) / mStepValue);
            List<CASelectionItem> items = new List<CASelectionItem>();
            for (int i = 0; i <= numberOfItems; ++i)
            {
                var item = new CASelectionItem((int)(mMinimumValue + i * mStepValue));
                item.SetName(String.Format("{0}", i));
                items.Add(item);
            }

            SetSelectionItems(items);
            SetSelectedValue(mValue);
            DidChangeBlock = (value) =>
            {
                mAction((double)value);
            };
        }

        internal void SetSize(double size)
        {
            SetSelectedValue(size, false);
        }

        public void SetAction(Action<double> action)
        {
            mAction = action;
        }

        public void CancelConfiguration()
        {
        }

        public void CommitConfiguration()
        {
        }
    }
}
