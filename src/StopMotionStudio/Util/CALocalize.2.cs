/*
 * Loads a translation table from a ".strings" asset for the system language or a user-chosen one,
 * and swaps UI text for its translation. Prepare fills the static table once, and ReloadAsync
 * clears it to force a fresh load after a language change. The Localize overloads take text out of
 * specific XAML controls and pass it through LocalizedString. When no translation exists, that
 * method returns the input unchanged and logs each missing key once.
 */
using PdfSharp;
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;

using Microsoft.UI.Xaml.Controls;
using calvirix.stopmotionstudio.log;


namespace StopMotionStudio.Util
{
    class CALocalize
    {
        /// <summary>
        /// Translated strings, keyed by the original text.
        /// </summary>
        static Dictionary<String, String> localizedStrings = null;
        /// <summary>
        /// Missing strings are going to be logged once.
        /// </summary>
        static readonly HashSet<string> missingLogged = new HashSet<string>();

        /// <summary>
        /// If not already done the ressource will be translated
        /// to the current language.
        /// </summary>
        public static async Task Prepare()
        {
            DLog.Debug("Prepare");
            // A non-null table means loading already ran, even if it found no file. Only
            // ReloadAsync forces another read.
            if (localizedStrings != null)
            {
                return;
            }

            String defaultLanguage = "en";
            try
            {
                // Takes the two-letter code of the thread culture, for example "de" for de-DE. If
                // reading it fails, "en" stays.
                defaultLanguage = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            }
            catch { }

            String overridenLanguage = CADataManager.StringValueForKey("overideDefaultLanguage", null);

            if (overridenLanguage != null)
            {
                defaultLanguage = overridenLanguage;
            }

            // The table is assigned before the file checks, so a missing file still leaves a
            // non-null empty table and later calls do not retry.
            localizedStrings = new Dictionary<string, string>();
            string assetsDir = Path.Combine(AppContext.BaseDirectory, "Assets", "strings");
            // For example, a language of "fr" gives Assets/strings/fr.strings under the app's base
            // directory.
            string stringsPath = Path.Combine(assetsDir, $"{defaultLanguage}.strings");

            if (!File.Exists(stringsPath))
            {
                DLog.Debug($"Language file not found for {defaultLanguage}, falling back to English.");
                defaultLanguage = "en";
                stringsPath = Path.Combine(assetsDir, $"{defaultLanguage}.strings");
            }

            if (!File.Exists(stringsPath))
            {
                DLog.Debug("Critical Error: English strings file missing.");
                // With no English file either, the table stays empty and every lookup returns its
                // input text.
                return;
            }

            try
            {
                foreach (var line in await File.ReadAllLinesAsync(stringsPath))
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    try
                    {
                        // Splits at the first '=', so the value may itself contain '='. The line
                        // "Save" = "Speichern"; gives the key Save and the value Speichern.
                        int eqIndex = line.IndexOf('=');
                        if (eqIndex == -1) continue;

                        string s0 = line.Substring(0, eqIndex);
                        string s1 = line.Substring(eqIndex + 1);

                        string key = GetContent(s0);
                        string value = GetContent(s1);
                        value = FixFormating(value);

                        // The first entry for a key wins, and later duplicates are only logged.
                        if (!localizedStrings.ContainsKey(key))
                        {
                            localizedStrings.Add(key, value);
                        }
                        else
                        {
                            DLog.Debug("Translation already known: " + value + " : " + line);
                        }
                    }
                    catch (Exception ex)
                    {
                        DLog.Debug("Error parsing line: " + line + " - " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                DLog.Debug("Error reading strings file: " + ex.Message);
            }
        }

        /// <summary>
        /// Reloads the localized strings to apply the new language settings.
        /// </summary>
        public static async Task ReloadAsync()
        {
            // Clearing the table is what makes Prepare read the file again, now using the current
            // language override.
            localizedStrings = null;
            await Prepare();
        }

        static string FixFormating(string str)
        {
            // Both %d and %@ become {0}, so "%d of %d" turns into "{0} of {0}" and String.Format
            // fills both places with the same argument.
            str = str.Replace("%d", "{0}");
            // Escaped quotes inside a value survive GetContent, because it cuts at the outermost
            // quotes, and are unescaped only here.
            str = str.Replace("\\\"", "\"");
            str = str.Replace("%@", "{0}");
            return str;
        }

        static string GetContent(string str)
        {
            // Returns the text between the first and last double quote, so surrounding spaces and
            // a trailing ';' are dropped.
            int startIndex = str.IndexOf("\"");
            int lastIndex = str.LastIndexOf("\"");
            return str.Substring(startIndex + 1, lastIndex - startIndex - 1);
        }

        #region Extended Methods
        public static void Localize(MenuFlyout flyout)
        {
            // Only direct MenuFlyoutItem entries are translated. Separators, sub-menus and their
            // children are left as they are.
            foreach (var item in flyout.Items)
            {
                if (item is MenuFlyoutItem)
                {
                    MenuFlyoutItem mfi = item as MenuFlyoutItem;
                    if (mfi.Text != null)
                    {
                        mfi.Text = Localize(mfi.Text);
                    }
                }
            }
        }

        public static void Localize(TextBox textBox)
        {
            textBox.Text = Localize(textBox.Text);
            // Header is typed as object, so only a plain string header is translated and other
            // content is left alone.
            if (textBox.Header is string)
            {
                textBox.Header = Localize(textBox.Header as string);
            }
            textBox.PlaceholderText = Localize(textBox.PlaceholderText);
        }

        public static void Localize(TextBlock textBlock)
        {
            textBlock.Text = Localize(textBlock.Text);
        }

        public static void Localize(Button button)
        {
            if (button.Content != null && button.Content is string)
            {
                button.Content = Localize(button.Content as string);
            }
        }

        public static void Localize(Microsoft.UI.Xaml.Controls.Primitives.ToggleButton button)
        {
            if (button.Content != null && button.Content is string)
            {
                button.Content = Localize(button.Content as string);
            }
        }

        public static void Localize(Microsoft.UI.Xaml.Controls.AppBarButton button)
        {
            button.Label = Localize(button.Label);
        }

        public static void Localize(Microsoft.UI.Xaml.Documents.Hyperlink link)
        {
            // The first inline must be a Run. Otherwise the 'as' cast yields null and the next
            // line throws.
            var r = link.Inlines.FirstOrDefault() as Microsoft.UI.Xaml.Documents.Run;
            r.Text = Localize(r.Text);
        }
        #endregion

        public static String Localize(String str)
        {
            return LocalizedString(str);
        }

        public static String LocalizedString(String str)
        {
            // A lookup before Prepare has run is only logged, and the lookup goes on to return the
            // input text.
            if (localizedStrings == null)
            {
                DLog.Debug("Localization not loaded.");
            }

            if (str == null)
            {
                DLog.Debug("String is null.");
                return str;
            }

            // Lookup uses the default ordinal, case-sensitive string comparison, so the text must
            // match the file's key exactly.
            if (localizedStrings != null && localizedStrings.ContainsKey(str))
            {
                return localizedStrings[str];
            }

            bool logOnce;
            // The set is shared across threads, so it is locked. Add returns false for a string
            // already recorded, which logs each missing key only once per process.
            lock (missingLogged)
            {
                logOnce = missingLogged.Add(str);    // true the first time we see this key
            }
            if (logOnce)
                DLog.Debug($"Translation not found for [{str}]");

            return str;
        }

        public static String LocalizedAppName()
        {
            return LocalizedString("Stop Motion Studio");
        }

        public static Dictionary<string, string> GetSupportedLanguages()
        {
            // Maps the display name to a two-letter code of the kind Prepare uses to pick
            // "<code>.strings". A new dictionary is built on every call.
            return new Dictionary<string, string>
            {
                { "Čeština", "cs" },
                { "Dansk", "da" },
                { "Deutsch", "de" },
                { "English", "en" },
                { "Español", "es" },
                { "Français", "fr" },
                { "Italiano", "it" },
                { "Nederlands", "nl" },
                { "日本語", "ja"}, 
                { "한국어", "ko" },
                { "Português", "pt" },
                { "Język Polski", "pl" },
                { "Русский", "ru"},
                { "Svenska", "sv" },
                { "Türkçe", "tr" },
                { "Українська", "uk" },
                { "中文", "zh" }
            };
        }
    }
}
