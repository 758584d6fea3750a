using System.Collections;
using System.Numerics;
using System.Reflection;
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
			Type algorithm = typeof(CATextStyle).Assembly.GetType("Stop_Motion_Studio.Painter.Animation_Guides.CubicCurveAlgorithm");
			IList segments = (IList)algorithm.GetMethod("GetControlPoints").Invoke(Activator.CreateInstance(algorithm, true), new object[] { points.ToList() });
			var result = new List<(Vector2, Vector2)>();
			foreach (object segment in segments)
			{
				result.Add(((Vector2)segment.GetType().GetProperty("ControlPoint1").GetValue(segment), (Vector2)segment.GetType().GetProperty("ControlPoint2").GetValue(segment)));
			}
			return result;
		}

		private static void Near(Vector2 expected, Vector2 actual)
		{
			Assert.True(Vector2.Distance(expected, actual) < 1e-3f, $"{expected} != {actual}");
		}

		[Fact]
		public void GuideCurveThroughEvenPointsOnALineStaysOnThatLine()
		{
			var segments = CurveControlPoints(new Vector2(0, 0), new Vector2(3, 0), new Vector2(6, 0), new Vector2(9, 0));

			Assert.Equal(3, segments.Count);
			for (int i = 0; i < 3; i++)
			{
				Near(new Vector2(3 * i + 1, 0), segments[i].C1);
				Near(new Vector2(3 * i + 2, 0), segments[i].C2);
			}
		}

		[Fact]
		public void GuideCurveIsSmoothAtEveryHandleAndStraightensAtItsEnds()
		{
			Vector2[] p = { new(0, 0), new(1, 2), new(3, 3), new(4, 0), new(6, 1) };
			var s = CurveControlPoints(p);

			Assert.Equal(4, s.Count);
			for (int i = 1; i < s.Count; i++)
			{
				// Same tangent and same curvature on both sides of the handle.
				Near(p[i] - s[i - 1].C2, s[i].C1 - p[i]);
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
			Near(new Vector2(1, 2), s[0].C1);
			Near(new Vector2(2, 4), s[0].C2);

			Assert.Empty(CurveControlPoints(new Vector2(1, 1)));
		}
	}
}
