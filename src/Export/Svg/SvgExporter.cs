using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Dalronia.Drawing;
using Dalronia.Drawing.Graphics;
using Dalronia.Export.Output.Graphics;

namespace Dalronia.Export.Svg
{
	/// <summary>
	/// Writes the pages as one SVG document, each page a nested svg element below the one before.
	/// A page draws its layers by use elements and defines them after; the forms and clip paths
	/// the page uses are defined at its end.
	/// </summary>
	class SvgExporter : ExporterBase
	{
		private const string SvgNamespace = "http://www.w3.org/2000/svg";

		private XmlWriter writer;
		private double pageTop;
		private AffineTransform textTransform;

		public SvgExporter(RenderContext document)
			: base(document, new Dictionary<AttributeName, string>
			{
				{ AttributeName.Page, "svg" },
				{ AttributeName.GroupElement, "g" },
				{ AttributeName.OpenGroup, "g" },
				{ AttributeName.Path, "path" },
				{ AttributeName.PathData, "d" },
				{ AttributeName.Fill, "fill" },
				{ AttributeName.FillOpacity, "fill-opacity" },
				{ AttributeName.FillRule, "fill-rule" },
				{ AttributeName.StrokeColor, "stroke" },
				{ AttributeName.StrokeOpacity, "stroke-opacity" },
				{ AttributeName.StrokeLineJoin, "stroke-linejoin" },
				{ AttributeName.StrokeLineCap, "stroke-linecap" },
				{ AttributeName.StrokeMiterLimit, "stroke-miterlimit" },
				{ AttributeName.StrokeWidth, "stroke-width" },
				{ AttributeName.StrokeDashArray, "stroke-dasharray" },
				{ AttributeName.StrokeDashOffset, "stroke-dashoffset" },
				{ AttributeName.Transform, "transform" },
				{ AttributeName.ClipPath, "clip-path" },
				{ AttributeName.Mask, "mask" },
				{ AttributeName.Text, "text" },
				{ AttributeName.Form, "use" },
				{ AttributeName.FormName, "href" },
				{ AttributeName.FormMatrix, "transform" },
				{ AttributeName.FormList, "defs" },
				{ AttributeName.FormElement, "g" },
				{ AttributeName.FormId, "id" }
			})
		{
		}

		/// <summary>
		/// The document is as wide as the widest page and as high as all pages together.
		/// </summary>
		public override void BeginDocument(Stream stream, Log log, double weight)
		{
			base.BeginDocument(stream, log, weight);
			double width = 0, height = 0;
			foreach (Page page in document.Pages)
			{
				width = Math.Max(width, page.BBox.Width);
				height += page.BBox.Height;
			}
			pageTop = 0;
			writer = XmlWriter.Create(stream);
			writer.WriteStartElement("svg", SvgNamespace);
			writer.WriteAttributeString("width", Number(width));
			writer.WriteAttributeString("height", Number(height));
		}

		public override void WritePage(Page page)
		{
			WritePage(writer, page);
			pageTop += page.BBox.Height;
		}

		public override void EndDocument()
		{
			writer.WriteEndElement();
			writer.Dispose();
		}

		protected override void WritePageHeader(XmlWriter writer, Page page)
		{
			writer.WriteAttributeString("y", Number(pageTop));
			writer.WriteAttributeString("width", Number(page.BBox.Width));
			writer.WriteAttributeString("height", Number(page.BBox.Height));
		}

		/// <summary>
		/// Flips y, so that the page's top left corner is the origin of its svg element.
		/// </summary>
		protected override AffineTransform GetPageMatrix(Page page)
		{
			return new AffineTransform(1, 0, 0, -1, -page.BBox.Left, page.BBox.Top);
		}

		protected override void WritePageContent(XmlWriter writer, Page page)
		{
			foreach (FormObject layer in page.States)
				WriteForm(writer, layer, page.BBox);
		}

		public override void WriteExtras(XmlWriter writer, Page page)
		{
			writer.WriteStartElement("defs");
			foreach (KeyValuePair<FormObject, string> form in formKeys)
				WriteFormElement(writer, form.Key);
			foreach (KeyValuePair<GeometryFactory, string> clip in clipKeys)
			{
				// Each path clips the one before it, so the last, which bears the clip's name, is
				// where all of them overlap.
				string previous = null;
				for (int i = 0; i < clip.Key.Items.Count; i++)
				{
					string id = i == clip.Key.Items.Count - 1 ? clip.Value : clip.Value + "-" + i;
					writer.WriteStartElement("clipPath");
					writer.WriteAttributeString("id", id);
					if (previous != null)
						writer.WriteAttributeString("clip-path", "url(#" + previous + ")");
					writer.WriteStartElement("path");
					writer.WriteAttributeString("d", BuildPathData(clip.Key.Items[i]));
					if (useEvenOdd)
						writer.WriteAttributeString("clip-rule", "evenodd");
					writer.WriteEndElement();
					writer.WriteEndElement();
					previous = id;
				}
			}
			writer.WriteEndElement();
		}

		protected override string GetClipPathData(GeometryFactory clip)
		{
			return "url(#" + this[clip] + ")";
		}

		protected override string GetFormName(FormObject form)
		{
			return "#" + form.Id;
		}

		/// <summary>
		/// The mapping of the form's box onto the placed box, in the flipped space path data is
		/// written in.
		/// </summary>
		protected override string GetFormMatrix(FormObject form, BoundingBox bounds)
		{
			AffineTransform m = transform.Multiply(AffineTransform.CreateMapping(form.Parent.BBox, bounds)).Multiply(transform.Invert());
			return FormatMatrix(new double[] { m.M11, m.M12, m.M21, m.M22, m.OffsetX, m.OffsetY });
		}

		protected override string FormatMatrix(double[] matrix)
		{
			return "matrix(" + EqualityHelper.FormatArray(matrix, " ", precision) + ")";
		}

		/// <summary>
		/// A fill without a colour is black, which SVG fills with when it is told nothing.
		/// </summary>
		protected override void WriteFill(XmlWriter writer, FillStyle fill)
		{
			if (fill == null)
				writer.WriteAttributeString("fill", "none");
			else if (fill.color != null)
			{
				writer.WriteAttributeString("fill", this[fill.color]);
				if (fill.color.Alpha < 1)
					writer.WriteAttributeString("fill-opacity", Number(fill.color.Alpha));
			}
		}

		/// <summary>
		/// A gradient or a pattern, which SVG would need elements of their own for, is named by
		/// the colour the gradient starts with or the pattern's base colour.
		/// </summary>
		protected override string GetColorName(Drawing.Colors.Color2 color)
		{
			Drawing.Colors.GradientBrush gradient = color.ColorSpace as Drawing.Colors.GradientBrush;
			if (gradient != null)
			{
				Drawing.Colors.GradientStop first = gradient.Stops[0];
				return GetColorName(first.Out ?? first.InColor);
			}
			if (color.ColorSpace is Drawing.Colors.FormPattern)
				return GetColorName(((Drawing.Colors.FormPattern)color.ColorSpace).BaseColor);
			double[] rgb = color.ColorSpace.ToStandard(color).Components;
			return "#" + ToHexByte(rgb[0]) + ToHexByte(rgb[1]) + ToHexByte(rgb[2]);
		}

		protected override string GetColorSpaceName(Drawing.Colors.ColorSpaceKind colorSpace)
		{
			return colorSpace.ToString();
		}

		/// <summary>
		/// A run may hold every glyph of the text: SVG sets the characters of a run itself.
		/// </summary>
		protected override int GetFontIndex(Dalronia.Text.TextObject textObject)
		{
			return textObject.Glyphs.Count;
		}

		protected override void WriteText(XmlWriter writer, TextElement text)
		{
			textTransform = text.Transform;
			base.WriteText(writer, text);
		}

		/// <summary>
		/// The text element carries the element's transform, so a run is placed where its origin
		/// lies in the element's own space, mapped as path data is.
		/// </summary>
		protected override void OnTextFragment(AffineTransform matrix, Drawing.Text.TextRenderer.TextRun run)
		{
			Point2 origin = transform.Transform(textTransform.Invert().Multiply(matrix).Transform(0, 0));
			currentWriter.WriteStartElement("tspan");
			currentWriter.WriteAttributeString("x", Number(origin.X));
			currentWriter.WriteAttributeString("y", Number(origin.Y));
			currentWriter.WriteAttributeString("font-family", run.Font.FontFamily);
			currentWriter.WriteAttributeString("font-size", Number(run.FontSize[0]));
			if ((run.Font.Style & Mapping.FontStyle.Bold) != 0)
				currentWriter.WriteAttributeString("font-weight", "bold");
			if ((run.Font.Style & Mapping.FontStyle.Italic) != 0)
				currentWriter.WriteAttributeString("font-style", "italic");
			currentWriter.WriteString(run.Text);
			currentWriter.WriteEndElement();
		}

		/// <summary>
		/// The image is embedded in the href as data, in the format it was read in where the
		/// extension knows it, otherwise as PNG.
		/// </summary>
		protected override void WriteImage(XmlWriter writer, BitmapElement image)
		{
			BoundingBox box = transform.Transform(image.Position).BBox;
			MemoryStream data = new MemoryStream();
			string extension = GetImageExtension((ImageSource)image.Bitmap, data);
			writer.WriteStartElement("image");
			writer.WriteAttributeString("x", Number(box.Left));
			writer.WriteAttributeString("y", Number(box.Bottom));
			writer.WriteAttributeString("width", Number(box.Width));
			writer.WriteAttributeString("height", Number(box.Height));
			writer.WriteAttributeString("preserveAspectRatio", "none");
			writer.WriteAttributeString("href", "data:image/" + (extension == "jpg" ? "jpeg" : extension) + ";base64," + Convert.ToBase64String(data.ToArray()));
			writer.WriteEndElement();
		}

		private string Number(double value)
		{
			return EqualityHelper.FormatNumber(value, precision);
		}
	}
}
