using System;
using System.IO;
using Dalronia.IO;

namespace Dalronia.Mapping
{
	internal abstract partial class Font
	{
		/// <summary>
		/// Where the font was loaded from; null for a font not loaded from a resource.
		/// </summary>
		public URI Source { get; private set; }

		/// <summary>
		/// Loads a font resource. The fonts that can be read are the standard ones, given by their
		/// metrics (an AFM file naming a standard font, e.g. "FontName Helvetica"); any other font
		/// program throws NotSupportedException.
		/// </summary>
		public static Font Create(URI uri)
		{
			string name = null;
			using (StreamReader reader = new StreamReader(uri.OpenRead(), System.Text.Encoding.ASCII))
			{
				string line = reader.ReadLine();
				bool metrics = line != null && line.StartsWith("StartFontMetrics", StringComparison.Ordinal);
				while (metrics && name == null && (line = reader.ReadLine()) != null)
				{
					if (line.StartsWith("FontName ", StringComparison.Ordinal))
						name = line.Substring(9).Trim();
				}
			}
			for (StandardFontKind kind = StandardFontKind.Courier; name != null && kind <= StandardFontKind.ZapfDingbats; kind++)
			{
				Font font = new StandardFont(kind);
				if (font.FontName == name)
				{
					font.Source = uri;
					return font;
				}
			}
			throw new NotSupportedException("Unsupported font format");
		}
	}
}
