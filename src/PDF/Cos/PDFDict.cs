using System.Collections.Generic;

namespace Dalronia.PDF.Cos
{
	/// <summary>
	/// A dictionary object. Keys are names without the leading slash.
	/// </summary>
	internal class PDFDict : PDFObject
	{
		private readonly Dictionary<string, PDFObject> entries = new Dictionary<string, PDFObject>();

		internal PDFDict(CosDocument document)
		{
			this.Document = document;
		}

		internal CosDocument Document { get; private set; }

		/// <summary>
		/// A writer key: a reference to this dictionary is written as a reference to the object
		/// the writer knows by this key (an object written outside the COS layer).
		/// </summary>
		internal object Target { get; set; }

		/// <summary>
		/// The entry as it stands, or null; setting null removes the entry.
		/// </summary>
		internal PDFObject this[string key]
		{
			get
			{
				PDFObject value;
				return this.entries.TryGetValue(key, out value) ? value : null;
			}
			set
			{
				if (value == null)
					this.entries.Remove(key);
				else
					this.entries[key] = value;
			}
		}

		internal ICollection<string> Keys
		{
			get { return this.entries.Keys; }
		}

		/// <summary>
		/// The entry with its reference resolved, or null when there is none.
		/// </summary>
		internal PDFObject Get(string key)
		{
			PDFObject value = this[key];
			return value == null ? null : value.Resolve();
		}

		internal string GetName(string key)
		{
			PDFName name = this.Get(key) as PDFName;
			return name == null ? null : name.Value;
		}

		internal double GetNumber(string key, double defaultValue)
		{
			PDFNumber number = this.Get(key) as PDFNumber;
			return number == null ? defaultValue : number.Value;
		}

		/// <summary>
		/// A new dictionary holding the same entries (the values are shared).
		/// </summary>
		internal PDFDict Clone()
		{
			PDFDict copy = new PDFDict(this.Document);
			foreach (KeyValuePair<string, PDFObject> entry in this.entries)
				copy.entries.Add(entry.Key, entry.Value);
			return copy;
		}

		internal override void Save(PdfObjectWriter writer)
		{
			writer.BeginDictionary();
			this.SaveEntries(writer, null);
			writer.Dictionary.Close();
		}

		protected void SaveEntries(PdfObjectWriter writer, string skip)
		{
			foreach (KeyValuePair<string, PDFObject> entry in this.entries)
			{
				if (entry.Key == skip)
					continue;
				writer.Write(PDFName.Escape(entry.Key));
				entry.Value.Save(writer);
			}
		}
	}
}
