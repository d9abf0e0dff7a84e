using Dalronia.Drawing;
using Dalronia.Drawing.Colors;

namespace Dalronia.PDF
{
	/// <summary>
	/// What the content written so far has set, so that operators repeating it are left out.
	/// The path state starts at the PDF defaults with the colours unknown; the text state starts
	/// unknown, and Reset makes it unknown again.
	/// </summary>
	internal class GraphicsState
	{
		internal class TextSettings
		{
			public string FontName;
			public double FontSize, HorizontalScaling, CharacterSpacing, WordSpacing, Rise;
			public DrawingDefaults RenderingMode;

			public TextSettings()
			{
				this.Reset();
			}

			/// <summary>
			/// Every value unknown (NaN, no font, no mode), so the next text sets each again.
			/// </summary>
			public void Reset()
			{
				this.FontName = null;
				this.FontSize = this.HorizontalScaling = this.CharacterSpacing = this.WordSpacing = this.Rise = double.NaN;
				this.RenderingMode = 0;
			}

			public TextSettings Clone()
			{
				return (TextSettings)this.MemberwiseClone();
			}
		}

		internal class PathSettings
		{
			public Color2 FillColor, StrokeColor;
			public double LineWidth = 1;
			public LineCap2 LineCap = LineCap2.Cut;
			public LineCap2 LineJoin = LineCap2.Cut;
			public double MiterLimit = 10;
			public DashStyle Dashes = new DashStyle(new double[] { 0 });

			public PathSettings Clone()
			{
				return (PathSettings)this.MemberwiseClone();
			}
		}

		public ExtendedGraphicsState ExtState = new ExtendedGraphicsState(1, 1, null);
		public TextSettings TextState = new TextSettings();
		public PathSettings PathState = new PathSettings();

		public GraphicsState Clone()
		{
			GraphicsState copy = new GraphicsState();
			copy.ExtState = new ExtendedGraphicsState(this.ExtState.FillAlpha, this.ExtState.StrokeAlpha, this.ExtState.Mask);
			copy.TextState = this.TextState.Clone();
			copy.PathState = this.PathState.Clone();
			return copy;
		}
	}
}
