/*
 * Hosts a sidebar of grouped selection lists next to a content frame and shows the content for
 * whichever item is chosen. Subclasses fill options and headers, whose entries pair up by index;
 * Prepare runs on Loaded, builds one CAGroupedTableView per group and restores the last selection.
 * Items are numbered across all groups in order, and that flat position is saved under a key built
 * from GetConfigurationTitle when the control unloads and read back on the next Prepare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using StopMotionStudio.Util;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Settings;

namespace StopMotionStudio.UI
{
    public partial class CASideBarMenuViewController : UserControl
    {
        /// <summary>
        /// Each inner list becomes one group view, and headers must hold an entry at the same
        /// index.
        /// </summary>
        protected List<List<CASelectionItem>> options = new List<List<CASelectionItem>>();
        protected List<string> headers = new List<string>();

        List<CAGroupedTableView> sidebarMenus;

        public CASideBarMenuViewController()
        {
            this.InitializeComponent();
        }

        // Class has to be prepared after the configurations are set!
        public virtual void Prepare()
        {
            // Starts a fresh list of group views; each one forwards its selection changes to
            // DidSelectItem.
            sidebarMenus = new List<CAGroupedTableView>();
            foreach (var item in options)
            {
                var groupView = new CAGroupedTableView();
                groupView.NotifySelectionChanged += SidebarGroup_NotifySelectionChanged;
                SidebarmenuStack.Children.Add(groupView);

                var items = item;
                groupView.Prepare(headers[options.IndexOf(item)], null, items);
                sidebarMenus.Add(groupView);
            }

            ShowLastSelected();
        }

        protected CASelectionItem mSelectedItem;
        /// <summary>
        /// Ignores the item that is already selected, highlights the item in every group, then runs
        /// the Tag if it is an Action; otherwise the Tag is taken as a Page type, created through
        /// its parameterless constructor and put into ContentFrame, and settings pages also receive
        /// the item label as their name.
        /// </summary>
        private void DidSelectItem(CASelectionItem item)
        {
            if (mSelectedItem == item)
            {
                return;
            }

            mSelectedItem = item;

            foreach (var group in sidebarMenus)
            {
                group.SetSelectedListViewItem(item);
            }

            if (item.Tag is Action)
            {
                Action action = (Action)item.Tag;
                action();
            }
            else
            {
                Page viewController = (Page)Activator.CreateInstance((Type)item.Tag);
                ContentFrame.Content = viewController;

                if (viewController is CASettingsItemsViewPage)
                {
                    var settingsView = viewController as CASettingsItemsViewPage;
                    settingsView.SetName(item.Label);
                }
            }
        }

        protected virtual void ShowDetailViewController(FrameworkElement element)
        {
            ContentFrame.Content = element;
        }

        private void SidebarGroup_NotifySelectionChanged(object sender, CASelectionItem item)
        {
            DidSelectItem(item);
        }

        /// <summary>
        /// Falls back to the first item of the first group when the stored position matches no
        /// item, and does nothing when there are no items.
        /// </summary>
        private void ShowLastSelected()
        {
            var lastSelectedIndex = CADataManager.IntValueForKey(string.Format("Configuration-index-{0}", GetConfigurationTitle()), 0);
            var lastSelected = GetItemPosition(lastSelectedIndex);

            if (lastSelected == null && (options.Any() && options[0].Any()))
            {
                lastSelected = options[0][0];
            }

            if (lastSelected != null)
            {
                DidSelectItem(lastSelected);
            }
        }


        public event EventHandler<object> Closed;

        protected virtual string GetConfigurationTitle()
        {
            return "Title";
        }

        /// <summary>
        /// Cancel and Done both raise Closed with true.
        /// </summary>
        protected void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Closed?.Invoke(this, true);
        }

        protected void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            Closed?.Invoke(this, true);
        }

        /// <summary>
        /// Saves the flat position of the current item so ShowLastSelected can restore it.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mSelectedItem != null)
            {
                CADataManager.SetObject(GetItemPosition(mSelectedItem), string.Format("Configuration-index-{0}", GetConfigurationTitle()));
            }
        }

        /// <summary>
        /// Counts items across groups in order, e.g. with groups of 3 and 2 items, position 4 is
        /// the second item of the second group; returns null past the end.
        /// </summary>
        private CASelectionItem GetItemPosition(int position)
        {
            int i = -1;
            foreach (var group in options)
            {
                foreach (var item in group)
                {
                    i++;
                    if (i == position)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reverses the lookup by position using reference equality; if the item is absent, it
        /// returns the total item count minus one.
        /// </summary>
        private int GetItemPosition(CASelectionItem item)
        {
            int i = -1;
            foreach (var group in options)
            {
                foreach (var currentItem in group)
                {
                    i++;
                    if (item == currentItem)
                    {
                        return i;
                    }
                }
            }

            return i;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Prepare();
        }
    }
}
