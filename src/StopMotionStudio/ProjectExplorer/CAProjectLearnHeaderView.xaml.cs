/*
 * Shows a titled strip of help items in a grid with previous and next buttons, and passes a
 * clicked item to a handler the caller supplies. SetupSection must run first, because it binds the
 * collection and stores the handler. The grid shows the same ObservableCollection, so items added
 * or inserted later appear without rebinding.
 */
namespace StopMotionStudio.ProjectExplorer
{
    using System;
    using System.Collections.ObjectModel;

    using Windows.Foundation;

    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Media.Imaging;

    using calvirix.stopmotionstudio.log;
    using Stop_Motion_Studio.Capture;
    using Microsoft.UI.Input;
    using Microsoft.UI.Xaml.Media.Animation;

    public sealed partial class CAProjectLearnHeaderView : UserControl
    {
        private ObservableCollection<CAProjectHelpItem> helpItems { get; set; }
        /// <summary>
        /// Set only in SetupSection and called on every grid item click.
        /// </summary>
        private Action<CAProjectHelpItem> mClickHandler;

        public CAProjectLearnHeaderView()
        {
            this.InitializeComponent();
        }

        public void SetupSection(Action<CAProjectHelpItem> clickHandler, string title, ObservableCollection<CAProjectHelpItem> items)
        {
            this.headerLabel.Text = title;
            this.helpItems = items;
            // Set here as well, since the page may set up its header after the one-time binding ran.
            this.BannerGrid.ItemsSource = this.helpItems;
            this.mClickHandler = clickHandler;

            // The buttons show only when there are more than three items: 4 shows them, 3 hides
            // them. This check runs only here, so AddItem does not change it.
            this.PrevNextButtons.Visibility = this.helpItems.Count > 3 ? Visibility.Visible : Visibility.Collapsed;
        }
        public void AddItem(CAProjectHelpItem item)
        {
            this.helpItems.Add(item);
        }
        public void InsertItem(int index, CAProjectHelpItem item)
        {
            this.helpItems.Insert(index, item);
        }

        private void GridProjects_ItemClick(object sender, ItemClickEventArgs e)
        {
            DLog.Debug("Click Click!!!");
            // The as-cast gives the handler null when the clicked object is not a
            // CAProjectHelpItem.
            var item = e.ClickedItem as CAProjectHelpItem;
            this.mClickHandler(item);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Turning on single selection lets SelectedIndex track the current item.
            this.BannerGrid.SelectionMode = ListViewSelectionMode.Single;
            int id = this.BannerGrid.SelectedIndex;
            // With nothing selected SelectedIndex is -1, so the first press selects item 0. At the
            // end the clamp holds the index, so with 5 items index 4 stays 4.
            id = Math.Clamp(id + 1, 0, this.helpItems.Count-1);
            this.BannerGrid.SelectedIndex = id;
            var item = helpItems[id];
            this.BannerGrid.ScrollIntoView(item, ScrollIntoViewAlignment.Leading);
        }
        private void PrevieousButton_Click(object sender, RoutedEventArgs e) 
        {
            this.BannerGrid.SelectionMode = ListViewSelectionMode.Single;
            int id = this.BannerGrid.SelectedIndex;
            // From no selection (-1) or from index 0, the clamp lands on 0.
            id = Math.Clamp(id - 1, 0, this.helpItems.Count-1 );
            this.BannerGrid.SelectedIndex = id;
            var item = helpItems[id];
            // Default alignment scrolls only as far as needed, while the next button puts the item
            // at the leading edge.
            this.BannerGrid.ScrollIntoView(item, ScrollIntoViewAlignment.Default);
        }
    }

    /// <summary>
    /// Data for one help entry. MovieURL and WebURL are the nullable fields.
    /// </summary>
    public class CAProjectHelpItem
    {
        public string Title { get; set; }
        public string Image { get; set; }
        public string? MovieURL { get; set; }
        public string? WebURL { get; set; }
        public string Subtitle { get; set; }
        public ImageSource Icon { get; set; }
    }
}
