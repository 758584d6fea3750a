using calvirix.stopmotionstudio.project;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using StopMotionStudio.Util;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The settings pages are XAML pages, which can't be created here, so the test stores the
	/// new-movie defaults in the form the pages' DidSelectItem stores them and reads them back
	/// through the new project's own reader.
	/// </summary>
	[Collection("Settings and strings")]
	public class SettingsTests
	{
		private static readonly string[] keys = { "defaultProjectFPS", "defaultProjectQuality", "defaultProjectName" };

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
