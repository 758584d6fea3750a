/*
 * Fills the sidebar with five sections of settings entries, then hands them to the base class. The
 * entries are numbered 0 to 22 through all sections in display order. Each entry's Tag is the page
 * type to open. SetNavigationView sets the title and wires the left and right buttons to cancel
 * and done handlers that this class inherits, since it defines neither.
 */
using System.Collections.Generic;
using StopMotionStudio.Configuration;
using StopMotionStudio.UI;
using Stop_Motion_Studio.UI;

namespace Stop_Motion_Studio.Settings
{
    /// <summary>
    /// Sidebar of the settings pages. Each item's Tag is the page type that the sidebar creates
    /// when the item is chosen; the pages store their values as soon as they change.
    /// </summary>
    class CASettingsViewController : CASideBarMenuViewController
    {
        /// <summary>
        /// Each call adds the handlers again, so calling it twice on one view makes a single click
        /// run them twice.
        /// </summary>
        public void SetNavigationView(CANavigationView navigationView)
        {
            navigationView.Title = "Settings";
            navigationView.ButtonLeftItem.Click += ButtonCancel_Click;
            navigationView.ButtonRightItem.Click += ButtonDone_Click;
        }

        protected override string GetConfigurationTitle()
        {
            return "Settings";
        }

        /// <summary>
        /// Each list added to options is one section, and the headers are added in the same order.
        /// The n-th header therefore titles the n-th list, for example "Capture" over the entries
        /// numbered 5 to 7. Passing null as the image and the label as a string picks the
        /// constructor that leaves Icon at None, so the entries show only text. The identifiers
        /// stay unique across sections, so one number marks one entry in the whole sidebar.
        /// </summary>
        public override void Prepare()
        {
            // New movies
            this.options.Add(new List<CASelectionItem>()
            {
                new CASelectionItem(0, null, "Frame Rate") { Tag = typeof(CASettingsFPSViewController) },
                new CASelectionItem(1, null, "Movie Name") { Tag = typeof(CASettingsNameViewController) },
                new CASelectionItem(2, null, "Aspect Ratio") { Tag = typeof(CASettingsMaskViewController) },
                new CASelectionItem(3, null, "Quality") { Tag = typeof(CASettingsQualityViewController) },
                new CASelectionItem(4, null, "New Movie Options") { Tag = typeof(CASettingsNewProjectViewController) },
            });

            // Capture
            this.options.Add(new List<CASelectionItem>()
            {
                new CASelectionItem(5, null, "Image Format") { Tag = typeof(CASettingsImageFormatViewController) },
                new CASelectionItem(6, null, "Shutter Sound") { Tag = typeof(CASettingsShutterSoundViewController) },
                new CASelectionItem(7, null, "DSLR Save Location") { Tag = typeof(CASettingsSDCardViewController) },
            });

            // Editor
            this.options.Add(new List<CASelectionItem>()
            {
                new CASelectionItem(8, null, "Preview Quality") { Tag = typeof(CASettingsPreviewQualityViewController) },
                new CASelectionItem(9, null, "Preview Background") { Tag = typeof(CASettingsBackgroundViewController) },
                new CASelectionItem(10, null, "Full Screen Playback") { Tag = typeof(CASettingsAutoPlaybackViewController) },
                new CASelectionItem(11, null, "Crop on Import") { Tag = typeof(CASettingsImageCropViewController) },
                new CASelectionItem(12, null, "Copy Layers") { Tag = typeof(CASettingsAutoCopyLayersViewController) },
            });

            // App
            this.options.Add(new List<CASelectionItem>()
            {
                new CASelectionItem(13, null, "Tooltips") { Tag = typeof(CASettingsTooltipsViewPage) },
                new CASelectionItem(14, null, "Language") { Tag = typeof(CASettingsLanguageViewController) },
                new CASelectionItem(15, null, "Project Library") { Tag = typeof(CASettingsLibraryViewController) },
                new CASelectionItem(16, null, "Check for Updates") { Tag = typeof(CASettingsUpdateCheckerViewController) },
                new CASelectionItem(17, null, "Reset All Settings") { Tag = typeof(CASettingsResetViewController) },
            });

            // About
            this.options.Add(new List<CASelectionItem>()
            {
                new CASelectionItem(18, null, "Share") { Tag = typeof(CASettingsShareViewController) },
                new CASelectionItem(19, null, "Manual and Feedback") { Tag = typeof(CASettingsFeedbackViewController) },
                new CASelectionItem(20, null, "About") { Tag = typeof(CASettingsAboutViewController) },
                new CASelectionItem(21, null, "Acknowledgements") { Tag = typeof(CASettingsAcknowledgementsViewPage) },
                new CASelectionItem(22, null, "Privacy") { Tag = typeof(CASettingsPrivacyViewController) },
            });

            // set section titles
            this.headers.AddRange(new List<string>{
                "New Movies",
                "Capture",
                "Editor",
                "App",
                "About",
            });

            // Called last, once options and headers hold all five sections.
            base.Prepare();
        }
    }
}
