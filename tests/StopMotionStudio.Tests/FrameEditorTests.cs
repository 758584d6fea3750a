using calvirix.stopmotion.frameeditor;
using Stop_Motion_Studio.FrameEditor.ProjectSettings;
using Xunit;

namespace StopMotionStudio.Tests
{
	public class FrameEditorTests
	{
		[Fact]
		public void ZoomSliderMapsOntoQuarterToTwoAndAHalf()
		{
			Assert.Equal(0.25, CAZoomController.ConvertRange01(0), 6);
			Assert.Equal(1.0, CAZoomController.ConvertRange01(0.5), 6);
			Assert.Equal(2.5, CAZoomController.ConvertRange01(1), 6);
			Assert.Throws<ArgumentOutOfRangeException>(() => CAZoomController.ConvertRange01(1.01));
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
			Assert.Equal(9.0 / 16.0, options.GetAspectRatio("TikTok"), 6);
			Assert.Equal(2.35, options.GetAspectRatio("Cinema"), 6);
			Assert.Equal(16.0 / 9.0, options.GetAspectRatio("unknown"), 6);
			Assert.Equal(16.0 / 9.0, options.GetAspectRatio(null), 6);
		}
	}
}
