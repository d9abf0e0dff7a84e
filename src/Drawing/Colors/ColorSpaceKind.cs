namespace Dalronia.Drawing.Colors
{
	/// <summary>
	/// The family a colour space belongs to; writers pick their colour operators by it.
	/// </summary>
	internal enum ColorSpaceKind
	{
		sRGB,
		DeviceGray,
		DeviceRGB,
		DeviceCMYK,
		DeviceN,
		CalGray,
		CalRGB,
		CalCMYK,
		Lab,
		ICCBased,
		ICCBased2,
		Indexed,
		Separation,
		Separation2,
		SpotColor,
		NChannel,
		Pattern,
		Shading,
		Gradient
	}
}
