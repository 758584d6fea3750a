/*
 * Checks the export rules for sizes, bitrates and file extensions, and the project zip. Make
 * builds an export class by name through a one-argument constructor given null. Call invokes any
 * instance method by name, public or not, and each rule is checked against fixed sizes. The last
 * test writes a small project to a temporary folder and zips it twice, once normally and once with
 * a token that is already cancelled.
 */
using System.IO.Compression;
using System.Reflection;
using calvirix.stopmotionstudio.util;
using Stop_Motion_Studio.Share;
using Xunit;
using Quality = calvirix.stopmotionstudio.project.CAProject.CAProjectStoreImageQuality;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The export rules behind Save, Play and the frame editor's share: movie and GIF sizes, the
	/// bitrate and file extension of a movie, and the zip a project file is written as. The export
	/// classes are internal and their rules private, so they are reached by reflection; an export
	/// itself starts in the render cache's StorageFolder, which needs WinRT.
	/// </summary>
	public class ShareTests
	{
		private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private static object Make(string name)
		{
			Type type = typeof(CAShareHandler).Assembly.GetType("Stop_Motion_Studio.Share." + name);
			// The argument array holds one null, which lets reflection match the constructor with
			// one reference-type parameter.
			return Activator.CreateInstance(type, Any, null, new object[] { null }, null);
		}

		private static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, Any).Invoke(target, args);
		}

		[Fact]
		public void MovieSizeFollowsQualityAndAspectRatioWithEvenSides()
		{
			object movie = Make("CAExportFormatTypeMovie");
			Assert.Equal(new CASize(1280, 720), Call(movie, "GetSize", Quality.SD, 16.0 / 9));
			Assert.Equal(new CASize(1920, 1080), Call(movie, "GetSize", Quality.HQ, 16.0 / 9));
			Assert.Equal(new CASize(3840, 2160), Call(movie, "GetSize", Quality.UHDTV4KPlus, 16.0 / 9));
			Assert.Equal(new CASize(1280, 960), Call(movie, "GetSize", Quality.SD, 4.0 / 3));
			// On 9:16 the HD sides are swapped, giving 1080 x 1920.
			Assert.Equal(new CASize(1080, 1920), Call(movie, "GetSize", Quality.HD, 9.0 / 16));
			// A square keeps the short side, 720 at SD.
			Assert.Equal(new CASize(720, 720), Call(movie, "GetSize", Quality.SD, 1.0));
			// 1280 / 2.35 = 544.7, which ends up as 544, an even number.
			Assert.Equal(new CASize(1280, 544), Call(movie, "GetSize", Quality.SD, 2.35));
		}

		[Fact]
		public void LimitMaxSizeToPutsTheLongSideOnTheLimitAndOnlyShrinksSquares()
		{
			object format = Make("CAExportFormat");
			// The long side is scaled to 1920: 4000 x 3000 shrinks to 1920 x 1440 and 1080 x 720
			// grows to 1920 x 1280; a portrait source gets the limit on its height.
			Assert.Equal(new CASize(1920, 1440), Call(format, "LimitMaxSizeTo", 1920, 1080, new CASize(4000, 3000)));
			Assert.Equal(new CASize(1920, 1280), Call(format, "LimitMaxSizeTo", 1920, 1080, new CASize(1080, 720)));
			Assert.Equal(new CASize(1080, 1920), Call(format, "LimitMaxSizeTo", 1920, 1080, new CASize(720, 1280)));
			// A square of 1000 stays as it is, while 2500 shrinks to 1920.
			Assert.Equal(new CASize(1000, 1000), Call(format, "LimitMaxSizeTo", 1920, 1080, new CASize(1000, 1000)));
			Assert.Equal(new CASize(1920, 1920), Call(format, "LimitMaxSizeTo", 1920, 1080, new CASize(2500, 2500)));
		}

		[Fact]
		public void GifKeepsTheShortSideAt160AndLargeDoublesIt()
		{
			object gif = Make("CAExportFormatTypeAnimatedGIF");
			// The short side is 160: 160 * 16/9 = 284.4 gives 284. HD doubles it to 320, and 320 *
			// 16/9 = 568.9 gives 569.
			Assert.Equal(new CASize(284, 160), Call(gif, "GetSize", Quality.SD, 16.0 / 9));
			Assert.Equal(new CASize(320, 569), Call(gif, "GetSize", Quality.HD, 9.0 / 16));
		}

		[Fact]
		public void MovieBitrateStepsByTheLongSide()
		{
			object movie = Make("CAExportMovie");
			// Orientation does not matter, since both 3840 x 2160 and 2160 x 3840 get 35 Mbit/s. A
			// long side of 642 still gets 2 Mbit/s and 640 gets 1 Mbit/s, so that step lies
			// between them.
			Assert.Equal(35000000u, Call(movie, "CalculateBitrate", new CASize(3840, 2160)));
			Assert.Equal(35000000u, Call(movie, "CalculateBitrate", new CASize(2160, 3840)));
			Assert.Equal(10000000u, Call(movie, "CalculateBitrate", new CASize(2560, 1440)));
			Assert.Equal(8000000u, Call(movie, "CalculateBitrate", new CASize(1080, 1920)));
			Assert.Equal(5000000u, Call(movie, "CalculateBitrate", new CASize(1280, 720)));
			Assert.Equal(2000000u, Call(movie, "CalculateBitrate", new CASize(642, 360)));
			Assert.Equal(1000000u, Call(movie, "CalculateBitrate", new CASize(640, 360)));
		}

		[Fact]
		public void EachMovieFormatHasItsFileExtension()
		{
			object movie = Make("CAExportMovie");
			var expected = new Dictionary<CAMovieFormat, string>
			{
				{ CAMovieFormat.MP4, "mp4" }, { CAMovieFormat.AVI, "avi" }, { CAMovieFormat.WMV, "wmv" },
				{ CAMovieFormat.AV1, "mp4" }, { CAMovieFormat.HVEC, "mp4" }, { CAMovieFormat.VP9, "mp4" },
				{ (CAMovieFormat)99, "mp4" },
			};
			foreach (var pair in expected)
			{
				Assert.Equal(pair.Value, Call(movie, "GetFileExtensionForMovieFormat", pair.Key));
			}
		}

		[Fact]
		public async Task ProjectZipKeepsEveryFileButEmptyOnesAndStopsWhenCancelled()
		{
			string project = Directory.CreateTempSubdirectory("share-project").FullName;
			File.WriteAllText(Path.Combine(project, "stopmotion.meta"), "<plist/>");
			File.WriteAllBytes(Path.Combine(project, "frame-A.jpg"), new byte[] { 1, 2, 3 });
			// A zero-byte file, which the archive is expected to leave out.
			File.WriteAllBytes(Path.Combine(project, "preview-A.jpg"), new byte[0]);
			string zip = Path.Combine(Directory.CreateTempSubdirectory("share-out").FullName, "Film.stopmotionstudiomobile");

			await CAFileManager.ZipFileAsync(project, zip, this);

			using (ZipArchive archive = ZipFile.OpenRead(zip))
			{
				// Names are sorted before comparing, and each is relative to the project folder
				// with no folder prefix.
				Assert.Equal(new[] { "frame-A.jpg", "stopmotion.meta" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
				Assert.Equal(3, archive.GetEntry("frame-A.jpg").Length);
			}
			var cancelled = new CancellationTokenSource();
			cancelled.Cancel();
			// The token is cancelled before the call, so OperationCanceledException or a subclass
			// of it must be thrown.
			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => CAFileManager.ZipFileAsync(project, zip, this, cancelled.Token));
		}
	}
}
