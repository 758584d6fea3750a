/*
 * Presents a titled, localized list of CASelectionItem entries with an optional footer, an
 * optional custom view and a help link, and reports user actions through two events. Prepare
 * localizes the header, the footer and each item's label and description, then binds the list to
 * the ListView. A selection in the ListView raises NotifySelectionChanged, and a click on the help
 * link raises NotifyHelpLinkClicked.
 */
using System;
using System.Collections.Generic;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using calvirix.stopmotionstudio;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;

using Window = Microsoft.UI.Xaml.Window;

namespace Stop_Motion_Studio.UI
{
    public sealed partial class CAGroupedTableView : Microsoft.UI.Xaml.Controls.UserControl
    {
        public CAGroupedTableView()
        {
            this.InitializeComponent();
        }

        public delegate void NotifySelectionChangedDelegate(object sender, CASelectionItem items);
        public delegate void NotifyHelpLinkDelegate();

        public void Prepare(string title, string footer, List<StopMotionStudio.Configuration.CASelectionItem> items)
        {
            // A null title or footer leaves whatever text the label already has. The header is
            // localized first and then upper-cased.
            if (title != null)
            {
                this.LabelHeader.Text = CALocalize.Localize(title).ToUpper();
            }

            if (footer != null)
            {
                this.LabelFooter.Text = CALocalize.Localize(footer);
            }

            // Localizes the caller's items in place, so those same objects now hold translated
            // Label and Description values. Passing the same list again sends already localized
            // text through CALocalize a second time.
            foreach (StopMotionStudio.Configuration.CASelectionItem item in items)
            {
                item.Label = CALocalize.Localize(item.Label);
                item.Description = CALocalize.Localize(item.Description);
            }

            ListView.ItemsSource = items;
        }

        public void SetCustomView(FrameworkElement view)
        {
            // Places the view in row 1 of MyGrid. Each call adds another child rather than
            // replacing an earlier one.
            Grid.SetRow(view, 1);
            MyGrid.Children.Add(view);
        }

        public void SetHelpLink(string helpLinkLabel)
        {
            LabelHelpLink.Text = CALocalize.Localize(helpLinkLabel);
        }

        public void SetSelectedListViewItem(StopMotionStudio.Configuration.CASelectionItem item)
        {
            // Clears the selection when the item is null or is not among the bound items.
            // Otherwise, selecting it in code also raises SelectionChanged, which notifies
            // listeners.
            if (item == null || !ListView.Items.Contains(item))
            {
                ListView.SelectedIndex = -1;
            }
            else
            {
                ListView.SelectedItem = item;
            }
        }

        public event NotifySelectionChangedDelegate NotifySelectionChanged;
        public event NotifyHelpLinkDelegate NotifyHelpLinkClicked;

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection, or a selected object that is not a CASelectionItem, raises no
            // notification.
            if (ListView.SelectedItem != null)
            {
                CASelectionItem item = ListView.SelectedItem as CASelectionItem;
                if (item != null)
                {
                    // Notify the delegate of the selection change
                    if (NotifySelectionChanged != null)
                    {
                        NotifySelectionChanged(this, item);
                    }
                }
            }
        }

        private void HelpLink_Click(object sender, RoutedEventArgs e)
        {
            if (NotifyHelpLinkClicked != null)
            {
                NotifyHelpLinkClicked();
            }
        }

        internal void SetHeader(string? headerText)
        {
            if (headerText != null)
            {
                this.LabelHeader.Text = CALocalize.Localize(headerText).ToUpper();
            }
        }
    }
}
