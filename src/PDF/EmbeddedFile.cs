using System.IO;

namespace Dalronia.PDF
{
	/// <summary>
	/// A file carried inside the PDF: its data, its name (the key in the document's
	/// /EmbeddedFiles name tree) and a description.
	/// </summary>
	internal class EmbeddedFile
	{
		public EmbeddedFile(string name, string description, Stream data)
		{
			this.Name = name;
			this.Description = description;
			this.Data = data;
		}

		public string Name { get; private set; }

		public string Description { get; private set; }

		public Stream Data { get; private set; }
	}
}
