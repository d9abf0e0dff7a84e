namespace Dalronia.Drawing.Colors
{
	/// <summary>
	/// The standard RGB space, three components from 0 to 1; every space converts to and from it.
	/// </summary>
	internal class sRGB : ComponentColor
	{
		public static readonly sRGB Instance = new sRGB();

		private sRGB() : base(0, 1, 0, 1, 0, 1)
		{
		}

		public override ColorSpaceKind Type
		{
			get { return ColorSpaceKind.sRGB; }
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
			return color;
		}

		public override Color2 FromStandard(Color2 color)
		{
			return color;
		}

		public override bool Equals(ColorSpace other)
		{
			return other is sRGB;
		}

		public override int GetHashCode()
		{
			return (int)Type;
		}
	}
}
