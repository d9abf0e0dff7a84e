namespace Dalronia.Drawing.Colors
{
	/// <summary>
	/// Device gray, one component from 0 (black) to 1 (white).
	/// </summary>
	internal class DeviceGray : ComponentColor
	{
		public static readonly DeviceGray Instance = new DeviceGray();

		private DeviceGray() : base(0, 1)
		{
		}

		public override ColorSpaceKind Type
		{
			get { return ColorSpaceKind.DeviceGray; }
		}

		public override int ComponentCount
		{
			get { return 1; }
		}

		public override bool IsValid
		{
			get { return true; }
		}

		public override Color2 ToStandard(Color2 color)
		{
			double gray = color.Components[0];
			return new Color2(color.Alpha, sRGB.Instance, new double[] { gray, gray, gray });
		}

		/// <summary>
		/// Gray is weighted 30% red, 59% green and 11% blue, as GrayscaleConverter does for pixels.
		/// </summary>
		public override Color2 FromStandard(Color2 color)
		{
			double[] rgb = color.Components;
			return new Color2(color.Alpha, this, new double[] { 0.3 * rgb[0] + 0.59 * rgb[1] + 0.11 * rgb[2] });
		}

		public override bool Equals(ColorSpace other)
		{
			return other is DeviceGray;
		}

		public override int GetHashCode()
		{
			return (int)Type;
		}
	}
}
