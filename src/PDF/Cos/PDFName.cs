using System.Text;

namespace Dalronia.PDF.Cos
{
	/// <summary>
	/// A name object; Value has no leading slash and no #xx escapes.
	/// </summary>
	internal sealed class PDFName : PDFObject
	{
		internal readonly string Value;

		internal PDFName(string value)
		{
			this.Value = value;
		}

		/// <summary>
		/// The name as written in a file: "/" and the name, with #xx for delimiters, white space,
		/// '#' and characters outside printable ASCII. Example: "A B" gives "/A#20B".
		/// </summary>
		internal static string Escape(string name)
		{
			StringBuilder text = new StringBuilder("/");
			foreach (char c in name)
			{
				if (c < '!' || c > '~' || c == '#' || "()<>[]{}/%".IndexOf(c) >= 0)
					text.Append('#').Append(((int)c).ToString("X2"));
				else
					text.Append(c);
			}
			return text.ToString();
		}

		internal override void Save(PdfObjectWriter writer)
		{
			writer.Write(Escape(this.Value));
		}
	}
}
