/*
 * Wraps a ListView of CASelectionItem values with a header, a footer, a help link and an optional
 * extra view. Prepare localizes the texts, binds the list and preselects the item marked Selected.
 * A user's choice is reported through NotifySelectionChanged, and a help-link click through
 * NotifyHelpLinkClicked. The control reads each item's Selected flag but never changes it.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Stop_Motion_Studio.Configuration;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Windows.Foundation;
using Windows.UI;
using WinRT.Interop;

namespace Stop_Motion_Studio.UI
{
    public sealed partial class CAGroupedTableView : UserControl
    {
        public delegate void NotifySelectionChangedDelegate(Object sender, CASelectionItem items);

        public delegate void NotifyHelpLinkDelegate();

        public CAGroupedTableView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set header Title header footer.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="footer">Footer.</param>
        /// <param name="items">Items.</param>
        public void Prepare(string title, string footer, List<CASelectionItem> items)
        {
            // A null title or footer leaves the existing label text unchanged; the header is
            // uppercased after it is localized.
            if (title != null)
                LabelHeader.Text = CALocalize.Localize(title).ToUpper();

            if (footer != null)
                LabelFooter.Text = CALocalize.Localize(footer);

            // Label and Description are overwritten in place with their localized text, so the
            // caller's item objects change. The items list must not be null, or the loop throws.
            foreach (var item in items)
            {
                item.Label = CALocalize.Localize(item.Label);
                item.Description = CALocalize.Localize(item.Description);
            }

            ListView.ItemsSource = items;

            // The item marked Selected is shown as chosen without telling subscribers.
            ListView.SelectedItem = items.Find(item => item.Selected);
        }

        /// <summary>
        /// Places the view in row 1 of MyGrid; each call adds another child rather than replacing
        /// the previous one.
        /// </summary>
        public void SetCustomView(FrameworkElement view)
        {
            Grid.SetRow(view, 1);
            MyGrid.Children.Add(view);
        }

        public void SetHelpLink(string helpLinkLabel)
        {
            LabelHelpLink.Text = CALocalize.Localize(helpLinkLabel);
        }

        public void SetSelectedListViewItem(CASelectionItem item)
        {
            // A null item, or one not in the bound list, clears the selection instead of failing.
            // The SelectionChanged handler then returns without notifying.
            if (item == null || !ListView.Items.Contains(item))
            {
                ListView.SelectedIndex = -1;
                return;
            }

            ListView.SelectedItem = item;
        }

        private void ListView_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection also raises this event, but subscribers are not told, nor are
            // they for the item marked Selected, which is the stored choice. Selecting any other
            // item through SetSelectedListViewItem does notify them.
            if (ListView.SelectedItem == null)
                return;

            var obj = ListView.SelectedItem as CASelectionItem;
            if (obj != null && !obj.Selected && NotifySelectionChanged != null)
            {
                NotifySelectionChanged(this, obj);
            }
        }

        /// <summary>
        /// Raises NotifyHelpLinkClicked only when something has subscribed to it.
        /// </summary>
        private void HelpLink_Click(Object sender, RoutedEventArgs e)
        {
            if (NotifyHelpLinkClicked != null)
            {
                NotifyHelpLinkClicked();
            }
        }

        public event NotifySelectionChangedDelegate NotifySelectionChanged;
        public event NotifyHelpLinkDelegate NotifyHelpLinkClicked;

        /// <summary>
        /// Applies the same header handling as Prepare, without touching the footer or the items.
        /// </summary>
        internal void SetHeader(string headerText)
        {
            if (headerText != null)
                LabelHeader.Text = CALocalize.Localize(headerText).ToUpper();
        }
    }
}
