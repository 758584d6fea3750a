using System.Collections.Generic;
using calvirix.stopmotionstudio.util;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The rules of the shared util types that project files, captures and drawings rest on.
	/// </summary>
	public class CoreUtilTests
	{
		[Fact]
		public void CreateUUIDGivesANewGuidEachCall()
		{
			string a = CAUtil.createUUID();
			Assert.True(System.Guid.TryParse(a, out _));
			Assert.NotEqual(a, CAUtil.createUUID());
		}

		[Fact]
		public void Md5HashTellsChangedProjectDataApart()
		{
			var meta = new Dictionary<string, object> { { "RecordFPS", 12 }, { "frames", new List<object> { "a", "b" } } };
			string hash = CAUtil.md5Hash(meta);
			Assert.Matches("^[0-9a-f]{32}$", hash);
			Assert.Equal(hash, CAUtil.md5Hash(new Dictionary<string, object> { { "RecordFPS", 12 }, { "frames", new List<object> { "a", "b" } } }));
			meta["RecordFPS"] = 10;
			Assert.NotEqual(hash, CAUtil.md5Hash(meta));
		}

		[Fact]
		public void CompareIsPositiveWhenTheImageIsLargerThanTheProject()
		{
			CASize project = new CASize(1920, 1080);
			Assert.True(CASize.Compare(project, new CASize(3840, 2160)) > 0);
			Assert.True(CASize.Compare(project, new CASize(1280, 720)) < 0);
			Assert.Equal(0, CASize.Compare(project, new CASize(1920, 1080)));
		}

		[Fact]
		public void SizesCompareByValueAndAgainstNull()
		{
			CASize size = null;
			Assert.True(size == null);
			Assert.True(CASize.Empty == new CASize(0, 0));
			Assert.True(CASize.Empty != new CASize(1280, 720));
			Assert.False(CASize.Empty == size);
		}

		[Fact]
		public void EncodedPointsAreCanvasFractions()
		{
			var encoded = (object[])new CAPoint(250, 600).EncodeWithCanvasSize(new CASize(1000, 800));
			Assert.Equal(new object[] { 0.25, 0.75 }, encoded);
			CAPoint p = new CAPoint(new List<object>(encoded), new CASize(2000, 1600));
			Assert.Equal(500, p.X);
			Assert.Equal(1200, p.Y);
		}

		[Fact]
		public void RemoteCameraIDsTurnIntoAddresses()
		{
			Assert.Equal("192.168.0.12", CAUtil.ConvertRemoteIDtoURL("192-168-0-12"));
			Assert.Equal("192.168.0.12", CAUtil.ConvertRemoteIDtoURL("192.168.0.12"));
			Assert.Equal("192-168-0-12", CAUtil.ConvertRemoteURLtoID("192.168.0.12"));
			Assert.Null(CAUtil.ConvertRemoteIDtoURL("192-168-0"));
			Assert.Null(CAUtil.ConvertRemoteIDtoURL("300-1-1-1"));
			Assert.Null(CAUtil.ConvertRemoteIDtoURL("camera"));
		}

		[Fact]
		public void DatesRoundTripThroughSecondsSince1970()
		{
			Assert.Equal(0, CAUtil.TimeWithIntervalSince1970(new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)));
			var now = new System.DateTime(2024, 5, 6, 7, 8, 9, System.DateTimeKind.Local);
			Assert.Equal(now, CAUtil.DateTimeWithIntervalSince1970(CAUtil.TimeWithIntervalSince1970(now)));
		}

		[Fact]
		public void MaxSizeKeepsTheAreaAndTheAspectRatio()
		{
			CASize size = calvirix.stopmotionstudio.util.CAGeometry.CalculateMaxSize(400 * 300, 16.0 / 9);
			Assert.Equal(400 * 300, size.Width * size.Height, 3);
			Assert.Equal(16.0 / 9, size.Width / size.Height, 6);
		}
	}
}
