using System;

namespace Dalronia.Drawing.Colors
{
	/// <summary>
	/// Device CMYK, four ink components from 0 to 1.
	/// </summary>
	internal class DeviceCMYK : ComponentColor
	{
		public static readonly DeviceCMYK Instance = new DeviceCMYK();

		private DeviceCMYK() : base(0, 1, 0, 1, 0, 1, 0, 1)
		{
		}

		public override ColorSpaceKind Type
		{
			get { return ColorSpaceKind.DeviceCMYK; }
		}

		public override int ComponentCount
		{
			get { return 4; }
		}

		public override bool IsValid
		{
			get { return true; }
		}

		/// <summary>
		/// Each channel is 1 minus (ink + k), capped at 1, as in ToSrgbTransform: C=0.2 with K=0.5
		/// gives R=0.3.
		/// </summary>
		public override Color2 ToStandard(Color2 color)
		{
			double[] c = color.Components;
			return new Color2(color.Alpha, sRGB.Instance, new double[] {
				1 - Math.Min(1, c[0] + c[3]), 1 - Math.Min(1, c[1] + c[3]), 1 - Math.Min(1, c[2] + c[3]) });
		}

		/// <summary>
		/// The inverse of ToStandard with as much black as possible: k = 1 - max(r, g, b).
		/// </summary>
		public override Color2 FromStandard(Color2 color)
		{
			double[] rgb = color.Components;
			double max = Math.Max(rgb[0], Math.Max(rgb[1], rgb[2]));
			return new Color2(color.Alpha, this, new double[] { max - rgb[0], max - rgb[1], max - rgb[2], 1 - max });
		}

		public override bool Equals(ColorSpace other)
		{
			return other is DeviceCMYK;
		}

		public override int GetHashCode()
		{
			return (int)Type;
		}
	}
}
