using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Dalronia.IO;
using Dalronia.Mapping.Instances;

namespace Dalronia.Mapping
{
	/// <summary>
	/// Hands out the fonts found in a set of folders, by family and style. The fonts the library
	/// can use from a file are the standard ones, whose metrics it has: so a resolver keeps the
	/// Type 1 font files (.pfb, .pfa, .t1) named as one of the 14 standard fonts, with the file as
	/// the font's data, and resolves nothing where there are none.
	/// </summary>
	internal class FontResolver
	{
		private static readonly Regex fontNamePattern = new Regex(@"/FontName\s*/([^\s/\[\]{}()<>%]+)");

		private readonly FontSource source;
		private readonly int origin;
		private readonly string[] folders;
		private List<FontInstance> fonts;

		internal FontResolver(FontSource source, int origin, params string[] folders)
		{
			this.source = source;
			this.origin = origin;
			this.folders = folders;
		}

		/// <summary>
		/// Fonts stored in the storage's folder; none without a storage.
		/// </summary>
		public static FontResolver CreateStorageResolver(BaseLocation storage, FontSource source)
		{
			return new FontResolver(source, 0, storage == null ? new string[0] : new string[] { storage.Folder });
		}

		/// <summary>
		/// Fonts installed on the system.
		/// </summary>
		public static FontResolver CreateSystemResolver(FontSource source)
		{
			string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			return new FontResolver(source, 1, Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
				"/usr/share/fonts", "/usr/local/share/fonts", Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts"));
		}

		/// <summary>
		/// The font of the family (the face name up to its first '-') and style, or null. The
		/// folders are searched on the first call.
		/// </summary>
		public FontInstance Resolve(string family, FontStyle style)
		{
			if (fonts == null)
			{
				fonts = Search();
			}
			foreach (FontInstance font in fonts)
			{
				string name = font.faceName;
				int dash = name.IndexOf('-');
				if (font.style == style && string.Equals(dash < 0 ? name : name.Substring(0, dash), family, StringComparison.OrdinalIgnoreCase))
				{
					return font;
				}
			}
			return null;
		}

		private List<FontInstance> Search()
		{
			List<FontInstance> found = new List<FontInstance>();
			EnumerationOptions options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
			foreach (string folder in folders)
			{
				if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
				{
					continue;
				}
				foreach (string file in Directory.EnumerateFiles(folder, "*", options))
				{
					string extension = Path.GetExtension(file).ToLowerInvariant();
					if (extension != ".pfb" && extension != ".pfa" && extension != ".t1")
					{
						continue;
					}
					string name = ReadFontName(file);
					for (StandardFontKind kind = StandardFontKind.Courier; kind <= StandardFontKind.ZapfDingbats; kind++)
					{
						if (new StandardFont(kind).FontName == name)
						{
							FontInstance font = StandardFont.Create(kind, source);
							font.data = File.ReadAllBytes(file);
							font.origin = origin;
							found.Add(font);
						}
					}
				}
			}
			return found;
		}

		/// <summary>
		/// The FontName in the clear text that begins a Type 1 font (past the segment header of a
		/// .pfb), or null.
		/// </summary>
		private static string ReadFontName(string file)
		{
			try
			{
				using (Stream input = File.OpenRead(file))
				using (Stream stream = StreamDecoder.ExpandStream(input))
				{
					byte[] head = new byte[4096];
					int read = stream.Read(head, 0, head.Length);
					Match match = fontNamePattern.Match(System.Text.Encoding.Latin1.GetString(head, 0, read));
					return match.Success ? match.Groups[1].Value : null;
				}
			}
			catch (IOException)
			{
				return null;
			}
		}
	}
}
