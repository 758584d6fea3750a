/*
 * A WinUI control that shows CASelectionItem tiles in a GridView and reports selection changes to
 * the caller through DidChangeBlock. Callers fill it with SetItems or AddItem and can set the cell
 * size, the menu, multiple selection and a shared background image. Programmatic selection through
 * SetSelectedIndex or SetSelectedIdentifier sets the one-shot ShouldCallChangeBlock flag, which
 * GridView_SelectionChanged consumes so the caller is not notified of its own change.
 * GridView_ContainerContentChanging fills each reused tile's named elements, and RenderImageBlock
 * loads images asynchronously, keeping one cancellable request per Image in _activeRequests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.WinUI;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Stop_Motion_Studio.Util;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.UI.Configuration;
using calvirix.stopmotionstudio.log;
using calvirix.stopmotionstudio.util;
using System.Threading;
using Microsoft.UI.Dispatching;

namespace StopMotionStudio.Configuration
{
    /// <summary>
    /// A user control for selecting configuration options.
    /// </summary>
    public partial class CASelectionViewControl : UserControl, ICAConfigurationControl
    {
        /// <summary>
        /// Holds the items; indexes from GetIndexForIdentifier and RemoveItem are positions in this
        /// collection.
        /// </summary>
        protected readonly ObservableCollection<CASelectionItem> mItems = new ObservableCollection<CASelectionItem>();
        private BitmapImage mBackgroundItemImage;
        private MenuFlyout mMenu;
        /// <summary>
        /// While false, the next SelectionChanged is swallowed and the flag is set back to true.
        /// </summary>
        private bool ShouldCallChangeBlock = true;
        /// <summary>
        /// Called with the changed item after its Selected property has been updated to match.
        /// </summary>
        public System.Action<CASelectionItem> DidChangeBlock;
        public Stop_Motion_Studio.Util.CAIconProvider.CAIcon Icon;
        public string Title;

        /// <summary>
        /// Keys are tile Image elements, values the token source of that element's newest load, so
        /// a reused tile can cancel its previous item's load.
        /// </summary>
        private Dictionary<Image, CancellationTokenSource> _activeRequests = new Dictionary<Image, CancellationTokenSource>();
        public CASelectionViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the whole items panel with one parsed from XAML text, so every cell gets a
        /// fixed size; for example a width of 120 and height of 80 gives ItemWidth='120'
        /// ItemHeight='80'.
        /// </summary>
        public void SetItemSize(CASize size)
        {
            ItemsPanelTemplate template =
            (ItemsPanelTemplate)Microsoft.UI.Xaml.Markup.XamlReader.Load(
                string.Format(@"
                <ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
                    <ItemsWrapGrid Orientation='Horizontal' ItemWidth='{0}' ItemHeight='{1}' />
                </ItemsPanelTemplate>", size.Width, size.Height));

            GridView.ItemsPanel = template;
        }

        public void SetMenu(MenuFlyout menu)
        {
            mMenu = menu;
        }

        public void AllowMultipleSelection()
        {
            GridView.SelectionMode = ListViewSelectionMode.Multiple;
        }

        /// <summary>
        /// Preselection only happens when multiple selection is already on, so
        /// AllowMultipleSelection must come first. Items with Selected set are added once the
        /// GridView raises Loaded, and each call attaches one more Loaded handler.
        /// </summary>
        public void SetItems(List<CASelectionItem> items)
        {
            mItems.Clear();
            foreach (CASelectionItem item in items)
            {
                mItems.Add(item);
            }
            if (GridView.SelectionMode == ListViewSelectionMode.Multiple)
            {
                GridView.Loaded += (s, e) =>
                {
                    foreach (CASelectionItem item in mItems)
                    {
                        if (item.Selected)
                        {
                            GridView.SelectedItems.Add(item);
                        }
                    }
                };
            }
        }

        public void SetSelectedIndex(int index)
        {
            // An out-of-range index leaves the selection unchanged, including the -1 returned for
            // an unknown identifier.
            if (index < 0 || index >= mItems.Count)
            {
                return;
            }
            // Suppresses exactly one SelectionChanged callback so a programmatic selection does
            // not invoke DidChangeBlock. An index that is already selected raises no event, so the
            // flag is not cleared for it.
            if (GridView.SelectedIndex != index)
            {
                ShouldCallChangeBlock = false;
            }
            GridView.SelectedIndex = index;
        }
       
        public void SetSelectedIdentifier(object selectedIdentifier)
        {
            // An unknown identifier yields -1, which SetSelectedIndex ignores.
            int index = GetIndexForIdentifier(selectedIdentifier);
            SetSelectedIndex(index);
        }

        public void UnselectAll()
        {
            // SetSelectedIndex rejects -1, so only DeselectAll acts. Its SelectionChanged is not
            // suppressed, so in multiple mode DidChangeBlock is called for each item it removes.
            SetSelectedIndex(-1);
            GridView.DeselectAll();
        }

        protected CASelectionItem GetSelectedItem()
        {
            return GridView.SelectedItem as CASelectionItem;
        }

        /// <summary>
        /// Matches with Equals first and falls back to reference equality. Items with a null
        /// Identifier are skipped, so a null identifier finds nothing and returns -1 after the
        /// debug log.
        /// </summary>
        protected int GetIndexForIdentifier(object identifier)
        {
            foreach (CASelectionItem item in mItems)
            {
                if (item.Identifier == null)
                {
                    continue;
                }
                if (item.Identifier.Equals(identifier))
                {
                    return this.mItems.IndexOf(item);
                }
                else if (item.Identifier == identifier)
                {
                    return this.mItems.IndexOf(item);
                }
            }
            DLog.Debug(string.Format("Identifier not found. {0} ", identifier));
            return -1;
        }

        public void AddItem(CASelectionItem item)
        {
            // Contains compares with CASelectionItem's equality, so an item already present by
            // that measure is not added again.
            if (!mItems.Contains(item))
            {
                mItems.Add(item);
            }
        }

        public void RemoveItem(object identifier)
        {
            // Only the first item with a matching identifier is removed.
            int index = GetIndexForIdentifier(identifier);
            if (index >= 0)
            {
                CASelectionItem item = mItems[index];
                mItems.Remove(item);
            }
        }

        public void SetBackgroundItemImage(BitmapImage image)
        {
            mBackgroundItemImage = image;
        }

        public string Label
        {
            set
            {
                this.ConfigurationPanel.Visibility = Visibility.Visible;
                this.ConfigurationPanel.SelectionItemText = value;
            }
        }

        private void GridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This path consumes the suppression set by SetSelectedIndex, dropping the whole
            // event, including any removed items.
            if (ShouldCallChangeBlock == false)
            {
                ShouldCallChangeBlock = true;
                return;
            }
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                // Only the first added item updates the panel text and is reported. The item's
                // Description is shown when present, otherwise its Label.
                CASelectionItem item = e.AddedItems.First() as CASelectionItem;

                if (item.Description != null)
                {
                    this.ConfigurationPanel.SelectionItemText = item.Description;
                }
                else
                {
                    this.ConfigurationPanel.SelectionItemText = item.Label;
                }

                // A disabled item cannot stay selected and is never passed to DidChangeBlock. The
                // DeselectAll raises another SelectionChanged, which in multiple mode reports the
                // items it removes.
                if (!item.Enabled)
                {
                    GridView.DeselectAll();
                    return;
                }
                else
                {
                    item.Selected = true;
                    DidChangeBlock?.Invoke(item);
                }
            }
            // Every removed item is reported, so a change that removes several items at once, such
            // as DeselectAll, notifies the caller for each of them.
            if (GridView.SelectionMode == ListViewSelectionMode.Multiple && e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (CASelectionItem item in e.RemovedItems)
                {
                    item.Selected = false;
                    DidChangeBlock?.Invoke(item);
                }
            }
        }

        public string Info
        {
            set
            {
                this.InfoLabel.Visibility = Visibility.Visible;
                this.InfoLabel.Text = value;
            }
        }

        protected CAConfigurationPanel ConfigurationPanel
        {
            get
            {
                return this.ConfigurationPanelInternal;
            }
        }

        private void GridView_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            args.Handled = true;
            Grid fe = args.ItemContainer.ContentTemplateRoot as Grid;
            double width = fe.DesiredSize.Width;
            CASelectionItem item = args.Item as CASelectionItem;
            (fe.FindName("SelectionItemBackgroundImageView") as Image).Source = mBackgroundItemImage;
            Image img = fe.FindName("SelectionItemImageView") as Image;
            // RenderImageBlock runs synchronously up to its first await, so it clears Source
            // before the preloaded BitmapImage below is assigned.
            RenderImageBlock(img, item);
            if (item.BitmapImage != null)
            {
                img.Source = item.BitmapImage;
            }
            // Containers are reused, so the icon is set to None explicitly to avoid showing a
            // previous item's icon. The label is collapsed and the text cleared below for the same
            // reason.
            if (item.Icon != CAIconProvider.CAIcon.None)
            {
                (fe.FindName("SelectionItemIconView") as CASymbolIcon).Icon = item.Icon;
            }
            else
            {
                (fe.FindName("SelectionItemIconView") as CASymbolIcon).Icon = CAIconProvider.CAIcon.None;
            }
            TextBlock textBlock = fe.FindName("SelectionItemTextBlock") as TextBlock;
            RenderTextBlock(textBlock, item);
            TextBlock label = fe.FindName("SelectionItemLabel") as TextBlock;
            if (item.Label != null && item.Label.Length > 0)
            {
                label.Visibility = Visibility.Visible;
                label.Text = item.Label;
            }
            else
            {
                label.Visibility = Visibility.Collapsed;
            }
            Grid grid = fe.FindName("SelectionContainer") as Grid;
            // Disabled items are drawn at half opacity.
            grid.Opacity = item.Enabled ? 1.0 : 0.5;
        }

        protected virtual void RenderTextBlock(TextBlock textBlock, CASelectionItem item)
        {
            if (item.Imagelabel != null)
            {
                // When Imagelabel is null, the text is set to empty rather than left alone, so a
                // reused tile drops its old text.
                textBlock.Text = item.Imagelabel;
            }
            else
            {
                textBlock.Text = string.Empty;
            }
        }

        /// <summary>
        /// Cancels the previous load for this Image, registers a new token source, then looks the
        /// path up as an asset and falls back to loading it as a file, both at 200 by 100. The
        /// token is not passed to the loaders; it only stops a superseded result from being
        /// assigned. A path of one character or less loads nothing.
        /// </summary>
        protected virtual async void RenderImageBlock(Image imageView, CASelectionItem item)
        {
            // Cancel any existing request for this image view
            if (_activeRequests.ContainsKey(imageView))
            {
                _activeRequests[imageView].Cancel();
                _activeRequests.Remove(imageView);
            }

            // Clear the old image
            imageView.Source = null;

            var cts = new CancellationTokenSource();
            _activeRequests[imageView] = cts;

            try
            {
                if (item.Image != null && item.Image.Length > 1)
                {
                    var bitmap = await CAFileManager.GetBitmapAsset(item.Image, new CASize(200, 100));
                    if (bitmap == null)
                    {
                        bitmap = await CAFileManager.GetBitmapImageFromFile(item.Image, new CASize(200, 100));
                    }

                    if (!cts.IsCancellationRequested)
                    {
                        imageView.Source = bitmap;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Expected when canceling
            }
            finally
            {
                // Removes the entry only if it still belongs to this request, so a newer request
                // for the same Image keeps its token source.
                if (_activeRequests.ContainsKey(imageView) && _activeRequests[imageView] == cts)
                {
                    _activeRequests.Remove(imageView);
                }
            }
        }

        protected virtual void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_SizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
        {
            // With fewer than six items the grid is centred; nothing here sets the alignment back
            // when more items are added.
            if (this.GridView.Items.Count < 6)
            {
                GridView.HorizontalAlignment = HorizontalAlignment.Center;
            }
        }

        /// <summary>
        /// GetIcon and GetTitle return the public fields as the caller set them.
        /// </summary>
        public CAIconProvider.CAIcon GetIcon()
        {
            return this.Icon;
        }

        public string GetTitle()
        {
            return this.Title;
        }
    }
}
