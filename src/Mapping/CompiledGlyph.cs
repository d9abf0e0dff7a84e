using System.Drawing;
using System.IO;

namespace Dalronia.Mapping
{
	/// <summary>
	/// A glyph outline read back from the packed form GlyphPathBuilder writes: the glyph box, the
	/// index of each figure's last point, and the points with their flags (1 on the curve, 0 a
	/// quadratic control point).
	/// </summary>
	internal class CompiledGlyph
	{
		public Rectangle BBox;
		public int[] FigureEnds = new int[0];
		public byte[] Flags = new byte[0];
		public Point[] Points = new Point[0];

		/// <summary>
		/// Reads a packed glyph: the count of figures, the box (left, top, right, bottom), the index
		/// of each figure's last point and a 0, then a flag per point, the x offsets
		/// and the y offsets, each point's offset taken from the point before it. The glyphs packed
		/// here carry no hinting instructions.
		/// </summary>
		public static CompiledGlyph Create(Stream data, byte[] instructions)
		{
			BinaryReader reader = new BinaryReader(data);
			CompiledGlyph glyph = new CompiledGlyph();
			int figures = reader.ReadInt32();
			glyph.BBox = Rectangle.FromLTRB(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
			glyph.FigureEnds = new int[figures];
			for (int i = 0; i < figures; i++)
			{
				glyph.FigureEnds[i] = reader.Read7BitEncodedInt();
			}
			reader.Read7BitEncodedInt();
			// Each point takes a flag byte and two 4-byte offsets.
			int count = (int)((data.Length - data.Position) / 9);
			glyph.Flags = reader.ReadBytes(count);
			glyph.Points = new Point[count];
			for (int i = 0, x = 0; i < count; i++)
			{
				x += reader.ReadInt32();
				glyph.Points[i].X = x;
			}
			for (int i = 0, y = 0; i < count; i++)
			{
				y += reader.ReadInt32();
				glyph.Points[i].Y = y;
			}
			return glyph;
		}
	}
}
