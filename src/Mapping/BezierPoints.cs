using System.Drawing;

namespace Dalronia.Mapping
{
	/// <summary>
	/// A quadratic Bezier piece: start [0], control point [1] and end [2].
	/// </summary>
	internal class BezierPoints
	{
		private readonly Point[] points;

		public BezierPoints(Point start, Point control, Point end)
		{
			points = new Point[] { start, control, end };
		}

		public Point this[int index]
		{
			get { return points[index]; }
		}
	}
}
