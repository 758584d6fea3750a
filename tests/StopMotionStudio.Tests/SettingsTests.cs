using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Capture;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.Settings;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.Util;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The settings pages are XAML pages, which can't be created here, so each test stores a value
	/// in the form the page's DidSelectItem stores it and reads it back the way its reader does:
	/// through the reader itself where it runs here, else through the same typed getter.
	/// </summary>
	[Collection("Settings and strings")]
	public class SettingsTests
	{
		private static readonly string[] keys = {
			"defaultProjectFPS", "defaultProjectQuality", "defaultProjectName", "defaultProjectAspectRatioName",
			"defaultImageFormat", "isCropImagesDuringImportAskEveryTime", "isAutoCopyBehavior",
			"isCreateNewProjectDialogEnabled", "isFullScreenAutoPlaybackEnabled", "dslrSaveToLocation",
			"isShutterSoundEnabled", "isHelpManagerEnabled", "isUpdateCheckEnabled", "previewBackgroundColor",
		};

		private static void Forget()
		{
			foreach (string key in keys)
			{
				CADataManager.RemoveObjectForKey(key);
			}
		}

		[Fact]
		public void NewMovieDefaultsReachTheNewProject()
		{
			StartTests.Call("StopMotionStudio.Util.CALocalize", "Prepare", null);
			Forget();
			Assert.Equal("My Stop Motion Movie", CAProject.GetDefaultName());
			try
			{
				CADataManager.SetObject(12, "defaultProjectFPS");
				CADataManager.SetObject((int)CAProject.CAProjectStoreImageQuality.HQ, "defaultProjectQuality");
				CADataManager.SetObject("Clay Town", "defaultProjectName");

				var metadata = (Dictionary<string, object>)StartTests.Call("calvirix.stopmotionstudio.project.CAProject", "CreateMetaData", new CAProject(null));
				Assert.Equal(12, metadata["RecordFPS"]);
				Assert.Equal(2, metadata["RecordStoreImageQuality"]);
				Assert.Equal("Clay Town", metadata["RecordName"]);

				// The explorer creates the movie with the stored ratio only if it knows it, else 16:9.
				var ratios = new CAAspectRatioOptions();
				Assert.All(ratios.GetAspectRatioOrder(), r => Assert.True(ratios.GetAspectRatios().ContainsKey(r)));
			}
			finally
			{
				Forget();
			}
		}

		[Fact]
		public void ChoicePagesStoreTheNumbersTheirReadersUse()
		{
			Forget();
			try
			{
				var cropOptions = (List<CASelectionItem>)StartTests.Call("StopMotionStudio.FrameEditor.CAImageCroppingViewController", "GetCropOptions", null);
				var pages = new (string Key, List<CASelectionItem> Items)[] {
					("isCropImagesDuringImportAskEveryTime", cropOptions),
					("isAutoCopyBehavior", CASettingsAutoCopyLayersViewController.GetAutoCopyLayerOptions()),
				};
				foreach (var page in pages)
				{
					foreach (CASelectionItem item in page.Items)
					{
						// The page finds its selected item again by Equals on the number read back.
						CADataManager.SetObject((int)item.GetIdentifier(), page.Key);
						Assert.Equal(item.GetIdentifier(), CADataManager.IntValueForKey(page.Key, -1));
					}
				}

				// The format page lists JPEG, HEIF, PNG, TIFF and RAW as 0 to 4; capture casts the number.
				CADataManager.SetObject(4, "defaultImageFormat");
				Assert.Equal(CACaptureImageFormatDefinition.CACaptureImageFormat.RAW, (CACaptureImageFormatDefinition.CACaptureImageFormat)CADataManager.IntValueForKey("defaultImageFormat", 0));
			}
			finally
			{
				Forget();
			}
		}

		[Fact]
		public void SwitchesAndColourAreKeptInTheSettingsFile()
		{
			string[] switches = { "isCreateNewProjectDialogEnabled", "isFullScreenAutoPlaybackEnabled", "dslrSaveToLocation",
				"isShutterSoundEnabled", "isHelpManagerEnabled", "isUpdateCheckEnabled" };
			Forget();
			try
			{
				foreach (string key in switches)
				{
					CADataManager.SetObject(false, key);
				}
				CADataManager.SetObject("#FF0000", "previewBackgroundColor");

				Dictionary<string, object> stored = CAFileManager.GetDictonaryFromFile(Path.Combine(CAFileManager.GetLocalFolderPath(), "UserSettings.plist"));
				Assert.All(switches, key => Assert.Equal(false, stored[key]));
				Assert.All(switches, key => Assert.False(CADataManager.BoolValueForKey(key, true)));
				Assert.Equal(new Windows.UI.Color { A = 255, R = 255 }, CAColor.FromString((string)stored["previewBackgroundColor"]));
			}
			finally
			{
				Forget();
			}
		}

		[Fact]
		public void AcknowledgementsAndPrivacyTextsShip()
		{
			Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "raw", "Credits.rtf")));
			Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "raw", "privacy.txt")));
		}
	}
}
