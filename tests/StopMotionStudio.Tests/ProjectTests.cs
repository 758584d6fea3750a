/*
 * Checks the project format and its rules. A folder holding frames.meta and stopmotion.meta plists
 * is loaded and validated, and frame-list insert, remove, reverse and move keep the trailing
 * capture frame and the playhead. It also covers metadata defaults and sanitizing, title
 * validation, and the file manager's naming, duplication and backup-plist helpers. Each disk test
 * makes its own folder under a unique temp directory. The "Settings and strings" collection keeps
 * xUnit from running these tests in parallel with the rest of that collection, which matters for
 * the localized strings the title test loads.
 */
using calvirix.stopmotionstudio.project;
using calvirix.stopmotionstudio.util;
using StopMotionStudio.Util;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The project format and its rules: frame lists as frames.meta holds them, the metadata a
	/// project reads when the library or the editor opens it, and the file manager's naming and
	/// plist rules.
	/// </summary>
	[Collection("Settings and strings")]
	public class ProjectTests
	{
		private static string NewFolder(string name)
		{
			// The GUID parent keeps runs apart while the project folder itself carries exactly the
			// given name, which the project's Name and the duplicate numbering read.
			string path = Path.Combine(Path.GetTempPath(), "sms-project-" + Guid.NewGuid().ToString("N"), name);
			Directory.CreateDirectory(path);
			return path;
		}

		private static CAFrame Image(int duration = 1)
		{
			// Duration defaults to 1, the value a fresh frame is expected to carry.
			return new CAFrame(CAFrame.FrameType.FrameTypeImage) { duration = duration };
		}

		private static List<string> IDs(CAFrameList list)
		{
			return list.GetObservableCollection().Select(f => f.frameID).ToList();
		}

		[Fact]
		public void SavedProjectOpensWithItsFramesAndMetadata()
		{
			string path = NewFolder("Big Fish.stopmotion");
			var frames = new CAFrameList();
			CAFrame first = Image(), second = Image(3);
			frames.InsertFrame(0, first);
			frames.InsertFrame(1, second);
			// The trailing true asks for a backup copy, the behaviour the final test checks.
			CAFileManager.WriteDictonaryToFile(frames.Encode(), Path.Combine(path, "frames.meta"), true);
			CAFileManager.WriteDictonaryToFile(new Dictionary<string, object> {
				{ "RecordDateCreated", 1000.0 }, { "RecordFPS", 2 }, { "RecordNumberOfFrames", 5 }, { "CurrentFrameIndex", 1 },
			}, Path.Combine(path, "stopmotion.meta"), true);

			var project = new CAProject(path);
			// The load must finish before Validate and the assertions read the frame list.
			project.LoadAsync().GetAwaiter().GetResult();
			project.Validate();

			// The name is the folder name without its .stopmotion extension.
			Assert.Equal("Big Fish", project.Name);
			CAFrameList loaded = project.GetFrameList();
			Assert.Equal(IDs(frames), IDs(loaded));
			// The encoded list already holds its capture frame, so the loaded list has three
			// entries, with the capture frame at duration 1.
			Assert.Equal(new[] { 1, 3, 1 }, loaded.GetObservableCollection().Select(f => f.duration));
			Assert.Equal(CAFrame.FrameType.FrameTypeCapture, loaded.GetFrameAtIndex(2).type);
			// CurrentFrameIndex 1 puts the playhead on the second frame.
			Assert.Same(loaded.GetFrameAtIndex(1), loaded.FrameAtPlayhead);
			Assert.Equal(2, project.FPS);
			Assert.Equal(5, project.NumberOfFrames);
			// Duration = RecordNumberOfFrames / FPS = 5 / 2 = 2.5 seconds.
			Assert.Equal(2.5, project.Duration);
			Assert.Equal(3000, project.DurationInMiliseconds);
			// With no RecordDateModified entry, the modified date takes RecordDateCreated.
			Assert.Equal(1000.0, project.ModifiedDate);
		}

		[Fact]
		public void ProjectWithoutReadableFramesIsRejectedAndNewerFormatIsRefused()
		{
			string path = NewFolder("Broken.stopmotion");
			CAFileManager.WriteDictonaryToFile(new Dictionary<string, object> { { "RecordFPS", 5 } }, Path.Combine(path, "stopmotion.meta"));
			File.WriteAllText(Path.Combine(path, "frames.meta"), "not a plist");
			// An unparsable frames.meta fails the load with a plain Exception carrying this
			// message.
			Assert.Equal("Project framelist data not found.", Assert.Throws<Exception>(() => new CAProject(path).LoadAsync().GetAwaiter().GetResult()).Message);

			// A project.json alone, even an empty one, makes the load refuse the folder.
			File.WriteAllText(Path.Combine(path, "project.json"), "{}");
			Assert.Throws<CAProjectNewerFormatException>(() => new CAProject(path).LoadAsync().GetAwaiter().GetResult());
		}

		[Fact]
		public void InsertAndRemoveKeepTheCaptureFrameAndThePlayhead()
		{
			var list = new CAFrameList();
			// A new list's playhead starts on its capture frame.
			CAFrame capture = list.FrameAtPlayhead;
			CAFrame a = Image(), b = Image(), c = Image();
			list.InsertFrame(0, a);
			// Index 5 is past the end, so b lands after the capture frame. The -1 insert leaves c
			// out of the list.
			list.InsertFrame(5, b);
			list.InsertFrame(-1, c);
			Assert.Equal(new[] { a.frameID, capture.frameID, b.frameID }, IDs(list));

			list.FrameAtPlayhead = b;
			// The capture frame survives removal. With b gone, the playhead falls back to the
			// capture frame at index 1.
			list.RemoveFrames(new List<CAFrame> { b, capture });
			Assert.Equal(new[] { a.frameID, capture.frameID }, IDs(list));
			Assert.Same(capture, list.FrameAtPlayhead);
			Assert.Equal(1, list.CaptureIndex);
		}

		[Fact]
		public void ReverseAndMoveReorderRanges()
		{
			var list = new CAFrameList();
			CAFrame capture = list.FrameAtPlayhead;
			CAFrame[] f = { Image(), Image(), Image(), Image(), Image() };
			for (int i = 0; i < f.Length; i++)
			{
				list.InsertFrame(i, f[i]);
			}

			// NSRange(1, 3) covers indices 1 to 3, so f[1]..f[3] reverse in place.
			list.ReverseFrames(new NSRange(1, 3));
			Assert.Equal(new[] { f[0], f[3], f[2], f[1], f[4], capture }.Select(x => x.frameID), IDs(list));

			// Moving forward counts the target before the range is taken out.
			list.MoveFramesFrom(new NSRange(0, 2), 4);
			Assert.Equal(new[] { f[2], f[1], f[0], f[3], f[4], capture }.Select(x => x.frameID), IDs(list));
			// Indices 3 and 4 hold f3 and f4, which move to the front.
			list.MoveFramesFrom(new NSRange(3, 2), 0);
			Assert.Equal(new[] { f[3], f[4], f[2], f[1], f[0], capture }.Select(x => x.frameID), IDs(list));
		}

		[Fact]
		public void ExpandedListRepeatsFramesByDurationAndCanLeaveOutTheCaptureFrame()
		{
			var list = new CAFrameList();
			CAFrame a = Image(2), b = Image(1);
			list.InsertFrame(0, a);
			list.InsertFrame(1, b);
			list.FrameAtPlayhead.duration = 2;

			// The expanded list gives each frame as many entries as its duration: 2 + 1 + 2 = 5,
			// counting the capture frame.
			Assert.Equal(5, list.GetExpandedFrameList().Count);
			Assert.Equal(new[] { a, a, b }, list.GetExpandedFrameListWithoutCaptureFrame());

			CAFrame copy = a.Copy();
			// A copy gets a new frameID equal to its UID and keeps its duration.
			Assert.NotEqual(a.frameID, copy.frameID);
			Assert.Equal(copy.UID, copy.frameID);
			Assert.Equal(2, copy.duration);
			Assert.False(list.FrameAtPlayhead.CanDelete);
		}

		[Fact]
		public void MovieNamesMustBeLongEnoughAndFitForAFolder()
		{
			// Loads the localized strings that the expected English messages come from.
			Call("StopMotionStudio.Util.CALocalize", "Prepare");
			Assert.Equal("Please enter a title for your movie.", CAProject.ValidationNameWithError("  "));
			Assert.NotNull(CAProject.ValidationNameWithError(".."));
			Assert.Equal("The title cannot contain any of the following characters: / \\ : * ? \" < > |.", CAProject.ValidationNameWithError("Big:Fish"));
			Assert.Equal("The title cannot end with a period.", CAProject.ValidationNameWithError("Big Fish."));
			Assert.Null(CAProject.ValidationNameWithError("Big Fish"));
		}

		private static void Call(string type, string method)
		{
			StartTests.Call(type, method, null);
		}

		[Fact]
		public void UnloadedProjectGivesDefaultsAndIgnoresWrites()
		{
			var project = new CAProject(null);
			// Writes to a folderless project are ignored, so FPS keeps its default of 5.
			project.FPS = 12;
			Assert.Equal(5, project.FPS);
			Assert.Equal(CAProject.CAProjectStoreImageQuality.HD, project.StoreImageQuality);
			Assert.Equal(0, project.NumberOfFrames);
			Assert.False(project.IsMask);
		}

		[Fact]
		public void MetadataRulesForRatioQualityAndFrameRate()
		{
			string path = NewFolder("Square.stopmotion");
			CAFileManager.WriteDictonaryToFile(new Dictionary<string, object> {
				{ "RecordFPS", 0 }, { "RecordNumberOfFrames", 3.0 }, { "RecordDateCreated", 10.0 }, { "RecordDateModified", 20.0 }, { "RecordStoreImageQuality", 0 },
			}, Path.Combine(path, "stopmotion.meta"));
			var project = new CAProject(path);
			project.LoadMetaDataAsync().GetAwaiter().GetResult();

			// A RecordFPS of 0 falls back to 5. A frame count stored as the double 3.0 reads as 0.
			Assert.Equal(5, project.FPS);
			Assert.Equal(0, project.NumberOfFrames);
			// When RecordDateModified is present, it wins over the creation date.
			Assert.Equal(20.0, project.ModifiedDate);
			Assert.False(project.IsMask);
			// Quality 0 with no mask gives 1280×720. HQ with a 1:1 mask gives 1440×1440.
			Assert.Equal(new CASize(1280, 720), project.GetProjectImageSize());

			project.MaskRatioName = "1:1";
			project.StoreImageQuality = CAProject.CAProjectStoreImageQuality.HQ;
			Assert.True(project.IsMask);
			Assert.Equal("1:1", project.MaskRatioName);
			Assert.Equal(new CASize(1440, 1440), project.GetProjectImageSize());
		}

		[Fact]
		public void SuggestedNamesFollowTheMediaType()
		{
			// The prefix follows the media type case-insensitively. Unknown types get imported_,
			// and two calls never return the same name.
			Assert.StartsWith("image_", CAFileManager.GetSuggestedName("image/png"));
			Assert.StartsWith("video_", CAFileManager.GetSuggestedName("VIDEO/mp4"));
			Assert.StartsWith("audio_", CAFileManager.GetSuggestedName("audio/wav"));
			Assert.StartsWith("imported_", CAFileManager.GetSuggestedName("application/zip"));
			Assert.NotEqual(CAFileManager.GetSuggestedName("image/png"), CAFileManager.GetSuggestedName("image/png"));
			// Dots in the folder part do not count as an extension.
			Assert.Equal("frame-1", CAFileManager.GetBaseName("a.b/frame-1.jpg"));
			Assert.Equal("", CAFileManager.GetExtension("a.b/frame"));
		}

		[Fact]
		public void DuplicateTakesTheNextFreeNumberAndCancelLeavesNothing()
		{
			string source = NewFolder("Film.stopmotion");
			string library = Path.GetDirectoryName(source);
			File.WriteAllText(Path.Combine(source, "stopmotion.meta"), "meta");
			// With "Film (1)" already present, the copy takes the next free number.
			Directory.CreateDirectory(Path.Combine(library, "Film (1).stopmotion"));

			string copy = CAFileManager.DuplicateFolderAsync(source, this).GetAwaiter().GetResult();
			Assert.Equal(Path.Combine(library, "Film (2).stopmotion"), copy);
			Assert.Equal("meta", File.ReadAllText(Path.Combine(copy, "stopmotion.meta")));

			using var cancelled = new CancellationTokenSource();
			cancelled.Cancel();
			// A token cancelled beforehand throws and leaves no "Film (3)" folder behind.
			Assert.ThrowsAny<OperationCanceledException>(() => CAFileManager.DuplicateFolderAsync(source, this, cancelled.Token).GetAwaiter().GetResult());
			Assert.False(Directory.Exists(Path.Combine(library, "Film (3).stopmotion")));
		}

		[Fact]
		public void PlistWithBackupKeepsThePreviousVersion()
		{
			string file = Path.Combine(NewFolder("Plist.stopmotion"), "stopmotion.meta");
			CAFileManager.WriteDictonaryToFile(new Dictionary<string, object> { { "RecordFPS", 5 } }, file, true);
			// The second write moves the first version to .bak and leaves no .temp file. A nested
			// dictionary survives the round trip.
			CAFileManager.WriteDictonaryToFile(new Dictionary<string, object> { { "RecordFPS", 12 }, { "names", new Dictionary<string, object> { { "a", "b" } } } }, file, true);

			Dictionary<string, object> current = CAFileManager.GetDictonaryFromFile(file);
			Assert.Equal(12, current["RecordFPS"]);
			Assert.Equal("b", ((Dictionary<string, object>)current["names"])["a"]);
			Assert.Equal(5, CAFileManager.GetDictonaryFromFile(Path.ChangeExtension(file, ".bak"))["RecordFPS"]);
			Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(file), "*.temp"));
			// A missing file reads as null rather than throwing.
			Assert.Null(CAFileManager.GetDictonaryFromFile(Path.ChangeExtension(file, ".missing")));
		}
	}
}
