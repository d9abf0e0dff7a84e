/*
 * Turns each page's graphics tree into XML vector output through an XmlWriter. The element and
 * attribute names come from a map keyed by AttributeName. Save drives the run: BeginDocument, then
 * WritePage for each page, then EndDocument, with progress and errors reported to the log. Writing
 * a page first walks its content to register fonts, forms, images, color spaces and clip paths
 * under generated names, then sets the page transform and lets subclasses write the content, which
 * is dispatched to per-type writer methods. Path geometry is replayed segment by segment into this
 * object, acting as the sink, which appends transformed SVG path commands to a shared
 * StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using System.Drawing;
using System.Drawing.Imaging;

using Dalronia.Drawing;

namespace Dalronia.Export.Svg
{
	/// <summary>
	/// Subclasses supply naming, color, matrix and page output through the abstract members, and
	/// override the virtual flags to change how images, text, numbers and dashes are written.
	/// </summary>
	abstract class ExporterBase : GlyphPathSink, DocumentOptions
	{
		protected Dalronia.Configuration.SettingsBase settings;
		/// <summary>
		/// Holds the writer of the text element being rendered; WriteText sets it just before the
		/// renderer runs so that OnTextFragment callbacks can write into it.
		/// </summary>
		protected XmlWriter currentWriter;
		protected bool useEvenOdd;
		protected RenderContext document;
		/// <summary>
		/// Receives the path commands from the sink methods; BuildPathData replaces it with a new
		/// builder for every path.
		/// </summary>
		protected StringBuilder pathBuilder;
		protected Drawing.Text.TextRenderer textRenderer;


		/// <summary>
		/// Maps incoming geometry coordinates to output coordinates; it starts as identity and
		/// WritePage sets it to the page matrix before content is written.
		/// </summary>
		protected AffineTransform transform = new AffineTransform(1, 0, 0, 1, 0, 0);
		/// <summary>
		/// Number of digits passed to EqualityHelper.FormatNumber for path coordinates and most
		/// numeric attributes.
		/// </summary>
		protected int precision = 4;

		/// <summary>
		/// Maps each logical element or attribute to its output name; the constructor replaces this
		/// initial empty dictionary with the caller's map, and any key missing from it is simply
		/// not written.
		/// </summary>
		readonly Dictionary<AttributeName, string> attributeNames = new Dictionary<AttributeName, string>();

		/// <summary>
		/// Visibility context built from the document's default optional content setting;
		/// WriteGroup skips groups that report themselves invisible in it.
		/// </summary>
		readonly Drawing.OptionalContent.OptionalContentContext optionalContent;
		/// <summary>
		/// Each resource kind has two maps: the Names map keeps a resource's generated name for the
		/// life of the exporter so it stays the same on every page, while the Keys map is cleared
		/// per page and records which resources the current page uses.
		/// </summary>
		protected Dalronia.Collections.CountedMap<Dalronia.Mapping.Font, string> fontKeys = new Dalronia.Collections.CountedMap<Dalronia.Mapping.Font, string>();
		protected Dalronia.Collections.CountedMap<Dalronia.Mapping.Font, string> fontNames = new Dalronia.Collections.CountedMap<Dalronia.Mapping.Font, string>();
		protected Dalronia.Collections.CountedMap<FormObject, string> formKeys = new Dalronia.Collections.CountedMap<FormObject, string>();
		protected Dalronia.Collections.CountedMap<FormObject, string> formNames = new Dalronia.Collections.CountedMap<FormObject, string>();
		protected Dalronia.Collections.CountedMap<Image2, string> imageKeys = new Dalronia.Collections.CountedMap<Image2, string>();
		protected Dalronia.Collections.CountedMap<Image2, string> imageNames = new Dalronia.Collections.CountedMap<Image2, string>();
		protected Dalronia.Collections.CountedMap<Drawing.Colors.ColorSpace, string> colorSpaceKeys = new Dalronia.Collections.CountedMap<Drawing.Colors.ColorSpace, string>();
		protected Dalronia.Collections.CountedMap<Drawing.Colors.ColorSpace, string> colorSpaceNames = new Dalronia.Collections.CountedMap<Drawing.Colors.ColorSpace, string>();
		protected Dalronia.Collections.CountedMap<Drawing.Graphics.GeometryFactory, string> clipKeys = new Dalronia.Collections.CountedMap<Drawing.Graphics.GeometryFactory, string>();
		protected Dalronia.Collections.CountedMap<Drawing.Graphics.GeometryFactory, string> clipNames = new Dalronia.Collections.CountedMap<Drawing.Graphics.GeometryFactory, string>();
		/// <summary>
		/// Each resource is pushed here the first time it is referenced on the current page, so the
		/// stack holds that page's resources in order of first use.
		/// </summary>
		protected Stack<object> resourceStack = new Stack<object>();

		/// <summary>
		/// Copied from the document options in the constructor and used by LimitImageResolution to
		/// cap bitmap pixel density.
		/// </summary>
		protected bool limitResolution;
		protected double maxResolution;

		protected Log log;

		/// <summary>
		/// Reads the optional content default and the resolution limit from the document
		/// configuration, which must hold a DocumentOptions entry under the DocumentOptions key for
		/// the cast to succeed.
		/// </summary>
		public ExporterBase(RenderContext document, Dictionary<AttributeName, string> attributeNames)
		{
			this.document = document;
			this.attributeNames = attributeNames;
			optionalContent = new Drawing.OptionalContent.OptionalContentContext(document.OC.Default);
			Dalronia.Configuration.DocumentOptions options = (Dalronia.Configuration.DocumentOptions)document.Configuration[Dalronia.Configuration.ConfigurationKey.DocumentOptions];
			limitResolution = options.LimitResolution;
			maxResolution = options.MaxResolution;
		}

		/// <summary>
		/// Hooks with base defaults; subclasses override them to fall back to images, link images
		/// instead of embedding, render text as shapes, use compact separators, scale dashes by
		/// stroke width, or omit default colors.
		/// </summary>
		protected virtual bool UseImageFallback { get { return false; } }
		protected virtual bool EmbedImages { get { return true; } }
		protected virtual bool TextAsShapes { get { return false; } }
		protected virtual bool UseCompactNumbers { get { return true; } }
		protected virtual bool ScaleDashes { get { return false; } }
		protected virtual bool WriteDefaultColors { get { return true; } }

		#region Writer functions

		/// <summary>
		/// Writes nothing when the attribute has no mapped name; a name starting with "%" turns the
		/// value into an XML comment instead, so a mapped name "%fill" with value "red" yields the
		/// comment "fill : red".
		/// </summary>
		private void WriteAttribute(XmlWriter writer, AttributeName attribute, string value)
		{
			string name;
			if (attributeNames.TryGetValue(attribute, out name))
			{
				if (!name.StartsWith("%"))
					writer.WriteAttributeString(name, value);
				else
					writer.WriteComment(name.Substring(1) + " : " + value);
			}
		}

		/// <summary>
		/// Skips the element when its key is unmapped; WriteEndElement checks the same key, so
		/// start and end stay paired and the children land in the enclosing element.
		/// </summary>
		private void WriteStartElement(XmlWriter writer, AttributeName element)
		{
			string name;
			if (attributeNames.TryGetValue(element, out name))
				writer.WriteStartElement(name);
		}

		private void WriteEndElement(XmlWriter writer, AttributeName element)
		{
			if (attributeNames.ContainsKey(element))
				writer.WriteEndElement();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Default names count up from the entries already in the persistent Names map, so with
		/// none yet the first font becomes "Font1"; the other Generate methods follow the same
		/// pattern with their own prefixes.
		/// </summary>
		protected virtual string GenerateFontName(Dalronia.Mapping.Font font)
		{
			return "Font" + (fontNames.Count + 1);
		}

		protected virtual string GenerateFormName(FormObject form)
		{
			return "Form" + (formNames.Count + 1);
		}

		protected virtual string GenerateImageName(Image2 image)
		{
			return "Image" + (imageNames.Count + 1);
		}

		protected virtual string GenerateColorSpaceName(Drawing.Colors.ColorSpace colorSpace)
		{
			return "CS" + (colorSpaceNames.Count + 1);
		}

		protected virtual string GenerateClipPathName(Drawing.Graphics.GeometryFactory clip)
		{
			return "ClipPath" + (clipNames.Count + 1);
		}

		/// <summary>
		/// Returns the clip's name, generating it the first time the clip is ever seen. On its
		/// first use in the current page it also records the clip in clipKeys and pushes it on
		/// resourceStack; the font, form, image and color space indexers work the same way.
		/// </summary>
		protected string this[Drawing.Graphics.GeometryFactory clip]
		{
			get
			{
				string result;
				if (!clipNames.TryGetValue(clip, out result))
					clipNames[clip] = result = GenerateClipPathName(clip);
				if (!clipKeys.ContainsKey(clip))
				{
					clipKeys[clip] = result;
					resourceStack.Push(clip);
				}
				return result;
			}
		}

		protected string this[Dalronia.Mapping.Font font]
		{
			get
			{
				string result;
				if (!fontNames.TryGetValue(font, out result))
				{
					result = GenerateFontName(font);
					fontNames[font] = result;
				}
				if (!fontKeys.ContainsKey(font))
				{
					fontKeys[font] = result;
					resourceStack.Push(font);
				}
				return result;
			}
		}

		protected string this[FormObject form]
		{
			get
			{
				string result;
				if (!formNames.TryGetValue(form, out result))
					formNames[form] = result = GenerateFormName(form);
				if (!formKeys.ContainsKey(form))
				{
					formKeys[form] = result;
					resourceStack.Push(form);
				}
				return result;
			}
		}

		/// <summary>
		/// When EmbedImages is false, images are referenced by their BaseURI and are neither named
		/// nor registered as page resources.
		/// </summary>
		protected string this[Image2 image]
		{
			get
			{
				if (EmbedImages)
				{
					string result;
					if (!imageNames.TryGetValue(image, out result))
						imageNames[image] = result = GenerateImageName(image);
					if (!imageKeys.ContainsKey(image))
					{
						imageKeys[image] = result;
						resourceStack.Push(image);
					}
					return result;
				}
				else
				{
					return image.BaseURI;
				}
			}
		}

		protected string this[Drawing.Colors.Color2 color]
		{
			get { return GetColorName(color); }
		}

		/// <summary>
		/// Only the calibrated, indexed, Lab, ICC, pattern, separation and N-channel kinds get
		/// generated names and registration; device and sRGB kinds are named directly by the
		/// subclass, and any other kind throws.
		/// </summary>
		protected string this[Drawing.Colors.ColorSpace colorSpace]
		{
			get
			{
				switch (colorSpace.Type)
				{
					case Drawing.Colors.ColorSpaceKind.CalGray:
					case Drawing.Colors.ColorSpaceKind.CalRGB:
					case Drawing.Colors.ColorSpaceKind.Indexed:
					case Drawing.Colors.ColorSpaceKind.Lab:
					case Drawing.Colors.ColorSpaceKind.ICCBased:
					case Drawing.Colors.ColorSpaceKind.CalCMYK:
					case Drawing.Colors.ColorSpaceKind.Pattern:
					case Drawing.Colors.ColorSpaceKind.Separation:
					case Drawing.Colors.ColorSpaceKind.NChannel:
						string result;
						if (!colorSpaceNames.TryGetValue(colorSpace, out result))
							colorSpaceNames[colorSpace] = result = GenerateColorSpaceName(colorSpace);
						if (!colorSpaceKeys.ContainsKey(colorSpace))
						{
							colorSpaceKeys[colorSpace] = result;
							resourceStack.Push(colorSpace);
						}
						return result;
					case Drawing.Colors.ColorSpaceKind.DeviceGray:
					case Drawing.Colors.ColorSpaceKind.DeviceRGB:
					case Drawing.Colors.ColorSpaceKind.DeviceCMYK:
					case Drawing.Colors.ColorSpaceKind.DeviceN:
					case Drawing.Colors.ColorSpaceKind.ICCBased2:
					case Drawing.Colors.ColorSpaceKind.Separation2:
					case Drawing.Colors.ColorSpaceKind.sRGB:
						return GetColorSpaceName(colorSpace.Type);
					default:
						throw new Exception("Incorrect or unknown ColorSpace");
				}
			}
		}

		#endregion

		protected abstract string GetColorSpaceName(Drawing.Colors.ColorSpaceKind colorSpace);
		protected abstract string GetColorName(Drawing.Colors.Color2 color);
		protected abstract void WritePageContent(XmlWriter writer, Page page);
		protected abstract string FormatMatrix(double[] matrix);
		protected abstract void WriteFill(XmlWriter writer, Output.Graphics.FillStyle fill);
		protected abstract int GetFontIndex(Dalronia.Text.TextObject textObject);
		protected abstract void OnTextFragment(AffineTransform matrix, Drawing.Text.TextRenderer.TextRun run);
		protected abstract string GetFormName(FormObject form);
		protected abstract string GetFormMatrix(FormObject form, BoundingBox bounds);
		protected abstract void WriteImage(XmlWriter writer, Output.Graphics.BitmapElement image);
		protected abstract void WritePageHeader(XmlWriter writer, Page page);
		protected abstract AffineTransform GetPageMatrix(Page page);

		#region Out used fonts

		/// <summary>
		/// Registers the color spaces a color needs. A pattern registers its own space and then,
		/// through its base color, whatever that color needs, while an indexed space is registered
		/// alone; other kinds need nothing.
		/// </summary>
		private void CollectResources(Drawing.Colors.Color2 color)
		{
			switch (color.ColorSpace.Type)
			{
				case Drawing.Colors.ColorSpaceKind.Pattern:
					// The indexer is called only for its registration side effect; the returned
					// name is not used here.
					string cs = this[color.ColorSpace];
					CollectResources(((Drawing.Colors.FormPattern)color.ColorSpace).BaseColor);
					break;
				case Drawing.Colors.ColorSpaceKind.Indexed:
					cs = this[color.ColorSpace];
					break;
				default:
					break;
			}
		}

		private void CollectResources(Output.Graphics.FillStyle fill)
		{
			if (fill != null)
				CollectResources(fill.color);
		}

		private void CollectResources(Output.Graphics.StrokeStyle stroke)
		{
			if (stroke != null)
				CollectResources(stroke.color);
		}

		private void CollectResources(Drawing.Graphics.GeometryFactory clip)
		{
			if (clip == null) return;
			string name = this[clip];
		}

		/// <summary>
		/// Registers every form in the graphics states and recurses into each form's content group.
		/// </summary>
		private void CollectResources(StatefulGraphics graphics)
		{
			if (graphics == null) return;

			foreach (FormObject item in graphics.States)
			{
				string name = this[item];
				CollectResources(item.Content);
			}
		}


		void CollectResources(Output.Graphics.PathElement path)
		{
			CollectResources(path.Fill);
			CollectResources(path.Stroke);
		}

		/// <summary>
		/// Fonts are registered only when UseImageFallback is on. The glyph runs of the text are
		/// then enumerated, and a font is looked up each time it differs from the previous run's
		/// font, so consecutive runs in one font cost a single lookup.
		/// </summary>
		void CollectResources(Output.Graphics.TextElement text)
		{
			if (!UseImageFallback || text.Text.IsEmpty) return;

			Dalronia.Text.TextLayout layout = text.Text;

			Dalronia.Text.TextEnumerator enumerator = new Dalronia.Text.TextEnumerator(layout.Start.Owner);
			int count = 0xFFFF;
			Dalronia.Mapping.Font lastFont = null;
			while (enumerator.MoveNext(text.Text.Start, count))
				if (enumerator.Current.IsGlyphRun && enumerator.Style.Font != lastFont)
				{
					lastFont = enumerator.Style.Font;
					string nameFont = this[lastFont];
				}


			CollectResources(text.Fill);
			CollectResources(text.Stroke);
		}

		private void CollectResources(Output.Graphics.FormGraphics form)
		{
			string name = this[form.Form];
			CollectResources(form.Form.Content);
		}

		private void CollectResources(Output.Graphics.BitmapElement image)
		{
			string name = this[image.Bitmap];
		}

		/// <summary>
		/// Walks children by runtime type; children of other types are ignored here, unlike
		/// WriteGroup, which throws for them.
		/// </summary>
		void CollectResources(Output.Graphics.GroupElement group)
		{
			CollectResources(group.Mask);
			CollectResources(group.Clip);

			foreach (Output.Graphics.DisposableGraphics item in group.Children)
				if (item is Output.Graphics.GroupElement)
					CollectResources(item as Output.Graphics.GroupElement);
				else if (item is Output.Graphics.PathElement)
					CollectResources(item as Output.Graphics.PathElement);
				else if (item is Output.Graphics.TextElement)
					CollectResources(item as Output.Graphics.TextElement);
				else if (item is Output.Graphics.FormGraphics)
					CollectResources(item as Output.Graphics.FormGraphics);
				else if (item is Output.Graphics.BitmapElement)
					CollectResources(item as Output.Graphics.BitmapElement);
		}

		/// <summary>
		/// Must run before a page's content is written. It empties resourceStack and all Keys maps
		/// but not the Names maps, so names assigned on earlier pages are reused while the resource
		/// list is rebuilt for this page.
		/// </summary>
		protected void CollectResources(Page page)
		{
			resourceStack.Clear();

			fontKeys.Clear();
			formKeys.Clear();
			imageKeys.Clear();
			colorSpaceKeys.Clear();
			clipKeys.Clear();

			foreach (FormObject item in page.States)
			{
				CollectResources(item.Content);
			}
		}

		#endregion

		/// <summary>
		/// Scales a 0..1 component to a byte and truncates, so 1.0 gives "FF" and 0.5 gives 127,
		/// "7F".
		/// </summary>
		protected string ToHexByte(double value)
		{
			return ((int)(value * 255)).ToString("X2");
		}

		// for image
		protected void WriteImageData(Image image, ImageFormat format, Stream stream, bool save)
		{
			// Writes only when save is true, so callers can ask for the extension alone.
			if (save) image.Save(stream, format);
		}

		// need override if need other image format
		protected virtual string GetImageExtension(ImageFormat format, Image image, Stream stream, bool save)
		{
			// Each known GDI+ format is written back in the same format and its extension
			// returned; any other format is written as PNG and reported as "png".
			if (format == ImageFormat.Bmp)
			{
				WriteImageData(image, ImageFormat.Bmp, stream, save);
				return "bmp";
			}
			else if (format == ImageFormat.Gif)
			{
				WriteImageData(image, ImageFormat.Gif, stream, save);
				return "gif";
			}
			else if (format == ImageFormat.Jpeg)
			{
				WriteImageData(image, ImageFormat.Jpeg, stream, save);
				return "jpg";
			}
			else if (format == ImageFormat.Icon)
			{
				WriteImageData(image, ImageFormat.Icon, stream, save);
				return "ico";
			}
			else if (format == ImageFormat.Png)
			{
				WriteImageData(image, ImageFormat.Png, stream, save);
				return "png";
			}
			else if (format == ImageFormat.Tiff)
			{
				WriteImageData(image, ImageFormat.Tiff, stream, save);
				return "tiff";
			}
			else
			{
				WriteImageData(image, ImageFormat.Png, stream, save);
				return "png";
			}
		}

		/// <summary>
		/// Passes no stream and save false, so only the extension is computed.
		/// </summary>
		protected string GetImageExtension(Drawing.Graphics.ImageSource source)
		{
			return GetImageExtension(source.Format, source.Image, null, false);
		}

		/// <summary>
		/// Same lookup, but the image is also saved into the stream.
		/// </summary>
		protected string GetImageExtension(Drawing.Graphics.ImageSource source, Stream stream)
		{
			return GetImageExtension(source.Format, source.Image, stream, true);
		}


		#region Out functions

		/// <summary>
		/// Doubles and ints go through EqualityHelper.FormatNumber with the current precision,
		/// chars and strings are appended as they are, and parts of any other type produce no
		/// output.
		/// </summary>
		protected void AppendParts(params object[] parts)
		{
			foreach (object part in parts)
			{
				if (part is double)
					EqualityHelper.FormatNumber((double)part, pathBuilder, precision);
				else if (part is int)
					EqualityHelper.FormatNumber((int)part, pathBuilder, precision);
				else if (part is char)
					pathBuilder.Append((char)part);
				else if (part is string)
					pathBuilder.Append((string)part);
			}
		}

		// path functions

		public override void MoveTo(double x, double y)
		{
			// Every sink method transforms its points with the current transform and ends its
			// output with a space, which BuildPathData trims from the end.
			transform.Transform(ref x, ref y);
			AppendParts("M ", x, ',', y, ' ');
		}

		public override void LineTo(double x, double y)
		{
			transform.Transform(ref x, ref y);
			AppendParts("L ", x, ',', y, ' ');
		}

		public override void Circle(double x, double y, double r)
		{
			// Radii are scaled by M11 alone, before the center is transformed.
			r *= transform.M11;
			transform.Transform(ref x, ref y);
			// The circle is drawn as two half arcs because an SVG arc whose end equals its start
			// draws nothing; center (10,20) and r 5 under identity give "M 5,20 A 5,5 0 1 0 15,20
			// A 5,5 0 1 0 5,20 Z".
			AppendParts("M ", x - r, ',', y, " A ", r, ',', r, " 0 1 0 ", x + r, ',', y, ' ');
			AppendParts("A ", r, ',', r, " 0 1 0 ", x - r, ',', y, " Z ");
		}

		public override void Ellipse(double x, double y, double rx, double ry)
		{
			rx *= transform.M11;
			ry *= transform.M11;
			transform.Transform(ref x, ref y);
			// Starts at the top of the ellipse, arcs to the bottom, then arcs back to the top, for
			// the same reason the circle uses two arcs.
			AppendParts("M ", x, ',', y - ry, " A ", rx, ',', ry, " 0 1 0 ", x, ',', y + ry, ' ');
			AppendParts("A ", rx, ',', ry, " 0 1 0 ", x, ',', y - ry, " Z ");
		}

		public override void EllipticArc(double x, double y, double rx, double ry, double startAngle, double endAngle, bool clockwise)
		{
			// Endpoints are computed in untransformed space from the angles in radians, and only
			// then transformed.
			double startX = x + rx * Math.Cos(startAngle);
			double startY = y + ry * Math.Sin(startAngle);
			double endX = x + rx * Math.Cos(endAngle);
			double endY = y + ry * Math.Sin(endAngle);
			rx *= transform.M11;
			ry *= transform.M11;
			transform.Transform(ref startX, ref startY);
			transform.Transform(ref endX, ref endY);
			AppendParts("M ", startX, ',', startY, ' ');
			// The flags come from the angle difference. Going from 0 to π/2 gives delta π/2, so
			// sweep 0 and largeArc 0; going from π/2 back to 0 sets sweep 1, and any span over π
			// sets largeArc.
			double delta = endAngle - startAngle;
			int sweep = 0;
			if (delta < 0) sweep = 1;
			int largeArc = 0;
			if (Math.Abs(delta) > Math.PI) largeArc = 1;

			// Unlike the other commands, this one separates all its numbers with spaces.
			AppendParts("A ", rx, ' ', ry, " 0 ", largeArc, ' ', sweep, ' ', endX, ' ', endY, ' ');
		}

		public override void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
		{
			transform.Transform(ref x1, ref y1);
			transform.Transform(ref x2, ref y2);
			transform.Transform(ref x3, ref y3);
			AppendParts("C ", x1, ',', y1, ' ', x2, ',', y2, ' ', x3, ',', y3, ' ');
		}

		public override void QuadraticCurveTo(double x1, double y1, double x2, double y2)
		{
			transform.Transform(ref x1, ref y1);
			transform.Transform(ref x2, ref y2);
			AppendParts("Q ", x1, ',', y1, ' ', x2, ',', y2, ' ');
		}

		public override void ClosePath()
		{
			AppendParts("Z ");
		}

		public override void SetEvenOddFillMode()
		{
			// This sets the even-odd flag for the whole path, so WritePath writes fill-rule
			// "evenodd" when any segment ended this way. BuildPathData resets the flag to false
			// before each path.
			useEvenOdd = true;
		}

		/// <summary>
		/// Treats the last entry of the pattern as the dash offset: it returns that offset and puts
		/// preceding entries, divided by scale, into result. Five entries [a,b,c,d,e] give
		/// [a,b,c,d] and offset e. Four entries keep an even count of ((4-1)/2)*2 = 2, so [a,b]
		/// with offset d. Three entries give [a,b] and offset c.
		/// </summary>
		double SplitDashPattern(double[] dashes, double scale, out double[] result)
		{
			int i;
			int count = dashes.Length;
			switch (count)
			{
				case 2:
					result = new double[] { dashes[0] / scale, dashes[0] / scale };
					return dashes[1] / scale;
				case 3:
					result = new double[] { dashes[0] / scale, dashes[1] / scale };
					return dashes[2] / scale;
				default:
					result = new double[((dashes.Length - 1) / 2) * 2];
					for (i = 0; i < result.Length; i++)
						result[i] = dashes[i] / scale;
					return dashes[dashes.Length - 1] / scale;
			}
		}

		protected virtual void WritePath(XmlWriter writer, Output.Graphics.PathElement path)
		{
			if (path == null || path.Path == null) return;

			WriteStartElement(writer, AttributeName.Path);

			// The path data must be built before the fill rule check below, because BuildPathData
			// clears useEvenOdd and the replayed segments may set it again.
			WriteAttribute(writer, AttributeName.PathData, BuildPathData(path.Path));

			WriteFill(writer, path.Fill);
			WriteStrokeAttributes(writer, path.Stroke);

			if (useEvenOdd) WriteAttribute(writer, AttributeName.FillRule, "evenodd");

			WriteEndElement(writer, AttributeName.Path);
		}

		/// <summary>
		/// Nothing is written without a stroke color. Attributes at their defaults are omitted:
		/// miter limit 10, width 1 and opacity 1, and default colors too unless WriteDefaultColors
		/// is set.
		/// </summary>
		protected void WriteStrokeAttributes(XmlWriter writer, Output.Graphics.StrokeStyle stroke)
		{
			if (stroke == null || stroke.color == null) return;

			if (!stroke.color.IsDefault || WriteDefaultColors)
				WriteAttribute(writer, AttributeName.StrokeColor, this[stroke.color]);

			if (stroke.color.Alpha < 1)
				WriteAttribute(writer, AttributeName.StrokeOpacity, EqualityHelper.FormatNumber(stroke.color.Alpha, precision));

			bool compact = UseCompactNumbers;
			string value = EqualityHelper.FormatLineJoin(stroke.LineJoin, compact);

			// FormatLineJoin and FormatLineCap return null for values that need no attribute, and
			// then nothing is written.
			if (value != null)
				WriteAttribute(writer, AttributeName.StrokeLineJoin, value);

			value = EqualityHelper.FormatLineCap(stroke.LineCap, compact);
			if (value != null)
				WriteAttribute(writer, AttributeName.StrokeLineCap, value);

			if (stroke.MiterLimit != 10)
				WriteAttribute(writer, AttributeName.StrokeMiterLimit, EqualityHelper.FormatNumber(stroke.MiterLimit, precision));

			if (stroke.Width != 1)
			{
				// Positive widths under 0.01 are raised to 0.01, so 0.004 is written as 0.01;
				// widths always use four digits rather than the precision field.
				if (stroke.Width > 0 && stroke.Width < 0.01)
					WriteAttribute(writer, AttributeName.StrokeWidth, EqualityHelper.FormatNumber(0.01, 4));
				else
					WriteAttribute(writer, AttributeName.StrokeWidth, EqualityHelper.FormatNumber(stroke.Width, 4));
			}

			double[] dashes = stroke.Dashes.Dashes;
			// Dashes need at least two entries and a positive width, which also keeps the
			// width-based scale from being zero.
			if (dashes != null && dashes.Length > 1 && stroke.Width > 0)
			{
				double scale = 1;
				if (ScaleDashes)
					scale = stroke.Width;
				double dashOffset = SplitDashPattern(stroke.Dashes.Dashes, scale, out dashes);
				// Compact mode joins the dash array with commas instead of spaces.
				string separator = " ";
				if (compact) separator = ",";
				WriteAttribute(writer, AttributeName.StrokeDashArray, EqualityHelper.FormatArray(dashes, separator, precision));

				if (dashOffset != 0)
					WriteAttribute(writer, AttributeName.StrokeDashOffset, EqualityHelper.FormatNumber(dashOffset, precision));
			}
		}

		/// <summary>
		/// Hook that lets subclasses write a prefix into the new builder before any segment is
		/// replayed.
		/// </summary>
		protected virtual void OnPathStart(StringBuilder pathBuilder)
		{
		}

		protected string BuildPathData(PathBase<double> path)
		{
			// Clearing the flag here scopes the even-odd rule to this path; SetEvenOddFillMode may
			// set it again while segments replay.
			this.useEvenOdd = false;

			pathBuilder = new StringBuilder();
			OnPathStart(pathBuilder);

			// Each segment calls back into the sink methods of this object, which append to
			// pathBuilder.
			foreach (PathSegment<double> item in path.Segments)
				item.Replay(this);

			// Drops the trailing space left by the last command; a path that produced no
			// characters would make the length -1, which ToString rejects.
			return pathBuilder.ToString(0, pathBuilder.Length - 1);
		}

		#endregion

		#region Out using Writer

		protected virtual void WriteText(XmlWriter writer, Output.Graphics.TextElement text)
		{
			if (text.Text.IsEmpty) return;

			// The renderer is created once per exporter, so TextAsShapes is read only for the
			// first text element.
			if (textRenderer == null)
			{
				textRenderer = new Drawing.Text.TextRenderer(TextAsShapes);
				textRenderer.RunReady += new Drawing.Text.TextRenderer.TextRunHandler(OnTextFragment);
			}

			string name;
			// Without a mapped Text element, no transform, fill or stroke is written, and the
			// renderer's output goes straight into the enclosing element.
			bool exist = attributeNames.TryGetValue(AttributeName.Text, out name);
			if (exist)
			{
				WriteStartElement(writer, AttributeName.Text);
				if (!AffineTransform.IsIdentity(text.Transform))
				{
					// Wraps the text transform between the current transform and its inverse,
					// expressing it in the output coordinates the path data already uses.
					AffineTransform newMatrix = this.transform.Multiply(text.Transform).Multiply(this.transform.Invert());
					double[] matrix = new double[]
						{ 
							newMatrix.M11, 
							newMatrix.M12,
							newMatrix.M21,
							newMatrix.M22,
							newMatrix.OffsetX,
							newMatrix.OffsetY
						};

					WriteAttribute(writer, AttributeName.Transform, FormatMatrix(matrix));
				}
				WriteFill(writer, text.Fill);
				WriteStrokeAttributes(writer, text.Stroke);
			}

			// Must be set before Render, since the renderer raises RunReady, handled by
			// OnTextFragment, which writes to currentWriter.
			currentWriter = writer;
			textRenderer.Render(text, GetFontIndex(text.Text.Start.Owner));

			WriteEndElement(writer, AttributeName.Text);
		}

		protected virtual string GetFormExtra(FormObject form, BoundingBox bounds)
		{
			return null;
		}

		/// <summary>
		/// Writes a reference element for a form with its name, matrix and extra data; GetFormExtra
		/// returns null unless overridden.
		/// </summary>
		protected virtual void WriteForm(XmlWriter writer, FormObject form, BoundingBox bounds)
		{
			WriteStartElement(writer, AttributeName.Form);
			WriteAttribute(writer, AttributeName.FormName, GetFormName(form));
			WriteAttribute(writer, AttributeName.FormMatrix, GetFormMatrix(form, bounds));
			WriteAttribute(writer, AttributeName.FormExtra, GetFormExtra(form, bounds));
			WriteEndElement(writer, AttributeName.Form);
		}

		void LimitImageResolution(Output.Graphics.BitmapElement image)
		{
			if (!limitResolution)
				return;
			// Density is pixels per inch, reading Position in points at 72 per inch: 3000 pixels
			// over 360 points is 600 ppi.
			double pixelsPerInchWidth = (image.Bitmap.PixelWidth * 72) / image.Position.Width;
			double pixelsPerInchHeight = (image.Bitmap.PixelHeight * 72) / image.Position.Height;
			if (pixelsPerInchWidth <= maxResolution && pixelsPerInchHeight <= maxResolution)
				return;
			// Each axis is capped separately; with a 300 ppi limit the 3000-pixel width above
			// becomes 300 * 360 / 72 = 1500 pixels, truncated to an int.
			pixelsPerInchWidth = Math.Min(maxResolution, pixelsPerInchWidth);
			pixelsPerInchHeight = Math.Min(maxResolution, pixelsPerInchHeight);
			image.Bitmap.Resize((int)((pixelsPerInchWidth * image.Position.Width) / 72), (int)((pixelsPerInchHeight * image.Position.Height) / 72));
		}

		/// <summary>
		/// The default returns an empty string, so a mapped mask attribute gets an empty value
		/// unless a subclass overrides this.
		/// </summary>
		protected virtual string GetMaskReference(StatefulGraphics mask)
		{
			return string.Empty;
		}

		/// <summary>
		/// Joins the path data of each clip geometry with ";", so two geometries give
		/// "data1;data2"; each BuildPathData call resets useEvenOdd and pathBuilder.
		/// </summary>
		protected virtual string GetClipPathData(Drawing.Graphics.GeometryFactory clip)
		{
			string path = string.Empty;
			bool first = true;
			foreach (Drawing.Graphics.PathGeometry<double> item in clip.Items)
			{
				if (!first) path += ";";
				path += BuildPathData(item);
				first = false;
			}

			return path;
		}

		void WriteGroup(XmlWriter writer, Output.Graphics.GroupElement group)
		{
			// A group hidden under the optional content context is skipped together with all its
			// children.
			if (group.OptionalContent != null && !group.OptionalContent.IsVisible(this.optionalContent))
				return;

			// This flag is true when the group has a non-identity transform.
			// That case opens an OpenGroup element, and the end element must use the same key.
			bool isTransformed = !AffineTransform.IsIdentity(group.Transform);

			if (isTransformed)
			{


				WriteStartElement(writer, AttributeName.OpenGroup);
			}
			else
			{
				WriteStartElement(writer, AttributeName.GroupElement);
			}

			if (!AffineTransform.IsIdentity(group.Transform))
			{
				// Same wrapping between the current transform and its inverse as in WriteText.
				AffineTransform newMatrix = this.transform.Multiply(group.Transform).Multiply(this.transform.Invert());
				double[] matrix = new double[] 
					{ 
						newMatrix.M11, 
						newMatrix.M12,
						newMatrix.M21,
						newMatrix.M22,
						newMatrix.OffsetX,
						newMatrix.OffsetY
					};
				WriteAttribute(writer, AttributeName.Transform, FormatMatrix(matrix));
			}

			if (group.Mask != null)
				WriteAttribute(writer, AttributeName.Mask, GetMaskReference(group.Mask));
			WriteClipPath(group.Clip, writer);

			// Children are written in order, dispatched by runtime type; any other type throws
			// NotImplementedException.
			foreach (Output.Graphics.DisposableGraphics item in group.Children)
				if (item is Output.Graphics.GroupElement)
					WriteGroup(writer, item as Output.Graphics.GroupElement);
				else if (item is Output.Graphics.PathElement)
					WritePath(writer, item as Output.Graphics.PathElement);
				else if (item is Output.Graphics.TextElement)
					WriteText(writer, item as Output.Graphics.TextElement);
				else if (item is Output.Graphics.FormGraphics)
				{
					Output.Graphics.FormGraphics form = item as Output.Graphics.FormGraphics;
					WriteForm(writer, form.Form, form.Position);
				}
				else if (item is Output.Graphics.BitmapElement)
				{
					// When limitResolution is set, the bitmap is downsized before it is written.
					LimitImageResolution(item as Output.Graphics.BitmapElement);
					WriteImage(writer, item as Output.Graphics.BitmapElement);
				}
				else
					throw new NotImplementedException();

			if (isTransformed)
				WriteEndElement(writer, AttributeName.OpenGroup);
			else
				WriteEndElement(writer, AttributeName.GroupElement);
		}

		protected virtual void WriteClipPath(Drawing.Graphics.GeometryFactory clip, XmlWriter writer)
		{
			if (clip != null)
				WriteAttribute(writer, AttributeName.ClipPath, GetClipPathData(clip));
		}

		/// <summary>
		/// Wraps a form's content group in a form element carrying the form's Id.
		/// </summary>
		protected void WriteFormElement(XmlWriter writer, FormObject form)
		{
			WriteStartElement(writer, AttributeName.FormElement);
			WriteAttribute(writer, AttributeName.FormId, form.Id.ToString());
			WriteGroup(writer, form.Content);
			WriteEndElement(writer, AttributeName.FormElement);
		}

		/// <summary>
		/// Writes every form in the collection inside one list element, each through
		/// WriteFormElement.
		/// </summary>
		void WriteForms(XmlWriter writer, Dalronia.Pdf.OptionalContent.Collections.FormObjectCollection forms)
		{
			WriteStartElement(writer, AttributeName.FormList);

			foreach (FormObject form in forms) WriteFormElement(writer, form);

			WriteEndElement(writer, AttributeName.FormList);
		}

		/// <summary>
		/// Order matters here. Resources are collected before content so that the page's Keys maps
		/// and resourceStack are ready, and the transform must hold the page matrix before any path
		/// is built.
		/// </summary>
		protected void WritePage(XmlWriter writer, Page page)
		{
			WriteStartElement(writer, AttributeName.Page);

			WritePageHeader(writer, page);

			CollectResources(page);

			this.transform = GetPageMatrix(page);
			WritePageContent(writer, page);
			this.transform = GetPageMatrix(page);

			// Forms are written after the content, taken from the page's States.
			WriteForms(writer, page.States);

			WriteExtras(writer, page);

			WriteEndElement(writer, AttributeName.Page);
		}

		/// <summary>
		/// Hook for extra output at the end of a page; the base writes nothing.
		/// </summary>
		public virtual void WriteExtras(XmlWriter writer, Page page)
		{

		}
		#endregion

		#region DocumentOptions Members

		public virtual bool SupportsAppend
		{
			get { return true; }
		}

		/// <summary>
		/// The base EndDocument and WritePage(Page) throw, so any subclass used with Save must
		/// override both.
		/// </summary>
		public virtual void EndDocument()
		{
			throw new NotImplementedException();
		}

		public virtual void WritePage(Page page)
		{
			throw new NotImplementedException();
		}

		public virtual void BeginDocument(Stream stream, Log log, double weight)
		{
			this.log = log;
		}

		/// <summary>
		/// Opens a log stage with the given weight, then advances progress by 1 over the page count
		/// after each page, so four pages advance by 0.25 each; with no pages the loop never runs.
		/// </summary>
		public void Save(Stream stream, Log log, double weight)
		{
			int id = log.StartStage("Saving", weight);
			try
			{
				BeginDocument(stream, log, weight);
				double step = 1d / document.Pages.Count;
				foreach (Page page in document.Pages)
				{
					WritePage(page);
					log.Progress(step);
				}
				EndDocument();
			}
			catch (OutOfMemoryException)
			{
				// Out-of-memory errors are rethrown without being reported to the log; every other
				// exception is reported against the stage id and rethrown. In both cases EndStage
				// is reached only when all pages succeed.
				throw;
			}
			catch (Exception e)
			{
				log.ReportError(e, id);
				throw;
			}

			log.EndStage(id);
		}
		#endregion
	}
}
