using System;
using Dalronia.ATXml;
using Dalronia.MergeSplitPDF;

namespace Convert
{
	/// <summary>
	/// Converts a document (WMF, WMZ/EMZ, a page description, or a raster image) to PDF, TIFF,
	/// PNG, BMP, JPEG or SVG, the format taken from the output's extension, with the settings
	/// sections of an optional settings file:
	///   INPUT OUTPUT [SETTINGS.xml]
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 2 && args.Length != 3)
			{
				Console.Error.WriteLine("usage: INPUT OUTPUT [SETTINGS.xml]   (OUTPUT ending in .pdf, .tif, .png, .bmp, .jpg or .svg)");
				return 2;
			}

			using (DocumentConverter converter = new DocumentConverter())
			{
				PDFLog log = new PDFLog();
				if (args.Length == 3)
					converter.LoadSettings(args[2]);
				converter.Append(args[0], log);
				converter.Save(args[1], log);
			}
			Console.WriteLine("{0} -> {1}", args[0], args[1]);
			return 0;
		}
	}
}
