using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using Dalronia.Drawing;

namespace Dalronia.Mapping
{
	/// <summary>
	/// Represents that class writes geometry paths.
	/// </summary>
	internal class GlyphPathBuilder : GlyphPathSink
	{
		/// <summary>
		/// Source of the outline and of the start and current points that BeginSegment
		/// reads; the bounding box is copied from it once in the constructor.
		/// </summary>
		private readonly GlyphSource m_path;
		private int m_figureCount;
		private Rectangle m_bounds;
		/// <summary>
		/// Parallel lists: entry i of m_x, m_y and m_slist describe the same point, so every add or
		/// remove must touch all three together.
		/// </summary>
		private readonly List<int> m_x = new List<int>();
		private readonly List<int> m_y = new List<int>();
		private readonly List<byte> m_slist = new List<byte>();
		/// <summary>
		/// Index of the last point of each finished figure, one entry per figure except the last.
		/// </summary>
		private readonly List<int> m_figures = new List<int>();

		/// <summary>
		/// Initializes a new instance of <see cref="GlyphPathBuilder"/> class.
		/// </summary>
		/// <param name="path"></param>
		public GlyphPathBuilder(GlyphSource path)
		{
			m_path = path;
			m_bounds = path.BBox;

			// Walking the path feeds this builder through the sink callbacks, so the point lists
			// are fully built before the constructor returns.
			path.Print(this, false, false);
		}

		#region Private functions

		/// <summary>
		/// Closes the figure in progress (if any) and returns the point that the next MoveTo offset
		/// is measured from.
		/// </summary>
		private Point BeginSegment()
		{
			Point start = m_path.Start;

			if (m_figureCount != 0)
			{
				// When the figure ends where it began, its last point only repeats the start and
				// is dropped; the returned start is moved back by that point's stored offset
				// instead.
				if (m_path.Start == m_path.Current)
				{
					start = new Point(m_path.Start.X - m_x[m_x.Count-1], m_path.Start.Y - m_y[m_y.Count-1]);

					m_x.RemoveAt(m_x.Count-1);
					m_y.RemoveAt(m_y.Count-1);
					m_slist.RemoveAt(m_slist.Count-1);
				}

				// Records the index of the figure's final point, taken after any drop of a closing
				// duplicate.
				m_figures.Add(m_x.Count-1);
			}

			m_figureCount++;
			return start;
		}

		/// <summary>
		/// Stores one curve piece as two points, both offsets from the point before them: control
		/// point flagged 0, end point flagged 1.
		/// </summary>
		private void EndSegment(Point p1, Point p2, Point p3)
		{
			m_slist.Add(0);
			m_slist.Add(1);

			m_x.Add(p2.X - p1.X);
			m_x.Add(p3.X - p2.X);

			m_y.Add(p2.Y - p1.Y);
			m_y.Add(p3.Y - p2.Y);

			LastX = p3.X;
			LastY = p3.Y;
		}

		#endregion Private functions

		/// <summary>
		/// Compiles the collected geometry.
		/// </summary>
		public CompiledGlyph Compile(ref int maxFigCount, ref int maxPointCount)
		{
			// A path with no MoveTo yields an empty glyph and leaves the caller's maxima
			// unchanged.
			if (m_figureCount == 0)
				return new EmptyGlyph();

			// Closes the last figure so its closing duplicate is dropped like the others, then the
			// count is decremented because that figure gets no m_figures entry.
			BeginSegment();

			m_figureCount--;

			MemoryStream ms = new MemoryStream();
			BinaryEncoder.WriteInt32(ms, m_figureCount);

			BinaryEncoder.WriteInt32(ms, m_bounds.Left);
			BinaryEncoder.WriteInt32(ms, m_bounds.Top);
			BinaryEncoder.WriteInt32(ms, m_bounds.Right);
			BinaryEncoder.WriteInt32(ms, m_bounds.Bottom);

			int count = m_x.Count;
			// Running maxima across several glyphs, presumably so callers can size shared buffers
			// once.
			maxFigCount = Math.Max(maxFigCount, m_figureCount);
			maxPointCount = Math.Max(maxPointCount, count);

			for(int i = 0; i < m_figureCount; i++)
			{
				BinaryEncoder.WriteVarUInt(ms, (uint)m_figures[i]);
			}

			// Zero terminates the list of figure end indices.
			BinaryEncoder.WriteVarUInt(ms, 0);

			for(int i = 0; i < count; i++)
			{
				ms.WriteByte(m_slist[i]);
			}

			for(int i = 0; i < count; i++)
			{
				BinaryEncoder.WriteInt32(ms, m_x[i]);
			}

			for(int i = 0; i < count; i++)
			{
				BinaryEncoder.WriteInt32(ms, m_y[i]);
			}

			// Rewind so CompiledGlyph reads from the first byte.
			ms.Seek(0, SeekOrigin.Begin);

			return CompiledGlyph.Create(ms, null);
		}

		#region GlyphPathSink members

		/// <summary>
		/// Starts a new figure at the specified point.
		/// </summary>
		/// <param name="x">The x-coordinate of the starting point.</param>
		/// <param name="y">The y-coordinate of the starting point.</param>
		public override void MoveTo(double x, double y)
		{
			Point start = BeginSegment();
			// Coordinates are truncated to int; the first point is stored relative to the start
			// returned by BeginSegment.
			m_x.Add((int)x-start.X);
			m_y.Add((int)y-start.Y);
			m_slist.Add(1);
			StartX = LastX = x;
			StartY = LastY = y;
		}

		/// <summary>
		/// Draws a line from the current position to the specified endpoint and moves the current 
		/// position to the specified endpoint.
		/// </summary>
		/// <param name="x">The x-coordinate of the ending point.</param>
		/// <param name="y">The y-coordinate of the ending point.</param>
		public override void LineTo(double x, double y)
		{
			m_slist.Add(1);
			// Line points are offsets from the previous point, as in EndSegment.
			m_x.Add((int)x-(int)LastX);
			m_y.Add((int)y-(int)LastY);
			LastX = x;
			LastY = y;
		}

		/// <summary>
		/// Draws a cubic Bezier curve using the specified control handles and endpoint, 
		/// and advances the current position to the specified endpoint.
		/// </summary>
		/// <param name="firstControlX">The x-coordinate of the first control handle for the curve.</param>
		/// <param name="firstControlY">The y-coordinate of the first control handle for the curve.</param>
		/// <param name="secondControlX">The x-coordinate of the second control handle for the curve.</param>
		/// <param name="secondControlY">The y-coordinate of the second control handle for the curve.</param>
		/// <param name="endX">The x-coordinate of the endpoint for the curve.</param>
		/// <param name="endY">The y-coordinate of the endpoint for the curve.</param>
		public override void CurveTo(double firstControlX, double firstControlY, double secondControlX, double secondControlY, double endX, double endY)
		{
			// The cubic is broken into pieces of three points each, stored like quadratic
			// segments.
			List<BezierPoints> pts = CurveSplitter.Split(
				(int)LastX, (int)LastY,
				(int)firstControlX, (int)firstControlY,
				(int)secondControlX, (int)secondControlY,
				(int)endX, (int)endY);

			foreach(BezierPoints pt in pts)
			{
				EndSegment(pt[0], pt[1], pt[2]);
			}
		}

		/// <summary>
		/// Draws a quadratic Bezier curve using the specified control handle and endpoint, 
		/// and advances the current position to the specified endpoint.
		/// </summary>
		/// <param name="controlX">The x-coordinate of the control handle for the curve.</param>
		/// <param name="controlY">The y-coordinate of the control handle for the curve.</param>
		/// <param name="endX">The x-coordinate of the endpoint for the curve.</param>
		/// <param name="endY">The y-coordinate of the endpoint for the curve.</param>
		public override void QuadraticCurveTo(double controlX, double controlY, double endX, double endY)
		{
			EndSegment(
				new Point((int)LastX, (int)LastY),
				new Point((int)controlX, (int)controlY),
				new Point((int)endX, (int)endY));
		}

		#endregion GlyphPathSink members
	}
}
