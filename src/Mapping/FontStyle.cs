/*
 * Style bits; Bold plus Italic (3) means bold italic.
 */
using System;

namespace Dalronia.Mapping
{
	[Flags]
	internal enum FontStyle
	{
		Regular = 0,
		Bold = 1,
		Italic = 2
	}
}
