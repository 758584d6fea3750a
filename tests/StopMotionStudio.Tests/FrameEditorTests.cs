using System.Reflection;
using System.Runtime.CompilerServices;
using calvirix.stopmotion.frameeditor;
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Stop_Motion_Studio.FrameEditor.Theme;
using Stop_Motion_Studio.Util;
using StopMotionStudio.Configuration;
using StopMotionStudio.FrameEditor;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The frame operations the editor page runs on the project's frame list, and the preview
	/// rules that run without WinRT.
	/// </summary>
	public class FrameEditorTests
	{
		// Image frames A, B, C... followed by the list's own capture frame.
		private static (CAFrameList list, CAFrame[] frames) List(int count)
		{
			var list = new CAFrameList();
			var frames = new CAFrame[count];
			for (int i = 0; i < count; i++)
			{
				frames[i] = new CAFrame(CAFrame.FrameType.FrameTypeImage);
				list.InsertFrame(i, frames[i]);
			}
			return (list, frames);
		}

		private static List<CAFrame> Order(CAFrameList list) => list.GetObservableCollection().ToList();

		[Fact]
		public void DeleteKeepsTheCaptureFrameAndMovesThePlayheadOn()
		{
			var (list, f) = List(3);
			var capture = list.GetFrameAtIndex(3);
			list.FrameAtPlayhead = f[1];

			list.RemoveFrames(new List<CAFrame> { f[1], capture });

			Assert.Equal(new[] { f[0], f[2], capture }, Order(list));
			Assert.Same(f[2], list.FrameAtPlayhead);
			Assert.Equal(2, list.CaptureIndex);
		}

		[Fact]
		public void PastedFramesGoInAtThePlayheadAndUndoRemovesThem()
		{
			// The page's AddFrames, as PasteFrames calls it, on a page whose XAML is never loaded:
			// the controls it updates after the insert are missing, and it reports that and goes on.
			var (list, f) = List(2);
			var project = new CAProject(null);
			typeof(CAProject).GetField("_frameList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(project, list);
			var page = (CAFrameEditorPage)RuntimeHelpers.GetUninitializedObject(typeof(CAFrameEditorPage));
			typeof(CAFrameEditorPage).GetField("mProject", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, project);
			list.FrameAtPlayhead = f[1];
			var pasted = new List<CAFrame> { f[0].Copy(), f[1].Copy() };

			page.AddFrames(pasted, list.GetIndexOfFrame(list.FrameAtPlayhead));
			Assert.Equal(new[] { f[0], pasted[0], pasted[1], f[1] }, Order(list).Take(4));

			CAUndoManager.Instance.Undo();
			Assert.Equal(new[] { f[0], f[1] }, Order(list).Take(2));
		}

		[Fact]
		public void PlayheadLabelFormats()
		{
			// The page's own formatter, on a page object whose XAML is never loaded.
			var page = RuntimeHelpers.GetUninitializedObject(typeof(CAFrameEditorPage));
			typeof(CAFrameEditorPage).GetField("mProject", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, new CAProject(null));
			var format = typeof(CAFrameEditorPage).GetMethod("GetFrameLabelStringWithFormat", BindingFlags.Instance | BindingFlags.NonPublic);
			string Label(int type, int index, int timeInMs) => (string)format.Invoke(page, new object[] { type, index, timeInMs });

			Assert.Equal("00005", Label(0, 4, -1));
			Assert.Equal("8", Label(1, 7, -1));
			// 5 fps: 2400 ms is second 2 and frame 2 of that second; index 7 is 1.4 s.
			Assert.Equal("00:00:02:02", Label(2, 0, 2400));
			Assert.Equal("00:00:01:02", Label(2, 7, -1));
			// A new project's list holds only the capture frame.
			Assert.Equal("01 / 01", Label(3, 0, -1));
		}

		private sealed class Clock : Stop_Motion_Studio.FrameEditor.CAPreviewPlayerDelegate
		{
			public int Ms;
			public int GetCurrentTimeIndex() => Ms;
			public void SetCurrentTimeIndex(int ms) => Ms = ms;
			public void Play() { }
			public void Stop() { }
		}

		[Fact]
		public void PlaybackTickKeepsThePlayheadOnTheFrameItsTruncatedStartTimeNames()
		{
			// Play from frame 1 at 12 fps sets the clock to its start, 83 ms (83.3 truncated).
			var project = new CAProject(null);
			typeof(CAProject).GetField("_metadata", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(project, new Dictionary<string, object> { { "RecordFPS", 12 } });
			var player = (CAPreviewPlayer)RuntimeHelpers.GetUninitializedObject(typeof(CAPreviewPlayer));
			foreach (var (name, value) in new (string, object)[] { ("_project", project), ("_expandedFrameList", List(3).list.GetExpandedFrameList()),
				("timePerFrameInMillisec", 1000.0 / 12), ("_stopTimeIndex", 250), ("mAudioController", new Clock { Ms = 83 }) })
				typeof(CAPreviewPlayer).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(player, value);
			player.isPlaying = true;
			int index = -1;
			StopMotionStudio.Util.CANotificationManager.RegisterObserver(this, "NotificationDidMovePlayhead", (s, info) => index = (int)info["EXPANDED_INDEX"]);
			try
			{
				typeof(CAPreviewPlayer).GetMethod("LoopTimer_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(player, new object[] { null, null });
			}
			finally
			{
				StopMotionStudio.Util.CANotificationManager.UnregisterObserver(this);
			}
			Assert.Equal(1, index);
		}

		[Fact]
		public void FadeWindowIsTwoSecondsOrAThirdOfTheMovie()
		{
			// 30 frames at 12 fps: min(24, 29 / 3) = 9 frames each way.
			Assert.Equal((0f, 1), CAPreviewFadeView.CalculateFade(12, 0, 30, 1, 2));
			Assert.Equal((1f, 1), CAPreviewFadeView.CalculateFade(12, 9, 30, 1, 2));
			Assert.Equal((-1f, 1), CAPreviewFadeView.CalculateFade(12, 15, 30, 1, 2));
			Assert.Equal((0f, 2), CAPreviewFadeView.CalculateFade(12, 29, 30, 1, 2));
			// 300 frames at 5 fps: the two-second limit, 10 frames.
			Assert.Equal((0.5f, 2), CAPreviewFadeView.CalculateFade(5, 294, 300, 1, 2));
			// Three frames or fewer never fade.
			Assert.Equal((-1f, 1), CAPreviewFadeView.CalculateFade(12, 0, 3, 1, 2));
		}

		[Fact]
		public void ZoomSliderMapsOntoQuarterToTwoAndAHalf()
		{
			Assert.Equal(0.25, CAZoomController.ConvertRange01(0), 6);
			Assert.Equal(1.0, CAZoomController.ConvertRange01(0.5), 6);
			Assert.Equal(2.5, CAZoomController.ConvertRange01(1), 6);
			Assert.Throws<ArgumentOutOfRangeException>(() => CAZoomController.ConvertRange01(1.01));
		}

		[Fact]
		public void ZoomButtonsStepTowardTheirLimitsAndStayThere()
		{
			// The onion-skin bar's zoom buttons, on a control whose XAML is never loaded.
			var bar = (CAOnionskinController)RuntimeHelpers.GetUninitializedObject(typeof(CAOnionskinController));
			void Press(string handler) => typeof(CAOnionskinController).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bar, new object[] { null, null });
			bar.ZoomLevel = 0.9;
			var levels = new List<double>();
			for (int i = 0; i < 3; i++) { Press("ZoomOut_Click"); levels.Add(Math.Round(bar.ZoomLevel, 3)); }
			Assert.Equal(new[] { 0.4, 0.05, 0.05 }, levels);
			bar.ZoomLevel = 3.0;
			levels.Clear();
			for (int i = 0; i < 16; i++) { Press("ZoomIn_Click"); levels.Add(bar.ZoomLevel); }
			Assert.Equal(new[] { 3.5, 4.0 }, levels.Take(2));
			Assert.Equal(10.0, levels.Last());
		}

		[Fact]
		public void AspectRatioOptionsListKnownRatiosAndFallBackToSixteenByNine()
		{
			var options = new CAAspectRatioOptions();
			var ratios = options.GetAspectRatios();
			foreach (string name in options.GetAspectRatioOrder())
			{
				Assert.True(ratios.ContainsKey(name), name);
			}
			Assert.Equal(2.35, options.GetAspectRatio("Cinema"), 6);
			Assert.Equal(16.0 / 9.0, options.GetAspectRatio("unknown"), 6);
			Assert.Equal(16.0 / 9.0, options.GetAspectRatio(null), 6);
		}

		[Fact]
		public void ThemeAndHelpListsNameOnlyShippedAssets()
		{
			Assert.True(CAFileManager.GetAllFilesInAssetFolderAndCacheResult().GetAwaiter().GetResult());
			var items = CAThemeAssetProvider.GetForegrounds().Concat(CAThemeAssetProvider.GetBackgrounds())
				.Concat(CAThemeAssetProvider.GetBackgroundClips()).Concat(CAThemeAssetProvider.GetTitles())
				.Concat(CAThemeAssetProvider.GetCredits()).Concat(CAThemeAssetProvider.GetSpeechBubbles());
			foreach (CASelectionItem item in items)
			{
				string name = (string)item.Identifier;
				Assert.True(CAFileManager.GetAssetFile(name) != null, name);
				Assert.True(CAFileManager.GetAssetFile(item.Image) != null, item.Image);
				// A theme's settings come from the .dp3 next to its picture, read as the selection control does.
				if (name.StartsWith("theme"))
				{
					Assert.True(CAFileManager.GetDictonaryFromFile(CAFileManager.GetAssetFile(name.Replace(".jpg", ".dp3"))) != null, name);
				}
			}
			foreach (string topic in CAHelpManager.GetHelpTopics())
			{
				Assert.True(CAFileManager.GetAssetFile("help_" + topic + ".mp4") != null, topic);
				Assert.True(CAFileManager.GetAssetFile("help_" + topic + ".jpg") != null, topic);
			}
		}

		[Fact]
		public void AssetInANestedFolderResolvesToItsFile()
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Assets", "Assets", "music", "zz-nested");
			Directory.CreateDirectory(dir);
			File.WriteAllBytes(Path.Combine(dir, "zz-song.m4a"), new byte[] { 1 });
			try
			{
				Assert.True(CAFileManager.GetAllFilesInAssetFolderAndCacheResult().GetAwaiter().GetResult());
				Assert.True(File.Exists(CAFileManager.GetAssetFile("zz-song.m4a")));
			}
			finally
			{
				Directory.Delete(dir, true);
				CAFileManager.GetAllFilesInAssetFolderAndCacheResult().GetAwaiter().GetResult();
			}
		}
	}
}
