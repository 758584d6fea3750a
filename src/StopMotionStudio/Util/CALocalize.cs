/*
 * Translates UI text by looking up the English source string in a table loaded from
 * Assets/strings/<language>.strings. The language comes from the current culture unless a settings
 * override exists, with English as the fallback file. Each line is parsed as a quoted key, '=',
 * and a quoted value, and printf-style placeholders are turned into .NET format markers. The
 * control overloads replace their visible text through the same lookup, which returns the input
 * unchanged when no translation is known.
 */
using calvirix.stopmotionstudio.log;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace StopMotionStudio.Util
{
	class CALocalize
	{
		private static Dictionary<string, string> localizedStrings;

		/// <summary>
		/// Runs once per load: a non-null table makes later calls return at once, and ReloadAsync
		/// clears it to force a new read.
		/// </summary>
		public static async Task Prepare()
		{
			DLog.Debug("Prepare");
			if (localizedStrings != null)
			{
				return;
			}
			
			// Determine language
			string lang = "en";
			try
			{
				lang = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
			}
			catch
			{
				// Fallback to en
			}

			// Check override from settings
			string overrideLang = CADataManager.StringValueForKey("overideDefaultLanguage", null);
			// A stored override replaces the culture language and is used as given for the file
			// name.
			if (overrideLang != null)
			{
				lang = overrideLang;
			}

			// The table is assigned before the file is read, so if reading fails it stays empty
			// and later calls do not retry.
			localizedStrings = new Dictionary<string, string>();
			
			// Path to Assets/strings/
			string assetsPath = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Assets", "strings");
			string filePath = System.IO.Path.Combine(assetsPath, lang + ".strings");

			if (!System.IO.File.Exists(filePath))
			{
				// Fallback to English
				DLog.Debug("Language file not found for " + lang + ", falling back to English.");
				lang = "en";
				filePath = System.IO.Path.Combine(assetsPath, lang + ".strings");
			}

			if (!System.IO.File.Exists(filePath))
			{
				DLog.Debug("Critical Error: English strings file missing.");
				return;
			}

			try
			{
				// Example line: "Save" = "Speichern"; splits at the first '=' into both halves,
				// and GetContent returns the text between each half's outer quotes.
				string[] lines = await System.IO.File.ReadAllLinesAsync(filePath);
				foreach (var fullLine in lines)
				{
					if (string.IsNullOrWhiteSpace(fullLine)) continue;
					
					try
					{
						int splitIndex = fullLine.IndexOf('=');
						// Lines without '=' are skipped, such as comments in the file.
						if (splitIndex == -1) continue;

						string keyS = fullLine.Substring(0, splitIndex);
						string valueS = fullLine.Substring(splitIndex + 1);

						string key = GetContent(keyS);
						string value = GetContent(valueS);
						value = FixFormating(value);

						// The first definition of a key wins; later duplicates are only logged.
						if (!localizedStrings.ContainsKey(key))
						{
							localizedStrings.Add(key, value);
						}
						else
						{
							DLog.Debug("Translation already known: " + value + " : " + fullLine);
						}
					}
					catch (Exception ex)
					{
						DLog.Debug("Error parsing line: " + fullLine + " - " + ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				DLog.Debug("Error reading strings file: " + ex.Message);
			}
		}

		public static async Task ReloadAsync()
		{
			localizedStrings = null;
			await Prepare();
		}

		/// <summary>
		/// %d and %@ both become {0}, so "%d frames" turns into "{0} frames" for string.Format;
		/// escaped \" becomes a plain quote.
		/// </summary>
		private static string FixFormating(string str)
		{
			str = str.Replace("%d", "{0}");
			str = str.Replace("\\\"", "\"");
			str = str.Replace("%@", "{0}");
			return str;
		}

		/// <summary>
		/// Takes the text between the first and the last quote. With no quote, or only one, the
		/// length is negative and Substring throws, which the per-line catch in Prepare turns into
		/// a skipped line.
		/// </summary>
		private static string GetContent(string str)
		{
			int start = str.IndexOf("\"");
			int end = str.LastIndexOf("\"");

			return str.Substring(start+1, end-start-1);
		}

		public static void Localize(MenuFlyout flyout)
		{
			foreach(var menuElement in flyout.Items)
			{
				if (menuElement is MenuFlyoutItem item)
				{
					if (item.Text != null)
					{
						item.Text = Localize(item.Text);
					}
				}
			}
		}

		public static void Localize(TextBox textBox)
		{
			textBox.Text = Localize(textBox.Text);
			if (textBox.Header is string header)
			{
				textBox.Header = Localize(header);
			}
			textBox.PlaceholderText = Localize(textBox.PlaceholderText);
		}

		public static void Localize(TextBlock textBlock)
		{
			textBlock.Text = Localize(textBlock.Text);
		}

		/// <summary>
		/// Only plain string content is translated; other content objects are left as they are.
		/// </summary>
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

		public static void Localize(AppBarButton button)
		{
			button.Label = Localize(button.Label);
		}

		public static void Localize(Hyperlink link)
		{
			// The link text is taken from its first inline, expected to be a Run.
			Run run = link.Inlines.FirstOrDefault() as Run;
			run.Text = Localize(run.Text);
		}

		public static string Localize(string str)
		{
			return LocalizedString(str);
		}

		/// <summary>
		/// Records strings already reported as missing, so each one is logged once; the lock guards
		/// it across calling threads.
		/// </summary>
		private static readonly HashSet<string> missingLogged = new HashSet<string>();

		/// <summary>
		/// Returns the input itself when it is null, when the table is not loaded or when no entry
		/// exists.
		/// </summary>
		public static string LocalizedString(string str)
		{
			if (localizedStrings == null)
			{
				DLog.Debug("Localization not loaded.");
			}

			if (str == null)
			{
				DLog.Debug("String is null.");
				return str;
			}
			else if (localizedStrings != null && localizedStrings.ContainsKey(str))	
			{
				return localizedStrings[str];
			}
			else
			{
				bool logged;
				lock (missingLogged) logged = missingLogged.Add(str);
				if (logged) DLog.Debug("Translation not found for [" + str + "]");
			}
			
			return str;
		}

		public static string LocalizedAppName()
		{
			return LocalizedString("Stop Motion Studio");
		}

		/// <summary>
		/// Maps each language's own display name to the two-letter code used for the .strings file
		/// name and the override setting.
		/// </summary>
		public static Dictionary<string, string> GetSupportedLanguages()
		{
			Dictionary<string, string> ret = new Dictionary<string, string>
			{
				{"Čeština","cs"},
				{"Dansk","da"},
				{"Deutsch","de"},
				{"English","en"},
				{"Español","es"},
				{"Français","fr"},
				{"Italiano","it"},
				{"Nederlands","nl"},
				{"日本語","ja"},
				{"한국어","ko"},
				{"Português","pt"},
				{"Język Polski","pl"},
				{"Русский","ru"},
				{"Svenska","sv"},
				{"Türkçe","tr"},
				{"Українська","uk" },
				{"中文","zh"}
			};

			return ret;
		}
	}
}
