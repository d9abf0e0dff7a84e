/*
 * Turns an XML document description into drawing objects. LoadResources walks a resources element
 * and fills name-keyed tables of images, color spaces, forms and fonts; patterns and gradient
 * brushes go into the color-space table too. ApplyLayers then reads a page's layers into the
 * StatefulGraphics it is given, and each layer's group tree is resolved against those tables.
 * LoadResources must therefore run first: it also sets the context and base location that later
 * reads use, and a resource can only refer to names defined before it. Forms are read through the
 * same ReadLayer and ReadGroup path by temporarily swapping the shared graphics field.
 */
using System;
using System.Collections.Generic;
using Dalronia.Collections;
using Dalronia.Drawing;
using Dalronia.Drawing.Colors;
using Dalronia.Drawing.Graphics;
using Dalronia.Export.Output.Graphics;
using Dalronia.Export.Svg;
using Dalronia.IO;
using Dalronia.Mapping;
using Dalronia.Text;
using Dalronia.Xml;

namespace Dalronia.Document.Import
{
	class DocumentImporter
	{
		/// <summary>
		/// Number of leading bytes compared when deciding whether font data matches an already
		/// loaded font; also the number of bytes read from a URI font for that comparison.
		/// </summary>
		const int FontHeaderSize = 1024;
		/// <summary>
		/// Name indices used for every attribute lookup; supplied once by the constructor.
		/// </summary>
		private ResourceNames names;
		/// <summary>
		/// Current target for ReadLayer; set by ApplyLayers and swapped to a new form while
		/// LoadResources reads a form resource.
		/// </summary>
		private StatefulGraphics graphics;
		/// <summary>
		/// Set by LoadResources; ReadGroup uses it to create mask forms, so masks need
		/// LoadResources to have run first.
		/// </summary>
		private RenderContext context;
		private BaseLocation baseLocation;

		/// <summary>
		/// Name-keyed tables filled by LoadResources and read while layers are parsed; a later
		/// resource with the same name replaces the earlier one.
		/// </summary>
		private Dictionary<string, Image2> images = new Dictionary<string, Image2>();
		private Dictionary<string, Font> fonts = new Dictionary<string, Font>();
		private Dictionary<string, StatefulGraphics> forms = new Dictionary<string, StatefulGraphics>();
		/// <summary>
		/// Holds patterns and gradient brushes as well as true color spaces, because ReadColor
		/// resolves any "{name}" reference against this table.
		/// </summary>
		private Dictionary<string, ColorSpace> colorSpaces = new Dictionary<string, ColorSpace>();
		/// <summary>
		/// Maps each created font to the URI it came from, or null for embedded data; Clear keeps
		/// it, so fonts can be reused across later loads.
		/// </summary>
		private Dictionary<Font, string> fontSources = new Dictionary<Font, string>();
		public DocumentImporter(ResourceNames resourceNames)
		{
			names = resourceNames;
		}
		/// <summary>
		/// Returns null for an absent attribute so callers can fall back to their own defaults.
		/// </summary>
		private string GetAttribute(XmlElement element, NameIndex name)
		{
			XmlAttribute attribute = element.Attributes[name];
			if (attribute == null)
				return null;
			return attribute.ToString();
		}
		/// <summary>
		/// Strips the first and last character of the reference list and splits the rest on ';'.
		/// For example, "{a;b}" yields keys "a" and "b". Each named form's content is appended to
		/// the target's active state. The target's BBox becomes the union of the forms' boxes.
		/// Every key must already be in forms, or the dictionary lookup throws.
		/// </summary>
		private void ApplyForms(DataSpan references, StatefulGraphics target)
		{
			String[] keys = references.Substring(1, references.Length - 2).ToString().Split(';');
			BoundingBox bounds = BoundingBox.Empty();
			foreach (String key in keys)
			{
				target.ActiveState.Content.Children.Add(forms[key].ActiveState.Content);
				bounds.IncludePoint(new Point2(forms[key].BBox.Left, forms[key].BBox.Bottom));
				bounds.IncludePoint(new Point2(forms[key].BBox.Right, forms[key].BBox.Top));
			}
			target.BBox = bounds;
		}
		/// <summary>
		/// Reads x and y, then a flag token. A false flag gives a point origin. Otherwise a radius
		/// follows the token. For example, "10 20" plus a true flag and 5 gives origin (10,20) with
		/// radius 5.
		/// </summary>
		private GradientOrigin ReadGradientOrigin(DataSpan text)
		{
			int i = 0;
			double x;
			text.ReadNumber(ref i, out x);
			double y;
			text.ReadNumber(ref i, out y);
			text.SkipSpaces(ref i);
			double radius;
			int length = text.TokenLength(i);
			string token = text.Substring(i, length).ToString();
			// The flag token is only skipped when it is true; on false the method returns before
			// reading further.
			if (!NumberParser.ReadBool(token))
			{
				return new GradientOrigin(x, y);
			}
			i += length;
			text.ReadNumber(ref i, out radius);
			return new GradientOrigin(x, y, radius);
		}
		/// <summary>
		/// Accepts either "{name}" followed by an optional "(c1,c2,...)" list, resolved through
		/// colorSpaces, or a color-space kind name followed by the same optional list.
		/// </summary>
		private Color2 ReadColor(DataSpan text, double opacity)
		{
			// i marks the end of the space part: the '(' position, or the whole length when there
			// is no component list.
			int i = text.IndexOf('(', 0);
			if (i == -1)
				i = text.Length;
			ColorSpace space = null;
			ColorSpaceKind kind;
			if (text[0] == '{')
				space = colorSpaces[text.ToString(1, i - 2)];
			else
			{
				if (!NumberParser.TryParseColorSpace(text.ToString(0, i), out kind))
					throw new ArgumentException("Unknown Color Space");
				switch (kind)
				{
					// Only the sRGB kind maps to a space here; other recognized kinds leave space
					// null and are rejected below.
					case ColorSpaceKind.sRGB:
						space = sRGB.Instance;
						break;
				}
			}
			if (space == null)
				throw new ArgumentException("Unknown Color Space");
			List<double> components = new List<double>();
			// Without a component list the color carries null components, as used for pattern and
			// brush references.
			if (i == text.Length)
				return new Color2(opacity, space, null);
			int k = i + 1;
			double component;
			// Reads comma-separated numbers until no ',' follows. For example, "sRGB(1,0,0)" gives
			// three components.
			do
			{
				if (!text.ReadNumber(ref k, out component))
					throw new ArgumentException("Incorrect color component");
				components.Add(component);
			} while (text.SkipChar(',', ref k));
			return new Color2(opacity, space, components.ToArray());
		}
		/// <summary>
		/// Returns null when there is no stroke color, so width, cap, join and dash settings on
		/// such an element are ignored. Opacity is read before the color because ReadColor needs
		/// it.
		/// </summary>
		private StrokeStyle ReadStroke(XmlElement element)
		{
			StrokeStyle r = new StrokeStyle();
			double strokeOpacity = 1;
			string value = GetAttribute(element, names.StrokeOpacity);
			if (value != null)
				strokeOpacity = NumberParser.ReadDouble(value);
			value = GetAttribute(element, names.Stroke);
			if (value != null)
				r.color = ReadColor((DataSpan)value, strokeOpacity);
			else
				return null;
			value = GetAttribute(element, names.StrokeLineCap);
			if (value != null)
				r.LineCap = (LineCap2)int.Parse(value);
			value = GetAttribute(element, names.StrokeLineJoin);
			if (value != null)
				r.LineJoin = NumberParser.ParseLineJoin(value);
			value = GetAttribute(element, names.StrokeMiterLimit);
			if (value != null)
				r.MiterLimit = NumberParser.ReadDouble(value);
			value = GetAttribute(element, names.StrokeWidth);
			if (value != null)
				r.Width = NumberParser.ReadDouble(value);
			// The dash offset is read first because DashStyle takes it together with the array; an
			// offset without an array has no effect.
			double dashOffset = 0;
			value = GetAttribute(element, names.StrokeDashOffset);
			if (value != null)
				dashOffset = NumberParser.ReadDouble(value);
			value = GetAttribute(element, names.StrokeDashArray);
			if (value != null)
				r.DashStyle = new DashStyle(NumberParser.ParseDoubles(value), dashOffset);
			return r;
		}
		/// <summary>
		/// Reads one entry of a run-length list in the form value[:count] followed by ';'. The
		/// count defaults to 1. The final entry, when nothing follows its value, gets
		/// Int32.MaxValue so it covers all remaining glyphs. For example, "2:3;5" gives 2 for three
		/// glyphs, then 5 for the rest.
		/// </summary>
		private int ReadRunInt(DataSpan value, ref int position, out int count)
		{
			int r;
			value.ReadInt(ref position, out r);
			if (position == value.Length)
			{
				count = Int32.MaxValue;
				return r;
			}
			if (value[position] == ':')
			{
				position++;
				value.ReadInt(ref position, out count);
			}
			else
				count = 1;
			if (value.SkipChar(';', ref position))
				return r;
			throw new Exception("Incorrect data format");
		}
		/// <summary>
		/// Same run format as ReadRunInt, with a floating-point value.
		/// </summary>
		private double ReadRunDouble(DataSpan value, ref int position, out int count)
		{
			double r;
			value.ReadNumber(ref position, out r);
			if (position == value.Length)
			{
				count = Int32.MaxValue;
				return r;
			}
			if (value[position] == ':')
			{
				position++;
				value.ReadInt(ref position, out count);
			}
			else
				count = 1;
			if (value.SkipChar(';', ref position))
				return r;
			throw new Exception("Incorrect data format");
		}
		/// <summary>
		/// Same run format, where the value is a font name in braces, for example "{F1}:4;", looked
		/// up in fonts.
		/// </summary>
		private Font ReadRunFont(DataSpan value, ref int position, out int count)
		{
			int i = value.IndexOf('{', position) + 1;
			int j = value.IndexOf('}', i);
			Font r = fonts[value.Substring(i, j - i).ToString()];
			position = j + 1;
			if (position == value.Length)
			{
				count = Int32.MaxValue;
				return r;
			}
			if (value[position] == ':')
			{
				position++;
				value.ReadInt(ref position, out count);
			}
			else
				count = 1;
			if (value.SkipChar(';', ref position))
				return r;
			throw new Exception("Incorrect data format");
		}
		/// <summary>
		/// Same run format, where the value is "{charCode,renderMode}". It throws when either part
		/// is not an integer.
		/// </summary>
		private TextCode ReadRunCode(DataSpan value, ref int position, out int count)
		{
			TextCode r;
			int i = value.IndexOf('{', position) + 1;
			int j = value.IndexOf('}', i);
			int charCode, renderMode;
			int comma = value.IndexOf(',', i);
			if (Int32.TryParse(value.Substring(i, comma - i).ToString(), out charCode) && Int32.TryParse(value.Substring(comma + 1, j - comma - 1).ToString(), out renderMode))
				r = TextCode.Create(charCode, (TextRenderMode)renderMode);
			else
				throw new Exception("Incorrect data format");
			position = j + 1;
			if (position == value.Length)
			{
				count = Int32.MaxValue;
				return r;
			}
			if (value[position] == ':')
			{
				position++;
				value.ReadInt(ref position, out count);
			}
			else
				count = 1;
			if (value.SkipChar(';', ref position))
				return r;
			throw new Exception("Incorrect data format");
		}
		/// <summary>
		/// Any nonzero number reads as true.
		/// </summary>
		private bool ReadBool(DataSpan text, ref int position)
		{
			return ReadDouble(text, ref position) != 0;
		}
		/// <summary>
		/// Skips spaces and commas before the number, so both act as separators in path data. It
		/// throws when no number can be read.
		/// </summary>
		private double ReadDouble(DataSpan text, ref int position)
		{
			while (text[position] == ' ' || text[position] == ',')
				position++;
			double r;
			if (!text.ReadNumber(ref position, out r))
				throw new Exception("Incorrect path data");
			return r;
		}
		/// <summary>
		/// Reads single-letter commands with absolute coordinates. lastPoint tracks the current
		/// point, which A, H and V need. subpathStart keeps the last M target so that Z can restore
		/// it. Letters without a case, and B, D, G, I, J and K, read no arguments.
		/// </summary>
		private PathGeometry<double> ParsePath(DataSpan data)
		{
			int i = 0;
			PathGeometry<double> p = new PathGeometry<double>();
			PathPoint lastPoint = new PathPoint();
			PathPoint subpathStart = new PathPoint();
			while (data.SkipSpaces(ref i))
			{
				double rx, ry, angle, x1, y1, x2, y2, x, y;
				bool largeArc, sweep;
				char command = data[i++];
				switch (command)
				{
					case 'A'://ArcTo (elliptical)
						rx = ReadDouble(data, ref i);
						ry = ReadDouble(data, ref i);
						angle = ReadDouble(data, ref i);
						largeArc = ReadBool(data, ref i);
						sweep = ReadBool(data, ref i);
						x = ReadDouble(data, ref i);
						y = ReadDouble(data, ref i);
						// Arguments are evaluated left to right, so the old lastPoint is passed as
						// the arc start before the assignments move it to the end point.
						p.ArcTo(lastPoint.X, lastPoint.Y, lastPoint.X = x, lastPoint.Y = y, rx, ry, angle, largeArc, sweep);
						break;
					case 'B':
						break;
					case 'C'://Cubic Bézier curveto
						x1 = ReadDouble(data, ref i);
						y1 = ReadDouble(data, ref i);
						x2 = ReadDouble(data, ref i);
						y2 = ReadDouble(data, ref i);
						x = lastPoint.X = ReadDouble(data, ref i);
						y = lastPoint.Y = ReadDouble(data, ref i);
						p.CurveTo(x1, y1, x2, y2, x, y);
						break;
					case 'D':
						break;
					case 'E':
						// "EA" is an elliptic arc with six numbers and a flag; a bare E is an
						// ellipse with four numbers.
						if (data[i] == 'A')
						{
							i++;
							p.EllipticArc(ReadDouble(data, ref i),
							ReadDouble(data, ref i),
							ReadDouble(data, ref i),
							ReadDouble(data, ref i),
							ReadDouble(data, ref i),
							ReadDouble(data, ref i),
							ReadBool(data, ref i));
						}
						else
							p.Ellipse(
								ReadDouble(data, ref i),
								ReadDouble(data, ref i),
								ReadDouble(data, ref i),
								ReadDouble(data, ref i));
						break;
					case 'F'://end path
						// The number is read only to move past it; the even-odd fill mode is set
						// whatever its value.
						ReadDouble(data, ref i);
						p.SetEvenOddFillMode();
						break;
					case 'G':
						break;
					case 'H'://Horizontal lineto
						p.LineTo(lastPoint.X = ReadDouble(data, ref i), lastPoint.Y);
						break;
					case 'I':
						break;
					case 'J':
						break;
					case 'K':
						break;
					case 'L'://Lineto
						p.LineTo(lastPoint.X = ReadDouble(data, ref i),
							lastPoint.Y = ReadDouble(data, ref i));
						break;
					case 'M'://Moveto
						p.MoveTo(lastPoint.X = ReadDouble(data, ref i),
						lastPoint.Y = ReadDouble(data, ref i));
						subpathStart = lastPoint;
						break;
					case 'Q'://Quadratic Bézier curveto
						x1 = ReadDouble(data, ref i);
						y1 = ReadDouble(data, ref i);
						x = lastPoint.X = ReadDouble(data, ref i);
						y = lastPoint.Y = ReadDouble(data, ref i);
						p.QuadraticCurveTo(x1, y1, x, y);
						break;
					case 'R':
						p.Circle(ReadDouble(data, ref i),
						ReadDouble(data, ref i),
						ReadDouble(data, ref i));
						break;
					case 'V'://Vertical lineto
						p.LineTo(lastPoint.X,
							lastPoint.Y = ReadDouble(data, ref i));
						break;
					case 'Z'://close path
						p.ClosePath();
						// Closing returns the current point to the subpath start, so a following H
						// or V continues from there.
						lastPoint = subpathStart;
						break;
				}
			}
			return p;
		}
		/// <summary>
		/// Returns null when the element has no path data. The fill is left null when there is no
		/// fill color, and fill opacity defaults to 1.
		/// </summary>
		private PathElement ReadPath(XmlElement path)
		{
			XmlAttribute dataAttribute = path.Attributes[names.Data];
			if (dataAttribute == null)
				return null;
			PathGeometry<double> geometry = ParsePath((DataSpan)dataAttribute.ToString());
			StrokeStyle stroke = ReadStroke(path);
			FillStyle fill = null;
			XmlAttribute fillOpacity = path.Attributes[names.FillOpacity];
			XmlAttribute fillColor = path.Attributes[names.Fill];
			if (fillColor != null)
				fill = new FillStyle(ReadColor((DataSpan)fillColor.ToString(),
					fillOpacity == null ? 1 : NumberParser.ReadDouble(fillOpacity.ToString())));
			return new PathElement(geometry, fill, stroke);
		}
		/// <summary>
		/// Builds a text element. Each character of the glyphs attribute is one glyph id. Every
		/// other per-glyph property comes from a run-length attribute read with the ReadRun
		/// helpers: each *Left counter holds how many glyphs the current run still covers, and each
		/// *Pos counter is the read offset in its string. A new run is read only when a counter
		/// reaches zero. The fonts and advances attributes have no default, so they must be
		/// present.
		/// </summary>
		private TextElement ReadText(XmlElement text)
		{
			AffineTransform transform = new AffineTransform();
			string value = GetAttribute(text, names.Transform);
			if (value != null)
				AffineTransform.TryParse((DataSpan)value, out transform);
			TextRenderMode renderMode = TextRenderMode.Fill;
			value = GetAttribute(text, names.RenderMode);
			if (value != null)
				renderMode = (TextRenderMode)int.Parse(value);
			FillStyle fill = new FillStyle();
			XmlAttribute fillOpacity = text.Attributes[names.FillOpacity];
			XmlAttribute fillColor = text.Attributes[names.Fill];
			if (fillColor != null)
				fill.color = ReadColor((DataSpan)fillColor.ToString(), fillOpacity == null ? 1 : NumberParser.ReadDouble(fillOpacity.ToString()));
			StrokeStyle stroke = ReadStroke(text);
			DataSpan glyphs = (DataSpan)GetAttribute(text, names.Glyphs);
			DataSpan charCodes = (DataSpan)GetAttribute(text, names.CharCodes);
			DataSpan fontRefs = (DataSpan)GetAttribute(text, names.Fonts);
			DataSpan advances = (DataSpan)GetAttribute(text, names.Advances);
			DataSpan offsetsX = (DataSpan)GetAttribute(text, names.OffsetsX);
			DataSpan offsetsY = (DataSpan)GetAttribute(text, names.OffsetsY);
			DataSpan charSpacings = (DataSpan)GetAttribute(text, names.CharSpacings);
			DataSpan wordSpacings = (DataSpan)GetAttribute(text, names.WordSpacings);
			DataSpan levels = (DataSpan)GetAttribute(text, names.Levels);
			DataSpan scales = (DataSpan)GetAttribute(text, names.Scales);
			DataSpan codes = (DataSpan)GetAttribute(text, names.Codes);
			// The glyph count comes from the glyphs string alone; the run lists are consumed only
			// as far as these glyphs need.
			int count = glyphs.Length;
			int charCodesLeft = 0;
			int charCodesPos = 0;
			int fontsLeft = 0;
			int fontsPos = 0;
			int advancesLeft = 0;
			int advancesPos = 0;
			int offsetsXLeft = 0;
			int offsetsXPos = 0;
			int offsetsYLeft = 0;
			int offsetsYPos = 0;
			int charSpacingsLeft = 0;
			int charSpacingsPos = 0;
			int wordSpacingsLeft = 0;
			int wordSpacingsPos = 0;
			int levelsLeft = 0;
			int levelsPos = 0;
			int codesLeft = 0;
			int codesPos = 0;
			int scalesLeft = 0;
			int scalesPos = 0;
			ValueList<double> advanceValues = new ValueList<double>();
			ValueList<double> offsetYValues = new ValueList<double>();
			ValueList<double> offsetXValues = new ValueList<double>();
			ValueList<double> wordSpacingValues = new ValueList<double>();
			ValueList<double> charSpacingValues = new ValueList<double>();
			ValueList<TextCode> codeValues = new ValueList<TextCode>();
			ValueList<double> scaleValues = new ValueList<double>();
			ValueList<int> levelValues = new ValueList<int>();
			// When an optional attribute is absent, its default value is added once and its
			// counter is set to cover every glyph, so no read is ever attempted on the null span.
			// Without char codes, each glyph's code comes from its font's encoding.
			if (DataSpan.IsNullOrEmpty(charCodes))
				charCodesLeft = count;
			if (DataSpan.IsNullOrEmpty(offsetsX))
			{
				offsetXValues.Add(0);
				offsetsXLeft = count;
			}
			if (DataSpan.IsNullOrEmpty(offsetsY))
			{
				offsetYValues.Add(0);
				offsetsYLeft = count;
			}
			if (DataSpan.IsNullOrEmpty(charSpacings))
			{
				charSpacingValues.Add(0);
				charSpacingsLeft = count;
			}
			if (DataSpan.IsNullOrEmpty(wordSpacings))
			{
				wordSpacingValues.Add(0);
				wordSpacingsLeft = count;
			}
			if (DataSpan.IsNullOrEmpty(codes))
			{
				codeValues.Add(TextCode.Default);
				codesLeft = count;
			}
			if (DataSpan.IsNullOrEmpty(scales))
			{
				scaleValues.Add(1);
				scalesLeft = count;
			}
			if (DataSpan.IsNullOrEmpty(levels))
			{
				levelValues.Add(0);
				levelsLeft = count;
			}
			// One bit per property. A glyph's flags record which properties start a new value at
			// that glyph. For example, a glyph that opens new advance and offset-X runs gets 1|2 =
			// 3. This lets the TextObject map glyphs to the compact value lists.
			int advanceFlag = 1;
			int offsetXFlag = 2;
			int offsetYFlag = 4;
			int charSpacingFlag = 8;
			int wordSpacingFlag = 16;
			int levelFlag = 32;
			int codeFlag = 64;
			int scaleFlag = 128;
			int flags;
			ValueList<TextObject.GlyphInfo> glyphInfos = new ValueList<TextObject.GlyphInfo>();
			int charCode = 0;
			int level;
			double advance, offsetX, offsetY, charSpacing, wordSpacing, scale;
			TextCode code;
			Font font = null;
			int glyphIndex, glyph;
			for (glyphIndex = 0; glyphIndex < count; glyphIndex++)
			{
				flags = 0;
				glyph = glyphs[glyphIndex];
				// The font is read before the char code because, without a char-code run, the code
				// is derived from this font's encoding.
				if (fontsLeft <= 0)
					font = ReadRunFont(fontRefs, ref fontsPos, out fontsLeft);
				fontsLeft--;
				if (charCodesLeft <= 0)
					charCode = ReadRunInt(charCodes, ref charCodesPos, out charCodesLeft);
				else
					charCode = font.Encoding.GetCharCode(glyph);
				charCodesLeft--;
				if (advancesLeft <= 0)
				{
					flags |= advanceFlag;
					advance = ReadRunDouble(advances, ref advancesPos, out advancesLeft);
					advanceValues.Add(advance);
				}
				advancesLeft--;
				if (offsetsXLeft <= 0)
				{
					flags |= offsetXFlag;
					offsetX = ReadRunDouble(offsetsX, ref offsetsXPos, out offsetsXLeft);
					offsetXValues.Add(offsetX);
				}
				offsetsXLeft--;
				if (offsetsYLeft <= 0)
				{
					flags |= offsetYFlag;
					offsetY = ReadRunDouble(offsetsY, ref offsetsYPos, out offsetsYLeft);
					offsetYValues.Add(offsetY);
				}
				offsetsYLeft--;
				if (charSpacingsLeft <= 0)
				{
					flags |= charSpacingFlag;
					charSpacing = ReadRunDouble(charSpacings, ref charSpacingsPos, out charSpacingsLeft);
					charSpacingValues.Add(charSpacing);
				}
				charSpacingsLeft--;
				if (wordSpacingsLeft <= 0)
				{
					flags |= wordSpacingFlag;
					wordSpacing = ReadRunDouble(wordSpacings, ref wordSpacingsPos, out wordSpacingsLeft);
					wordSpacingValues.Add(wordSpacing);
				}
				wordSpacingsLeft--;
				if (codesLeft <= 0)
				{
					flags |= codeFlag;
					code = ReadRunCode(codes, ref codesPos, out codesLeft);
					codeValues.Add(code);
				}
				codesLeft--;
				if (scalesLeft <= 0)
				{
					flags |= scaleFlag;
					scale = ReadRunDouble(scales, ref scalesPos, out scalesLeft);
					scaleValues.Add(scale);
				}
				scalesLeft--;
				if (levelsLeft <= 0)
				{
					flags |= levelFlag;
					level = ReadRunInt(levels, ref levelsPos, out levelsLeft);
					levelValues.Add(level);
				}
				levelsLeft--;
				glyphInfos.Add(new TextObject.GlyphInfo(glyph, new FontEncoding(font, charCode), TextOptions.None, flags));
			}
			TextObject textObject = new TextObject(glyphInfos, advanceValues, offsetXValues, offsetYValues, charSpacingValues, wordSpacingValues, levelValues, codeValues, scaleValues);
			// A single layout spanning the whole text object, from position 0 to its length.
			TextLayout layout = new TextLayout(new TextRun(textObject, 0), new TextRun(textObject, textObject.Length));
			return new TextElement(layout, DrawingDefaults.Default, new Canvas(fill, stroke), renderMode, transform);
		}
		/// <summary>
		/// The bounds attribute is required. The id must name an image loaded earlier by
		/// LoadResources, or the method throws.
		/// </summary>
		private BitmapElement ReadBitmap(XmlElement bitmap)
		{
			BoundingBox bbox = null;
			if (!BoundingBox.TryParse((DataSpan)GetAttribute(bitmap, names.Bounds), out bbox))
				throw new Exception("Incorrect bitmap bbox");
			string id = GetAttribute(bitmap, names.Id);
			if (id == null || !images.ContainsKey(id))
				throw new Exception("Incorrect bitmap id");
			return new BitmapElement(images[id], bbox);
		}
		/// <summary>
		/// The form reference is wrapped in one delimiter character on each side, which is stripped
		/// before the lookup. The result draws the referenced form's active state inside the parsed
		/// bounds.
		/// </summary>
		private FormGraphics ReadForm(XmlElement form)
		{
			BoundingBox bbox = null;
			if (!BoundingBox.TryParse((DataSpan)GetAttribute(form, names.Bounds), out bbox))
				throw new Exception("Incorrect form bbox");
			string id = GetAttribute(form, names.FormReference);
			if (id == null)
				throw new Exception("Incorrect form id");
			id = id.Substring(1, id.Length - 2);
			return new FormGraphics(forms[id].ActiveState, bbox);
		}
		/// <summary>
		/// Reads a group recursively. The transform defaults to identity. The clip is a
		/// ';'-separated list of path data strings, each parsed into its own geometry. The mask is
		/// a new form filled from form references. Child elements are dispatched on their
		/// local-name id, and children of any other kind are skipped.
		/// </summary>
		private GroupElement ReadGroup(XmlElement group)
		{
			GroupElement r = new GroupElement(new Canvas());
			AffineTransform transform = new AffineTransform();
			string value = GetAttribute(group, names.Transform);
			if (value != null)
				AffineTransform.TryParse((DataSpan)value, out transform);
			r.Transform = transform;
			value = GetAttribute(group, names.Clip);
			if (value != null)
			{
				r.Clip = new GeometryFactory();
				string[] paths = value.Split(';');
				foreach (string path in paths)
					r.Clip.Items.Add(ParsePath((DataSpan)path));
			}
			value = GetAttribute(group, names.Mask);
			if (value != null)
			{
				// context is set only by LoadResources, so a masked group needs LoadResources to
				// have run first.
				r.Mask = context.Forms.Add(null);
				ApplyForms((DataSpan)value, r.Mask);
			}
			foreach (XmlElement child in group.Children)
				switch (child.Name.LocalName.Id)
				{
					case 3972:
						r.Children.Add(ReadPath(child));
						break;
					case 5454:
						r.Children.Add(ReadText(child));
						break;
					case 473:
						r.Children.Add(ReadBitmap(child));
						break;
					case 2252:
						r.Children.Add(ReadForm(child));
						break;
					case 2384:
						r.Children.Add(ReadGroup(child));
						break;
				}
			return r;
		}
		/// <summary>
		/// Parses the z-index into a key. For forms the state must already exist under that key;
		/// for pages SelectState is used instead. The layer must hold exactly one root group, which
		/// replaces the state's content.
		/// </summary>
		private void ReadLayer(XmlElement layer, bool isForm)
		{
			Zoom2 key;
			if (!Zoom2.TryParse((DataSpan)layer.Attributes[names.ZIndex].ToString(), out key))
				throw new Exception("Incorrect z-index");
			if (isForm)
				graphics.ActiveState = graphics.States[key];
			else
				graphics.SelectState(key);
			if (layer.Children.Count != 1)
				throw new Exception("Incorrect root group");
			graphics.ActiveState.Content = ReadGroup(layer.Children[0] as XmlElement);
		}
		/// <summary>
		/// Reuses an existing font where possible, checked in three ways. First, the same URI seen
		/// before returns that font. Second, a known font with the same total length whose first
		/// FontHeaderSize bytes match returns that font. Otherwise a new font is created and
		/// recorded in fontSources. For URI fonts only the header is read here, and the length
		/// comes from u.Length.
		/// </summary>
		private void LoadFont(string data, string uri, string name)
		{
			Font f = null;
			URI u = null;
			if (uri != null)
			{
				foreach (KeyValuePair<Font, string> entry in fontSources)
					if (entry.Value == uri)
					{
						f = entry.Key;
						break;
					}
				u = new URI(baseLocation, uri, true, null);
			}
			if (f != null)
			{
				fonts[name] = f;
				return;
			}
			System.IO.Stream s;
			byte[] knownHeader;
			bool same;
			int i;
			{
				{
					long fontLength;
					byte[] fontBytes;
					if (data != null)
					{
						fontBytes = Convert.FromBase64String(data);
						fontLength = fontBytes.Length;
					}
					else
					{
						fontBytes = new byte[FontHeaderSize];
						using (System.IO.Stream input = u.OpenRead())
							input.Read(fontBytes, 0, FontHeaderSize);
						fontLength = u.Length;
					}
					foreach (Font known in fontSources.Keys)
					{
						if (known.Source.Length == fontLength)
						{
							knownHeader = new byte[FontHeaderSize];
							using (s = known.Source.OpenRead())
								s.Read(knownHeader, 0, FontHeaderSize);
							same = true;
							for (i = 0; same && i < FontHeaderSize; i++)
								if (fontBytes[i] != knownHeader[i])
									same = false;
							if (same)
							{
								f = known;
								break;
							}
						}
					}
					if (f != null)
					{
						fonts[name] = f;
						return;
					}
					{
						System.IO.MemoryStream ms;
						// When both embedded data and a URI are given, the font is created from
						// the URI; the decoded bytes serve only for the header comparison.
						if (uri != null)
						{
							f = Font.Create(u);
							fontSources.Add(f, uri);
						}
						else
						{
							// Embedded fonts are wrapped in a memory stream rewound to the start.
							// They are recorded with a null URI, so later copies can match them
							// only through the header comparison.
							ms = new System.IO.MemoryStream();
							ms.Write(fontBytes, 0, fontBytes.Length);
							ms.Seek(0, System.IO.SeekOrigin.Begin);
							f = Font.Create(new URI(baseLocation, uri, true, ms));
							fontSources.Add(f, null);
						}
						fonts[name] = f;
					}
				}
			}
		}
		/// <summary>
		/// Stores the base location and context for later reads, then handles each child by its
		/// local-name id. Every child needs a name attribute. Children of unknown kinds are
		/// ignored.
		/// </summary>
		public void LoadResources(XmlElement resources, RenderContext context, BaseLocation baseLocation)
		{
			this.baseLocation = baseLocation;
			this.context = context;
			string name, uri, content;
			BoundingBox bbox;
			StatefulGraphics saved;
			Image2 image;
			System.IO.MemoryStream stream;
			byte[] bytes;

			ColorSpace calGray, calRgb;
			Lab lab;

			AffineTransform patternTransform;
			FormPattern.PatternMatrix patternMatrix;
			StatefulGraphics patternGraphics;
			FormPattern pattern;

			AffineTransform gradientTransform;
			ShadingParams.ShadingType shadingType;
			GradientOrigin start, end;
			string[] stopTexts;
			List<GradientStop> stops;
			DataSpan stopText;
			int position;
			double offset;
			string[] stopColors;


			foreach (XmlElement resource in resources.Children)
			{
				name = resource.Attributes[names.Name].ToString();
				uri = null;
				content = null;
				switch (resource.Name.LocalName.Id)
				{
					case 2647:
						uri = GetAttribute(resource, names.Uri);
						// Inline base64 text takes precedence over the URI; the image needs at
						// least one of the two.
						if (resource.Children.Count > 0)
							content = (resource.Children[0] as XmlText).Text;
						if (content == null && uri == null)
							throw new Exception("Incorrect image");
						if (content == null)
						{
							image = new Dalronia.Drawing.Graphics.ImageSource(uri, baseLocation);
							images[name] = image;
						}
						else
						{
							stream = new System.IO.MemoryStream();
							bytes = Convert.FromBase64String(content);
							stream.Write(bytes, 0, bytes.Length);
							stream.Seek(0, System.IO.SeekOrigin.Begin);
							image = new Dalronia.Drawing.Graphics.ImageSource(stream, uri, null);
							images[name] = image;
						}
						break;
					case 704:
						// The calibrated gray space takes a single gamma number, while the RGB
						// case below takes a gamma list and a matrix.
						calGray = new CalGray(
							NumberParser.ParseDoubles(
							resource.Attributes[names.WhitePoint].ToString()),
							NumberParser.ParseDoubles(
							resource.Attributes[names.BlackPoint].ToString()),
							NumberParser.ReadDouble(
							resource.Attributes[names.Gamma].ToString()));
						colorSpaces[name] = calGray;
						break;
					case 3980:
						AffineTransform.TryParse((DataSpan)GetAttribute(resource, names.Transform), out patternTransform);
						patternMatrix = NumberParser.ParsePatternMatrix(GetAttribute(resource, names.PatternMatrix));
						BoundingBox.TryParse((DataSpan)GetAttribute(resource, names.Bounds), out bbox);
						patternGraphics = new StatefulGraphics(context);
						// Pattern content refers to forms by name, so those forms must appear
						// earlier in the resources. The pattern goes into colorSpaces so that
						// ReadColor can reach it with "{name}".
						ApplyForms((DataSpan)GetAttribute(resource, names.PatternContent), patternGraphics);
						pattern = new FormPattern(patternGraphics, bbox, patternMatrix, patternTransform);
						colorSpaces[name] = pattern;
						break;
					case 706://RGB
						calRgb = new CalRGB(
							NumberParser.ParseDoubles(
							resource.Attributes[names.WhitePoint].ToString()),
							NumberParser.ParseDoubles(
							resource.Attributes[names.BlackPoint].ToString()),
							NumberParser.ParseDoubles(
							resource.Attributes[names.Gamma].ToString()),
							NumberParser.ParseDoubles(
							resource.Attributes[names.Matrix].ToString()));
						colorSpaces[name] = calRgb;
						break;
					case 2896:
						lab = new Lab(
							NumberParser.ParseDoubles(
							resource.Attributes[names.WhitePoint].ToString()),
							NumberParser.ParseDoubles(
							resource.Attributes[names.BlackPoint].ToString()),
							NumberParser.ParseDoubles(
							resource.Attributes[names.Range].ToString()));
						colorSpaces[name] = lab;
						break;
					case 2252:
						// The shared graphics field is swapped so that ReadLayer writes into the
						// new form, then restored; skipping the restore would send later page
						// layers into the form.
						saved = graphics;
						BoundingBox.TryParse((DataSpan)GetAttribute(resource, names.Bounds), out bbox);
						graphics = context.Forms.Add(bbox);
						foreach (XmlElement layer in resource.Children)
							ReadLayer(layer, true);
						forms[name] = graphics;
						graphics = saved;
						break;
					case 2352:
						AffineTransform.TryParse((DataSpan)GetAttribute(resource, names.Transform), out gradientTransform);
						shadingType = NumberParser.ParseShadingType(GetAttribute(resource, names.ShadingType));
						NumberParser.ReadBool(GetAttribute(resource, names.Extend));
						start = ReadGradientOrigin((DataSpan)GetAttribute(resource, names.StartPoint));
						end = ReadGradientOrigin((DataSpan)GetAttribute(resource, names.EndPoint));
						// Stops are separated by ';'. Each holds an offset followed by two
						// space-separated colors read at full opacity, for example "0 sRGB(1,0,0)
						// sRGB(0,0,1)".
						stopTexts = GetAttribute(resource, names.Stops).Split(';');
						stops = new List<GradientStop>();
						foreach (string entry in stopTexts)
						{
							stopText = (DataSpan)entry;
							position = 0;
							stopText.ReadNumber(ref position, out offset);
							stopText.SkipSpaces(ref position);
							stopColors = stopText.Substring(position, stopText.Length - position).ToString().Split(' ');
							stops.Add(new GradientStop(offset, ReadColor((DataSpan)stopColors[0], 1), ReadColor((DataSpan)stopColors[1], 1)));
						}
						GradientBrush brush = new GradientBrush(start, end, shadingType, stops, gradientTransform);
						colorSpaces[name] = brush;
						break;
					case 2164:
						uri = GetAttribute(resource, names.Uri);
						if (resource.Children.Count > 0)
							content = (resource.Children[0] as XmlText).Text;
						if (content == null && uri == null)
							throw new Exception("Incorrect font");
						// Uses the same content and URI rules as images; deduplication is handled
						// in LoadFont.
						LoadFont(content, uri, name);
						break;
				}
			}
		}
		/// <summary>
		/// Sets the drawing target, then reads every layer under the page's layers child. If
		/// several children match, the last one is used. A page without one is left unchanged.
		/// </summary>
		public void ApplyLayers(XmlElement page, StatefulGraphics graphics)
		{
			this.graphics = graphics;
			XmlElement layers = null;
			foreach (XmlElement child in page.Children)
				if (child.Name.LocalName.Id == 2943)
					layers = child;
			if (layers == null)
				return;
			foreach (XmlElement layer in layers.Children)
				ReadLayer(layer, false);
		}
		/// <summary>
		/// Empties the name tables. fontSources, graphics, context and baseLocation are kept.
		/// </summary>
		public void Clear()
		{
			colorSpaces.Clear();
			fonts.Clear();
			forms.Clear();
			images.Clear();
		}
	}
}
