namespace Dalronia.Drawing.Colors
{
	/// <summary>
	/// Colours known by name to a document's palette.
	/// </summary>
	internal enum Colors
	{
		Black
	}
}
