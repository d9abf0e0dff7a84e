using System.IO;

namespace Dalronia.Mapping
{
	/// <summary>
	/// A font program, in a file or in memory.
	/// </summary>
	internal class FontFile
	{
		private readonly string path;
		private readonly byte[] data;

		/// <summary>
		/// The path is null for a program held in memory.
		/// </summary>
		public FontFile(string path, byte[] data)
		{
			this.path = path;
			this.data = data;
		}

		public string Path
		{
			get { return path; }
		}

		/// <summary>
		/// Each call opens a stream of its own, so the reader owns it and closes it.
		/// </summary>
		public bool OwnsStream
		{
			get { return true; }
		}

		public Stream OpenRead()
		{
			return path != null ? File.OpenRead(path) : new MemoryStream(data, false);
		}

		public void Save(Stream stream, FontSaveOptions options)
		{
			using (Stream input = OpenRead())
				input.CopyTo(stream);
		}
	}
}
