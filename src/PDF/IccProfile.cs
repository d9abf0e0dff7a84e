using System.IO;

namespace Dalronia.PDF
{
	/// <summary>
	/// An ICC profile as read from a stream: its bytes and the number of colour components of
	/// its data colour space, as an ICCBased stream's /N.
	/// </summary>
	internal class IccProfile
	{
		private static IccProfile srgb;

		public IccProfile(Stream stream)
		{
			MemoryStream data = new MemoryStream();
			stream.CopyTo(data);
			this.Data = data.ToArray();
			// The header is 128 bytes, with the signature "acsp" at 36 and the data colour space
			// at 16.
			if (this.Data.Length < 128 || this.Data[36] != 'a' || this.Data[37] != 'c' || this.Data[38] != 's' || this.Data[39] != 'p')
				throw new InvalidDataException("Not an ICC profile");
			switch (System.Text.Encoding.ASCII.GetString(this.Data, 16, 4))
			{
				case "GRAY": this.ComponentCount = 1; break;
				case "RGB ": this.ComponentCount = 3; break;
				case "CMYK": this.ComponentCount = 4; break;
				default: throw new InvalidDataException("ICC profiles of Gray, RGB or CMYK data only");
			}
		}

		public byte[] Data { get; private set; }

		public int ComponentCount { get; private set; }

		/// <summary>
		/// The bundled sRGB profile, behind the ICC-based sRGB colour space.
		/// </summary>
		internal static IccProfile Srgb
		{
			get
			{
				if (srgb == null)
				{
					using (Stream stream = typeof(IccProfile).Assembly.GetManifestResourceStream("sRGB_IEC61966-2-1_no_black_scaling.icc"))
						srgb = new IccProfile(stream);
				}
				return srgb;
			}
		}

		/// <summary>
		/// Writes the profile as an ICC stream object under the key.
		/// </summary>
		internal void Save(PdfObjectWriter writer, object key)
		{
			writer.BeginObject(key);
			writer.BeginDictionary();
			writer.Dictionary.AddNumber("/N", this.ComponentCount);
			writer.Filters.Add(FlateFilter.Instance);
			writer.WriteFilters();
			object length = new object();
			writer.Dictionary.AddReference("/Length", length);
			writer.Dictionary.Close();
			long written = writer.WriteStream(new MemoryStream(this.Data), false, true);
			writer.EndObject();
			writer.BeginObject(length);
			writer.WriteNumber(written);
			writer.EndObject();
		}
	}
}
