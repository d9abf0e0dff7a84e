using System.Text;

namespace Dalronia.PDF
{
	/// <summary>
	/// Helpers for the text a PdfObjectWriter buffers.
	/// </summary>
	internal static class PdfBufferExtensions
	{
		/// <summary>
		/// A glyph code in hex for a hex string: two digits for the one-byte codes of simple
		/// fonts (the standard fonts), four above 255.
		/// </summary>
		public static StringBuilder AppendHex(this StringBuilder buffer, int code)
		{
			return buffer.Append(code.ToString(code < 256 ? "X2" : "X4"));
		}
	}
}
