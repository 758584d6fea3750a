/*
 * Shows a text box for the default name of new projects in place of a list of choices. The box is
 * filled with the stored name, or with the localized default movie name when none is stored. Each
 * edit is validated, and an error appears under the box. A valid name is passed through the
 * profanity filter and saved as the new default if anything is left of it. Selecting items does
 * nothing on this page.
 */
using calvirix.stopmotionstudio.project;
using StopMotionStudio.FrameEditor.ProjectSettings;
using StopMotionStudio.FrameEditor;
using StopMotionStudio.Configuration;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.FrameEditor;
using Stop_Motion_Studio.Util;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Util;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using CommunityToolkit.WinUI;
using Microsoft.UI;
using Windows.UI.Text;

namespace Stop_Motion_Studio.Settings
{
    class CASettingsNameViewController : CASettingsItemsViewPage
    {
        TextBox nameTextBox;
        
        public override void Prepare()
        {
            identifier = "defaultProjectName";
            footerText = "Customize default settings for new projects.";
            base.Prepare();
        }

        protected override FrameworkElement GetCustomView()
        {
            var defaultMovieName = CALocalize.Localize("My Stop Motion Movie");
            
            var name = CADataManager.StringValueForKey(identifier, defaultMovieName);
            nameTextBox = new TextBox(){
                PlaceholderText = defaultMovieName,
                Text = name,
                Margin = new Microsoft.UI.Xaml.Thickness(10.0),
                Padding = new Microsoft.UI.Xaml.Thickness(10.0)
            };
            // The handler reads the nameTextBox field, so it depends on that field being set just
            // above. Each call to GetCustomView creates a new box and attaches the handler to it.
            nameTextBox.TextChanged += NameTextBox_TextChanged;

            // Apply global style
            nameTextBox.Style = (Style)Application.Current.Resources["CATextBoxStyle"];
    
                
   
            return nameTextBox;
        }
        
        void NameTextBox_TextChanged(object sender, Microsoft.UI.Xaml.Controls.TextChangedEventArgs e)
        {
            // An empty box is ignored, so clearing the text keeps the last saved name while the
            // placeholder shows the default.
            if (nameTextBox.Text.Length > 0) {
                UpdateProjectName(nameTextBox.Text);
            }
        }
        
        protected override void DidSelectItem(CASelectionItem item)
        {
        }

        void UpdateProjectName(string name) {
            // Make sure the name valid
            var error = CAProject.ValidationNameWithError(name);
            if (!string.IsNullOrEmpty(error)) {
                // The validation error is shown as the box's description, and nothing is saved
                // while it is there.
                nameTextBox.Description = error;
            } else {
                // Clear the error.
                nameTextBox.Description = null;
                
                // Sanitize
                var sanitizedName = name;
                var profanityFilter = new CAProfanityFilter();
                
                // The filter may shorten the name, so the length is checked again before saving.
                // The literal key is the same string as identifier.
                sanitizedName = profanityFilter.FilterText(sanitizedName);
                
                // Update project name init
                if (sanitizedName.Length > 0) {
                    // Save to user prefs
                    CADataManager.SetObject(sanitizedName, "defaultProjectName");
                }
            }
        }
    }
}
