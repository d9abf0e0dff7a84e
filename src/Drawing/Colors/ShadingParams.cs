namespace Dalronia.Drawing.Colors
{
	/// <summary>
	/// A shading fill: a colour whose space is a gradient, with no components of its own.
	/// </summary>
	internal class ShadingParams : Color2
	{
		public ShadingParams(GradientBrush gradient, double alpha) : base(alpha, gradient, null)
		{
		}

		/// <summary>
		/// How a gradient interpolates between its stops; the code names no value yet.
		/// </summary>
		public enum ShadingType
		{
		}
	}
}
