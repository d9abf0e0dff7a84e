using System.Drawing;
using Dalronia.Drawing;

namespace Dalronia.Mapping
{
	/// <summary>
	/// A glyph outline in font units, with the glyph's box, that replays itself onto a sink. While it
	/// replays, Start is where the figure drawn so far began and Current the point it reached, both
	/// as they were before the call the sink is receiving.
	/// </summary>
	internal class GlyphSource
	{
		private readonly PathBase<int> path;
		private readonly Rectangle bbox;
		private Point start;
		private Point current;

		public GlyphSource(PathBase<int> path, Rectangle bbox)
		{
			this.path = path;
			this.bbox = bbox;
		}

		public Rectangle BBox
		{
			get { return bbox; }
		}

		public Point Start
		{
			get { return start; }
		}

		public Point Current
		{
			get { return current; }
		}

		/// <summary>
		/// Replays the outline onto the sink, from the origin. An outline kept as a path has no hints
		/// and is in font units already, so neither flag changes what is replayed.
		/// </summary>
		public void Print(GlyphPathSink sink, bool hinted, bool scaled)
		{
			start = current = Point.Empty;
			Tracker tracker = new Tracker(this, sink);
			foreach (PathSegment<int> segment in path.Segments)
			{
				segment.Replay(tracker);
			}
		}

		/// <summary>
		/// Passes each call on, then moves the source's points. Closing a figure leaves Current at
		/// the last point, so a figure that ends back at its start has Current equal to Start.
		/// </summary>
		private sealed class Tracker : GlyphPathSink
		{
			private readonly GlyphSource source;
			private readonly GlyphPathSink sink;

			public Tracker(GlyphSource source, GlyphPathSink sink)
			{
				this.source = source;
				this.sink = sink;
			}

			public override void MoveTo(double x, double y)
			{
				sink.MoveTo(x, y);
				source.start = source.current = new Point((int)x, (int)y);
			}

			public override void LineTo(double x, double y)
			{
				sink.LineTo(x, y);
				source.current = new Point((int)x, (int)y);
			}

			public override void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
			{
				sink.CurveTo(x1, y1, x2, y2, x3, y3);
				source.current = new Point((int)x3, (int)y3);
			}

			public override void ClosePath()
			{
				sink.ClosePath();
			}
		}
	}
}
