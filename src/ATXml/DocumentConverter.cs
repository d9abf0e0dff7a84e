using System;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using Dalronia.Configuration;
using Dalronia.Document.Import;
using Dalronia.Drawing.Fonts;
using Dalronia.Export;
using Dalronia.Export.Svg;
using Dalronia.Imaging.Metafiles;
using Dalronia.Imaging.Metafiles.Wmf;
using Dalronia.IO;
using Dalronia.MergeSplitPDF;
using Dalronia.PDF;

namespace Dalronia.ATXml
{
	/// <summary>
	/// Converts documents: the readers the library holds (WMF, gzip-compressed WMZ/EMZ, page
	/// descriptions, and any raster image GDI+ decodes) read each input into pages, which are
	/// saved as PDF, TIFF, PNG, BMP, JPEG or SVG. This is the evaluation edition (no licence key
	/// exists): every saved page carries the branding and the evaluation watermark.
	/// </summary>
	public class DocumentConverter : IDisposable
	{
		private readonly RenderContext context;

		public DocumentConverter()
		{
			FormatDispatcher dispatcher = new FormatDispatcher(false, null, new FontSource());
			dispatcher.Register(new WmfConverter(new WmfFallbackConverter()));
			dispatcher.Register(new ZImageConverter());
			dispatcher.Register(new PageDescriptionReader(dispatcher));
			DocumentConfiguration config = new DocumentConfiguration();
			Configuration.DocumentOptions options = new Configuration.DocumentOptions();
			config[ConfigurationKey.PdfOutput] = new PdfOutputSettings(new SecuritySettings(), options);
			config[ConfigurationKey.DocumentOptions] = options;
			// WMF pictures, the watermark among them, are read as vectors: GDI+ here (libgdiplus)
			// neither scales a metafile it rasterizes nor draws its text.
			config[ConfigurationKey.GeneralInput] = new GeneralInputOptions { RasterWmf = false };
			config[ConfigurationKey.TiffOptions] = new TiffOptions();
			config[ConfigurationKey.ResolverSettings] = new ResolverSettings();
			context = new RenderContext(dispatcher, config);
		}

		/// <summary>
		/// Reads the settings sections of a file, whose root holds "section" elements as
		/// SettingsBase.WriteXml writes them, into the sections of the same name ("pdf-output",
		/// "general-input"); other sections are skipped. Load them before appending.
		/// </summary>
		public void LoadSettings(string path)
		{
			using (XmlReader reader = XmlReader.Create(path))
			{
				reader.MoveToContent();
				reader.Read();
				while (!reader.EOF)
				{
					SettingsBase section = null;
					if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "section")
						foreach (ConfigurationKey key in Enum.GetValues(typeof(ConfigurationKey)))
							if (context.Configuration[key] is SettingsBase && ((SettingsBase)context.Configuration[key]).SectionName == reader.GetAttribute("name"))
								section = (SettingsBase)context.Configuration[key];
					if (section != null && !reader.IsEmptyElement)
						section.ReadXml(reader);
					else if (reader.NodeType == XmlNodeType.Element)
						reader.Skip();
					else
						reader.Read();
				}
			}
		}

		/// <summary>
		/// Appends the pages of a file; its format is taken from its extension or its content.
		/// </summary>
		public void Append(string path, PDFLog log)
		{
			Stream stream = File.OpenRead(path);
			context.Append(new ImageSource(stream, new Uri(Path.GetFullPath(path)), null, null, null, false, true, null), log.InnerLog, null);
		}

		/// <summary>
		/// Appends the pages of a stream, whose format is given by its content type (such as
		/// "image/x-wmf"), its extension (such as ".wmf"), or else found from its content.
		/// </summary>
		public void Append(Stream stream, string contentType, string extension, PDFLog log)
		{
			// A stream has no location of its own: it stands in the working directory, as a
			// relative path does, so that the readers find a location as they do for a file.
			ImageSource source = new ImageSource(stream, new Uri(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar), contentType, null, null, false, false, null);
			source.Extension = extension == null ? "" : extension.ToLowerInvariant();
			context.Append(source, log.InnerLog, null);
		}

		public void Save(string path, PDFLog log)
		{
			using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				Save(stream, Path.GetExtension(path), log);
			}
		}

		/// <summary>
		/// Saves the pages in the format an extension names: .pdf, .tif or .tiff, .png, .bmp,
		/// .jpg or .jpeg, .svg. Raster images hold the first page.
		/// </summary>
		public void Save(Stream stream, string extension, PDFLog log)
		{
			string format = extension.TrimStart('.').ToLowerInvariant();
			if (format == "pdf")
			{
				new PdfDocumentWriter(context) { FlattenPages = true, OptimizePages = true }.Save(stream, log.InnerLog, 1);
				return;
			}

			foreach (Page page in context.Pages)
			{
				page.DrawBranding();
				page.LoadAndFitPage();
			}
			switch (format)
			{
				case "tif":
				case "tiff":
					new TiffWriter(context).Save(stream, log.InnerLog, 1);
					break;
				case "png":
					new GdiRenderer(context).Save(stream, ImageFormat.Png, log.InnerLog, 1);
					break;
				case "bmp":
					new GdiRenderer(context).Save(stream, ImageFormat.Bmp, log.InnerLog, 1);
					break;
				case "jpg":
				case "jpeg":
					new GdiRenderer(context).Save(stream, ImageFormat.Jpeg, log.InnerLog, 1);
					break;
				case "svg":
					new SvgExporter(context).Save(stream, log.InnerLog, 1);
					break;
				default:
					throw new ArgumentException("The output format " + extension + " is not supported.");
			}
		}

		public void Dispose()
		{
			context.Dispose();
		}
	}
}
