/*
 * Checks the maths the painter draws with, mostly through non-public types and members reached by
 * reflection. The covered areas are the guide curve's control points, the guide's timing
 * functions, saving and loading strokes between canvas sizes, flood fill on an offscreen bitmap,
 * and formatting an exposure value. Objects made with GetUninitializedObject skip their
 * constructors and get only the fields the tested method reads. Their finalizers are suppressed
 * since no constructor ran.
 */
using System.Collections;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using calvirix.stopmotionstudio.util;
using Microsoft.Graphics.Canvas;
using StopMotionStudio.Painter;
using Xunit;

namespace StopMotionStudio.Tests
{
	/// <summary>
	/// The maths under the painter's strokes and the animation-guide curve, through the classes the
	/// painter draws with.
	/// </summary>
	public class PainterTests
	{
		// Control points of the guide curve through the given points, as the curve layer gets them.
		private static List<(Vector2 C1, Vector2 C2)> CurveControlPoints(params Vector2[] points)
		{
			// CATextStyle only serves to find the app assembly; the algorithm's constructor may be
			// non-public, hence CreateInstance with true.
			Type algorithm = typeof(CATextStyle).Assembly.GetType("Stop_Motion_Studio.Painter.Animation_Guides.CubicCurveAlgorithm");
			IList segments = (IList)algorithm.GetMethod("GetControlPoints").Invoke(Activator.CreateInstance(algorithm, true), new object[] { points.ToList() });
			var result = new List<(Vector2, Vector2)>();
			foreach (object segment in segments)
			{
				// Each segment is read through its ControlPoint1 and ControlPoint2 properties, so
				// its type need not be visible to the test.
				result.Add(((Vector2)segment.GetType().GetProperty("ControlPoint1").GetValue(segment), (Vector2)segment.GetType().GetProperty("ControlPoint2").GetValue(segment)));
			}
			return result;
		}

		private static void Near(Vector2 expected, Vector2 actual)
		{
			// The 0.001 tolerance absorbs float rounding in the solved control points.
			Assert.True(Vector2.Distance(expected, actual) < 1e-3f, $"{expected} != {actual}");
		}

		// An encoded point: the x and y fractions of the canvas.
		private static void Point(double x, double y, object encoded)
		{
			object[] xy = (object[])encoded;
			Assert.Equal(x, Convert.ToDouble(xy[0]), 6);
			Assert.Equal(y, Convert.ToDouble(xy[1]), 6);
		}

		[Fact]
		public void GuideCurveIsSmoothAtEveryHandleAndStraightensAtItsEnds()
		{
			Vector2[] p = { new(0, 0), new(1, 2), new(3, 3), new(4, 0), new(6, 1) };
			var s = CurveControlPoints(p);

			// Five points give four cubic segments, one between each neighbouring pair.
			Assert.Equal(4, s.Count);
			for (int i = 1; i < s.Count; i++)
			{
				// Same tangent and same curvature on both sides of the handle.
				Near(p[i] - s[i - 1].C2, s[i].C1 - p[i]);
				// The second derivative at the end of segment i-1 is 6(C1 - 2*C2 + p[i]), and at
				// the start of segment i it is 6(p[i] - 2*C1 + C2); equating them cancels p[i] and
				// leaves this.
				Near(s[i - 1].C1 - 2 * s[i - 1].C2, s[i].C2 - 2 * s[i].C1);
			}
			// No curvature at the first and the last handle.
			Near(Vector2.Zero, p[0] - 2 * s[0].C1 + s[0].C2);
			Near(Vector2.Zero, s[3].C1 - 2 * s[3].C2 + p[4]);
		}

		[Fact]
		public void GuideCurveWithTwoHandlesIsAStraightSegmentAndWithOneIsNothing()
		{
			var s = CurveControlPoints(new Vector2(0, 0), new Vector2(3, 6));
			Assert.Single(s);
			// With two points the control points lie one and two thirds along the segment, (3,6)/3
			// = (1,2) and 2*(3,6)/3 = (2,4), which makes the cubic a straight line.
			Near(new Vector2(1, 2), s[0].C1);
			Near(new Vector2(2, 4), s[0].C2);

			// A single point gives an empty list rather than an error.
			Assert.Empty(CurveControlPoints(new Vector2(1, 1)));
		}

		[Fact]
		public void GuideTicksFollowTheChosenTimingFromStartToEnd()
		{
			Type layer = typeof(CATextStyle).Assembly.GetType("Stop_Motion_Studio.Painter.Animation_Guides.CAPainterGuideCurveLayer");
			// ApplyTimingFunction takes its inputs as arguments, so a layer with no state set up
			// is enough to call it on.
			object curve = RuntimeHelpers.GetUninitializedObject(layer);
			GC.SuppressFinalize(curve);
			MethodInfo timing = layer.GetMethod("ApplyTimingFunction", BindingFlags.Instance | BindingFlags.NonPublic);
			float At(string function, float t) => (float)timing.Invoke(curve, new object[] { t, Enum.Parse(layer.GetNestedType("CAMediaTimingFunction"), function) });

			foreach (string function in new[] { "Linear", "EaseIn", "EaseOut", "EaseInEaseOut", "EaseOutEaseIn" })
			{
				Assert.Equal(0f, At(function, 0f), 4);
				Assert.Equal(1f, At(function, 1f), 4);
				// t is summed in float, so the last step may overshoot 1 and not run; the value at
				// 1 is checked separately above.
				for (float t = 0.1f; t <= 1f; t += 0.1f)
				{
					Assert.True(At(function, t) >= At(function, t - 0.1f), function);
				}
			}
			// These equal t² for EaseIn at 0.5, 1-(1-t)² for EaseOut, and 2t² and 1-2(1-t)² for
			// the two halves of EaseInEaseOut.
			Assert.Equal(0.25f, At("EaseIn", 0.5f), 4);
			Assert.Equal(0.75f, At("EaseOut", 0.5f), 4);
			Assert.Equal(0.125f, At("EaseInEaseOut", 0.25f), 4);
			Assert.Equal(0.875f, At("EaseInEaseOut", 0.75f), 4);
			Assert.Equal(0.296875f, At("EaseOutEaseIn", 0.25f), 4);
		}

		[Fact]
		public void StrokeSavedOnOneCanvasLoadsScaledOnAnother()
		{
			var stroke = new CAStroke { Color = Windows.UI.Color.FromArgb(128, 10, 200, 30), Width = 10.8 };
			stroke.AddPoint(new CAPoint(192, 108));
			stroke.AddPoint(new CAPoint(960, 540));
			stroke.AddPoint(new CAPoint(1920, 1080));

			var saved = stroke.Encode(new CASize(1920, 1080));
			// 0.01 is 10.8 / 1080; loaded on the 960 x 540 canvas below, 0.01 * 540 gives the
			// width 5.4.
			Assert.Equal(0.01, Convert.ToDouble(saved["normalizedWidth"]), 5);
			// Through the plist form the drawing is stored in.
			string xml = CAFileManager.GetXMLFromDictionary(new Dictionary<string, object> { { "strokes", new List<object> { saved } } });
			// The plist reader gives arrays back as object[] and dictionaries as
			// Dictionary<string, object>, so the stroke is read in the form the program reads from
			// files.
			var read = (Dictionary<string, object>)((object[])CAFileManager.GetDictonaryFromXML(xml)["strokes"])[0];

			var loaded = new CAStroke(read, new CASize(960, 540)).Encode(new CASize(960, 540));
			Assert.Equal(5.4, Convert.ToDouble(loaded["width"]), 4);
			// Points are stored as fractions of the canvas: (192, 108) on 1920 x 1080 is (0.1,
			// 0.1) and (1920, 1080) is (1, 1), whatever size the canvas is.
			Point(0.1, 0.1, ((List<object>)loaded["points"])[0]);
			Point(1.0, 1.0, ((List<object>)loaded["points"])[2]);
			Assert.Equal((Dictionary<string, object>)saved["color"], (Dictionary<string, object>)loaded["color"]);
		}

		[Fact]
		public void StrokeFromAnOldFileScalesItsWidthFrom960PixelsWide()
		{
			var old = new Dictionary<string, object>
			{
				{ "points", new object[] { new object[] { 0.5, 0.5 } } },
				{ "color", new Dictionary<string, object> { { "alpha", 1.0 }, { "red", 1.0 }, { "green", 0.0 }, { "blue", 0.0 } } },
				{ "width", 10 },
			};

			var stroke = new CAStroke(old, new CASize(1920, 1080));

			// The old entry has no normalizedWidth, only a pixel width taken at 960 wide: 10 *
			// 1920 / 960 = 20.
			Assert.Equal(20.0, stroke.Width, 4);
			// Colour components are fractions from 0 to 1 scaled to bytes: red 1.0 becomes 255.
			Assert.Equal(Windows.UI.Color.FromArgb(255, 255, 0, 0), stroke.Color);
		}

		[Fact]
		public void FloodFillPaintsTheTouchedRegionUpToItsOutline()
		{
			// A 6 x 6 transparent drawing with a closed outline from (1,1) to (4,4); inside it one
			// nearly transparent pixel, close enough to the touched colour to be filled too.
			var offscreen = new CanvasRenderTarget(CanvasDevice.GetSharedDevice(), 6, 6, 96);
			byte[] pixels = new byte[6 * 6 * 4];
			for (int i = 1; i <= 4; i++)
			{
				foreach (var (x, y) in new[] { (i, 1), (i, 4), (1, i), (4, i) })
				{
					// Byte 3 of each BGRA pixel is alpha; setting only it makes opaque black
					// outline pixels on a transparent background.
					pixels[(y * 6 + x) * 4 + 3] = 255;
				}
			}
			pixels[(3 * 6 + 3) * 4 + 3] = 30;
			offscreen.SetPixelBytes(pixels);
			var canvas = (CAPainterCanvas)RuntimeHelpers.GetUninitializedObject(typeof(CAPainterCanvas));
			GC.SuppressFinalize(canvas);
			// The uninitialized canvas gets only this field, the target PerformFloodFill reads and
			// writes.
			typeof(CAPainterCanvas).GetField("offscreen", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(canvas, offscreen);

			var red = Windows.UI.Color.FromArgb(255, 255, 0, 0);
			typeof(CAPainterCanvas).GetMethod("PerformFloodFill", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(canvas, new object[] { new CAPoint(2, 2), red, 0.1f });

			byte[] result = offscreen.GetPixelBytes();
			byte[] Pixel(int x, int y) => result.Skip((y * 6 + x) * 4).Take(4).ToArray();
			// Opaque red in BGRA byte order.
			byte[] filled = { 0, 0, 255, 255 };
			Assert.Equal(filled, Pixel(2, 2));
			Assert.Equal(filled, Pixel(3, 2));
			Assert.Equal(filled, Pixel(2, 3));
			Assert.Equal(filled, Pixel(3, 3));
			// The outline next to the region takes the colour too; nothing beyond it is reached.
			Assert.Equal(filled, Pixel(2, 1));
			// The corner (1, 1) stays black, while the edge pixel (2, 1) next to the region is
			// filled.
			Assert.Equal(new byte[] { 0, 0, 0, 255 }, Pixel(1, 1));
			Assert.Equal(new byte[] { 0, 0, 0, 0 }, Pixel(0, 0));
			Assert.Equal(new byte[] { 0, 0, 0, 0 }, Pixel(5, 5));
		}

		[Fact]
		public void CameraInfoReadsADottedExposureValueInACommaLocale()
		{
			Type layer = typeof(CATextStyle).Assembly.GetType("Stop_Motion_Studio.Painter.Animation_Guides.CAPainterGuideCameraInfoLayer");
			MethodInfo format = layer.GetMethod("FormatExposureCompensation", BindingFlags.Static | BindingFlags.NonPublic);
			var culture = System.Globalization.CultureInfo.CurrentCulture;
			// German formatting uses a comma as the decimal separator, yet the dotted input must
			// still parse. The previous culture is restored in finally so later tests on this
			// thread are unaffected.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Assert.Equal("+0,7", format.Invoke(null, new object[] { "+0.7" }));
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
