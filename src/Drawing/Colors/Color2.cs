namespace Dalronia.Drawing.Colors
{
	/// <summary>
	/// A colour: its space, the component values in that space, and an alpha from 0
	/// (transparent) to 1 (opaque).
	/// </summary>
	internal class Color2
	{
		private readonly ColorSpace colorSpace;
		private readonly double[] components;
		private readonly double alpha;

		public Color2(double alpha, ColorSpace colorSpace, double[] components)
		{
			this.alpha = alpha;
			this.colorSpace = colorSpace;
			this.components = components;
		}

		/// <summary>
		/// Without an alpha the colour is opaque.
		/// </summary>
		public Color2(ColorSpace colorSpace, double[] components) : this(1, colorSpace, components)
		{
		}

		public ColorSpace ColorSpace
		{
			get { return colorSpace; }
		}

		public double[] Components
		{
			get { return components; }
		}

		public double Alpha
		{
			get { return alpha; }
		}

		/// <summary>
		/// Whether this is opaque black in a space that mixes like light, where black is every
		/// component at 0: the colour drawing starts with.
		/// </summary>
		public bool IsDefault
		{
			get
			{
				if (alpha != 1 || components == null || !colorSpace.IsAdditive)
					return false;
				foreach (double component in components)
					if (component != 0)
						return false;
				return true;
			}
		}
	}
}
