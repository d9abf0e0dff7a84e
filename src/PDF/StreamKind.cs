namespace Dalronia.PDF
{
	/// <summary>
	/// What a stream holds, which decides the filters it is written with.
	/// </summary>
	internal enum StreamKind
	{
		File,
		Encoded,
		Image
	}
}
