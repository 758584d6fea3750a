using System;
using System.Collections.Generic;
using System.Numerics;

namespace Stop_Motion_Studio.Painter.Animation_Guides
{
    /// <summary>
    /// The two inner control points of one cubic Bezier segment; the segment's end points are the
    /// data points on each side of it.
    /// </summary>
    class CubicCurveSegment
    {
        public Vector2 ControlPoint1 { get; set; }
        public Vector2 ControlPoint2 { get; set; }
    }

    /// <summary>
    /// Gives a smooth curve through every data point: adjacent segments share the first and second
    /// derivatives at each interior point, found by solving a tridiagonal system.
    /// </summary>
    class CubicCurveAlgorithm
    {
		public List<CubicCurveSegment> GetControlPoints(List<Vector2> dataPoints)
		{
			int n = dataPoints.Count - 1;
			var segments = new List<CubicCurveSegment>();
			// Fewer than two points give no segments, so callers draw nothing.
			if (n < 1) return segments;

			// Special cases for small N avoid Thomas solver pitfalls
			if (n == 1)
			{
				// Single segment: simple 1/3 rule (cp1 = p0 + (p1-p0)/3, cp2 = p1 - (p1-p0)/3)
				var p0 = dataPoints[0];
				var p1 = dataPoints[1];
				var d = p1 - p0;
				segments.Add(new CubicCurveSegment
				{
					ControlPoint1 = p0 + d / 3,
					ControlPoint2 = p1 - d / 3
				});
				return segments;
			}

			// General tridiagonal system (N segments, N points)
			Vector2[] rhs = new Vector2[n];
			float[] a = new float[n]; // sub-diagonal
			float[] b = new float[n]; // diagonal
			float[] c = new float[n]; // super-diagonal

			for (int i = 0; i < n; i++)
			{
				// Interior rows come from matching the first and second derivatives at each inner
				// point; the first and last rows set the boundary conditions at the curve's ends.
				a[i] = 1; b[i] = 4; c[i] = 1;

				if (i == 0)
				{
					b[i] = 2;
					rhs[i] = dataPoints[0] + 2 * dataPoints[1];
				}
				else if (i == n - 1)
				{
					b[i] = 7;
					a[i] = 2;
					rhs[i] = 8 * dataPoints[n - 1] + dataPoints[n];
				}
				else
				{
					rhs[i] = 4 * dataPoints[i] + 2 * dataPoints[i + 1];
				}
			}

			// Thomas Algorithm (forward elimination)
			for (int i = 1; i < n; i++)
			{
				// The Thomas elimination does no pivoting; it relies on diagonals that outweigh
				// the off-diagonals, as the values 2, 4 and 7 above give.
				float m = a[i] / b[i - 1];
				b[i] = b[i] - m * c[i - 1];
				rhs[i] = rhs[i] - m * rhs[i - 1];
			}

			Vector2[] anchors = new Vector2[n];
			anchors[n - 1] = rhs[n - 1] / b[n - 1];

			// Back substitution
			for (int i = n - 2; i >= 0; i--)
			{
				anchors[i] = (rhs[i] - c[i] * anchors[i + 1]) / b[i];
			}

			// Pack segments
			for (int i = 0; i < n; i++)
			{
				Vector2 cp2;
				if (i < n - 1)
				{
					// Derivative matching at the shared point puts the second control point at the
					// mirror of the next segment's first control point.
					cp2 = 2 * dataPoints[i + 1] - anchors[i + 1];
				}
				else
				{
					// Final segment: midpoint between the end point and the last anchor
					cp2 = (dataPoints[n] + anchors[n - 1]) / 2;
				}

				segments.Add(new CubicCurveSegment
				{
					ControlPoint1 = anchors[i],
					ControlPoint2 = cp2
				});
			}

			return segments;
		}
	}
}
