/*
 * Tests the application start and the settings and strings it prepares, inside a settings folder
 * of the tests' own. A module initializer points XDG_DATA_HOME at a temporary folder for this
 * process before any test runs. Call invokes any static or instance method of the app assembly by
 * type and method name, and waits for it if it returns a Task; SettingsTests also uses it.
 * Settings and loaded strings are shared by the whole process, so this class shares a collection
 * with SettingsTests and xUnit runs their tests one at a time.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Util;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The start as MainPage runs it: CAAppDelegate prepares strings, settings and caches, and the
	/// first-start flag decides the sample install. Settings live in the unpackaged local folder,
	/// which the tests move into a folder of their own.
	/// </summary>
	[Collection("Settings and strings")]
	public class StartTests
	{
		[ModuleInitializer]
		internal static void UseOwnLocalFolder()
		{
			// The process ID keeps simultaneous test runs apart; a module initializer runs before
			// any test code, so the app reads this variable from its first use.
			string home = Path.Combine(Path.GetTempPath(), "sms-tests-" + Environment.ProcessId);
			Directory.CreateDirectory(home);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
		}

		private static readonly Assembly app = typeof(CADataManager).Assembly;

		internal static object Call(string type, string method, object target, params object[] args)
		{
			Type t = app.GetType(type);
			object result = t.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)
				.Invoke(target, args);
			if (result is Task task)
			{
				// Waiting this way rethrows the task's exception itself rather than an
				// AggregateException; the Task is still returned to the caller.
				task.GetAwaiter().GetResult();
			}
			return result;
		}

		internal static string Localize(string text) => (string)Call("StopMotionStudio.Util.CALocalize", "LocalizedString", null, text);

		private static string SettingsPath => Path.Combine(CAFileManager.GetLocalFolderPath(), "UserSettings.plist");

		[Fact]
		public void PrepareApplicationEndsTheFirstStartAndKeepsAnInstallationID()
		{
			object appDelegate = Activator.CreateInstance(app.GetType("StopMotionStudio.ProjectExplorer.CAAppDelegate"), true);
			// The first-start flag must be set before PrepareApplication runs.
			Assert.True((bool)Call("StopMotionStudio.ProjectExplorer.CAAppDelegate", "IsFirstStart", appDelegate));

			Call("StopMotionStudio.ProjectExplorer.CAAppDelegate", "PrepareApplication", appDelegate);

			Assert.False((bool)Call("StopMotionStudio.ProjectExplorer.CAAppDelegate", "IsFirstStart", appDelegate));
			// The installation ID must parse as a Guid, and it must be written to
			// UserSettings.plist together with the cleared first-run flag.
			string id = CADataManager.StringValueForKey("Installation_ID", null);
			Assert.True(Guid.TryParse(id, out _));
			Dictionary<string, object> stored = CAFileManager.GetDictonaryFromFile(SettingsPath);
			Assert.Equal(false, stored["CAAPP_FIRST_RUN"]);
			Assert.Equal(id, stored["Installation_ID"]);
			// After PrepareApplication the English strings are available.
			Assert.Equal("Welcome", Localize("welcome_title"));
		}

		[Fact]
		public void SettingsKeepTheirTypesInTheFileAndGettersFallBackToDefaults()
		{
			CADataManager.SetObject(true, "test_bool");
			CADataManager.SetObject(7, "test_int");
			CADataManager.SetObject(2.5, "test_double");
			CADataManager.SetObject(5000000000L, "test_long");
			CADataManager.SetObject("text", "test_string");

			Dictionary<string, object> stored = CAFileManager.GetDictonaryFromFile(SettingsPath);
			Assert.Equal(true, stored["test_bool"]);
			// Values keep their types through the plist: 7 reads back as an int and 2.5 as a
			// double.
			Assert.Equal(7, stored["test_int"]);
			Assert.Equal(2.5, stored["test_double"]);
			Assert.Equal("text", stored["test_string"]);

			// Only a stored bool counts as a bool; numbers convert with rounding unless they overflow.
			Assert.True(CADataManager.BoolValueForKey("test_int", true));
			// 2.5 gives 2, so a half rounds to its even neighbour rather than up.
			Assert.Equal(2, CADataManager.IntValueForKey("test_double", 0));
			// 5,000,000,000 does not fit in an int, so the default -1 comes back, while
			// LongValueForKey reads the whole value.
			Assert.Equal(-1, CADataManager.IntValueForKey("test_long", -1));
			Assert.Equal(5000000000L, CADataManager.LongValueForKey("test_long", 0));
			// A stored int is not turned into a string; the default comes back.
			Assert.Equal("none", CADataManager.StringValueForKey("test_int", "none"));
			Assert.True(CADataManager.BoolValueForKey("test_missing", true));

			// Storing null removes the key from the file instead of writing an empty value.
			CADataManager.SetObject(null, "test_string");
			Assert.False(CAFileManager.GetDictonaryFromFile(SettingsPath).ContainsKey("test_string"));
			Assert.Equal("gone", CADataManager.StringValueForKey("test_string", "gone"));
		}

		[Fact]
		public void LocalizedStringsFollowTheStringsFileRules()
		{
			Call("StopMotionStudio.Util.CALocalize", "Prepare", null);
			// An unknown key comes back unchanged, and null gives null.
			Assert.Equal("not a key", Localize("not a key"));
			Assert.Null(Localize(null));
			// The strings file turns %d into a .NET placeholder, so the minimum length is filled in.
			Assert.Equal("Your movie title needs to be at least 3 characters long.", CAProject.ValidationNameWithError("ab"));

			string file = Path.Combine(AppContext.BaseDirectory, "Assets", "strings", "zz.strings");
			// The file holds a duplicate key, escaped quotes with %@, and a line without quotes.
			// The first value of the duplicate wins, = inside a value stays, escapes are removed,
			// %@ becomes {0}, and the unquoted line is ignored.
			File.WriteAllLines(file, new[] {
				"\"sum\" = \"a=b\";",
				"\"sum\" = \"second\";",
				"\"quote\" = \"say \\\"hi\\\" to %@\";",
				"no quotes = here",
			});
			try
			{
				CADataManager.SetObject("zz", "overideDefaultLanguage");
				Call("StopMotionStudio.Util.CALocalize", "ReloadAsync", null);
				Assert.Equal("a=b", Localize("sum"));
				Assert.Equal("say \"hi\" to {0}", Localize("quote"));
				// welcome_title is not in the zz file, so the key itself comes back rather than
				// the English text; only a language with no file at all falls back.
				Assert.Equal("welcome_title", Localize("welcome_title"));

				// A language without a strings file falls back to English.
				CADataManager.SetObject("xx", "overideDefaultLanguage");
				Call("StopMotionStudio.Util.CALocalize", "ReloadAsync", null);
				Assert.Equal("Welcome", Localize("welcome_title"));
			}
			finally
			{
				File.Delete(file);
				// Clearing the override and reloading restores the default strings for later
				// tests.
				CADataManager.SetObject(null, "overideDefaultLanguage");
				Call("StopMotionStudio.Util.CALocalize", "ReloadAsync", null);
			}
		}
	}
}
