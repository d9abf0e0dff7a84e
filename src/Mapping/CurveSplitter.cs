using System;
using System.Collections.Generic;
using System.Drawing;

namespace Dalronia.Mapping
{
	/// <summary>
	/// Approximates a cubic Bezier curve by quadratic pieces that stay within about a unit of it.
	/// </summary>
	internal static class CurveSplitter
	{
		/// <summary>
		/// Splits the cubic into equal parameter spans, each replaced by the quadratic whose control
		/// point is (3 (c1 + c2) - (p0 + p3)) / 4 of the span's own cubic. That quadratic strays at
		/// most sqrt(3)/36 of the cubic's third difference |p3 - 3 c2 + 3 c1 - p0|, and n spans cut
		/// it by n cubed. Pieces share their integer end points.
		/// </summary>
		public static List<BezierPoints> Split(int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3)
		{
			double dx = x3 - 3.0 * x2 + 3.0 * x1 - x0;
			double dy = y3 - 3.0 * y2 + 3.0 * y1 - y0;
			double error = Math.Sqrt(dx * dx + dy * dy) * Math.Sqrt(3) / 36;
			int n = Math.Max(1, (int)Math.Ceiling(Math.Cbrt(error)));
			List<BezierPoints> pieces = new List<BezierPoints>(n);
			Point start = new Point(x0, y0);
			for (int i = 1; i <= n; i++)
			{
				double t0 = (i - 1.0) / n;
				double t1 = (double)i / n;
				// The span's cubic: its ends on the curve, its handles a third of the span along the
				// tangents there.
				double ax = Bezier(x0, x1, x2, x3, t0), ay = Bezier(y0, y1, y2, y3, t0);
				double dx0 = Tangent(x0, x1, x2, x3, t0) / (3.0 * n), dy0 = Tangent(y0, y1, y2, y3, t0) / (3.0 * n);
				double bx = Bezier(x0, x1, x2, x3, t1), by = Bezier(y0, y1, y2, y3, t1);
				double dx1 = Tangent(x0, x1, x2, x3, t1) / (3.0 * n), dy1 = Tangent(y0, y1, y2, y3, t1) / (3.0 * n);
				Point control = new Point(
					(int)Math.Round((3 * (ax + dx0 + bx - dx1) - (ax + bx)) / 4),
					(int)Math.Round((3 * (ay + dy0 + by - dy1) - (ay + by)) / 4));
				Point end = i == n ? new Point(x3, y3) : new Point((int)Math.Round(bx), (int)Math.Round(by));
				pieces.Add(new BezierPoints(start, control, end));
				start = end;
			}
			return pieces;
		}

		private static double Bezier(double p0, double p1, double p2, double p3, double t)
		{
			double s = 1 - t;
			return s * s * s * p0 + 3 * s * s * t * p1 + 3 * s * t * t * p2 + t * t * t * p3;
		}

		private static double Tangent(double p0, double p1, double p2, double p3, double t)
		{
			double s = 1 - t;
			return 3 * (s * s * (p1 - p0) + 2 * s * t * (p2 - p1) + t * t * (p3 - p2));
		}
	}
}
