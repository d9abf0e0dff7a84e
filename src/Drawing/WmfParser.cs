/*
 * Parse reads the headers, which fix the page size, the first window mapping and the size of the
 * object table, then plays records one by one until an end record. PlayRecord dispatches on the
 * function code. Object records fill table slots, and SelectObject copies a slot into the current
 * DeviceContext. Drawing records build a path in dest through MapX and MapY, and Paint then fills
 * and strokes it from that context. SaveDC and RestoreDC keep a stack of context copies. After
 * each record the stream is moved to the record's declared end, so a record may be read only
 * partly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dalronia.Drawing.Colors;
using Dalronia.Export.Svg;
using Dalronia.Mapping;
using Dalronia.Text;

namespace Dalronia.Drawing
{
    /// <summary>
    /// Plays the records of a Windows metafile into a graphics: the window (logical space) is
    /// mapped onto a page box with y up, and each shape is filled with the selected brush and
    /// stroked with the selected pen. Records that only affect display devices are skipped.
    /// </summary>
    internal class WmfParser
    {
        /// <summary>
        /// The first four bytes of a file that has a placeable header, checked by both ReadHeaders
        /// and IsWmf.
        /// </summary>
        private const uint PlaceableKey = 0x9AC6CDD7;
        // Logical units of a metafile without a placeable header are taken as 96-dpi pixels.
        private const double PointsPerPixel = 0.75;

        private class Pen
        {
            /// <summary>
            /// Only the low four bits of the record's style; Paint reads 5 as no stroke and 1 to 4
            /// as dash patterns.
            /// </summary>
            public int Style;
            public double Width;
            public Color2 Color;
        }

        private class Brush
        {
            /// <summary>
            /// Set for brush style 1 and for pattern brushes; Paint then leaves closed shapes
            /// unfilled.
            /// </summary>
            public bool Null;
            public Color2 Color;
        }

        private class FontSpec
        {
            /// <summary>
            /// Logical units, always positive; DrawText scales it vertically to points.
            /// </summary>
            public double Height;
            public int Weight;
            public bool Italic;
            public string FaceName;
        }

        // What SaveDC keeps and RestoreDC brings back.
        private class DeviceContext
        {
            /// <summary>
            /// Holds until the metafile selects its own objects: a solid black pen of width zero,
            /// which Paint draws 0.75 point wide.
            /// </summary>
            public Pen Pen = new Pen { Style = 0, Width = 0, Color = Black };
            public Brush Brush = new Brush { Color = White };
            public FontSpec Font = new FontSpec { Height = 12, Weight = 400, FaceName = "Arial" };
            public Color2 TextColor = Black;
            public int TextAlign;
            public bool Winding;
            /// <summary>
            /// The window mapping and the current pen position, all in logical units.
            /// </summary>
            public double OriginX, OriginY, ExtentX = 1, ExtentY = 1;
            public double PenX, PenY;

            public DeviceContext Clone()
            {
                // Shallow copy: a saved context shares its Pen, Brush and FontSpec with the live
                // one. That is enough, because those objects are never changed once created;
                // records only swap references.
                return (DeviceContext)MemberwiseClone();
            }
        }

        private static readonly Color2 Black = new Color2(sRGB.Instance, new double[] { 0, 0, 0 });
        private static readonly Color2 White = new Color2(sRGB.Instance, new double[] { 1, 1, 1 });

        private StatefulGraphics dest;
        private BinaryReader reader;
        /// <summary>
        /// Slots are indexed by the numbers that SelectObject and DeleteObject records carry.
        /// </summary>
        private object[] objects;
        private DeviceContext dc = new DeviceContext();
        /// <summary>
        /// Last element is the most recent save.
        /// </summary>
        private readonly List<DeviceContext> saved = new List<DeviceContext>();
        /// <summary>
        /// The page size in points. Both stay 0 until a placeable header or the first SetWindowExt
        /// sets them.
        /// </summary>
        private double width, height;
        private bool placeable;
        /// <summary>
        /// Start of the current record; Parse uses it to jump to the next record and PlayBitmap to
        /// work out how many bytes remain.
        /// </summary>
        private long recordStart;

        public void Parse(Stream wmf, StatefulGraphics dest)
        {
            this.dest = dest;
            reader = new BinaryReader(wmf);
            ReadHeaders();
            while (true)
            {
                recordStart = wmf.Position;
                // Size counts 16-bit words, and the size and function fields alone take 3. A
                // smaller size, or function 0, ends playback.
                uint size = reader.ReadUInt32();
                int function = reader.ReadUInt16();
                if (function == 0 || size < 3)
                    break;
                PlayRecord(function, (int)size);
                // A record of size 5 starting at byte 100 ends at byte 110, whatever PlayRecord
                // read. The stream must therefore be seekable.
                wmf.Position = recordStart + size * 2L;
            }
            // The page is the picture's frame, whatever was drawn outside it.
            dest.BBox = new BoundingBox(0, 0, width, height);
        }

        /// <summary>
        /// Whether the stream starts like a metafile, with a placeable header or a metafile
        /// header; the stream is left where it was.
        /// </summary>
        public static bool IsWmf(Stream stream)
        {
            long start = stream.Position;
            byte[] head = new byte[4];
            // Fewer than four bytes leaves zeros in head, but read then fails the test.
            int read = stream.Read(head, 0, 4);
            stream.Position = start;
            uint key = BitConverter.ToUInt32(head, 0);
            return read == 4 && (key == PlaceableKey || key == 0x00090001 || key == 0x00090002);
        }

        private void ReadHeaders()
        {
            uint key = reader.ReadUInt32();
            if (key == PlaceableKey)
            {
                reader.ReadUInt16();
                short left = reader.ReadInt16(), top = reader.ReadInt16(), right = reader.ReadInt16(), bottom = reader.ReadInt16();
                int inch = reader.ReadUInt16();
                reader.ReadUInt32();
                reader.ReadUInt16();
                // These four bytes open the metafile header. Without a placeable header the key
                // read above has already taken them, so both branches reach the same field next.
                reader.ReadUInt32();
                placeable = true;
                dc.OriginX = left;
                dc.OriginY = top;
                dc.ExtentX = right - left;
                dc.ExtentY = bottom - top;
                // Logical units per inch become points: a box 1440 units wide with inch 1440 gives
                // 72 points. The window is set to the box, so the box fills the page exactly.
                SetSize(Math.Abs(right - left) * 72.0 / inch, Math.Abs(bottom - top) * 72.0 / inch);
            }
            // The rest of the 18-byte header: version, size, object count, largest record, members.
            reader.ReadUInt16();
            reader.ReadUInt32();
            // The object count from the header fixes the table size; AddObject never grows it.
            objects = new object[reader.ReadUInt16()];
            reader.ReadUInt32();
            reader.ReadUInt16();
        }

        private void SetSize(double w, double h)
        {
            width = w;
            height = h;
        }

        private double MapX(double x)
        {
            // Window to page: with OriginX 100, ExtentX 200 and width 150, x = 300 maps to 150.
            return (x - dc.OriginX) * width / dc.ExtentX;
        }

        private double MapY(double y)
        {
            // Flips y so the window's top edge lands at the page top: OriginY 0, ExtentY 100 and
            // height 72 map y = 0 to 72 and y = 100 to 0.
            return height - (y - dc.OriginY) * height / dc.ExtentY;
        }

        private double ScaleX(double d)
        {
            // For lengths rather than positions. Abs keeps widths and sizes positive when an
            // extent is negative.
            return Math.Abs(d * width / dc.ExtentX);
        }

        private double ScaleY(double d)
        {
            return Math.Abs(d * height / dc.ExtentY);
        }

        private short S()
        {
            // Callers read fields in record order, which puts y before x and bottom before top.
            return reader.ReadInt16();
        }

        private static Color2 ReadColor(BinaryReader r)
        {
            // Three colour bytes and one unused byte, each colour scaled to 0..1.
            byte red = r.ReadByte(), green = r.ReadByte(), blue = r.ReadByte();
            r.ReadByte();
            return new Color2(sRGB.Instance, new double[] { red / 255.0, green / 255.0, blue / 255.0 });
        }

        private void PlayRecord(int function, int size)
        {
            short x, y, left, top, right, bottom;
            switch (function)
            {
                case 0x001E: // SaveDC
                    saved.Add(dc.Clone());
                    break;
                case 0x0127: // RestoreDC: a negative index counts back from the last save
                    int index = S();
                    // With three saves, -1 picks index 2 (the last save) and 2 picks index 1. The
                    // save restored and all later saves are dropped; an index out of range does
                    // nothing.
                    index = index < 0 ? saved.Count + index : index - 1;
                    if (index >= 0 && index < saved.Count)
                    {
                        dc = saved[index];
                        saved.RemoveRange(index, saved.Count - index);
                    }
                    break;
                case 0x020B: // SetWindowOrg
                    dc.OriginY = S();
                    dc.OriginX = S();
                    break;
                case 0x020C: // SetWindowExt
                    dc.ExtentY = S();
                    dc.ExtentX = S();
                    // Only the first extent set while width is still 0 fixes the page, at 0.75
                    // point per unit: 800 by 600 gives 600 by 450 points. Later extents change
                    // only the mapping.
                    if (!placeable && width == 0)
                        SetSize(Math.Abs(dc.ExtentX) * PointsPerPixel, Math.Abs(dc.ExtentY) * PointsPerPixel);
                    break;
                case 0x0209: // SetTextColor
                    dc.TextColor = ReadColor(reader);
                    break;
                case 0x012E: // SetTextAlign
                    dc.TextAlign = reader.ReadUInt16();
                    break;
                case 0x0106: // SetPolyFillMode: 1 alternate (even-odd), 2 winding
                    dc.Winding = reader.ReadUInt16() == 2;
                    break;
                case 0x02FA: // CreatePenIndirect
                    Pen pen = new Pen();
                    // Bits above the low four are dropped.
                    pen.Style = reader.ReadUInt16() & 0xF;
                    pen.Width = S();
                    // The width is stored as a point; its second value is skipped.
                    S();
                    pen.Color = ReadColor(reader);
                    AddObject(pen);
                    break;
                case 0x02FC: // CreateBrushIndirect: hatched brushes fill with their colour
                    Brush brush = new Brush();
                    int style = reader.ReadUInt16();
                    brush.Color = ReadColor(reader);
                    // Every style but 1 fills with Color.
                    brush.Null = style == 1;
                    AddObject(brush);
                    break;
                case 0x02FB: // CreateFontIndirect
                    FontSpec font = new FontSpec();
                    font.Height = Math.Abs((int)S());
                    S();
                    S();
                    S();
                    font.Weight = S();
                    font.Italic = reader.ReadByte() != 0;
                    // Seven bytes are skipped; the face name follows.
                    reader.ReadBytes(7);
                    // The name is bounded by what is left of the record: size * 2 bytes, less 6
                    // bytes of record header and 18 of font fields. A 20-word record leaves 16
                    // bytes.
                    byte[] face = reader.ReadBytes(Math.Min(32, size * 2 - 24));
                    int end = Array.IndexOf(face, (byte)0);
                    // Cut at the first zero byte, or the whole field when there is none.
                    font.FaceName = Encoding.ASCII.GetString(face, 0, end < 0 ? face.Length : end);
                    AddObject(font);
                    break;
                case 0x00F7: // CreatePalette, and the objects below, only take a slot
                case 0x01F9: // CreatePatternBrush
                case 0x0142: // DibCreatePatternBrush
                case 0x06FF: // CreateRegion
                    // Placeholders keep the slot numbers in step with later SelectObject and
                    // DeleteObject records. Palettes and regions are ignored when selected;
                    // pattern brushes act as null brushes, so shapes under them are only stroked.
                    AddObject(function == 0x00F7 || function == 0x06FF ? new object() : new Brush { Null = true });
                    break;
                case 0x012D: // SelectObject
                    // A deleted slot holds null, and null or a placeholder matches no test below,
                    // so the context stays as it was.
                    object selected = objects[reader.ReadUInt16()];
                    if (selected is Pen)
                        dc.Pen = (Pen)selected;
                    else if (selected is Brush)
                        dc.Brush = (Brush)selected;
                    else if (selected is FontSpec)
                        dc.Font = (FontSpec)selected;
                    break;
                case 0x01F0: // DeleteObject
                    // The context keeps using a deleted object it holds; only the slot is freed
                    // for AddObject.
                    objects[reader.ReadUInt16()] = null;
                    break;
                case 0x0214: // MoveTo
                    dc.PenY = S();
                    dc.PenX = S();
                    break;
                case 0x0213: // LineTo
                    y = S();
                    x = S();
                    // Each LineTo is its own open path from the pen position and is only stroked.
                    dest.MoveTo(MapX(dc.PenX), MapY(dc.PenY));
                    dest.LineTo(MapX(x), MapY(y));
                    dc.PenX = x;
                    dc.PenY = y;
                    Paint(false);
                    break;
                case 0x0325: // Polyline
                case 0x0324: // Polygon
                    // S() reads the point count. Polygon closes and may fill; Polyline is only
                    // stroked.
                    AddPolygon(S(), function == 0x0324);
                    Paint(function == 0x0324);
                    break;
                case 0x0538: // PolyPolygon
                    // All polygons join one path that is painted once, so the fill rule decides
                    // which overlaps become holes.
                    int[] counts = new int[reader.ReadUInt16()];
                    for (int i = 0; i < counts.Length; i++)
                        counts[i] = reader.ReadUInt16();
                    foreach (int count in counts)
                        AddPolygon(count, true);
                    Paint(true);
                    break;
                case 0x041B: // Rectangle
                    bottom = S(); right = S(); top = S(); left = S();
                    dest.MoveTo(MapX(left), MapY(top));
                    dest.LineTo(MapX(right), MapY(top));
                    dest.LineTo(MapX(right), MapY(bottom));
                    dest.LineTo(MapX(left), MapY(bottom));
                    dest.ClosePath();
                    Paint(true);
                    break;
                case 0x061C: // RoundRect
                    // The corner ellipse's width and height are halved into radii. The four arcs
                    // go round from the top-left corner, each joined to the last by a straight
                    // edge. For a 100 by 50 box with 20 by 10 corners, the first arc runs from
                    // (10, 0) to (0, 5).
                    double ry = S() / 2.0, rx = S() / 2.0;
                    bottom = S(); right = S(); top = S(); left = S();
                    AddArc(left + rx, top + ry, rx, ry, Math.PI / 2, Math.PI, true);
                    AddArc(left + rx, bottom - ry, rx, ry, Math.PI, Math.PI * 1.5, false);
                    AddArc(right - rx, bottom - ry, rx, ry, Math.PI * 1.5, Math.PI * 2, false);
                    AddArc(right - rx, top + ry, rx, ry, 0, Math.PI / 2, false);
                    dest.ClosePath();
                    Paint(true);
                    break;
                case 0x0418: // Ellipse
                    bottom = S(); right = S(); top = S(); left = S();
                    // A full turn from angle 0 gives four quarter curves.
                    AddArc((left + right) / 2.0, (top + bottom) / 2.0, (right - left) / 2.0, (bottom - top) / 2.0, 0, Math.PI * 2, true);
                    dest.ClosePath();
                    Paint(true);
                    break;
                case 0x0817: // Arc
                case 0x081A: // Pie
                case 0x0830: // Chord
                    PlayArc(function);
                    break;
                case 0x0521: // TextOut
                    int length = S();
                    // An odd-length string is padded by one byte, so the coordinates after it
                    // start on a word; the padding byte is not decoded.
                    byte[] text = reader.ReadBytes(length + (length & 1));
                    y = S();
                    x = S();
                    DrawText(Encoding.Latin1.GetString(text, 0, length), x, y);
                    break;
                case 0x0A32: // ExtTextOut
                    y = S();
                    x = S();
                    length = S();
                    int options = reader.ReadUInt16();
                    // When either option bit is set, an 8-byte rectangle comes before the string
                    // and is skipped. Anything after the string is passed over when Parse jumps to
                    // the next record.
                    if ((options & 0x6) != 0)
                        reader.ReadBytes(8);
                    DrawText(Encoding.Latin1.GetString(reader.ReadBytes(length), 0, length), x, y);
                    break;
                case 0x0F43: // StretchDib
                    // These 4- and 2-byte fields come before the source box; PlayBitmap reads the
                    // boxes.
                    reader.ReadUInt32();
                    reader.ReadUInt16();
                    PlayBitmap(size, true);
                    break;
                case 0x0B41: // DibStretchBlt
                    reader.ReadUInt32();
                    PlayBitmap(size, true);
                    break;
                case 0x0940: // DibBitBlt
                    reader.ReadUInt32();
                    PlayBitmap(size, false);
                    break;
            }
        }

        private void AddObject(object item)
        {
            // The lowest free slot is taken. With no free slot the object is dropped, and later
            // selections of that number find something else.
            int slot = Array.IndexOf(objects, null);
            if (slot >= 0)
                objects[slot] = item;
        }

        private void AddPolygon(int count, bool close)
        {
            for (int i = 0; i < count; i++)
            {
                // Points in a point list are stored x first, unlike single coordinates.
                short x = S(), y = S();
                if (i == 0)
                    dest.MoveTo(MapX(x), MapY(y));
                else
                    dest.LineTo(MapX(x), MapY(y));
            }
            // A count of 0 adds nothing, not even a close.
            if (close && count > 0)
                dest.ClosePath();
        }

        /// <summary>
        /// Adds the part of the ellipse from angle a0 to a1 (counterclockwise as seen, radians)
        /// as Bézier curves of at most a quarter turn each, starting a figure or drawing a line
        /// to its start.
        /// </summary>
        private void AddArc(double cx, double cy, double rx, double ry, double a0, double a1, bool start)
        {
            // Quarter turns rounded up; the small tolerance stops an exact multiple of π/2 from
            // making an extra part. A full turn gives 4 parts, and 100 degrees gives 2 parts of 50
            // degrees.
            int parts = Math.Max(1, (int)Math.Ceiling((a1 - a0) / (Math.PI / 2) - 1e-9));
            double step = (a1 - a0) / parts;
            // The usual control distance for a circular arc: about 0.5523 of the radius for a
            // quarter turn.
            double k = 4.0 / 3.0 * Math.Tan(step / 4);
            double px = cx + rx * Math.Cos(a0), py = cy - ry * Math.Sin(a0);
            if (start)
                dest.MoveTo(MapX(px), MapY(py));
            else
                dest.LineTo(MapX(px), MapY(py));
            for (int i = 1; i <= parts; i++)
            {
                double b = a0 + step * (i - 1), e = a0 + step * i;
                double ex = cx + rx * Math.Cos(e), ey = cy - ry * Math.Sin(e);
                // The control points lie on the tangents at b and e. The tangent signs follow the
                // minus in py, which makes y grow downward in logical space.
                dest.CurveTo(
                    MapX(px - k * rx * Math.Sin(b)), MapY(py - k * ry * Math.Cos(b)),
                    MapX(ex + k * rx * Math.Sin(e)), MapY(ey + k * ry * Math.Cos(e)),
                    MapX(ex), MapY(ey));
                // The next part starts at the computed end point, so the parts join without gaps.
                px = ex;
                py = ey;
            }
        }

        private void PlayArc(int function)
        {
            short yEnd = S(), xEnd = S(), yStart = S(), xStart = S();
            short bottom = S(), right = S(), top = S(), left = S();
            double cx = (left + right) / 2.0, cy = (top + bottom) / 2.0;
            double rx = (right - left) / 2.0, ry = (bottom - top) / 2.0;
            // Dividing by the radii turns a point anywhere on the ray into its ellipse angle. y is
            // negated because logical y grows downward.
            double a0 = Math.Atan2(-(yStart - cy) / ry, (xStart - cx) / rx);
            double a1 = Math.Atan2(-(yEnd - cy) / ry, (xEnd - cx) / rx);
            // Keeps the sweep counterclockwise: start at 0 and end at -π/2 gives a1 = 1.5π, and
            // equal points give a full turn.
            if (a1 <= a0)
                a1 += Math.PI * 2;
            if (function == 0x081A)
            {
                // Pie runs from the centre to the arc start; closing then returns to the centre.
                // Chord closes with a straight line from end to start.
                dest.MoveTo(MapX(cx), MapY(cy));
                AddArc(cx, cy, rx, ry, a0, a1, false);
            }
            else
                AddArc(cx, cy, rx, ry, a0, a1, true);
            if (function != 0x0817)
                dest.ClosePath();
            Paint(function != 0x0817);
        }

        /// <summary>
        /// Paints the path built: filled with the brush when the shape is closed and the brush is
        /// not null, stroked with the pen unless it is null.
        /// </summary>
        private void Paint(bool closed)
        {
            bool fill = closed && !dc.Brush.Null;
            bool stroke = dc.Pen.Style != 5;
            if (fill)
                dest.SetFillColor(dc.Brush.Color);
            if (stroke)
            {
                dest.SetStrokeColor(dc.Pen.Color);
                // A zero-width pen draws one device pixel, whatever the mapping.
                dest.SetLineWidth(dc.Pen.Width == 0 ? PointsPerPixel : ScaleX(dc.Pen.Width));
                // The dash unit is never below one point. A zero-width pen gives w = 1, so style 1
                // dashes 3 on and 1 off.
                double w = Math.Max(1, ScaleX(dc.Pen.Width));
                switch (dc.Pen.Style)
                {
                    case 1: dest.SetDashArray(3 * w, w); break;
                    case 2: dest.SetDashArray(w, w); break;
                    case 3: dest.SetDashArray(3 * w, w, w, w); break;
                    case 4: dest.SetDashArray(3 * w, w, w, w, w, w); break;
                    // Setting the pattern every time replaces any dash left from an earlier shape.
                    default: dest.SetDashArray(new double[0]); break;
                }
            }
            if (fill && !dc.Winding)
                dest.SetEvenOddFillMode();
            if (fill && stroke)
                dest.FillStrokePath();
            else if (fill)
                dest.FillPath();
            else if (stroke)
                dest.StrokePath();
            else
                dest.Paint(0);
        }

        /// <summary>
        /// Fills the text in the text colour with the selected font; the text alignment tells
        /// which point of the text the reference point is.
        /// </summary>
        private void DrawText(string text, double x, double y)
        {
            FontSpec spec = dc.Font;
            // The logical font height scaled to points by the vertical mapping.
            double size = ScaleY(spec.Height);
            TextBuilder builder = new TextBuilder();
            TextRun start = builder.Mark;
            builder.Append(text, new TextStyle(new FontDescriptor(new FontFamily2(spec.FaceName), spec.Weight,
                spec.Italic ? FontStyle.Italic : FontStyle.Regular, 100, FontWeight.Normal, FontSlant.Normal, false), size));
            TextLayout layout = new TextLayout(start, builder.Mark);
            builder.Finish(0, false, dest.Resources.Default);
            double px = MapX(x), py = MapY(y);
            // A value of 2 makes the point the text's right end; 6 makes it the middle.
            if ((dc.TextAlign & 6) == 2)
                px -= layout.Width;
            else if ((dc.TextAlign & 6) == 6)
                px -= layout.Width / 2;
            Font font = text.Length == 0 ? null : start.Owner.Glyphs[0].Font;
            // With y up, subtracting the ascent moves the baseline below a point at the text's
            // top: ascent 900 at size 10 moves it 9 points. Value 8 subtracts the descent for a
            // point at the bottom, and 24 leaves the point on the baseline. Empty text has no font
            // and gets no shift.
            if (font != null && (dc.TextAlign & 24) == 0)
                py -= font.Ascent * size / 1000.0;
            else if (font != null && (dc.TextAlign & 24) == 8)
                py -= font.Descent * size / 1000.0;
            dest.SetFillColor(dc.TextColor);
            dest.DrawText(layout, px, py, TextFormat.Normal);
        }

        /// <summary>
        /// Reads the destination box and the device-independent bitmap that follows it, and
        /// draws the bitmap into the box. The record without a bitmap only paints with a raster
        /// operation and is skipped.
        /// </summary>
        private void PlayBitmap(int size, bool stretch)
        {
            // The source box is not needed: the whole bitmap is placed.
            reader.ReadBytes(stretch ? 8 : 4);
            short h = S(), w = S(), y = S(), x = S();
            // Record bytes not yet read: a 100-word DibStretchBlt has 200 bytes, less 26 read so
            // far, leaving 174.
            int dibLength = size * 2 - (int)(reader.BaseStream.Position - recordStart);
            // The reads below use header fields up to offset 36, so anything shorter than the
            // 40-byte info header is skipped.
            if (dibLength < 40)
                return;
            byte[] dib = reader.ReadBytes(dibLength);
            // A file header in front makes the bitmap a BMP file.
            int bitCount = BitConverter.ToUInt16(dib, 14);
            int colors = BitConverter.ToInt32(dib, 32);
            if (colors == 0 && bitCount <= 8)
                colors = 1 << bitCount;
            // Pixel offset: the 14-byte file header, the info header, 4 bytes per palette colour
            // and 12 bytes of masks when compression is 3. A 40-byte header at 8 bits gives 14 +
            // 40 + 1024 = 1078.
            int offset = 14 + BitConverter.ToInt32(dib, 0) + colors * 4 + (BitConverter.ToInt32(dib, 16) == 3 ? 12 : 0);
            MemoryStream file = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(file);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            // The file length field; the two reserved words are written as one 32-bit zero.
            writer.Write(14 + dib.Length);
            writer.Write(0);
            writer.Write(offset);
            writer.Write(dib);
            file.Position = 0;
            // y + h is the lower logical edge, which maps to the lower page y after the flip.
            dest.LoadImage(file, new BoundingBox(MapX(x), MapY(y + h), MapX(x + w), MapY(y)));
        }
    }
}
