/*
 * Base page for the settings lists. A subclass's Prepare fills items, identifier, footer and
 * selectedItem, then calls this Prepare, which builds a CAGroupedTableView inside ContentStack. A
 * picked row goes through DidSelectItem, whose base version empties ContentStack and items and
 * calls Prepare again, so the page reloads from the stored settings. The constructor calls Prepare
 * once, so every page builds its content as soon as it is created.
 */
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace Stop_Motion_Studio.Settings
{
    public partial class CASettingsItemsViewPage : Page
    {
        /// <summary>
        /// Replaced on every Prepare; SetName and the event handlers always use the current one.
        /// </summary>
        private CAGroupedTableView formatOptionsView;

        protected string headerText;
        protected string footerText;

        /// <summary>
        /// Settings key that subclasses read and write; the base page itself never uses it.
        /// </summary>
        protected string identifier;
        protected string helpLinkLabel;
        protected string helpLink;

        protected CASelectionItem selectedItem;
        /// <summary>
        /// Subclasses that Add rather than assign depend on the Clear in DidSelectItem to avoid
        /// repeated entries.
        /// </summary>
        protected List<CASelectionItem> items = new List<CASelectionItem>();

        public CASettingsItemsViewPage()
        {
            InitializeComponent();

            Prepare();
        }

        protected virtual FrameworkElement GetCustomView()
        {
            return null;
        }

        /// <summary>
        /// Stores the header for later rebuilds and, when a view already exists, updates it at
        /// once.
        /// </summary>
        public void SetName(String name)
        {
            headerText = name;

            if (formatOptionsView != null)
            {
                formatOptionsView.SetHeader(name);
            }
        }

        /// <summary>
        /// Returns the first item whose Identifier equals the value, or null. A boxed int 3 equals
        /// 3 but not 3L or "3", so callers must pass the same type the items were built with.
        /// </summary>
        protected CASelectionItem GetItemWithIdentifier(object identifier)
        {
            foreach (CASelectionItem item in items)
            {
                if (item.Identifier.Equals(identifier))
                {
                    return item;
                }
            }
            return null;
        }

        protected virtual void DidSelectItem(CASelectionItem item)
        {
            // Both are cleared before Prepare runs: otherwise the old table would stay above the
            // new one and added items would repeat.
            ContentStack.Children.Clear();
            items.Clear();
            Prepare();
        }

        public virtual void Prepare()
        {
            // Only the matching item is flagged; the table sees the flag through the items it
            // receives.
            if (selectedItem != null)
            {
                selectedItem.Selected = true;
            }

            formatOptionsView = new CAGroupedTableView();
            // Each new view gets its own subscription; the previous view leaves the page through
            // ContentStack.Children.Clear.
            formatOptionsView.NotifySelectionChanged += FormatOptionsView_NotifySelectionChanged;
            ContentStack.Children.Add(formatOptionsView);

            formatOptionsView.Prepare(headerText, footerText, items);

            // The help link is wired only when a subclass has set a label.
            if (helpLinkLabel != null)
            {
                formatOptionsView.SetHelpLink(helpLinkLabel);
                formatOptionsView.NotifyHelpLinkClicked += FormatOptionsView_NotifyHelpLinkClicked;
            }

            // Called after the table is prepared, so a subclass's custom view goes into a view
            // that already has its header, footer and items.
            FrameworkElement customView = GetCustomView();
            if (customView != null)
            {
                formatOptionsView.SetCustomView(customView);
            }
        }

        private void FormatOptionsView_NotifyHelpLinkClicked()
        {
            CAHelpUtil.ShowHelpLink(helpLink);
        }

        void FormatOptionsView_NotifySelectionChanged(object sender, CASelectionItem item)
        {
            // The list view's own selection is cleared first, leaving the item's Selected flag as
            // the only marker.
            formatOptionsView.SetSelectedListViewItem(null);
            DidSelectItem(item);
        }

    }
}
