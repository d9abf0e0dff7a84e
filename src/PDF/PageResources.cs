/*
 * Names come from a counter per category, and the object behind each name is written by a handler
 * hooked onto the shared writer's entry for that object. Every handler first checks the entry's
 * Offset and returns when it is already set, which lets several pages register the same object and
 * still get one copy. Form and soft-mask handlers open their own PageResources, produce their
 * data, then write that nested dictionary, so resources nest as deep as the forms do. Each stream
 * object refers to its /Length as a separate object written just after it, once the byte count is
 * known.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Dalronia.Drawing.Colors;
using Dalronia.Drawing.Graphics;
using Dalronia.Drawing.OptionalContent;
using Dalronia.Export.Output.Graphics;
using Dalronia.Export.Svg;
using Dalronia.PDF.Cos.PDFProcessor;

namespace Dalronia.PDF
{
	/// <summary>
	/// The /Resources of one page or form: GetName gives each resource a name (with its slash)
	/// the first time it is asked for, WriteResources writes the dictionary of the names, and
	/// the resources themselves are written with the last objects, once each even when several
	/// pages use them.
	/// </summary>
	internal class PageResources
	{
		private readonly PdfObjectWriter writer;
		/// <summary>
		/// Each map goes from the resource object to its name in one category; the same object is
		/// its key in the writer, so WriteNames can refer to it and the handler finds it again as
		/// entry.Key.
		/// </summary>
		private readonly Dictionary<object, string> extGStates = new Dictionary<object, string>();
		private readonly Dictionary<object, string> colorSpaces = new Dictionary<object, string>();
		private readonly Dictionary<object, string> patterns = new Dictionary<object, string>();
		private readonly Dictionary<object, string> xObjects = new Dictionary<object, string>();
		private readonly Dictionary<object, string> fonts = new Dictionary<object, string>();
		private readonly Dictionary<object, string> properties = new Dictionary<object, string>();
		private readonly List<SwfGraphics> swfObjects = new List<SwfGraphics>();

		public PageResources(PdfObjectWriter writer)
		{
			this.writer = writer;
		}

		/// <summary>
		/// Flash elements met on the page. PDF has no place for them here, so they are only
		/// collected, not written.
		/// </summary>
		public List<SwfGraphics> SwfObjects
		{
			get { return this.swfObjects; }
		}

		/// <summary>
		/// Flash elements are not counted, so a page holding only those is empty.
		/// </summary>
		public bool IsEmpty()
		{
			return this.extGStates.Count + this.colorSpaces.Count + this.patterns.Count + this.xObjects.Count + this.fonts.Count + this.properties.Count == 0;
		}

		public string GetName(ExtendedGraphicsState state)
		{
			return this.GetName(this.extGStates, "/GS", state, WriteExtGState);
		}

		public string GetName(OptionalContentExpression expression)
		{
			return this.GetName(this.properties, "/OC", expression, WriteOptionalContent);
		}

		public string GetName(PDFGrCustomObj custom)
		{
			// A COS object is written as it stands, with the objects it refers to.
			return this.GetName(this.xObjects, "/X", custom.XObject, null);
		}

		/// <summary>
		/// The key is form.Form, which WriteForm casts to FormObject, so elements drawing the same
		/// form share one /X name and one object.
		/// </summary>
		public string GetName(FormGraphics form)
		{
			return this.GetName(this.xObjects, "/X", form.Form, WriteForm);
		}

		/// <summary>
		/// Forms and images share the xObjects map and its counter, so numbers run on across both
		/// prefixes: a form, then an image, gives /X0, then /Im1.
		/// </summary>
		public string GetName(BitmapElement bitmap)
		{
			return this.GetName(this.xObjects, "/Im", bitmap.Bitmap, WriteImage);
		}

		/// <summary>
		/// A gradient is a shading pattern; any other space a colour space.
		/// </summary>
		public string GetName(ColorSpace colorSpace)
		{
			if (colorSpace is GradientBrush)
				return this.GetName(this.patterns, "/P", colorSpace, WritePattern);
			return this.GetName(this.colorSpaces, "/CS", colorSpace, WriteColorSpace);
		}

		public string GetName(FontResource font)
		{
			return this.GetName(this.fonts, "/F", font, WriteFont);
		}

		/// <summary>
		/// Has the layer or visibility policy written, with no name on this page (it is
		/// referred to from outside the content: /OCProperties, a link's /OC).
		/// </summary>
		public void AddOptionalContent(OptionalContentExpression expression)
		{
			// This uses the same entry and handler as GetName, so an expression that is both named
			// and added here is still written once, through the Offset check.
			this.writer.GetEntry(expression).Writing += WriteOptionalContent;
		}

		private string GetName(Dictionary<object, string> names, string prefix, object key, Action<PdfObjectWriter, PdfObjectWriter.XrefEntry> write)
		{
			string name;
			if (!names.TryGetValue(key, out name))
			{
				// The number is the count of names already in the category, from 0: the third new
				// extended state on a page becomes /GS2.
				name = prefix + names.Count;
				names.Add(key, name);
				// Another page meeting the same key adds its own handler to the same entry; the
				// Offset check in each handler keeps that to one copy.
				if (write != null)
					this.writer.GetEntry(key).Writing += write;
			}
			return name;
		}

		/// <summary>
		/// Writes the resource dictionary under this object as key.
		/// </summary>
		public void WriteResources()
		{
			// Keyed by this instance, which is what BeginForm's /Resources reference points at, so
			// a form's dictionary lands under the reference made for it.
			this.writer.BeginObject(this);
			this.writer.BeginDictionary();
			this.WriteNames("/ExtGState", this.extGStates);
			this.WriteNames("/ColorSpace", this.colorSpaces);
			this.WriteNames("/Pattern", this.patterns);
			this.WriteNames("/XObject", this.xObjects);
			this.WriteNames("/Font", this.fonts);
			this.WriteNames("/Properties", this.properties);
			this.writer.Dictionary.Close();
			this.writer.EndObject();
		}

		private void WriteNames(string category, Dictionary<object, string> names)
		{
			// Empty categories are left out rather than written as empty dictionaries.
			if (names.Count == 0)
				return;
			this.writer.Dictionary.BeginDictionary(category);
			foreach (KeyValuePair<object, string> name in names)
				this.writer.Dictionary.AddReference(name.Value, name.Key);
			this.writer.Dictionary.Close();
		}

		private static void WriteExtGState(PdfObjectWriter writer, PdfObjectWriter.XrefEntry entry)
		{
			// A negative offset means not yet written, so only the first handler call for an entry
			// produces the object.
			if (entry.Offset >= 0)
				return;
			ExtendedGraphicsState state = (ExtendedGraphicsState)entry.Key;
			writer.BeginObject(state);
			state.Save(writer);
			writer.EndObject();
			// The mask gets a handler on its own entry, so it is written as a separate object
			// after this one rather than nested inside it.
			if (state.Mask != null)
				writer.GetEntry(state.Mask).Writing += WriteSoftMask;
		}

		/// <summary>
		/// A luminosity soft mask whose group is the mask's drawing.
		/// </summary>
		private static void WriteSoftMask(PdfObjectWriter writer, PdfObjectWriter.XrefEntry entry)
		{
			if (entry.Offset >= 0)
				return;
			StatefulGraphics mask = (StatefulGraphics)entry.Key;
			writer.BeginObject(mask);
			writer.BeginDictionary();
			writer.Dictionary.AddName("/Type", "/Mask");
			writer.Dictionary.AddName("/S", "/Luminosity");
			// /G points at mask.States, the key under which BeginForm writes the group form just
			// below.
			writer.Dictionary.AddReference("/G", mask.States);
			writer.Dictionary.Close();
			writer.EndObject();
			object length;
			// The group form gets a transparency group with /DeviceGray as its colour space, which
			// a luminosity mask's group needs.
			PageResources resources = BeginForm(writer, mask.States, mask.BBox, true, out length);
			// Arguments are evaluated before EndForm's body runs, so whatever
			// MeasureCollectionLength emits comes after the form dictionary and before EndObject,
			// and the count it returns becomes /Length.
			EndForm(writer, resources, length, writer.Owner.MeasureCollectionLength(mask.States, resources));
		}

		private static void WriteForm(PdfObjectWriter writer, PdfObjectWriter.XrefEntry entry)
		{
			if (entry.Offset >= 0)
				return;
			FormObject form = (FormObject)entry.Key;
			object length;
			// A layer form takes the bounding box of the graphics it belongs to and has no
			// transparency group.
			PageResources resources = BeginForm(writer, form, form.Parent.BBox, false, out length);
			EndForm(writer, resources, length, writer.Owner.MeasureElementLength(form, resources));
		}

		/// <summary>
		/// Opens a form XObject under the key up to its data; its /Length follows it as an
		/// object of its own.
		/// </summary>
		private static PageResources BeginForm(PdfObjectWriter writer, object key, BoundingBox box, bool grayGroup, out object length)
		{
			PageResources resources = new PageResources(writer);
			// A fresh object is a key unique by reference for the /Length object, since the byte
			// count is known only after the data.
			length = new object();
			writer.BeginObject(key);
			writer.BeginDictionary();
			writer.Dictionary.AddName("/Type", "/XObject");
			writer.Dictionary.AddName("/Subtype", "/Form");
			writer.Dictionary.AddRectangle("/BBox", box);
			if (grayGroup)
			{
				writer.Dictionary.BeginDictionary("/Group");
				writer.Dictionary.AddName("/S", "/Transparency");
				writer.Dictionary.AddName("/CS", "/DeviceGray");
				writer.Dictionary.Close();
			}
			writer.Dictionary.AddReference("/Resources", resources);
			if (writer.settings.UseEncoding)
				writer.Owner.AddStreamFilters(StreamKind.Encoded);
			writer.WriteFilters();
			writer.Dictionary.AddReference("/Length", length);
			writer.Dictionary.Close();
			return resources;
		}

		private static void EndForm(PdfObjectWriter writer, PageResources resources, object length, long written)
		{
			writer.EndObject();
			writer.BeginObject(length);
			writer.WriteNumber(written);
			writer.EndObject();
			// The resources dictionary comes last: by then the content has had its chance to add
			// names through this resources object, so they all appear in it.
			resources.WriteResources();
		}

		/// <summary>
		/// A layer is an OCG; a policy an OCMD, by /OCGs and /P when it is a plain on/off rule
		/// over layers, otherwise by a visibility expression.
		/// </summary>
		private static void WriteOptionalContent(PdfObjectWriter writer, PdfObjectWriter.XrefEntry entry)
		{
			if (entry.Offset >= 0)
				return;
			writer.BeginObject(entry.Key);
			writer.BeginDictionary();
			OptionalContentEntry layer = entry.Key as OptionalContentEntry;
			if (layer != null)
			{
				writer.Dictionary.AddName("/Type", "/OCG");
				writer.Dictionary.AddString("/Name", layer.Name ?? string.Empty);
			}
			else
			{
				OptionalContentPolicy policy = (OptionalContentPolicy)entry.Key;
				writer.Dictionary.AddName("/Type", "/OCMD");
				// The plain form needs a kind at or below AnyOff in the enum and operands that are
				// all layers or null; AnyOff over layers A and B gives /OCGs [A B] /P /AnyOff,
				// while a nested policy among the items sends it to /VE.
				bool layers = policy.Kind <= OptionalContentPolicy.PolicyKind.AnyOff;
				foreach (OptionalContentExpression item in policy.Items)
					layers &= item == null || item is OptionalContentEntry;
				if (layers)
				{
					writer.Dictionary.BeginArray("/OCGs");
					foreach (OptionalContentExpression item in policy.Items)
					{
						if (item != null)
							AddLayer(writer, item);
					}
					writer.Array.Close();
					// /P is the enum name with a slash, so the names of these kinds must match
					// PDF's /P values.
					writer.Dictionary.AddName("/P", "/" + policy.Kind);
				}
				else
				{
					// The key is written raw, and WriteExpression follows with the array that is
					// its value.
					writer.Write("/VE");
					WriteExpression(writer, policy);
				}
			}
			writer.Dictionary.Close();
			writer.EndObject();
		}

		private static void AddLayer(PdfObjectWriter writer, OptionalContentExpression layer)
		{
			writer.Array.AddReference(layer);
			// Each layer referenced also gets the OCG handler, so a layer met only inside a policy
			// is still written.
			writer.GetEntry(layer).Writing += WriteOptionalContent;
		}

		/// <summary>
		/// A visibility expression: a layer, or [/And ...], [/Or ...], [/Not ...]. Null
		/// operands, which count as visible, are left out; Xor is built from the others.
		/// </summary>
		private static void WriteExpression(PdfObjectWriter writer, OptionalContentExpression expression)
		{
			OptionalContentPolicy policy = expression as OptionalContentPolicy;
			if (policy == null)
			{
				AddLayer(writer, expression);
				return;
			}
			List<OptionalContentExpression> items = new List<OptionalContentExpression>();
			foreach (OptionalContentExpression item in policy.Items)
			{
				if (item != null)
					items.Add(item);
			}
			if (policy.Kind == OptionalContentPolicy.PolicyKind.Xor)
			{
				WriteXor(writer, items, items.Count);
				return;
			}
			// AllOn, AllOff and And join operands with /And, the rest with /Or; AllOff and AnyOff
			// also wrap each operand in /Not, so AllOff over A and B becomes [/And [/Not A] [/Not
			// B]].
			bool all = policy.Kind == OptionalContentPolicy.PolicyKind.AllOn || policy.Kind == OptionalContentPolicy.PolicyKind.AllOff || policy.Kind == OptionalContentPolicy.PolicyKind.And;
			bool negate = policy.Kind == OptionalContentPolicy.PolicyKind.AllOff || policy.Kind == OptionalContentPolicy.PolicyKind.AnyOff;
			writer.BeginArray();
			writer.Array.AddName(all ? "/And" : "/Or");
			foreach (OptionalContentExpression item in items)
			{
				if (negate)
				{
					writer.Array.BeginArray();
					writer.Array.AddName("/Not");
				}
				WriteExpression(writer, item);
				if (negate)
					writer.Array.Close();
			}
			writer.Array.Close();
		}

		/// <summary>
		/// The first count items, exclusive-or'ed: x xor y = (x and not y) or (not x and y).
		/// </summary>
		private static void WriteXor(PdfObjectWriter writer, List<OptionalContentExpression> items, int count)
		{
			// A single item is its own xor, which ends the recursion.
			if (count == 1)
			{
				WriteExpression(writer, items[0]);
				return;
			}
			writer.BeginArray();
			writer.Array.AddName("/Or");
			// Two /And terms: with negated 0 the left side is negated, with negated 1 the right,
			// so A and B give [/Or [/And [/Not A] B] [/And A [/Not B]]].
			for (int negated = 0; negated < 2; negated++)
			{
				writer.Array.BeginArray();
				writer.Array.AddName("/And");
				for (int side = 0; side < 2; side++)
				{
					bool not = side == negated;
					if (not)
					{
						writer.Array.BeginArray();
						writer.Array.AddName("/Not");
					}
					if (side == 0)
						WriteXor(writer, items, count - 1);
					else
						WriteExpression(writer, items[count - 1]);
					if (not)
						writer.Array.Close();
				}
				writer.Array.Close();
			}
			writer.Array.Close();
		}

		private static void WriteFont(PdfObjectWriter writer, PdfObjectWriter.XrefEntry entry)
		{
			// Fonts write their own objects through FontResource.Save, under the same Offset
			// check.
			if (entry.Offset < 0)
				((FontResource)entry.Key).Save(writer);
		}

		/// <summary>
		/// sRGB is ICC-based on the bundled profile, Lab a CIE Lab space; other spaces have no
		/// colour space object to write.
		/// </summary>
		public static void WriteColorSpace(PdfObjectWriter writer, PdfObjectWriter.XrefEntry entry)
		{
			if (entry.Offset >= 0)
				return;
			Lab lab = entry.Key as Lab;
			writer.BeginObject(entry.Key);
			writer.BeginArray();
			// sRGB refers to the one shared bundled profile, so every sRGB space in the file uses
			// a single profile object.
			if (entry.Key is sRGB)
			{
				writer.Array.AddName("/ICCBased");
				writer.Array.AddReference(IccProfile.Srgb);
			}
			else if (lab != null)
			{
				writer.Array.AddName("/Lab");
				writer.Array.BeginDictionary();
				writer.Dictionary.AddNumbers("/WhitePoint", lab.WhitePoint);
				if (lab.BlackPoint != null)
					writer.Dictionary.AddNumbers("/BlackPoint", lab.BlackPoint);
				if (lab.Range != null)
					writer.Dictionary.AddNumbers("/Range", lab.Range);
				writer.Dictionary.Close();
			}
			else
				throw new NotSupportedException("No PDF colour space for " + ((ColorSpace)entry.Key).Type);
			writer.Array.Close();
			writer.EndObject();
			// The profile follows as its own object under the shared Srgb instance, and only while
			// its entry has no offset yet, so it is written once.
			if (entry.Key is sRGB && writer.GetEntry(IccProfile.Srgb).Offset < 0)
				IccProfile.Srgb.Save(writer, IccProfile.Srgb);
		}

		/// <summary>
		/// An axial or radial shading pattern. The stop colours, in their common device space or
		/// else as RGB, are joined by linear functions; the shading extends past both ends.
		/// </summary>
		private static void WritePattern(PdfObjectWriter writer, PdfObjectWriter.XrefEntry entry)
		{
			if (entry.Offset >= 0)
				return;
			GradientBrush gradient = (GradientBrush)entry.Key;
			List<double> offsets = new List<double>();
			List<Color2[]> colors = new List<Color2[]>();
			foreach (GradientStop stop in gradient.Stops)
			{
				offsets.Add(stop.Offset);
				// Each stop becomes a pair of arriving and leaving colours; a stop with only one
				// uses it on both sides, and a stop with both changes colour sharply at its
				// offset.
				colors.Add(new Color2[] { stop.InColor ?? stop.Out, stop.Out ?? stop.InColor });
			}
			// A device space is kept only when every colour uses it and it is gray or CMYK; any
			// mix or other space falls back to sRGB, written as /DeviceRGB, with colours converted
			// by InSpace.
			ColorSpace space = colors[0][0].ColorSpace;
			foreach (Color2[] pair in colors)
			{
				if (!pair[0].ColorSpace.Equals(space) || !pair[1].ColorSpace.Equals(space))
					space = sRGB.Instance;
			}
			if (space.Type != ColorSpaceKind.DeviceGray && space.Type != ColorSpaceKind.DeviceCMYK)
				space = sRGB.Instance;
			// Padding makes the function cover 0 to 1: one stop at 0.5 gives offsets 0, 0.5 and 1
			// with its colour throughout, and a lone stop at 0 gets an end at 1 through the count
			// test.
			if (offsets[0] > 0)
			{
				offsets.Insert(0, 0);
				colors.Insert(0, new Color2[] { colors[0][0], colors[0][0] });
			}
			if (offsets[offsets.Count - 1] < 1 || offsets.Count == 1)
			{
				offsets.Add(1);
				colors.Add(new Color2[] { colors[colors.Count - 1][1], colors[colors.Count - 1][1] });
			}

			writer.BeginObject(gradient);
			writer.BeginDictionary();
			writer.Dictionary.AddName("/Type", "/Pattern");
			writer.Dictionary.AddNumber("/PatternType", 2);
			Drawing.AffineTransform m = gradient.Transform ?? Drawing.AffineTransform.Identity;
			// PDF matrix order a b c d e f is filled with M11 M12 M21 M22 OffsetX OffsetY.
			writer.Dictionary.AddNumbers("/Matrix", new double[] { m.M11, m.M12, m.M21, m.M22, m.OffsetX, m.OffsetY });
			writer.Dictionary.BeginDictionary("/Shading");
			writer.Dictionary.AddNumber("/ShadingType", gradient.HasRadial ? 3 : 2);
			writer.Dictionary.AddName("/ColorSpace", space.Type == ColorSpaceKind.DeviceGray ? "/DeviceGray" : space.Type == ColorSpaceKind.DeviceCMYK ? "/DeviceCMYK" : "/DeviceRGB");
			GradientOrigin a = gradient.Start, b = gradient.End;
			// Radial coords are x0 y0 r0 x1 y1 r1, with 0 for an end that has no radius; axial
			// coords are x0 y0 x1 y1.
			writer.Dictionary.AddNumbers("/Coords", gradient.HasRadial
				? new double[] { a.X, a.Y, a.IsRadial ? a.R : 0, b.X, b.Y, b.IsRadial ? b.R : 0 }
				: new double[] { a.X, a.Y, b.X, b.Y });
			writer.Write("/Extend [true true]");
			writer.Dictionary.BeginDictionary("/Function");
			writer.Dictionary.AddNumber("/FunctionType", 3);
			writer.Dictionary.AddNumbers("/Domain", new double[] { 0, 1 });
			writer.Dictionary.BeginArray("/Functions");
			// There is one linear function per gap between offsets; Encode maps each onto 0 to 1
			// as pairs 0 1, made by setting the odd slots of a zeroed array.
			double[] encode = new double[2 * (offsets.Count - 1)];
			for (int i = 0; i + 1 < offsets.Count; i++)
			{
				writer.Array.BeginDictionary();
				writer.Dictionary.AddNumber("/FunctionType", 2);
				writer.Dictionary.AddNumbers("/Domain", new double[] { 0, 1 });
				// Each piece runs from the leaving colour of stop i to the arriving colour of stop
				// i+1.
				writer.Dictionary.AddNumbers("/C0", InSpace(colors[i][1], space));
				writer.Dictionary.AddNumbers("/C1", InSpace(colors[i + 1][0], space));
				writer.Dictionary.AddNumber("/N", 1);
				writer.Dictionary.Close();
				encode[2 * i + 1] = 1;
			}
			writer.Array.Close();
			// Bounds are the inner offsets only, so 0, 0.3, 1 gives [0.3]; the offsets keep the
			// order of gradient.Stops, so they rise only if the stops do.
			writer.Dictionary.AddNumbers("/Bounds", offsets.GetRange(1, offsets.Count - 2).ToArray());
			writer.Dictionary.AddNumbers("/Encode", encode);
			// These three closes end /Function, /Shading and the pattern dictionary, in that
			// order.
			writer.Dictionary.Close();
			writer.Dictionary.Close();
			writer.Dictionary.Close();
			writer.EndObject();
		}

		private static double[] InSpace(Color2 color, ColorSpace space)
		{
			// A colour already in the target space passes unchanged; others go through the
			// standard form of their space.
			if (color.ColorSpace.Equals(space))
				return color.Components;
			return space.FromStandard(color.ColorSpace.ToStandard(color)).Components;
		}

		/// <summary>
		/// An RGB image, with its alpha as a gray soft mask where it has any and transparency
		/// is allowed.
		/// </summary>
		private static void WriteImage(PdfObjectWriter writer, PdfObjectWriter.XrefEntry entry)
		{
			if (entry.Offset >= 0)
				return;
			int width, height;
			byte[] rgb, alpha;
			bool transparent = false;
			// The image is copied into a new Bitmap and locked as 32bpp ARGB, whose bytes lie in
			// memory as B, G, R, A for each pixel.
			using (Bitmap bitmap = new Bitmap(((ImageSource)entry.Key).Image))
			{
				width = bitmap.Width;
				height = bitmap.Height;
				BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				byte[] bgra = new byte[data.Stride * height];
				System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bgra, 0, bgra.Length);
				bitmap.UnlockBits(data);
				rgb = new byte[width * height * 3];
				alpha = new byte[width * height];
				for (int y = 0, n = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++, n++)
					{
						// Rows start Stride bytes apart, while rgb and alpha are packed with no
						// row padding and n counts pixels: with width 2, the pixel at x 1, y 1 is
						// read at Stride + 4 and stored at n 3.
						int p = y * data.Stride + x * 4;
						rgb[3 * n] = bgra[p + 2];
						rgb[3 * n + 1] = bgra[p + 1];
						rgb[3 * n + 2] = bgra[p];
						alpha[n] = bgra[p + 3];
						transparent |= alpha[n] != 255;
					}
				}
			}
			// The alpha array itself is the mask's key; when every pixel is opaque or the
			// conformance level allows no transparency, alpha is dropped and the colours are used
			// as stored.
			object mask = transparent && writer.Owner.Conformance.AllowsTransparency ? alpha : null;
			WriteImage(writer, entry.Key, width, height, "/DeviceRGB", rgb, mask);
			// The mask image follows the colour image as its own object, with no mask of its own.
			if (mask != null)
				WriteImage(writer, mask, width, height, "/DeviceGray", alpha, null);
		}

		private static void WriteImage(PdfObjectWriter writer, object key, int width, int height, string colorSpace, byte[] samples, object mask)
		{
			// As with forms, /Length refers to an object written after the stream with the count
			// that WriteStream returns.
			object length = new object();
			writer.BeginObject(key);
			writer.BeginDictionary();
			writer.Dictionary.AddName("/Type", "/XObject");
			writer.Dictionary.AddName("/Subtype", "/Image");
			writer.Dictionary.AddNumber("/Width", width);
			writer.Dictionary.AddNumber("/Height", height);
			writer.Dictionary.AddName("/ColorSpace", colorSpace);
			writer.Dictionary.AddNumber("/BitsPerComponent", 8);
			if (mask != null)
				writer.Dictionary.AddReference("/SMask", mask);
			if (writer.settings.UseEncoding)
				writer.Owner.AddStreamFilters(StreamKind.Encoded);
			writer.WriteFilters();
			writer.Dictionary.AddReference("/Length", length);
			writer.Dictionary.Close();
			long written = writer.WriteStream(new MemoryStream(samples), false, true);
			writer.EndObject();
			writer.BeginObject(length);
			writer.WriteNumber(written);
			writer.EndObject();
		}
	}
}
