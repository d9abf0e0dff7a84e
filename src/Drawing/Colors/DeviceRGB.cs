/*
 * Maps device RGB to sRGB and back by relabelling only: each conversion wraps the same components
 * in a new Color2 tagged with the other space.
 */
namespace Dalronia.Drawing.Colors
{
	/// <summary>
	/// Device RGB, three components from 0 to 1, taken as sRGB values unchanged.
	/// </summary>
	internal class DeviceRGB : ComponentColor
	{
		public static readonly DeviceRGB Instance = new DeviceRGB();

		private DeviceRGB() : base(0, 1, 0, 1, 0, 1)
		{
		}

		public override ColorSpaceKind Type
		{
			get { return ColorSpaceKind.DeviceRGB; }
		}

		public override int ComponentCount
		{
			get { return 3; }
		}

		public override bool IsValid
		{
			get { return true; }
		}

		public override Color2 ToStandard(Color2 color)
		{
			// The array is passed on, not copied, so changing one colour's components also changes
			// the other's.
			return new Color2(color.Alpha, sRGB.Instance, color.Components);
		}

		public override Color2 FromStandard(Color2 color)
		{
			return new Color2(color.Alpha, this, color.Components);
		}

		public override bool Equals(ColorSpace other)
		{
			return other is DeviceRGB;
		}

		public override int GetHashCode()
		{
			return (int)Type;
		}
	}
}
