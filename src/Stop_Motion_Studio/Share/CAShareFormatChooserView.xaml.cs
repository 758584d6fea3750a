/*
 * Hosts the export format chooser: a list of format types and, below it, one combo box per option
 * of the currently chosen format. Choosing a format replaces the option rows with that format's
 * cached options. Each combo box writes the user's pick straight into the matching
 * `CAExportFormatOptions.Selected`. When Next is pressed, the chosen format object is passed to
 * `ShareHandler`, where `PrepareExport` reads those picks.
 */
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;
using System;
using System.Collections.Generic;
using Windows.UI.Popups;
using static Stop_Motion_Studio.FrameEditor.ProjectSettings.CAAspectRatioOptions;
using static Stop_Motion_Studio.Util.CAIconProvider;

namespace Stop_Motion_Studio.Share
{
    /// <summary>
    /// One titled option group: its icon, the selectable items and the currently selected item,
    /// which the chooser updates in place.
    /// </summary>
    class CAExportFormatOptions
    {
        public string Title { get; set; }
        public CAColorIcon Icon { get; set; }
        public List<CASelectionItem> Items { get; set; }
        public CASelectionItem Selected { get; set; }

        public CAExportFormatOptions(string title, CAColorIcon icon, List<CASelectionItem> items, CASelectionItem selected)
        {
            this.Title = title;
            this.Icon = icon;
            this.Items = items;
            this.Selected = selected;
        }
    }
    public sealed partial class CAShareFormatChooserView : UserControl
    {
        /// <summary>
        /// The format passed on by Next; cleared to null by the cancel handler.
        /// </summary>
        CAExportFormat selectedFormat = null;

        internal Action<CAExportFormat> ShareHandler;
        public CAShareFormatChooserView(CAProject project)
        {
            this.InitializeComponent();

            CALocalize.Localize(ExportFormatTypeTitle);
            CALocalize.Localize(ExportFormatOptionsitle);
            ExportFormatLink.Text = CALocalize.Localize("Learn about export format options.");
            List<CAExportFormat> formats = new List<CAExportFormat>();
            formats.Add(new CAExportFormatTypeMovie(project));
            formats.Add(new CAExportFormatTypeProject(project));
            formats.Add(new CAExportFormatTypeAnimatedGIF(project));
            formats.Add(new CAExportFormatTypeFlipbook(project));
            formats.Add(new CAExportFormatTypeAllImages(project));

            // Movie is first, so it is preselected and its options are shown on open.
            selectedFormat = formats[0];

            FormatTypeSelectionView.Prepare(formats);
            FormatTypeSelectionView.SetSelectedIdentifier(selectedFormat);
            // Switching format rebuilds the option rows; the previous format keeps its own cached
            // selections.
            FormatTypeSelectionView.DidChangeBlock = (CASelectionItem item) =>
            {
                this.selectedFormat = (CAExportFormat)item.Identifier;
                UpdateFormatOptions(selectedFormat);
            };

            UpdateFormatOptions(selectedFormat);
        }

        public void SetNavigationView(CANavigationView navigationView)
        {
            navigationView.Title = "Export";
            navigationView.PreferedContentSize = new CASize(750, 600);
            navigationView.ButtonRightItem.Visibility = Visibility.Visible;
            navigationView.ButtonRightItem.Content = CALocalize.Localize("Next");
            // Reads `selectedFormat` at click time, so the handler receives the latest choice.
            navigationView.ButtonRightItem.Click += (object sender, RoutedEventArgs e) =>
            {
                ShareHandler?.Invoke(selectedFormat);
            };
            navigationView.ButtonLeftItem.Visibility = Visibility.Visible;
            navigationView.ButtonLeftItem.Content = CALocalize.Localize("Cancel");
        }

        /// <summary>
        /// Clears the panel and adds one row (icon + combo box) per option; with an empty option
        /// list the panel is left empty.
        /// </summary>
        private async void UpdateFormatOptions(CAExportFormat formatOptions)
        {
            CAIconProvider icons = new CAIconProvider();
            PanelOptions.Children.Clear();
            List<CAExportFormatOptions> options = formatOptions.GetFormatOptions();
            foreach (CAExportFormatOptions option in options)
            {
                ComboBox comboBoxQuality = new ComboBox();
                comboBoxQuality.Style = (Style)Application.Current.Resources["CASelectionComboStyle"];

                comboBoxQuality.Header = option.Title;
                comboBoxQuality.MinWidth = 500;

                CAExportFormatOptions formatOption = option;
                comboBoxQuality.ItemsSource = formatOption.Items;
                comboBoxQuality.DisplayMemberPath = "Label";
                // Selection is set before the handler is attached, so showing the current value
                // doesn't write back.
                comboBoxQuality.SelectedItem = formatOption.Selected;
                // `Tag` carries the option object so the shared handler knows which group to
                // update.
                comboBoxQuality.Tag = formatOption;

                comboBoxQuality.SelectionChanged += ComboBox_SelectionChanged;

                Border border = new Border()
                {
                    CornerRadius = new CornerRadius(5),
                    Padding = new Thickness(0),
                    Width = 30,
                    Height = 30,
                    Margin = new Thickness(0, 0, 20, 0)
                };

                Image iconImage = new Image();
                if (option.Icon != null)
                {
                    // The icon is awaited per row, so rows are appended one by one as their icons
                    // load.
                    iconImage.Source = await icons.GetIconForSidebarMenu(option.Icon.Icon, option.Icon.color);
                }
                border.Child = iconImage;
                StackPanel option1Panel = new StackPanel()
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 5, 0, 5)
                };
                option1Panel.Children.Add(border);
                option1Panel.Children.Add(comboBoxQuality);

                PanelOptions.Children.Add(option1Panel);
            }
        }

        /// <summary>
        /// Writes the combo box's chosen item into the option group it was built from.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            CAExportFormatOptions formatOption = (CAExportFormatOptions)comboBox.Tag;
            formatOption.Selected = (CASelectionItem)comboBox.SelectedItem;
        }

        private void SaveButtonClick(Microsoft.UI.Xaml.Controls.ContentDialog sender, Microsoft.UI.Xaml.Controls.ContentDialogButtonClickEventArgs args)
        {
        }

        private void CancelButtonClick(Microsoft.UI.Xaml.Controls.ContentDialog sender, Microsoft.UI.Xaml.Controls.ContentDialogButtonClickEventArgs args)
        {
            selectedFormat = null;
        }

        private void ExportFormatLink_Click(object sender, RoutedEventArgs e)
        {
            CAHelpUtil.ShowHelpLink("export_options");
        }
    }
}
