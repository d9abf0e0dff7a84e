using System;

namespace Dalronia.Mapping
{
	/// <summary>
	/// What a document writer tells a font that writes its data into the document.
	/// </summary>
	internal interface FontSaveOptions
	{
		/// <summary>
		/// The tag (six capitals and '+') put before the name of a subset font.
		/// </summary>
		string GetSubsetPrefix();

		DateTime DocumentDate { get; }
	}
}
