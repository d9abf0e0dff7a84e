using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Dalronia.Drawing.Colors;

namespace Dalronia.Drawing.Fonts {
	/// <summary>
	/// Builds the GDI+ brush of a gradient fill. The gradient's origins are fractions of the filled
	/// box (0 0 one corner, 1 1 the opposite one), moved by the gradient's own transform; a radial
	/// gradient runs from its start (the focus) to the circle round its end.
	/// </summary>
	class ShadingBrush {
		private readonly ShadingParams shading;
		private readonly AffineTransform transform;
		private readonly BoundingBox bounds;
		public ShadingBrush(ShadingParams shading, AffineTransform transform, BoundingBox bounds) {
			this.shading=shading;
			this.transform=transform;
			this.bounds=bounds;
		}
		/// <summary>
		/// The brush is made in the space the box was measured in, the space the path is drawn in,
		/// so the device matrix, which maps both alike, is not needed.
		/// </summary>
		public Brush CreateBrush(System.Drawing.Graphics graphics, AffineTransform deviceMatrix) {
			GradientBrush gradient=(GradientBrush)shading.ColorSpace;
			AffineTransform place=transform.Multiply(AffineTransform.CreateMapping(new BoundingBox(0, 0, 1, 1), bounds));
			if(gradient.Transform!=null)
				place=place.Multiply(gradient.Transform);
			IList<GradientStop> stops=gradient.NormalizeStops();
			ColorBlend blend=new ColorBlend(stops.Count);
			ToSrgbTransform toSrgb=new ToSrgbTransform();
			for(int i=0;i<stops.Count;i++) {
				Color color=toSrgb.ToColor(stops[i].InColor ?? stops[i].Out);
				blend.Colors[i]=Color.FromArgb((int)(color.A*shading.Alpha), color);
				blend.Positions[i]=(float)stops[i].Offset;
			}
			// GDI+ wants the blend to start at 0; NormalizeStops already ends it at 1.
			blend.Positions[0]=0;
			GradientOrigin start=gradient.Start, end=gradient.End;
			if(!gradient.HasRadial) {
				LinearGradientBrush linear=new LinearGradientBrush(new PointF((float)start.X, (float)start.Y),
					new PointF((float)end.X, (float)end.Y), blend.Colors[0], blend.Colors[stops.Count-1]);
				linear.InterpolationColors=blend;
				linear.MultiplyTransform((Matrix)place);
				return linear;
			}
			double r=end.IsRadial ? end.R : start.R;
			using(GraphicsPath circle=new GraphicsPath()) {
				circle.AddEllipse((float)(end.X-r), (float)(end.Y-r), (float)(2*r), (float)(2*r));
				PathGradientBrush radial=new PathGradientBrush(circle);
				radial.CenterPoint=new PointF((float)start.X, (float)start.Y);
				// A path gradient counts from the rim (0) to the centre (1), the other way round.
				ColorBlend inward=new ColorBlend(stops.Count);
				for(int i=0;i<stops.Count;i++) {
					inward.Colors[i]=blend.Colors[stops.Count-1-i];
					inward.Positions[i]=1-blend.Positions[stops.Count-1-i];
				}
				radial.InterpolationColors=inward;
				radial.MultiplyTransform((Matrix)place);
				return radial;
			}
		}
	}
}
