/*
 * Asks for a new project name, prefilled with the current name and fully selected, and exposes the
 * entered text through NewName once Rename is pressed. The Rename button stays disabled while the
 * name fails project name validation.
 */
using calvirix.stopmotionstudio.project;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using StopMotionStudio.Util;

namespace Stop_Motion_Studio.ProjectExplorer;

public sealed partial class CAProjectRenameDialog : ContentDialog
{
    public string NewName { get; private set; }
    
    public CAProjectRenameDialog(string currentName)
    {
        InitializeComponent();
        
        TextBoxRenameProject.Text = currentName;
        TextBoxRenameProject.SelectAll();
        
        
        this.Title = CALocalize.Localize("Rename Project");
        this.PrimaryButtonText = CALocalize.Localize("Rename");
        this.CloseButtonText = CALocalize.Localize("Cancel");
    }
    
    
    private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // NewName is set on every Rename click, even when the dialog then stays open, so callers
        // should read it only after a Primary result.
        NewName = TextBoxRenameProject.Text;
        
        // Cancelling the click keeps the dialog open when the name is blank or only whitespace.
        if (string.IsNullOrWhiteSpace(NewName))
        {
            args.Cancel = true;
        }

        ValidateName();
    }

    /// <summary>
    /// Uses the same check as the create screen: a non-null message is shown under the text box and
    /// disables Rename.
    /// </summary>
    private void ValidateName()
    {
        var error = CAProject.ValidationNameWithError(TextBoxRenameProject.Text);
        if (error != null)
        {
            TextBoxRenameProject.Description = error;
            IsPrimaryButtonEnabled = false;
        }
        else
        {
            TextBoxRenameProject.Description = "";
            IsPrimaryButtonEnabled = true;
        }
    }

    private void TextBoxRenameProject_TextChanged(object sender, TextChangedEventArgs e)
    {
        ValidateName();
    }
}
