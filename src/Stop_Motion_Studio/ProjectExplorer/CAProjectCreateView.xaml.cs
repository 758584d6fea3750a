/*
 * Builds the form for starting a new movie, with fields for name, frame format, storage quality
 * and frames per second. Each field is seeded from the constructor's values and mirrored in a live
 * preview, which is FPSPlayerView with a mask image over it. The control creates nothing itself. A
 * host sets DidCreateHandler and wires the navigation bar through SetNavigationView, then on true
 * reads the chosen values back through the public properties. Name validation enables or disables
 * the Create button, and format, quality and slider changes each redraw their part of the preview.
 */
using System;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Controls.Primitives;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Stop_Motion_Studio.UI;
using Stop_Motion_Studio.Util;

namespace Stop_Motion_Studio.ProjectExplorer;

public sealed partial class CAProjectCreateView : UserControl
{
    /// <summary>
    /// Called with true when Create is clicked and with false when the navigation bar's Cancel is
    /// clicked; the host decides what to do with the current field values.
    /// </summary>
    public Action<bool> DidCreateHandler;

    public string ProjectName => TextBoxMovieName.Text;
    public int ProjectFPS => (int)SliderFPS.Value;
    public string ProjectMaskIdentifier => (string)ComboxFormat.SelectedItem;

    /// <summary>
    /// The quality is read from the combo box position, not its label, so the order in which
    /// Prepare adds items must follow the enum's numeric values. With no selection the index is -1,
    /// and it is cast as it is.
    /// </summary>
    public CAProject.CAProjectStoreImageQuality ProjectQuality =>
        (CAProject.CAProjectStoreImageQuality)ComboQualityt.SelectedIndex;

    public CAProjectCreateView(
        string projectName, 
        CAProject.CAProjectStoreImageQuality projectQuality,
        string projectMaskIdentifier,
        int projectFPS
        )
    {
        InitializeComponent();
        // Prepare is async void and resumes only after awaiting the two icons, so the constructor
        // can return before the format and quality lists are filled.
        Prepare(projectName, projectQuality, projectMaskIdentifier, projectFPS);
    }

    public void SetNavigationView(CANavigationView navigationView)
    {
        // Sets up the shared navigation bar for this screen: only the left button is shown, it is
        // relabeled as Cancel, and clicking it reports false through DidCreateHandler.
        navigationView.Title = CALocalize.Localize("New Movie");
        navigationView.ButtonRightItem.Visibility = Visibility.Collapsed;
        navigationView.ButtonLeftItem.Visibility = Visibility.Visible;
        navigationView.ButtonLeftItem.Content = CALocalize.Localize("Cancel");
        navigationView.ButtonLeftItem.Click += (sender, e) =>
        {
            DidCreateHandler?.Invoke(false);
        };
    }
    

    private async void Prepare(
        string projectName, 
        CAProject.CAProjectStoreImageQuality projectQuality,
        string projectMaskIdentifier,
        int projectFPS
        )
    {
        // The headers hold the untranslated text from the markup and are replaced by their
        // localized form here.
        TextBoxMovieName.Header = CALocalize.Localize(TextBoxMovieName.Header as string);
        TextBoxMovieName.PlaceholderText = CALocalize.Localize(TextBoxMovieName.Header as string);
        ComboxFormat.Header =  CALocalize.Localize(ComboxFormat.Header as string);
        ComboQualityt.Header = CALocalize.Localize(ComboQualityt.Header as string);
        SliderFPS.Header = CALocalize.Localize(SliderFPS.Header as string);
        BtnCeate.Content = CALocalize.Localize(BtnCeate.Content as string);
        
        // icon stuff
        var iconProvider = new CAIconProvider();
        IconFormat.Source = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.AspectRatio, CAColor.SytemIndigo);
        IconQuality.Source = await iconProvider.GetIconForSidebarMenu(CAIconProvider.CAIcon.Quality4KPlus, CAColor.SytemCyan);
        
        // frame format / mask type
        var aspectRatioOptions = new CAAspectRatioOptions();
        // Items are added as plain strings in the order the options object returns, so
        // ComboxFormat.SelectedItem and ProjectMaskIdentifier are these identifier strings
        // themselves.
        foreach (string option in aspectRatioOptions.GetAspectRatioOrder())
        {
            ComboxFormat.Items.Add(option);
        }
        ToolTipService.SetToolTip(ComboxFormat, CALocalize.Localize("Pick the format that matches your intended viewing platform and visual style."));
        
        // quality selection
        var qualityOptions = new System.Collections.Generic.List<CASelectionItem>();
        var lowQuality = new CASelectionItem(0);
        lowQuality.SetName("Low Quality");
        qualityOptions.Add(lowQuality);
        var fullHDQuality = new CASelectionItem(1);
        fullHDQuality.SetName("Full HD Quality");
        qualityOptions.Add(fullHDQuality);
        var bestHDQuality = new CASelectionItem(2);
        bestHDQuality.SetName("Best HD Quality");
        qualityOptions.Add(bestHDQuality);
        var uhdQuality = new CASelectionItem(3);
        uhdQuality.SetName("UHDTV 4k Quality");
        qualityOptions.Add(uhdQuality);
        var rawQuality = new CASelectionItem(4);
        rawQuality.SetName("4K + RAW file");
        qualityOptions.Add(rawQuality);
        CASelectionItem qualityOption = null;
        int requestedQuality = (int)projectQuality;
        // Finds the item whose identifier equals the requested quality; for example, a requested
        // value of 2 matches the third item, and if nothing matches, nothing is preselected. The
        // match is found before localization, but its Label is read later, after this same loop
        // has translated it.
        foreach (CASelectionItem item in qualityOptions)
        {
            if ((int)item.Identifier == requestedQuality)
            {
                qualityOption = item;  
            }

            // Translate labels for the list view
            item.Label = CALocalize.Localize(item.Label);
                    
            // Add items to combo box
            ComboQualityt.Items.Add(item.Label);
        }
        
        // Selection is made by the localized label, which equals the string just added to the
        // combo box. UpdateQuality is called directly so the preview's pixelation follows the
        // starting quality.
        if (qualityOption != null)
        {
            ComboQualityt.SelectedItem = qualityOption.Label;
            UpdateQuality((CAProject.CAProjectStoreImageQuality)qualityOption.Identifier);
        }
        ToolTipService.SetToolTip(ComboQualityt, CALocalize.Localize("Higher quality means more details but also consumes more storage space."));

        
        // project name
        var projectNameCopy = projectName;
        TextBoxMovieName.Text = projectNameCopy;
        // Runs validation on the initial name so the Create button starts enabled or disabled to
        // match it.
        UpdateNameText();
        

        // update project format
        var maskIdentifier = projectMaskIdentifier;
        // Selecting the format and then calling UpdateMask draws the matching mask over the
        // preview right away.
        ComboxFormat.SelectedItem = maskIdentifier;
        UpdateMask(maskIdentifier);
        
        // fps
        var projectFramePerSecondsCopy = projectFPS;
        // Setting the slider raises SliderFPS_ValueChanged when the value differs from the
        // slider's current one, and that handler updates the label, tooltip and preview rate.
        SliderFPS.Value = projectFramePerSecondsCopy;

        
    }

    private void SliderFPS_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        UpdateSlider((int)e.NewValue);
    }
    

    /// <summary>
    /// Keeps the number label, its tooltip and the preview's playback rate in line with the slider;
    /// the null check lets the label and tooltip update even while FPSPlayerView is not set.
    /// </summary>
    private void UpdateSlider(int value)
    {
        var toolTipText = string.Format(CALocalize.Localize("You’ll need %d individual images for every second of your video."), value);
        ToolTipService.SetToolTip(FPSLabel, toolTipText);
        
        if (FPSPlayerView != null)
        {
            FPSPlayerView.SetTargetFrameRate(value);
        }
        
        FPSLabel.Text = value.ToString();
    }


    /// <summary>
    /// Builds a mask image sized to the player view's ActualWidth and ActualHeight, so it reflects
    /// the layout at the moment of the call, using black as the mask color.
    /// </summary>
    private void UpdateMask(string maskIdentifier)
    {
        var aspectRatioOptions = new CAAspectRatioOptions();
        var ratio = aspectRatioOptions.GetAspectRatio(maskIdentifier);
        var size = new CASize(FPSPlayerView.ActualWidth, FPSPlayerView.ActualHeight);
        var maskImage = CAPreviewMaskViewImageGenerator.GenerateMaskImageSource(
            size, 
            ratio,
            Colors.Black
        );
        ImageMask.Source = maskImage;
    }


    /// <summary>
    /// Shows the cost of lower quality in the preview: lower levels get a larger pixelation factor,
    /// from 10 for SD down to 1, and both 4K levels share 1. Any other value leaves the current
    /// pixelation unchanged.
    /// </summary>
    private void UpdateQuality(CAProject.CAProjectStoreImageQuality quality)
    {
        switch (quality)
        {
            case CAProject.CAProjectStoreImageQuality.SD:
                FPSPlayerView.SetPixelation(10.0f);
                break;
            case CAProject.CAProjectStoreImageQuality.HD:
                FPSPlayerView.SetPixelation(5.0f);
                break;
            case CAProject.CAProjectStoreImageQuality.HQ:
                FPSPlayerView.SetPixelation(3.0f);
                break;
            case CAProject.CAProjectStoreImageQuality.UHDTV4K:
                FPSPlayerView.SetPixelation(1.0f);
                break;
            case CAProject.CAProjectStoreImageQuality.UHDTV4KPlus:
                FPSPlayerView.SetPixelation(1.0f);
                break;
        }   
    }

    private void ComboxFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var maskIdentifier = (string)ComboxFormat.SelectedItem;
        UpdateMask(maskIdentifier);
    }

    private void ComboQualityt_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Relies on the combo box position matching the enum values, as ProjectQuality does.
        var quality = (CAProject.CAProjectStoreImageQuality)ComboQualityt.SelectedIndex;
        UpdateQuality(quality);
    }

    private void BtnCeate_Click(object sender, RoutedEventArgs e)
    {
        DidCreateHandler?.Invoke(true);
    }

    private void TextBoxMovieName_TextChanged(object sender, TextChangedEventArgs e)
    {
        UpdateNameText();
    }
    

    /// <summary>
    /// ValidationNameWithError returns null for an acceptable name; otherwise its message is shown
    /// under the text box and Create stays disabled until the name changes.
    /// </summary>
    private void UpdateNameText()
    {
        var error = CAProject.ValidationNameWithError(TextBoxMovieName.Text);
        error = CALocalize.Localize(error);
        if (error != null)
        {
            TextBoxMovieName.Description = error;
            BtnCeate.IsEnabled = false;
        }
        else
        {
            TextBoxMovieName.Description = "";
            BtnCeate.IsEnabled = true;
        }
    }
}
