/*
 * Shows a horizontally scrolling strip of fixed-width cells, one per CASelectionItem, and turns
 * the scroll offset into either a chosen item or, when mIsContinous is set, a value between
 * mMinimumValue and mMaximumValue. Prepare can build the items from a minimum, maximum and step,
 * after which SetSelectionItems creates the cells, pads the strip and hooks up the scroll and
 * pointer handlers. A selection is applied by scrolling: SetSelectedIndex and SetSelectedValue
 * compute an offset, and SliderScrollView_ViewChanged maps each offset back to an index or value
 * and reports it through DidSelectItemBlock or DidChangeBlock. Pointer handlers drag the strip,
 * snap it on release and jump to a tapped cell, and width changes reapply the stored selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Input;
using calvirix.stopmotionstudio.log;
using Stop_Motion_Studio.Util;
using Stop_Motion_Studio.UI.Configuration;
using Stop_Motion_Studio.Configuration;

namespace StopMotionStudio.Configuration
{
    public partial class CASliderSelectionViewControl : UserControl, ICAConfigurationControl
    {
        /// <summary>
        /// Every offset and index calculation assumes each cell is this wide, so cell i starts 35 *
        /// i into the run of cells.
        /// </summary>
        private const double cellWidth = 35;
        public double mMinimumValue = 0;
        public double mMaximumValue = 0;
        /// <summary>
        /// When this is zero, Prepare builds no items.
        /// </summary>
        public double mStepValue = 0;
        /// <summary>
        /// Last value set or scrolled to in continuous mode; it is reapplied after width changes
        /// and on pointer release.
        /// </summary>
        public double mValue = 0;
        public bool mIsContinous = false;
        public string mDefaultLabel = "";
        /// <summary>
        /// Index of the item under the current offset in discrete mode; it is reapplied after width
        /// changes and on pointer release.
        /// </summary>
        private int mSelectedItemPosition;
        private List<CASelectionItem> mItems = new List<CASelectionItem>();
        /// <summary>
        /// Called with the new value each time the view changes in continuous mode.
        /// </summary>
        public Action<double> DidChangeBlock;
        /// <summary>
        /// Called with the item under the current offset each time the view changes in discrete
        /// mode.
        /// </summary>
        public Action<CASelectionItem> DidSelectItemBlock;

        public CASliderSelectionViewControl()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Builds one item per step from mMinimumValue up to mMaximumValue and passes them to
        /// SetSelectionItems, so the bounds and the step must be set first.
        /// </summary>
        public void Prepare()
        {
            var items = new List<CASelectionItem>();
            if (mStepValue != 0)
            {
                // Covert the step values to integer
                var intValues = (int)(((decimal)mMaximumValue - (decimal)mMinimumValue) / (decimal)mStepValue) + 1;

                // With minimum 0, maximum 1 and step 0.1, the decimal division gives exactly 10,
                // so there are 11 items; the count is truncated, so a step that does not divide
                // the range stops at the last whole step below the maximum.
                for (int i = 0; i < intValues; i++)
                {
                    var item = new CASelectionItem((float)i);

                    // Steps below 1 keep the double as the identifier and add a percent sign to
                    // its text; larger steps truncate the step to int, so a step of 2.5 advances
                    // by 2 while the item count still comes from 2.5.
                    if (mStepValue < 1)
                    {
                        var percentageValue = mMinimumValue + i * mStepValue;
                        item.Identifier = percentageValue;
                        item.SetName(string.Format("{0}%", percentageValue));
                    }
                    else
                    {
                        var intValue = (int)(mMinimumValue + i * (int)mStepValue);
                        item.SetName(string.Format("{0}", intValue));
                        item.Identifier = intValue;
                    }
                    items.Add(item);
                }
            }

            SetSelectionItems(items);
        }

        /// <summary>
        /// Replaces the item list, adds one fixed-size cell per item to StackTimeline and marks the
        /// first and last cells, then subscribes the handlers that tie scrolling to selection.
        /// </summary>
        public void SetSelectionItems(List<CASelectionItem> items)
        {
            mItems = items;

            for (int i = 0; i < mItems.Count; i++)
            {
                var item = mItems[i];
                CASliderCaruselCell configView = new CASliderCaruselCell()
                {
                    Width = cellWidth,
                    Height = 60,
                };
                configView.Label = item.Label;
                configView.isFirst = i == 0;
                configView.isLast = i == mItems.Count - 1;
                StackTimeline.Children.Add(configView);
            }

            // Add placeholder for scrollview
            double placeHolderWidth = 600;
            // Two 300-wide spacers surround the cells, so an offset of 35 * i + 17.5 puts the
            // centre of cell i 300 pixels from the viewport's left edge; that is its midpoint when
            // the viewport is 600 wide, and the end cells can reach that spot too.
            var beforeview = new Viewbox();
            beforeview.Width = placeHolderWidth * 0.5;
            StackTimeline.Children.Insert(0, beforeview);
            var afterview = new Viewbox();
            afterview.Width = placeHolderWidth * 0.5;
            StackTimeline.Children.Add(afterview);

            this.LayoutUpdated += CASliderSelectionViewControl_LayoutUpdated;
            SliderScrollView.PointerMoved += SliderScrollView_PointerMoved;
            SliderScrollView.PointerPressed += SliderScrollView_PointerPressed;
            SliderScrollView.ViewChanged += SliderScrollView_ViewChanged;
            SliderScrollView.PointerReleased += SliderScrollView_PointerReleased;
            SliderScrollView.Tapped += SliderScrollView_Tapped;
            SliderScrollView.Loaded += SliderScrollView_Loaded;
        }

        /// <summary>
        /// Offsets only make sense once the scroll viewer has a width, so the stored value or index
        /// is applied again whenever that width changes to a non-zero value; lastWidth starts at 0,
        /// so the first real layout triggers this.
        /// </summary>
        private void CASliderSelectionViewControl_LayoutUpdated(object sender, object e)
        {
            if (SliderScrollView.ActualWidth != lastWidth && (SliderScrollView.ActualWidth > 0))
            {
                lastWidth = SliderScrollView.ActualWidth;
                if (mIsContinous)
                {
                    SetSelectedValue(mValue);
                }
                else
                {
                    SetSelectedIndex(mSelectedItemPosition);
                }
            }
        }

        /// <summary>
        /// Subtracts half the viewer width to undo the leading spacer and divides by the cell
        /// width, e.g. a tap at x = 405 in a 600-wide viewer gives (405 - 300) / 35 = 3; the result
        /// is clamped to the item range and scrolled to with animation.
        /// </summary>
        private void SliderScrollView_Tapped(object sender, TappedRoutedEventArgs e)
        {
            DLog.Debug("Tapped");
            var location = e.GetPosition(this.StackTimeline);
            var index = (int)((location.X - SliderScrollView.ActualWidth * 0.5) / cellWidth);
            index = Math.Max(0, index);
            index = Math.Min(index, mItems.Count - 1);

            SetSelectedIndex(index, true);
        }

        /// <summary>
        /// Ends a drag by snapping: discrete mode jumps without animation to the centre of the item
        /// found during ViewChanged, and continuous mode scrolls with animation to the last value.
        /// </summary>
        private void SliderScrollView_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            if (mIsContinous == false)
            {
                SetSelectedIndex(mSelectedItemPosition);
            }
            else
            {
                SetSelectedValue(mValue, true);
            }
        }

        public string Info
        {
            set
            {
                InfoLabel.Text = value;
            }
        }

        public string Label
        {
            set
            {
                ConfigurationPanel.SelectionItemText = value;
            }
        }

        public void SetEnabled(bool isEnabled)
        {
            if (isEnabled == true)
            {
                SliderScrollView.Opacity = 1;
                SliderScrollView.IsEnabled = true;
                SliderMiddeMarker.Opacity = 1;
            }
            else
            {
                SliderMiddeMarker.Opacity = 0.5;
                SliderScrollView.Opacity = 0.5;
                SliderScrollView.IsEnabled = false;
            }
        }

        public Visibility isSliderShown
        {
            set
            {
                SliderScrollView.Visibility = value;
                SliderMiddeMarker.Visibility = value;
            }
        }

        public Visibility isInfoShown
        {
            set
            {
                InfoLabel.Visibility = value;
            }
        }

        private void SliderScrollView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// An identifier that matches no item gives -1, which SetSelectedIndex logs and ignores.
        /// </summary>
        public void SetSelectedIdentifier(object selectedIdentifier)
        {
            var itemIndex = GetIndexForIdentifier(selectedIdentifier);
            SetSelectedIndex(itemIndex);
        }

        public void SetSelectedValue(double value)
        {
            SetSelectedValue(value, false);
        }

        /// <summary>
        /// Maps the value linearly onto the run of cells: with 11 items, minimum 0, maximum 1 and
        /// value 0.5, the run is 350 wide, the fraction 0.5 gives 175, and adding half a cell gives
        /// offset 192.5. The last ChangeView argument disables animation, hence !animated.
        /// </summary>
        public void SetSelectedValue(double value, bool animated)
        {
            // Calculate the % of the value scale;
            mValue = value;
            var maxWidth = (mItems.Count - 1) * cellWidth;
            var range = mMaximumValue - mMinimumValue;
            var currentPerc = (value - mMinimumValue) / range;
            var newPosX = maxWidth * currentPerc;
            // Compensate for the cellposition offset
            newPosX = newPosX + (cellWidth * 0.5f);

            SliderScrollView.ChangeView(newPosX, 0, 1, !animated);
        }

        public CAIconProvider.CAIcon Icon;
        public string Title;

        public CAIconProvider.CAIcon GetIcon()
        {
            return Icon;
        }

        public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// Compares identifiers first by reference and then with Equals, so boxed numbers of the
        /// same type and value match; the first match wins and -1 means none.
        /// </summary>
        protected int GetIndexForIdentifier(object identifier)
        {
            foreach (var item in mItems)
            {
                if (item.Identifier == identifier)
                {
                    return mItems.IndexOf(item);
                }


                if (item.Identifier.Equals(identifier))
                {
                    return mItems.IndexOf(item);
                }
            }
            DLog.Debug(string.Format("Identifier not found. {0} ", identifier));
            return -1; // Nothing found
        }

        protected void SetSelectedIndex(int index)
        {
            SetSelectedIndex(index, false);
        }

        /// <summary>
        /// Out-of-range indexes, including -1 from a failed lookup, are only logged; otherwise the
        /// index is stored and the view scrolls so the cell centre sits at offset 35 * index +
        /// 17.5.
        /// </summary>
        protected void SetSelectedIndex(int index, bool animated)
        {
            if (index < 0 || index >= mItems.Count())
            {
                DLog.Debug(string.Format("Index is out of bounds. {0} of {1}", index, mItems.Count()));
                return;
            }

            mSelectedItemPosition = index;
            SliderScrollView.ChangeView(cellWidth * index + (cellWidth * 0.5f), 0, 1, !animated);
        }

        /// <summary>
        /// Runs for every offset change, including those caused by ChangeView, so a selection made
        /// in code also reaches the callbacks.
        /// </summary>
        private void SliderScrollView_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            if (mIsContinous == true)
            {
                // Reverses SetSelectedValue: it subtracts half a cell, divides by the width of the
                // run and scales into the range, then clamps offsets beyond either end to the
                // bounds.
                var maxWidth = (mItems.Count - 1) * cellWidth;
                var currentPerc = (SliderScrollView.HorizontalOffset - cellWidth * 0.5f) / maxWidth;
                double newValue = (mMaximumValue - mMinimumValue) * currentPerc + mMinimumValue;
                newValue = Math.Max(newValue, mMinimumValue);
                newValue = Math.Min(newValue, mMaximumValue);

                if (newValue >= mMinimumValue && newValue <= mMaximumValue)
                {
                    mValue = newValue;
                    DidChangeBlock?.Invoke(mValue);
                }
            }
            else
            {
                // Selection type
                DLog.Debug($"Offset: {SliderScrollView.HorizontalOffset}");
                // Rounds to the nearest cell centre, e.g. offset 100 gives (100 - 17.5) / 35 ≈
                // 2.36, which is index 2; the index is clamped before the callback.
                var indexing = (int)Math.Round((SliderScrollView.HorizontalOffset - cellWidth * 0.5f) / cellWidth);

                // Sanity index check
                var sanityIndex = indexing;
                sanityIndex = Math.Max(0, sanityIndex);
                sanityIndex = Math.Min(sanityIndex, mItems.Count - 1);

                mSelectedItemPosition = sanityIndex;

                if (DidSelectItemBlock != null)
                {
                    DidSelectItemBlock(mItems[mSelectedItemPosition]);
                }

                DLog.Debug($"Selected Index: {indexing}");
            }
        }



        /// <summary>
        /// Picks a step from the size of maxValue using strict thresholds, e.g. 800 gives 25 and
        /// exactly 500 gives 10.
        /// </summary>
        protected float GetStepValue(float maxValue)
        {
            if (maxValue > 5000)
                return 250;

            if (maxValue > 1000)
                return 100;

            if (maxValue > 500)
                return 25;

            if (maxValue > 250)
                return 10;

            if (maxValue > 100)
                return 5;

            if (maxValue > 10)
                return 1;

            if (maxValue > 5)
                return 0.5f;

            return 0.1f;
        }

        // Dragging
        double mOffset;
        /// <summary>
        /// Records where a left-button press landed in strip coordinates, as the reference point
        /// for dragging.
        /// </summary>
        private void SliderScrollView_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed == true)
            {
                var stackPosition = e.GetCurrentPoint(StackTimeline);
                mOffset = stackPosition.Position.X;
            }
        }

        /// <summary>
        /// Shifts the offset by how far the pointer has moved from the recorded strip position,
        /// e.g. pressed at 400 and now at 390 raises the offset by 10; as the strip scrolls, the
        /// pointer's strip position moves back toward 400, so the grabbed point follows the
        /// pointer. ChangeView runs without animation and only when the offset actually differs.
        /// </summary>
        private void SliderScrollView_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed == true)
            {
                var stackPosition = e.GetCurrentPoint(StackTimeline);
                var newOffset = SliderScrollView.HorizontalOffset + (mOffset - stackPosition.Position.X);
                if (newOffset != SliderScrollView.HorizontalOffset)
                {
                    SliderScrollView.ChangeView(newOffset, 0, 1, true);
                }
            }
        }

        /// <summary>
        /// Returns the item whose float or int identifier is closest to value, starting from the
        /// first item, or null for a null or empty list; the strict comparison keeps the earlier
        /// item on ties, and identifiers of other types count as 0 in both distances.
        /// </summary>
        protected CASelectionItem FindClosestMatch(float value, List<CASelectionItem> items)
        {
            if (items == null || items.Count == 0)
                return null;

            var closestItems = items[0];
            foreach (var item in items)
            {
                float itemValue = 0;
                float lastValue = 0;

                if (item.Identifier is float)
                {
                    itemValue = (float)item.Identifier;
                    lastValue = (float)closestItems.Identifier;
                }

                if (item.Identifier is int)
                {
                    itemValue = (int)item.Identifier;
                    lastValue = (int)closestItems.Identifier;
                }

                if (Math.Abs(itemValue - value) < Math.Abs(lastValue - value))
                {
                    closestItems = item;
                }
            }
            return closestItems;
        }

        protected CAConfigurationPanel ConfigurationPanel
        {
            get
            {
                return ConfigurationPanelInternal;
            }
        }

        /// <summary>
        /// Width of SliderScrollView when the selection was last reapplied.
        /// </summary>
        double lastWidth = 0;
    }
}
