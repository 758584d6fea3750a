/*
 * Lists the supported languages and changes the app language only after the user confirms a
 * restart. Items use the language code from CALocalize.GetSupportedLanguages as identifier and the
 * display name as label. Picking a row opens a dialog: on Restart the code is stored under
 * overideDefaultLanguage and the app restarts; on Cancel nothing is stored and the list is not
 * rebuilt.
 */
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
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
using Stop_Motion_Studio.Util;
using Microsoft.Windows.AppLifecycle;

namespace Stop_Motion_Studio.Settings
{
    internal class CASettingsLanguageViewController : CASettingsItemsViewPage
    {
        /// <summary>
        /// Maps display name to language code; replaced on every Prepare.
        /// </summary>
        Dictionary<string, string> mLanguageDict = new Dictionary<string, string>();

        public override void Prepare()
        {
            mLanguageDict = CALocalize.GetSupportedLanguages();

            // Rows appear in the dictionary's enumeration order.
            foreach (string name in mLanguageDict.Keys)
            {
                CASelectionItem itemLang = new CASelectionItem(mLanguageDict[name]);
                itemLang.SetName(name);
                items.Add(itemLang);
            }

            // Fallback in case reading the current culture throws; otherwise a two-letter code
            // such as "de" replaces it.
            string defaultLang = "en";
            try
            {
                defaultLang = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            }
            catch { }

            // Without a stored override the culture's code is used; if that code is not among the
            // supported ones, no row is marked.
            string selectedLanguage = CADataManager.StringValueForKey("overideDefaultLanguage", defaultLang);
            selectedItem = GetItemWithIdentifier(selectedLanguage);

            base.Prepare();
        }

        /// <summary>
        /// Skips the base rebuild, since the new language only takes effect after a restart.
        /// </summary>
        protected override void DidSelectItem(CASelectionItem item)
        {
            ChangeLanguage(item);
        }

        private async void ChangeLanguage(CASelectionItem item)
        {
            ContentDialog dialog = new ContentDialog
            {
                Title = CALocalize.LocalizedString("The app needs to restart to apply the new settings."),
                PrimaryButtonText = CALocalize.LocalizedString("Restart"),
                SecondaryButtonText = CALocalize.LocalizedString("Cancel"),
                DefaultButton = ContentDialogButton.Secondary
            };
            // The Restart button takes its style from application resources; DefaultButton
            // Secondary makes Cancel the default action.
            dialog.PrimaryButtonStyle = (Style)Application.Current.Resources["CADelteButtonStyle"];
            ContentDialogResult result = await ShowDialogAsync(this, dialog);

            if (result == ContentDialogResult.Primary)
            {
                // Stored before Restart so the new process reads the chosen code.
                CADataManager.SetObject((string)item.GetIdentifier(), "overideDefaultLanguage");
                AppInstance.Restart("Restarted");
            }
        }

        private async Task<ContentDialogResult> ShowDialogAsync(FrameworkElement element, ContentDialog dialog)
        {
            // A ContentDialog in a desktop WinUI app needs a XamlRoot before ShowAsync; the page's
            // own root is used.
            dialog.XamlRoot = element.XamlRoot;
            return await dialog.ShowAsync();
        }
    }
}
