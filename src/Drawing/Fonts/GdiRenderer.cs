/*
 * Draws a document's pages with System.Drawing: groups are walked recursively, and their paths,
 * text runs, nested forms and bitmaps are painted onto one Graphics held in the graphics field.
 * That Graphics comes from three places: a caller's target in RenderPage, a bitmap from
 * RenderBitmap, or a WMF/EMF metafile in SaveImage. Path geometry arrives through the
 * GlyphPathSink overrides at the end, which append to currentPath, so currentPath must be assigned
 * before segments are replayed. The transform field maps drawing coordinates to the coordinates
 * handed to GDI+, and forms and patterns swap it and then restore it. Text is split into runs by
 * TextRenderer, whose RunReady event calls DrawGlyph with the brush and pen that DrawText left in
 * fields.
 */
using System;

using Dalronia.Export.Svg;
using Dalronia.Export.Output.Graphics;
using System.Drawing;
using GdiMatrix = System.Drawing.Drawing2D.Matrix;
using System.Drawing.Imaging;
using Dalronia.Text;
using Dalronia.Drawing.Colors;
using Dalronia.Drawing.OptionalContent;
using Dalronia.Configuration;
using System.IO;

namespace Dalronia.Drawing.Fonts {
	class GdiRenderer : GlyphPathSink,IDisposable {
		/// <summary>
		/// Built from the document's default optional-content configuration; DrawGroup asks it
		/// whether a group is visible.
		/// </summary>
		protected OptionalContent.OptionalContentContext ocContext;
		private Colors.ToSrgbTransform colorTransform = new Colors.ToSrgbTransform();
		private Text.TextRenderer textRenderer = new Text.TextRenderer(false);
		protected Dalronia.Configuration.DocumentOptions settings;
		private GlyphFontCache fontMapper = new GlyphFontCache();
		protected System.Drawing.Graphics graphics;
		/// <summary>
		/// Shared with DrawGlyph while text is drawn; the shared Brushes.Black instance is never
		/// disposed.
		/// </summary>
		private Brush fillBrush = Brushes.Black;
		private Pen strokePen;
		/// <summary>
		/// Set by DrawText so DrawGlyph knows to outline runs with strokePen.
		/// </summary>
		private bool strokeText = false;
		protected Stream stream;
		protected readonly RenderContext document;
		/// <summary>
		/// Maps current drawing coordinates to GDI+ coordinates; the y axis is flipped, for example
		/// (1,0,0,-1,left,top) in RenderBitmap.
		/// </summary>
		protected AffineTransform transform;
		protected ImageFormat imageFormat;
		/// <summary>
		/// Receives the segments replayed through MoveTo, LineTo, CurveTo and ClosePath; it is only
		/// valid inside DrawPath, DrawGroup clipping, or a pattern cell drawing.
		/// </summary>
		private System.Drawing.Drawing2D.GraphicsPath currentPath;
		/// <summary>
		/// Scales the pixel size of pattern tiles and of bitmap widths; the brush transform in
		/// CreateBrush divides it back out.
		/// </summary>
		protected double resolutionScale = 1;
		public GdiRenderer(RenderContext document) {
			this.document = document;
			settings=(Dalronia.Configuration.DocumentOptions)document.Config[ConfigurationKey.DocumentOptions];
			// Each run produced by textRenderer.Render is drawn at once by DrawGlyph, so the brush
			// and pen fields must be set before Render is called.
			textRenderer.RunReady+=new Text.TextRenderer.TextRunHandler(DrawGlyph);
			ocContext=new OptionalContent.OptionalContentContext(document.OC.Default);
		}
		void DrawText(TextElement textElement) {
			if(textElement.Text.IsEmpty)
				return;
			TextEnumerator te=new TextEnumerator(textElement.Text.Start.Owner);
			if(!te.MoveNext(textElement.Text.Start, 65535))
				return;
			// At most this many glyphs go into one run.
			int maxGlyphs=250;
			// The device position of the local origin, used with the text width as a zero-height
			// box for gradient fills.
			Point2 origin=transform.Transform(0,0);
			if(textElement.Fill!=null) {
				// A null fill leaves fillBrush null, so text that is not stroked is not drawn.
				fillBrush=CreateBrush(textElement.Fill.color, new BoundingBox(origin.X, origin.Y, textElement.Text.Width, 0));
			} else
				fillBrush=null;
			// CreatePen returns null only for a null stroke, which this branch excludes.
			if(textElement.Stroke!=null) {
				strokePen=CreatePen(textElement.Stroke, new BoundingBox(origin.X, origin.Y, textElement.Text.Width, 0));
				strokeText=true;
			}
			textRenderer.Render(textElement, maxGlyphs);
			// The pen and the fill brush are created per element and disposed here, after every
			// run has been drawn through the RunReady handler; the shared black brush of a fill
			// without a colour is not ours to dispose.
			if(textElement.Stroke!=null) {
				strokePen.Dispose();
				strokeText=false;
			}
			if(textElement.Fill!=null && fillBrush!=Brushes.Black)
				fillBrush.Dispose();
		}
		/// <summary>
		/// Draws one run by multiplying the run transform into the Graphics, drawing at the current
		/// origin, and then restoring the saved matrix.
		/// </summary>
		void DrawGlyph(AffineTransform runTransform, Text.TextRenderer.TextRun run) {
			Font f=fontMapper.GetFont(run);
			GdiMatrix m=ApplyTransform(runTransform, transform, transform);
			Point2 origin=transform.Transform(0d, 0d);
			// Ascent in device units, height × cell ascent / line spacing; for example 12 × 800 /
			// 1000 = 9.6. GDI+ places text by its top, so subtracting this puts the baseline on
			// the origin.
			float vDelta=f.GetHeight(graphics)*(float)f.FontFamily.GetCellAscent(f.Style)/(float)f.FontFamily.GetLineSpacing(f.Style);
			// Stroked text is turned into a path so it can be both filled and outlined; the path
			// uses run.FontSize[0] as its em size.
			if(strokeText) {
				System.Drawing.Drawing2D.GraphicsPath path=new System.Drawing.Drawing2D.GraphicsPath();
				path.AddString(
				  run.Text.ToString(),
				  f.FontFamily,
				  (int)f.Style,
				  (float)run.FontSize[0],
				  new PointF((float)origin.X, (float)origin.Y-vDelta),
				   StringFormat.GenericTypographic);
				if(fillBrush!=null)
					graphics.FillPath(fillBrush, path);
				graphics.DrawPath(strokePen, path);
			} else if(fillBrush!=null) {
				graphics.DrawString(
					run.Text.ToString(),
					f,
					fillBrush,
					(float)origin.X,
					(float)origin.Y-vDelta,
					StringFormat.GenericTypographic);
			}
			// ApplyTransform returns null for an identity run transform, and in that case nothing
			// was changed.
			if(m!=null)
				graphics.Transform=m;
		}
		/// <summary>
		/// Callers must not dispose the Brushes.Black returned for a null colour; every other brush
		/// is new and owned by the caller.
		/// </summary>
		Brush CreateBrush(Colors.Color2 color, BoundingBox bounds) {
			if(color==null)
				return Brushes.Black;
			if(color.ColorSpace is Colors.GradientBrush) {
				ShadingBrush shading=new ShadingBrush((Colors.ShadingParams)color, AffineTransform.Identity, bounds);
				// The gradient is built against the current Graphics transform, copied element by
				// element into an AffineTransform.
				return shading.CreateBrush(graphics,
						new AffineTransform(graphics.Transform.Elements[0],
							graphics.Transform.Elements[1],
							graphics.Transform.Elements[2],
							graphics.Transform.Elements[3],
							graphics.Transform.Elements[4],
							graphics.Transform.Elements[5]));
			} else if(color.ColorSpace is Colors.FormPattern) {
				Colors.FormPattern pattern=(Colors.FormPattern)color.ColorSpace;
				// Drawing the cell replays its own paths into currentPath, so the caller's path is
				// set aside and currentPath is cleared so later code can see whether the cell left
				// one.
				System.Drawing.Drawing2D.GraphicsPath gp=currentPath;
				currentPath=null;
				// The cell is drawn off screen at its bounds times resolutionScale; with a scale
				// of 2 and 50 × 30 bounds the tile is 100 × 60 pixels.
				Bitmap bmp=new Bitmap((int)(pattern.Bounds.Width*resolutionScale), (int)(pattern.Bounds.Height*resolutionScale));
				System.Drawing.Graphics g=graphics;
				graphics=System.Drawing.Graphics.FromImage(bmp);
				AffineTransform m=this.transform;
				// A y flip over the cell height, used while the cell is drawn; graphics and
				// transform are put back right after.
				transform=new AffineTransform(1, 0, 0, -1, 0, pattern.Bounds.Height);
				graphics.MultiplyTransform((GdiMatrix)new AffineTransform(resolutionScale, 0, 0, resolutionScale, 0, 0));
				graphics.TranslateTransform((float)pattern.Cell.BBox.Left, (float)pattern.Cell.BBox.Bottom);
				DrawFormObject(pattern.Cell.ActiveState);
				graphics.Dispose();
				graphics=g;
				transform=m;
				System.Drawing.Drawing2D.WrapMode wrapMode=System.Drawing.Drawing2D.WrapMode.Tile;
				// Tile keeps the tile upright; the TileX, TileY and TileXY values select GDI+ flip
				// tiling on those axes.
				switch(pattern.TilingType) {
					case Colors.FormPattern.PatternMatrix.Tile: wrapMode=System.Drawing.Drawing2D.WrapMode.Tile; break;
					case Colors.FormPattern.PatternMatrix.TileX: wrapMode=System.Drawing.Drawing2D.WrapMode.TileFlipX; break;
					case Colors.FormPattern.PatternMatrix.TileY: wrapMode=System.Drawing.Drawing2D.WrapMode.TileFlipY; break;
					case Colors.FormPattern.PatternMatrix.TileXY: wrapMode=System.Drawing.Drawing2D.WrapMode.TileFlipXY; break;
				}
				// The brush keeps its own copy of the tile.
				TextureBrush brush=new TextureBrush(bmp, wrapMode);
				bmp.Dispose();
				// Shrinks the tile by 1/resolutionScale, so the 100 × 60 tile above covers 50 × 30
				// units again.
				brush.Transform=(GdiMatrix)new AffineTransform(1/resolutionScale, 0, 0, 1/resolutionScale, 0, 0);
				// Any path left in currentPath by the cell drawing is disposed before the caller's
				// path is restored.
				if(currentPath!=null)
					currentPath.Dispose();
				currentPath=gp;
				return brush;
			} else
				return new SolidBrush(colorTransform.ToColor(color));
		}
		/// <summary>
		/// Returns null for a null stroke, which a using block in DrawPath accepts.
		/// </summary>
		Pen CreatePen(StrokeStyle stroke, BoundingBox bounds) {
			if(stroke==null)
				return null;
			Brush brush=CreateBrush(stroke.color, bounds);
			Pen pen=new Pen(brush,(float)stroke.Width);
			// The pen keeps its own copy of the brush; the shared black brush is not ours to dispose.
			if(brush!=Brushes.Black)
				brush.Dispose();
			pen.MiterLimit=(float)stroke.MiterLimit;
			ApplyDashStyle(stroke, pen);
			// Joins are selected from LineCap2 values: Projecting gives Bevel, Cut gives Miter,
			// Round gives Round; any other value keeps the GDI+ default.
			switch(stroke.LineJoin) {
				case LineCap2.Projecting: pen.LineJoin=System.Drawing.Drawing2D.LineJoin.Bevel; break;
				case LineCap2.Cut: pen.LineJoin=System.Drawing.Drawing2D.LineJoin.Miter; break;
				case LineCap2.Round: pen.LineJoin=System.Drawing.Drawing2D.LineJoin.Round; break;
				default:
					break;
			}
			switch(stroke.LineCap) {
				case LineCap2.Cut:
					pen.EndCap=pen.StartCap=System.Drawing.Drawing2D.LineCap.Flat;
					break;
				case LineCap2.Round:
					pen.EndCap=pen.StartCap=System.Drawing.Drawing2D.LineCap.Round;
					break;
				case LineCap2.Projecting:
					pen.EndCap=pen.StartCap=System.Drawing.Drawing2D.LineCap.Square;
					break;
			}
			return pen;
		}
		/// <summary>
		/// The pen stays solid unless there is a usable dash array; the dash cap follows the line
		/// cap, and Projecting also maps to Flat.
		/// </summary>
		static void ApplyDashStyle(StrokeStyle stroke, Pen pen) {
			pen.DashStyle=System.Drawing.Drawing2D.DashStyle.Solid;
			switch(stroke.LineCap) {
				case LineCap2.Cut: pen.DashCap=System.Drawing.Drawing2D.DashCap.Flat; break;
				case LineCap2.Round: pen.DashCap=System.Drawing.Drawing2D.DashCap.Round; break;
				case LineCap2.Projecting: pen.DashCap=System.Drawing.Drawing2D.DashCap.Flat; break;
			}
			// The last entry is used as the dash offset and the entries before it as dash and gap
			// lengths.
			double[] dashes=stroke.Dashes.Dashes;
			if(dashes==null)
				return;
			// A solid line is kept when there are fewer than two entries or when any length is
			// zero.
			if(dashes.Length<=1)
				return;
			for(int i=0;i<dashes.Length-1;i++)
				if(dashes[i]==0)
					return;
			// GDI+ measures dashes in pen widths; with width 2 and {6,3,1}, the pattern is {3,1.5}
			// and the offset is 0.5.
			float[] pattern=new float[dashes.Length-1];
			pen.DashOffset=(float)dashes[dashes.Length-1]/pen.Width;
			for(int i=0;i<dashes.Length-1;i++)
				pattern[i]=(float)dashes[i]/pen.Width;
			pen.DashPattern=pattern;
		}
		void DrawPath(PathElement path) {
			StrokeStyle pen=path.Stroke;
			FillStyle brush=path.Fill;
			// Nothing is drawn, and no path is built, when there is neither fill nor stroke.
			if(brush!=null || pen!=null) {
				using(currentPath=new System.Drawing.Drawing2D.GraphicsPath()) {
					currentPath.StartFigure();
					// Winding is the default; SetEvenOddFillMode may switch to Alternate during
					// the replay.
					currentPath.FillMode=System.Drawing.Drawing2D.FillMode.Winding;
					foreach(PathSegment<double> segment in path.Path.Segments)
						segment.Replay(this);
					BoundingBox box=BoundingBox.Empty();
					// Bounds are gathered from the device path points only for shading colours,
					// which are the only brushes that use them; otherwise the box stays empty.
					if((brush!=null && brush.color is Colors.ShadingParams)||
						(pen!=null && pen.color is Colors.ShadingParams))
						foreach(PointF pp in currentPath.PathPoints)
							box.IncludePoint(new Point2(pp.X, pp.Y));
					if(brush!=null) {
						using(Brush gdiBrush=CreateBrush(brush.color, box))
							graphics.FillPath(gdiBrush, currentPath);
					}
					// The stroke is drawn after the fill, so the outline lies on top.
					if(pen!=null) {
						using(Pen gdiPen=CreatePen(pen, box))
							graphics.DrawPath(gdiPen, currentPath);
					}
				}
			}
		}                
		/// <summary>
		/// Draws a form placed in a rectangle: the mapping from the parent box to the position goes
		/// onto the Graphics, and transform becomes a y flip about the device box while the form
		/// content is drawn.
		/// </summary>
		void DrawForm(FormGraphics formGraphics) {
			BoundingBox deviceBox=transform.Transform(formGraphics.Form.Parent.BBox).BBox;
			AffineTransform flip=new AffineTransform(1, 0, 0, -1, 0, deviceBox.Bottom+deviceBox.Height);
			AffineTransform outerTransform=this.transform;
			GdiMatrix m=ApplyTransform(AffineTransform.CreateMapping(formGraphics.Form.Parent.BBox, formGraphics.Position), transform, flip);
			this.transform=flip;
			this.DrawFormObject(formGraphics.Form);
			if(m!=null)
			  graphics.Transform=m;
			// The outer transform is restored after the Graphics matrix, so later siblings see
			// both back in their earlier state.
			this.transform=outerTransform;
		}
		void DrawBitmap(BitmapElement bitmapElement) {
			BoundingBox box=transform.Transform(bitmapElement.Position).BBox;
			if(bitmapElement.Bitmap is Graphics.ImageSource) {
				Image image=((Graphics.ImageSource)bitmapElement.Bitmap).Image;
				double resolutionX=0;
				double resolutionY=0;
				bool resample=false;
				// Resolution limiting applies only to GDI+ bitmaps when LimitResolution is on.
				if(image is Bitmap && settings.LimitResolution) {
					// Pixels per inch at 72 units per inch; for example 3000 pixels over 500 units
					// gives 432.
					resolutionX=bitmapElement.Bitmap.PixelWidth*72/bitmapElement.Position.Width;
					resolutionY=bitmapElement.Bitmap.PixelHeight*72/bitmapElement.Position.Height;
					double limitedX=Math.Min(settings.MaxResolution, resolutionX);
					double limitedY=Math.Min(settings.MaxResolution, resolutionY);
					// Resampling happens only when the effective resolution is above
					// settings.MaxResolution; images already at or below that limit are drawn
					// unchanged.
					resample=limitedX!=resolutionX || limitedY!=resolutionY;
					resolutionX=limitedX;
					resolutionY=limitedY;
				}
				RectangleF rect=new RectangleF((float)box.Left, (float)box.Bottom, (float)box.Width, (float)box.Height);
				if(resample) {
					// With MaxResolution 300, that image is redrawn at 300 × 500 / 72, or about
					// 2083 pixels wide, and the copy is disposed after drawing.
					using(Bitmap newImage=new Bitmap(image, (int)(resolutionX*bitmapElement.Position.Width/72), (int)(resolutionY*bitmapElement.Position.Height/72)))
						graphics.DrawImage(newImage, rect);
				} else
					graphics.DrawImage(image, rect);
			} else
				throw new NotImplementedException();
		}
		void DrawGroup(GroupElement groupElement) {
			// A hidden group skips its whole subtree, including its clip and transform.
			if(groupElement.OptionalContent!=null && !groupElement.OptionalContent.IsVisible(ocContext))
				return;
			GdiMatrix m=ApplyTransform(groupElement.Transform, transform, transform);
			Region region=null;
			if(groupElement.Clip!=null) {
				// The old clip is read after the group transform is applied and written back
				// before that transform is removed, so both happen under the same world transform.
				region=graphics.Clip;
				// Each clip path is intersected in turn, so several items narrow the clip further.
				foreach(Graphics.PathGeometry<double> path in groupElement.Clip.Items) {
					using(currentPath=new System.Drawing.Drawing2D.GraphicsPath()) {
						currentPath.StartFigure();
						currentPath.FillMode=System.Drawing.Drawing2D.FillMode.Winding;
						foreach(PathSegment<double> segment in path.Segments)
							segment.Replay(this);
						using(Region clip=new Region(currentPath))
							graphics.IntersectClip(clip);
					}
				}
			}
			// Children are dispatched by type; any other kind throws.
			foreach(DisposableGraphics child in groupElement.Children) {
				if(child is GroupElement)
					DrawGroup(child as GroupElement);
				else if(child is PathElement)
					DrawPath(child as PathElement);
				else if(child is TextElement)
					DrawText(child as TextElement);
				else if(child is FormGraphics)
					DrawForm(child as FormGraphics);
				else if(child is BitmapElement)
					DrawBitmap(child as BitmapElement);
				else
					throw new NotImplementedException();
			}
			if(region!=null) {
				graphics.Clip=region;
				region.Dispose();
			}
			if(m!=null)
				graphics.Transform=m;
		}
		/// <summary>
		/// Returns a copy of the previous Graphics matrix for the caller to restore, or null with
		/// the Graphics untouched when the local transform is the identity. The product of outer,
		/// local and the inverse of inner is multiplied into the Graphics, while coordinates still
		/// go through transform.
		/// </summary>
		GdiMatrix ApplyTransform(AffineTransform localTransform, AffineTransform outerTransform, AffineTransform innerTransform) {
			if(AffineTransform.IsIdentity(localTransform))
				return null;
			else {
				GdiMatrix mtx=graphics.Transform.Clone();
				AffineTransform newMatrix=outerTransform.Multiply(localTransform.Multiply(innerTransform.Invert()));
				graphics.MultiplyTransform((GdiMatrix)newMatrix);
				return mtx;
			}
		}
		/// <summary>
		/// Only the form's content group is drawn, through DrawGroup, so the group's visibility,
		/// clip and transform rules apply.
		/// </summary>
		void DrawFormObject(FormObject formObject) {
			DrawGroup(formObject.Content);
		}
		/// <summary>
		/// Every state of the page is drawn, in the order the page lists them.
		/// </summary>
		protected void RenderPageContent(StatefulGraphics page) {
			foreach(FormObject obj in page.States) {
				DrawFormObject(obj);
			}
		}
		/// <summary>
		/// The caller owns the returned bitmap; on any failure the bitmap is disposed and the
		/// exception rethrown.
		/// </summary>
		protected Bitmap RenderBitmap(Page page, ImageFormat format) {
			Bitmap r=null;
			try {
				Double res=settings.MaxResolution;
				// GIF output is always rendered at 72 DPI instead of MaxResolution.
				if(format==ImageFormat.Gif)
					res=72;
				// Pixel size is points × res / 72; for example 612 × 792 points at 150 DPI gives
				// 1275 × 1650.
				r=new Bitmap((int)(page.BBox.Width*res/72*resolutionScale), (int)(page.BBox.Height*res/72));
				r.SetResolution((float)res, (float)res);
				GraphicsUnit unit=GraphicsUnit.Point;
				using(graphics=System.Drawing.Graphics.FromImage(r)) {
					graphics.PageUnit=GraphicsUnit.Point;
					transform=new AffineTransform(1, 0, 0, -1, page.BBox.Left, page.BBox.Top);
					// These three formats get a white background; any other format keeps the new
					// bitmap's initial pixels behind the page.
					if(format==ImageFormat.Jpeg || format==ImageFormat.Gif || format==ImageFormat.Tiff) {
						graphics.FillRectangle(Brushes.White, r.GetBounds(ref unit));
					}
					graphics.CompositingQuality=System.Drawing.Drawing2D.CompositingQuality.HighQuality;
					RenderPageContent((StatefulGraphics)page);
				}
			} catch {
				if(r!=null)
					r.Dispose();
				throw;
			}
			return r;
		}
		/// <summary>
		/// Only the first page is written. WMF and EMF go to a metafile tied to a printer
		/// measurement context at MaxResolution; every other format goes through RenderBitmap and
		/// Bitmap.Save.
		/// </summary>
		void SaveImage(ImageFormat format) {
			imageFormat=format;
			if(format==ImageFormat.Wmf || format==ImageFormat.Emf) {
				System.Drawing.Printing.PrinterSettings printerSettings=new System.Drawing.Printing.PrinterSettings();
				System.Drawing.Printing.PageSettings pageSettings=new System.Drawing.Printing.PageSettings();
				pageSettings.PrinterResolution=new System.Drawing.Printing.PrinterResolution() 
				{ Kind=System.Drawing.Printing.PrinterResolutionKind.Custom,
					X=(int)settings.MaxResolution, Y=(int)settings.MaxResolution};
				using(System.Drawing.Graphics measureGraphics=printerSettings.CreateMeasurementGraphics(pageSettings)) {
					Metafile metafile=new Metafile(stream, measureGraphics.GetHdc());
					using(graphics=System.Drawing.Graphics.FromImage(metafile)) {
						graphics.PageUnit=GraphicsUnit.Point;
						transform=new AffineTransform(1, 0, 0, -1, document.Pages[0].BBox.Left, document.Pages[0].BBox.Top);
						graphics.CompositingQuality=System.Drawing.Drawing2D.CompositingQuality.HighQuality;
						RenderPageContent((StatefulGraphics)document.Pages[0]);
					}
					metafile.Dispose();
				}
			} else {
				using(Bitmap bitmap=RenderBitmap(document.Pages[0], format))
					bitmap.Save(stream, format);
			}
		}
		/// <summary>
		/// The stream must be set before SaveImage reads it. OutOfMemoryException is rethrown
		/// without logging; other errors are reported to the stage and rethrown, and EndStage runs
		/// only on success.
		/// </summary>
		public void Save(Stream stream, ImageFormat format, Log log, double weight) {
			this.stream=stream;
			int ls=log.StartStage("Saving GDI", weight);
			try {
				SaveImage(format);
			} catch(OutOfMemoryException) { throw; } catch(Exception ex) {
				log.ReportError(ex, ls);
				throw;
			}
			log.EndStage(ls);
		}
		/// <summary>
		/// Draws onto the caller's Graphics and leaves its PageUnit and Transform changed.
		/// </summary>
		public void RenderPage(System.Drawing.Graphics target, RectangleF rect, int pageIndex) {
			Page page=document.Pages[pageIndex];
			graphics=target;
			
			graphics.PageUnit=GraphicsUnit.Point;
			// Flips y about the page, y' = Bottom + Top − y, so the page's top edge lands at its
			// bottom value.
			transform=new AffineTransform(1, 0, 0, -1, 0, page.BBox.Bottom+page.BBox.Top);
			// 72 points over 96 pixels; with PageUnit set to Point, an 800 × 600 pixel rectangle
			// becomes 600 × 450 points.
			double pointsPerPixel=0.75;
			graphics.Transform=(GdiMatrix)AffineTransform.CreateMapping(page.BBox, new BoundingBox(rect.Left*pointsPerPixel, rect.Bottom*pointsPerPixel, rect.Right*pointsPerPixel, rect.Top*pointsPerPixel));
			graphics.CompositingQuality=System.Drawing.Drawing2D.CompositingQuality.HighQuality;
			RenderPageContent((StatefulGraphics)page);
		}
		public override void MoveTo(double x, double y) {
			// Starts a new figure so the next segment is not joined to the previous one.
			currentPath.StartFigure();
			base.MoveTo(x, y);
		}
		public override void LineTo(double x, double y) {
			// The start point is read before base.LineTo, because that call updates LastX and
			// LastY.
			Point2 p1=transform.Transform(LastX, LastY);
			base.LineTo(x, y);
			transform.Transform(ref x, ref y);
			currentPath.AddLine(
				(float)p1.X, (float)p1.Y, 
				(float)x, (float)y); 
		}
		public override void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3) {
			// The start point is read before base.CurveTo for the same reason as in LineTo.
			Point2 p1=transform.Transform(LastX, LastY);
			base.CurveTo(x1, y1, x2, y2, x3, y3);
			transform.Transform(ref x1, ref y1);
			transform.Transform(ref x2, ref y2);
			transform.Transform(ref x3, ref y3);
			currentPath.AddBezier(
				(float)p1.X, (float)p1.Y, 
				(float)x1, (float)y1, 
				(float)x2, (float)y2,
				(float)x3, (float)y3); 
		}
		public override void ClosePath() {
			currentPath.CloseFigure();
			// A fresh figure is started after closing, so later segments do not reopen the closed
			// one.
			currentPath.StartFigure();
		}
		public override void SetEvenOddFillMode() {
			currentPath.FillMode=System.Drawing.Drawing2D.FillMode.Alternate;
		}
		public void Dispose() {
			// Only the fill brush is released, and the shared black brush is left alone.
			if(fillBrush!=null && fillBrush!=Brushes.Black)
				fillBrush.Dispose();
		}
	}
}
