using calvirix.stopmotionstudio.project;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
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
	}
}
