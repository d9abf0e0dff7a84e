/*
 * Holds the per-document state of an export run: page, form, color, object, outline, name-tree,
 * state-stack and optional-content collections, a bounded cache, and the SourceResolver that does
 * the formatting. Most collections get a reference back to this context, so they reach shared
 * state through it. Append sends image sources through the resolver inside a logged stage.
 * Initialize and Complete each walk the pages held at the time of the call, and Dispose releases
 * pages, forms and the resolver once.
 */
namespace Dalronia.Export.Svg {
	
	
	
	
	
	using Configuration = Dalronia.Configuration;
	using Dalronia = Dalronia;
	
	
	
	internal class RenderContext : System.IDisposable {
		
		private readonly Dalronia.Pdf.OptionalContent.Collections.ColorPalette colors;
		
		private readonly Dalronia.Pdf.OptionalContent.Collections.PageCollection pages;
		
		internal int NextId;
		
		private readonly Dalronia.Pdf.OptionalContent.Collections.FormCollection forms;
		
		private readonly Dalronia.Pdf.OptionalContent.Collections.ObjectCollection objects;
		
		internal int Revision;
		
		private readonly Dalronia.Pdf.OptionalContent.Collections.OutlineCollection outlines;
		
		private readonly Dalronia.Pdf.OptionalContent.Collections.NameTree names;
		
		private readonly Dalronia.Pdf.OptionalContent.Collections.StateStack states = new Dalronia.Pdf.OptionalContent.Collections.StateStack();
		
		private readonly Dalronia.Pdf.OptionalContent.Collections.OptionalContentConfiguration optionalContent;
		
		internal Dalronia.Collections.BoundedCache Cache;
		
		internal Dalronia.Imaging.Metafiles.FormattedResult Output;
		
		internal SourceResolver Writer;
		
		internal Dalronia.Configuration.DocumentConfiguration Config;
		
		private DocumentMetadata metadata;
		
		private DocumentOptions options;
		
		private bool disposed;
		
		/// <summary>
		/// Every collection is built here, so the collection properties below never return null;
		/// the resolver gets both this context and the dispatcher, and optional content starts with
		/// an empty entry set.
		/// </summary>
		public RenderContext(FormatDispatcher dispatcher, Configuration.DocumentConfiguration config) {
			this.Config = config;
			this.pages = new Dalronia.Pdf.OptionalContent.Collections.PageCollection(this);
			this.forms = new Dalronia.Pdf.OptionalContent.Collections.FormCollection(this);
			this.colors = new Dalronia.Pdf.OptionalContent.Collections.ColorPalette();
			this.objects = new Dalronia.Pdf.OptionalContent.Collections.ObjectCollection(this);
			this.outlines = new Dalronia.Pdf.OptionalContent.Collections.OutlineCollection(this);
			this.Cache = new Dalronia.Collections.BoundedCache(100, true);
			this.Cache.EnableMetadata = true;
			this.names = new Dalronia.Pdf.OptionalContent.Collections.NameTree(this);
			this.Writer = new SourceResolver(this, dispatcher);
			this.optionalContent = new Dalronia.Pdf.OptionalContent.Collections.OptionalContentConfiguration(this, new Dalronia.Collections.Set<Dalronia.Drawing.OptionalContent.OptionalContentEntry>());
		}
		
		/// <summary>
		/// Returns a new Canvas on each call, so callers may change it freely: black fill and
		/// stroke from this context's palette, stroke width 1, miter limit 10, identity transforms
		/// for drawing and bounds, and empty geometry for both clips.
		/// </summary>
		internal Dalronia.Export.Output.Graphics.Canvas CreateDefaultGraphicsState() {
			Dalronia.Export.Output.Graphics.Canvas state = new Dalronia.Export.Output.Graphics.Canvas();
			state.Fill.color = this.colors.Black;
			state.Stroke.color = this.colors.Black;
			state.Stroke.Width = 1;
			state.Stroke.MiterLimit = 10;
			state.Matrix = Dalronia.Drawing.AffineTransform.Identity;
			state.BoundsMatrix = Dalronia.Drawing.AffineTransform.Identity;
			state.Clip = Dalronia.Drawing.Graphics.GeometryFactory.CreateEmpty();
			state.BoundsClip = Dalronia.Drawing.Graphics.GeometryFactory.CreateEmpty();
			return state;
		}
		
		public DocumentMetadata Metadata {
			
			set {
				this.metadata = value;
			}
			
			get {
				return this.metadata;
			}
		}
		
		public DocumentOptions Options {
			
			set {
				this.options = value;
			}
			
			get {
				return this.options;
			}
		}
		
		/// <summary>
		/// The disposed flag makes a second call do nothing; pages are released before forms, and
		/// the resolver last.
		/// </summary>
		public void Dispose() {
			if ((this.disposed == false)) {
				this.disposed = true;
				foreach (Page page in this.pages) {
					page.Dispose();
				}
				foreach (StatefulGraphics form in this.forms) {
					form.Dispose();
				}
				this.Writer.Dispose();
			}
		}
		
		/// <summary>
		/// Calls DrawBranding on each page now in the collection; pages added later are not reached
		/// by this call.
		/// </summary>
		public void Initialize() {
			foreach (Page page in this.pages) {
				page.DrawBranding();
			}
		}
		
		/// <summary>
		/// Like Initialize, this only touches pages already added, calling LoadAndFitPage on each.
		/// </summary>
		public void Complete() {
			foreach (Page page in this.pages) {
				page.LoadAndFitPage();
			}
		}
		
		/// <summary>
		/// Opens a log stage of weight 1 and lets the resolver format the source into a sink tied
		/// to the bounds, this context and the log. Any exception is reported against the open
		/// stage and rethrown, so EndStage runs only on success.
		/// </summary>
		public Dalronia.Imaging.Metafiles.FormattedResult Append(Dalronia.IO.ImageSource source, Log log, BoundingBox bounds) {
			Dalronia.Imaging.Metafiles.FormattedResult result;
			int stage = log.StartStage("Formatting", 1);
			try {
				Dalronia.Imaging.Metafiles.FormatSink sink = new Dalronia.Imaging.Metafiles.FormatSink(bounds, this, log);
				result = this.Writer.Append(source, sink, log, bounds);
			}
			catch (System.Exception ex) {
				log.ReportError(ex, stage);
				throw;
			}
			log.EndStage(stage);
			return result;
		}
		
		/// <summary>
		/// Same flow as the other overload, but the stage is named after the source and uses the
		/// caller's weight, and the sink is built before the stage opens.
		/// </summary>
		public Dalronia.Imaging.Metafiles.FormattedResult Append(Dalronia.IO.ImageSource source, string name, Log log, double weight, BoundingBox bounds) {
			Dalronia.Imaging.Metafiles.FormatSink sink = new Dalronia.Imaging.Metafiles.FormatSink(bounds, this, log);
			Dalronia.Imaging.Metafiles.FormattedResult result;
			int stage = log.StartStage(("Formatting " + name), weight);
			try {
				result = this.Writer.Append(source, name, sink, log, bounds);
			}
			catch (System.OutOfMemoryException) {
				throw;
			}
			catch (System.Exception ex) {
				log.ReportError(ex, stage);
				throw;
			}
			log.EndStage(stage);
			return result;
		}
		
		public Dalronia.Pdf.OptionalContent.Collections.NameTree Names {
			get {
				return this.names;
			}
		}
		
		public Dalronia.Pdf.OptionalContent.Collections.ColorPalette Colors {
			get {
				return this.colors;
			}
		}
		
		public Dalronia.Pdf.OptionalContent.Collections.PageCollection Pages {
			get {
				return this.pages;
			}
		}
		
		public Dalronia.Pdf.OptionalContent.Collections.FormCollection Forms {
			get {
				return this.forms;
			}
		}
		
		public Dalronia.Pdf.OptionalContent.Collections.ObjectCollection Bookmarks {
			get {
				return this.objects;
			}
		}
		
		public Configuration.DocumentConfiguration Configuration {
			get {
				return this.Config;
			}
		}
		
		public Dalronia.Pdf.OptionalContent.Collections.OutlineCollection NamedDestinations {
			get {
				return this.outlines;
			}
		}
		
		public SourceResolver Resources {
			get {
				return this.Writer;
			}
		}
		
		public Dalronia.Pdf.OptionalContent.Collections.StateStack EmbeddedFiles {
			get {
				return this.states;
			}
		}
		
		public Dalronia.Pdf.OptionalContent.Collections.OptionalContentConfiguration OC {
			get {
				return this.optionalContent;
			}
		}
	}
}
