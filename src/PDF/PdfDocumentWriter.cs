/*
 * Writes a complete PDF file from the render context's pages. Save runs BeginDocument, which sets
 * up the signer, the buffered output stream, the ICC-based conformance level, the text renderer,
 * the document ID, encryption and the file header. It then calls WritePage once per page, writing
 * that page's content stream and its resources. EndDocument writes the page tree, optional
 * content, name trees, outlines, embedded files, output intents, catalog, info, trailer and
 * cross-reference table. Content is produced by walking group trees while a stack of GraphicsState
 * copies mirrors q/Q nesting, so unchanged colors, widths and fonts are not written again. Path
 * segments replay back into this class, and text runs come back through the OnTextRun callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Dalronia.Configuration;
using Dalronia.Drawing;
using Dalronia.Drawing.Colors;
using Dalronia.Drawing.Graphics;
using Dalronia.Drawing.Destinations;
using Dalronia.Drawing.Jumps;
using Dalronia.Drawing.OptionalContent;
using Dalronia.Drawing.Text;
using Dalronia.Export;
using Dalronia.Export.Svg;
using Dalronia.Pdf.OptionalContent.Collections;
using Dalronia.Export.Output.Graphics;
using Dalronia.Mapping;
using Dalronia.PDF.Cos;
using Dalronia.PDF.Cos.CosLevel;
using Dalronia.PDF.Cos.PDFProcessor;

namespace Dalronia.PDF
{
	/// <summary>
	/// Acts as the path sink that segment replays draw into, as the options object for font saving
	/// (subset prefix and date), and as the visitor that collects a page's link annotations.
	/// </summary>
	internal class PdfDocumentWriter : GlyphPathSink, Dalronia.Export.Svg.DocumentOptions, FontSaveOptions, Page.ILinkVisitor
	{
		#region Constants

		/// <summary>
		/// Represents alpha=5% of pen
		/// </summary>
		private const double MinVisibleAlpha = 0.05;

		#endregion

		#region Static fields

		/// <summary>
		/// Static, so every writer instance shares it. InitializeConformance sets it to
		/// ConformanceEnabled &amp;&amp; SubsetFonts; PrepareFonts and the TextRenderer constructor
		/// read it.
		/// </summary>
		internal static bool ResolveFontWidths;
		/// <summary>
		/// Set by InitializeConformance: true for the PDF/X and PDF/A levels, otherwise it follows
		/// the EmbedFonts setting.
		/// </summary>
		internal static bool ConformanceEnabled;

		#endregion

		#region Static methods

		/// <summary>
		/// Subscribed to TextRenderer.FontFilter in BeginDocument; returns false for any font that
		/// Font.IsRestricted reports.
		/// </summary>
		private static bool AcceptFont(Font font)
		{
			// A restricted font is refused, so the text renderer does not use it for a run.
			return !Font.IsRestricted(font);
		}
		#endregion

		#region Fields

		/// <summary>
		/// When set, WritePage asks each page to draw its branding before its content is written.
		/// </summary>
		public bool FlattenPages;
		/// <summary>
		/// When false, InitializeConformance returns at once, so conformance stays
		/// DefaultConformance and the static flags keep whatever value an earlier call left.
		/// </summary>
		public bool ApplyIccProfile = true;
		/// <summary>
		/// When set, WritePage calls LoadAndFitPage on each page before writing it.
		/// </summary>
		public bool OptimizePages;

		private readonly RenderContext context;
		/// <summary>
		/// Maps a filter name such as "/FlateDecode" to its filter. Filled in BeginDocument and
		/// cleared at the end of WriteDocumentEnd; AddStreamFilters does nothing while it is empty.
		/// </summary>
		private readonly Dictionary<string, StreamFilter>	filters		= new Dictionary<string, StreamFilter>();
		/// <summary>
		/// Serves both as the writer key of the catalog object and as a record of which optional
		/// catalog entries exist. Keys are entry names, and values are the writer keys of the
		/// referenced objects, or null when the entry name itself is used as the key.
		/// </summary>
		private readonly Dictionary<string, object>	catalog		= new Dictionary<string, object>();
		/// <summary>
		/// Mirrors the q/Q nesting of the content stream, so style methods can skip operators whose
		/// value is already in effect. BeginDocument pushes the bottom state, and every push in
		/// WriteGroup is matched by a pop.
		/// </summary>
		private readonly Stack<GraphicsState>				states		= new Stack<GraphicsState>();
		/// <summary>
		/// Created last in BeginDocument; every write method depends on it.
		/// </summary>
		private PdfObjectWriter									writer		= null;
		/// <summary>
		/// MD5 hash of the document date string. It is written twice into the trailer /ID and also
		/// passed to the encryption dictionary.
		/// </summary>
		private byte[]								documentId		= null;
		/// <summary>
		/// Cleared by EmitPath before each path and set by SetEvenOddFillMode during the segment
		/// replay.
		/// </summary>
		private bool								evenOddFill		= false;
		/// <summary>
		/// Non-null only when InitializeSigner loaded a certificate. It is also handed to the
		/// buffered output stream.
		/// </summary>
		private PdfSigner								signer;
		public bool SigningEnabled = true;
		/// <summary>
		/// Log stage opened in Save; errors raised in InitializeConformance are reported against
		/// it.
		/// </summary>
		private int									stageId		= 0;
		/// <summary>
		/// Starts as DefaultConformance, so it is never null even when no ICC profile is found.
		/// </summary>
		private ConformanceLevel								conformance		= new DefaultConformance();
		/// <summary>
		/// True between a BT and its matching ET. Consecutive text elements share one text object.
		/// </summary>
		private bool								inTextObject		= false;
		private Log									log = null;
		/// <summary>
		/// Text matrix last set inside the current text object. It is reset to identity after each
		/// ET, because a new BT starts again from identity.
		/// </summary>
		private AffineTransform				textMatrix		= new AffineTransform();
		private TextRenderer			textRenderer		= null;
		/// <summary>
		/// Resources of the page currently being written. WritePage, WritePageObject and the
		/// Measure methods swap it, and every name lookup during content emission goes through it.
		/// </summary>
		private PageResources								resources		= null;
		/// <summary>
		/// Filled by WritePage and read back by WritePageObject when the page tree is written at
		/// document end. Writing the same page twice throws, because Dictionary.Add rejects
		/// duplicate keys.
		/// </summary>
		private readonly Dictionary<Page, PageResources> pageResources = new Dictionary<Page, PageResources>();
		/// <summary>
		/// Links of the page being written, paired with their transforms. VisitLink fills it and
		/// WriteLinks drains it; it is cleared before each page.
		/// </summary>
		private readonly List<KeyValuePair<Link, AffineTransform>> links = new List<KeyValuePair<Link, AffineTransform>>();
		private readonly PdfOutputSettings settings;
		private PDFBufferedStream outputStream;
		/// <summary>
		/// Set by CreateDocumentId. It feeds the document ID, the Info dates and the seed of the
		/// font subset prefix.
		/// </summary>
		private DateTime documentDate;
		/// <summary>
		/// Its name adds to the seed of the subset prefix in GetSubsetPrefix.
		/// </summary>
		internal Font documentFont;
		#endregion

		#region Constructors
		/// <summary>
		/// Reads the PDF output settings from the render context configuration once. The explicit
		/// cast throws if the entry holds a different type.
		/// </summary>
		public PdfDocumentWriter(RenderContext renderContext)
		{
			context = renderContext;
			settings = (PdfOutputSettings)renderContext.Config[ConfigurationKey.PdfOutput];
		}
		#endregion

		#region Public properties

		/// <summary>
		/// Write-only alias of the OptimizePages field.
		/// </summary>
		public bool OptimizePagesFlag
		{
			set { this.OptimizePages = value; }
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Creates a signer only when signing is enabled, both the certificate path and the
		/// password are non-empty, and Load succeeds. Because &amp;&amp; short-circuits, Load runs
		/// only after the other checks pass. On any failure the signer field is left unchanged.
		/// </summary>
		private void InitializeSigner()
		{
			PdfSigner.CertificateSigner certificate = new PdfSigner.CertificateSigner();
			// CertificateSigner is always constructed here, even when the conditions then fail and
			// it is discarded.
			if (this.SigningEnabled && !string.IsNullOrEmpty(this.settings.Security.CertificatePath) && !string.IsNullOrEmpty(this.settings.Security.CertificatePassword) && certificate.Load(this.settings.Security.CertificatePath, this.settings.Security.CertificatePassword))
			{
				certificate.CertificationLevel = this.settings.Security.CertificationLevel;
				certificate.SignerLocation = this.settings.Security.SignerLocation;
				certificate.SignerName = this.settings.Security.SignerName;
				certificate.SigningReason = this.settings.Security.SigningReason;
				this.signer = new PdfSigner
				{
					Signer = certificate
				};
			}
		}

		/// <summary>
		/// Chooses the conformance level and its ICC profile, then sets the two static flags.
		/// Exactly one of three sources is tried: a named registry item, a custom profile file, or
		/// the sRGB profile bundled as a resource. Any failure while loading is logged rather than
		/// thrown, and the writer then falls back to DefaultConformance. Must run after log is
		/// assigned, because it writes to it.
		/// </summary>
		private void InitializeConformance()
		{
			IccProfile iccProfile = null;

			IccRegistry.IccRegistryItem profile = null;
			if (!this.ApplyIccProfile)
				return;
			try
			{
				// Any name other than "custom" is looked up in the ICC registry. An unknown name
				// throws inside the try block and is reported as an invalid profile.
				if (this.settings.RegistryName != "custom")
					profile = IccRegistry.Instance.Items[this.settings.RegistryName];
				else if (this.settings.IccProfile != "")
				{
					// A custom profile path is opened only long enough for IccProfile to read it.
					using (FileStream file = new FileStream(this.settings.IccProfile, FileMode.Open))
						iccProfile = new IccProfile(file);
				}
				else
				{
					string iccName = "sRGB_IEC61966-2-1_no_black_scaling.icc";
					// Scans the embedded resources by name suffix. If several match, the last one
					// read is used.
					foreach (string resourceName in System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames())
					{
						if (resourceName.EndsWith(iccName))
						{
							iccProfile = new IccProfile(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName));
						}
					}
					// The bundled profile was not found, so an error is logged and conformance
					// stays at its default.
					if (iccProfile == null)
						this.log.Write(Log.PriorityEnum.Error, "Invalid ICC Profile", this.settings);
				}
			}

			catch (Exception)
			{
				// Unknown registry names, unreadable files and invalid profiles all end here. The
				// error is reported and the method goes on with no profile.
				this.log.ReportError(new InvalidOperationException("Invalid ICC Profile"), this.stageId);
			}

			// Reached with a custom registry and no profile path only when the bundled sRGB
			// profile is missing too.
			if (this.settings.RegistryName == "custom" && this.settings.IccProfile == "" && iccProfile == null && this.settings.Conformance != PdfConformance.Default)
				this.log.Write(Log.PriorityEnum.Error, "Both registriy name and profile are empty. Conformance hasn't been applied.", this.settings);
			// A registry item and a loaded profile are mutually exclusive (they come from
			// different branches), so at most one of the two switches below runs. With neither,
			// conformance keeps its earlier value.
			if (profile != null)
			{
				switch (this.settings.Conformance)
				{
					case PdfConformance.Default : this.conformance = new DefaultConformance(); break;
					case PdfConformance.PdfX1a2001    : this.conformance = new PdfX1a2001Conformance(profile); break;
					case PdfConformance.PdfX1a2003    : this.conformance = new PdfX1a2003Conformance(profile); break;
					case PdfConformance.PdfX32002    : this.conformance = new PdfX32002Conformance(profile); break;
					case PdfConformance.PdfX32003    : this.conformance = new PdfX32003Conformance(profile); break;
					case PdfConformance.PdfX4    : this.conformance = new PdfX4Conformance(profile); break;
					case PdfConformance.PdfA1a    : this.conformance = new PdfA1aConformance(profile); break;
					case PdfConformance.PdfA1b    : this.conformance = new PdfA1bConformance(profile); break;
					// A Conformance value outside the listed levels throws, even though a profile
					// was found.
					default: throw new ArgumentOutOfRangeException("settings.Conformance");
				}
			}
			if (iccProfile != null)
			{
				switch (this.settings.Conformance)
				{
					case PdfConformance.Default : this.conformance = new DefaultConformance(); break;
					case PdfConformance.PdfX1a2001    : this.conformance = new PdfX1a2001Conformance(iccProfile); break;
					case PdfConformance.PdfX1a2003    : this.conformance = new PdfX1a2003Conformance(iccProfile); break;
					case PdfConformance.PdfX32002    : this.conformance = new PdfX32002Conformance(iccProfile); break;
					case PdfConformance.PdfX32003    : this.conformance = new PdfX32003Conformance(iccProfile); break;
					case PdfConformance.PdfX4    : this.conformance = new PdfX4Conformance(iccProfile); break;
					case PdfConformance.PdfA1a    : this.conformance = new PdfA1aConformance(iccProfile); break;
					case PdfConformance.PdfA1b    : this.conformance = new PdfA1bConformance(iccProfile); break;
					default: throw new ArgumentOutOfRangeException("settings.Conformance");
				}
			}
			// Levels listed here always force conformance handling on. Any other level, including
			// Default, turns it on only when fonts are embedded.
			if (this.conformance != null)
			{
				switch (this.conformance.Level)
				{
					case PdfConformance.PdfX1a:
					case PdfConformance.PdfX1a2001:
					case PdfConformance.PdfX1a2003:
					case PdfConformance.PdfX32002:
					case PdfConformance.PdfX32003:
					case PdfConformance.PdfX4:
					case PdfConformance.PdfA1a:
					case PdfConformance.PdfA1b:
						ConformanceEnabled = true;
						break;
					default:
						ConformanceEnabled = this.settings.EmbedFonts;
						break;
				}
			}
			// Font widths are resolved only when conformance handling is on and fonts are subset;
			// for example, EmbedFonts true with SubsetFonts false gives false.
			ResolveFontWidths = ConformanceEnabled && this.settings.SubsetFonts;
		}

		/// <summary>
		/// Derives the 16-byte document ID from the document date. The same creation date setting
		/// therefore produces the same ID on every run, and only an empty or unparsable setting
		/// falls back to the current time.
		/// </summary>
		private void CreateDocumentId()
		{
			var sb = new StringBuilder();
			sb.Append("");

			string creationDateString = ((Dalronia.Configuration.DocumentOptions)this.context.Config[ConfigurationKey.DocumentOptions]).CreationDate;
			// TryParse uses the current culture, so the same setting string can parse differently
			// on different machines.
			if (string.IsNullOrEmpty(creationDateString) || !DateTime.TryParse(creationDateString, out documentDate))
			{
				documentDate = DateTime.Now;
			}
			// DateTime.ToString also follows the current culture, so the hashed text, and with it
			// the ID, depends on the culture.
			sb.Append(documentDate.ToString());

			using (var md5 = new MD5CryptoServiceProvider())
				this.documentId = md5.ComputeHash(Encoding.ASCII.GetBytes(sb.ToString()));
		}

		/// <summary>
		/// Image streams get no filter; every other kind, including unknown ones, gets Flate
		/// compression.
		/// </summary>
		internal static List<string> GetStreamFilters(StreamKind kind, System.Drawing.Bitmap bitmap)
		{
			var list = new List<string>();
			switch (kind)
			{
				case StreamKind.File:
					list.Add("/FlateDecode");
					break;
				case StreamKind.Encoded:
					list.Add("/FlateDecode");
					break;
				case StreamKind.Image:
					break;
				default:
					list.Add("/FlateDecode");
					break;
			}
			return list;
		}

		/// <summary>
		/// Returns the signed angle from u to v in radians. Acos of the normalized dot product
		/// gives the size (0 to π), and the sign of the cross product ux·vy − uy·vx gives the
		/// direction. Example: u=(1,0), v=(0,1) gives cross 1 and dot 0, so +π/2. Math.Sign returns
		/// 0 for collinear vectors, so the result is then 0, and a zero-length vector makes the
		/// division produce NaN.
		/// </summary>
		public double GetAngleBetween(double ux, double uy, double vx, double vy)
		{
			return Math.Sign(ux * vy - uy * vx) * Math.Acos((ux * vx + uy * vy) / (Math.Sqrt(ux * ux + uy * uy) * Math.Sqrt(vx * vx + vy * vy)));
		}

		/// <summary>
		/// Computes x with the first formula, then takes y on the line through (x1, y1) with slope
		/// −x1/y1. Example: x1=1, y1=1, x2=0, y2=2 gives x = 2/1 = 2 and y = 1 − (2−1)·1/1 = 0.
		/// Both y1 = 0 and x1 = x2 make the divisions produce infinities or NaN.
		/// </summary>
		public void SolveTangentIntersection(double x1, double y1, double x2, double y2, out double x, out double y)
		{
			x = (x1 * x1 * y2 - x2 * x2 * y1) / (x1 * y1 - x2 * y1);
			y = y1 - (x - x1) * x1 / y1;
		}

		#endregion

		#region Properties

		public ConformanceLevel Conformance
		{
			get { return conformance; }
		}

		internal EncryptionDictionary Encryption { get; private set; }

		public PdfObjectWriter Writer
		{
			get { return writer; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Path segments replay into these overrides. Each one writes its operator straight into
		/// the page content, and the base class keeps track of the current point.
		/// </summary>
		public override void MoveTo(double x, double y)
		{
			writer.Content.MoveTo(x, y);
			base.MoveTo(x, y);
		}

		public override void LineTo(double x, double y)
		{
			writer.Content.LineTo(x, y);
			base.LineTo(x, y);
		}

		/// <summary>
		/// Normalizes any two opposite corners to lower-left plus positive size. For example,
		/// (10,20) and (4,5) become origin (4,5) and size 6×15. The tracked start and last points
		/// are then set to NaN, because a rectangle opens its own closed subpath.
		/// </summary>
		public override void Rect(double x1, double y1, double x2, double y2)
		{
			writer.Content.Rectangle(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x1 - x2), Math.Abs(y1 - y2));
			StartX = LastX = StartY = LastY = double.NaN;
		}

		public override void CurveTo(double cx1, double cy1, double cx2, double cy2, double x, double y)
		{
			// LastX and LastY take the curve's end point inside the call itself; StartX and StartY
			// are left unchanged.
			writer.Content.CurveTo(cx1, cy1, cx2, cy2, LastX = x, LastY = y);
		}

		public override void ClosePath()
		{
			// Closing a subpath returns the current point to its start, so the tracked last point
			// is set to match.
			writer.Content.ClosePath();
			LastX = StartX;
			LastY = StartY;
		}

		public override void SetEvenOddFillMode()
		{
			// Only records the rule here; EmitPath returns the flag, and the caller then chooses
			// the even-odd operator.
			this.evenOddFill = true;
		}

		/// <summary>
		/// The order of these steps matters. The signer must exist before the buffered stream that
		/// takes it; the log must be set before InitializeConformance, which writes to it; the
		/// conformance level must be known before the signature and encryption checks and before
		/// the TextRenderer reads ResolveFontWidths; the document ID must exist before the
		/// encryption dictionary uses it; and the header is written last.
		/// </summary>
		public void BeginDocument(System.IO.Stream stream, Log log, double weight)
		{
			this.InitializeSigner();
			this.outputStream = new PDFBufferedStream(stream, 1024L, signer);
			this.log = log;
			InitializeConformance();
			// Signing is only accepted at the default level. This check runs after the output
			// stream has been created.
			if (!(this.conformance is DefaultConformance) && this.signer != null)
				throw new InvalidOperationException("Signature is not allowed in " + this.conformance.Level);
			this.textRenderer = new TextRenderer(ResolveFontWidths);
			// Text runs are written back through OnTextRun, and fonts are screened by AcceptFont.
			this.textRenderer.RunReady += this.OnTextRun;
			this.textRenderer.FontFilter += AcceptFont;
			// Bottom of the graphics state stack. WriteGroup always clones the top, so the stack
			// must not be empty.
			this.states.Push(new GraphicsState());
			this.filters.Add("/FlateDecode", FlateFilter.Instance);
			this.CreateDocumentId();

			string ownerPassword;
			string userPassword;
			uint permissions;
			bool encrypt;
			this.settings.Security.GetEncryption(out ownerPassword, out userPassword, out permissions, out encrypt);
			// Encryption is only accepted at the default level; any PDF/X or PDF/A level throws
			// instead.
			if(encrypt)
			{
				if (this.conformance is DefaultConformance)
					this.Encryption = new EncryptionDictionary(ownerPassword, userPassword, permissions, this.documentId);
				else
					throw new InvalidOperationException("Encryption is not allowed in " + this.conformance.Level);
			}
			this.writer = new PdfObjectWriter(this, this.outputStream, this.settings);
			this.writer.WriteHeader();
		}

		/// <summary>
		/// Writes all document-level objects, then closes the output stream.
		/// </summary>
		public void EndDocument()
		{
			WriteDocumentEnd();
			this.outputStream.Close();
		}

		/// <summary>
		/// Runs the whole export inside one log stage. Each page adds 1/Count to the progress. An
		/// exception is reported and rethrown, so EndStage runs only on success;
		/// OutOfMemoryException is rethrown without being reported.
		/// </summary>
		public void Save(Stream stream, Log log, double weight)
		{
			this.stageId = log.StartStage("Saving", weight);
			try
			{
				this.BeginDocument(stream, log, weight);
				// With zero pages this division gives infinity, but the loop then never runs.
				double w = 1.0 / this.context.Pages.Count;
				foreach (Page page in this.context.Pages)
				{
					this.WritePage(page);
					log.Progress(w);
				}
				this.EndDocument();
			}
			catch (OutOfMemoryException) { throw; }
			catch (Exception ex)
			{
				log.ReportError(ex, this.stageId); throw;
			}
			log.EndStage(this.stageId);
		}

		/// <summary>
		/// Fonts are prepared before the content is written, so glyph codes are already resolved
		/// when text is emitted. Each page gets fresh resources, stored so WritePageObject can
		/// reference them at document end.
		/// </summary>
		public void WritePage(Page page)
		{
			if (FlattenPages)
				page.DrawBranding();
			if (this.OptimizePages)
				page.LoadAndFitPage();
			PrepareFonts(page);
			this.resources = new PageResources(this.writer);
			this.WriteContents(page.States);
			this.pageResources.Add(page, this.resources);
		}

		/// <summary>
		/// Writes the page content stream object under the key page.States, which the page's
		/// /Contents refers to. The length is not known until the data has been written, so /Length
		/// refers to a new key and that number object is written right after the stream. The
		/// resource dictionary comes last because content emission is what registers the resource
		/// names.
		/// </summary>
		private void WriteContents(IEnumerable<FormObject> contents)
		{
			this.writer.BeginObject(contents);
			this.writer.BeginDictionary();
			if (settings.UseEncoding)
				AddStreamFilters(StreamKind.Encoded);
			this.writer.WriteFilters();
			var length = new object();
			this.writer.Dictionary.AddReference("/Length", length);
			this.writer.Dictionary.Close();
			long contentLength = this.WriteContent(contents);
			this.writer.EndObject();
			this.writer.BeginObject(length);
			this.writer.WriteNumber(contentLength);
			this.writer.Buffer.Append('\r');
			this.writer.EndObject();
			if (!this.resources.IsEmpty())
				this.resources.WriteResources();
		}

		/// <summary>
		/// Measures the data length as the change in (stream position + bytes still buffered), so
		/// bytes flushed in between are still counted. The trailing '\r' is appended after
		/// measuring and is not part of the length.
		/// </summary>
		private long WriteContent(IEnumerable<FormObject> objects)
		{
			this.writer.BeginStream();
			long start = this.outputStream.Position + this.writer.Buffer.Length;
			this.writer.BeginData(false);
			foreach (FormObject current in objects)
				this.WriteFormObject(current);
			this.writer.EndData();
			int contentLength = (int)(this.outputStream.Position + this.writer.Buffer.Length - start);
			this.writer.Buffer.Append('\r');
			this.writer.EndStream();
			return contentLength;
		}

		/// <summary>
		/// The z-index goes into the content as a comment. A text object left open is closed, and
		/// the text state is reset, so the next form object sets its font and spacing again.
		/// </summary>
		private void WriteFormObject(FormObject formObject)
		{
			this.writer.Content.Comment("z-index = " + formObject.ZIndex);
			this.WriteGroup(formObject.Content);
			if (this.inTextObject)
			{
				this.inTextObject = false;
				this.writer.Content.EndText();
				this.textMatrix = new AffineTransform();
			}
			this.states.Peek().TextState.Reset();
		}

		/// <summary>
		/// Writes one group between matching q/Q pairs: transform, clip, transparency state and
		/// optional content are opened in that order and closed in reverse. A cloned GraphicsState
		/// is pushed for the group and popped at the end, so style changes inside it do not leak
		/// into later siblings.
		/// </summary>
		private void WriteGroup(GroupElement group)
		{
			// Keeps the tracked state in step with the q operators below, so the pop at the end
			// matches the graphics state a viewer restores.
			this.states.Push(this.states.Peek().Clone());
			// Only a non-identity transform costs a q/cm pair.
			if (!AffineTransform.IsIdentity(group.Transform))
			{
				this.writer.Content.SaveState();
				this.writer.Content.Concat(group.Transform);
			}
			if (group.Clip != null)
			{
				// A clip needs its own q so that its Q can undo it; when a transform already
				// opened one, that q is shared.
				if (AffineTransform.IsIdentity(group.Transform))
					this.writer.Content.SaveState();
				foreach (PathGeometry<double> clipPath in group.Clip.Items)
				{
					// A clip path that sets even-odd mode during emission is clipped with the
					// even-odd rule (W*); all others use nonzero (W).
					bool evenOdd = this.EmitPath(clipPath);
					if (evenOdd)
						this.writer.Content.ClipEvenOdd();
					else
						this.writer.Content.W();
				}
			}
			// Transparency is applied only when the group's mask object differs by reference from
			// the mask in force and the level allows transparency. A group whose mask is null
			// inside a masked parent therefore also counts.
			bool masked = !ReferenceEquals(this.states.Peek().ExtState.Mask, group.Mask) && this.conformance.AllowsTransparency;
			if (masked)
			{
				// Alphas restart at 1 inside the new state. A mask whose Flatness is not −1
				// becomes a constant fill alpha; otherwise the mask itself is installed as a soft
				// mask.
				this.states.Peek().ExtState.FillAlpha = 1.0;
				this.states.Peek().ExtState.StrokeAlpha = 1.0;
				if (group.Mask != null && group.Mask.Flatness != -1.0)
					this.states.Peek().ExtState.FillAlpha = group.Mask.Flatness;
				else
					this.states.Peek().ExtState.Mask = group.Mask;
				ExtendedGraphicsState named = new ExtendedGraphicsState(this.states.Peek().ExtState.FillAlpha, this.states.Peek().ExtState.StrokeAlpha, this.states.Peek().ExtState.Mask);
				this.writer.Content.SaveState();
				this.writer.Content.SetGraphicsState(this.resources.GetName(named));
			}
			// A marked-content section wraps the children only when the level allows optional
			// content.
			if (group.OptionalContent != null && this.conformance.AllowsOptionalContent)
				this.writer.Content.BeginOptionalContent(this.resources.GetName(group.OptionalContent));
			// When the group has optional content but the level forbids it, the children are
			// skipped entirely rather than drawn without the marker.
			if ((group.OptionalContent != null && this.conformance.AllowsOptionalContent) || group.OptionalContent == null)
			{
				// Custom objects are drawn as one XObject under the group's transform written above;
				// they have no children, and the closing Q/EMC and the state-stack pop follow.
				if (group is PDFGrCustomObj)
				{
					this.writer.Content.DrawXObject(this.resources.GetName(group as PDFGrCustomObj));
				}
				foreach (DisposableGraphics current in group.Children)
				{
					// Consecutive text children share one BT…ET. The first text child opens it,
					// and the first non-text child after them closes it and clears the font, so
					// the next text has to set its font again.
					if (current is TextElement && !this.inTextObject)
					{
						this.inTextObject = true;
						this.writer.Content.BeginText();
					}
					if (!(current is TextElement) && this.inTextObject)
					{
						this.inTextObject = false;
						this.textMatrix = new AffineTransform();
						this.states.Peek().TextState.FontName = "";
						this.states.Peek().TextState.FontSize = 0.0;
						this.writer.Content.EndText();
					}
					switch (current.Kind)
					{
						// A nested group gets an extra q/Q around its own brackets.
						case GraphicsKind.Group:
							this.writer.Content.SaveState();
							this.WriteGroup(current as GroupElement);
							this.writer.Content.RestoreState();
							break;
						case GraphicsKind.Path:
							this.WritePath(current as PathElement);
							break;
						case GraphicsKind.Text:
							this.WriteText(current as TextElement);
							break;
						// Forms and bitmaps change the matrix with cm, so they are drawn inside
						// q/Q with a cloned state.
						case GraphicsKind.Form:
							this.writer.Content.SaveState();
							this.states.Push(this.states.Peek().Clone());
							this.WriteForm(current as FormGraphics);
							this.states.Pop();
							this.writer.Content.RestoreState();
							break;
						case GraphicsKind.Bitmap:
							this.writer.Content.SaveState();
							this.states.Push(this.states.Peek().Clone());
							this.WriteBitmap(current as BitmapElement);
							this.states.Pop();
							this.writer.Content.RestoreState();
							break;
						case GraphicsKind.Swf:
							// These elements are not drawn into the content stream; they are only
							// added to the page resources.
							this.resources.SwfObjects.Add(current as SwfGraphics);
							break;
						default:
							// Any other element kind stops the export.
							throw new InvalidOperationException();
					}
				}
			}
			if (group.OptionalContent != null && this.conformance.AllowsOptionalContent)
				this.writer.Content.EndOptionalContent();
			// Ends a text object left open by a trailing text child before the Qs below.
			if (this.inTextObject)
				this.writer.Content.EndText();
			if (group.Clip != null && AffineTransform.IsIdentity(group.Transform))
				this.writer.Content.RestoreState();
			// This Q matches the q from the transparency step above.
			if (masked)
				this.writer.Content.RestoreState();
			if (!AffineTransform.IsIdentity(group.Transform))
				this.writer.Content.RestoreState();
			// Whatever was open, text state is considered closed and the text matrix goes back to
			// identity when the group ends.
			this.inTextObject = false;
			this.textMatrix = new AffineTransform();
			this.states.Pop();
		}

		/// <summary>
		/// Fill and stroke styles are applied before the path is built, because color and state
		/// operators cannot appear between path construction and the painting operator. Exactly one
		/// painting operator follows: end without painting, stroke, fill, or fill-and-stroke, each
		/// with its even-odd form where needed.
		/// </summary>
		private void WritePath(PathElement path)
		{
			this.ApplyStyle(path.Fill);
			this.ApplyStyle(path.Stroke);
			bool evenOdd = this.EmitPath(path.Path);
			var geometry = path.Path as PathGeometry<double>;
			if (geometry != null && !string.IsNullOrEmpty(geometry.Description))
			{
				this.writer.Content.Comment(geometry.Description);
			}
			// A style counts as paint only when present and visible (alpha at least 0.05, or a
			// gradient with a visible stop).
			bool fill = path.Fill != null && !IsInvisible(path.Fill.color);
			bool stroke = path.Stroke != null && !IsInvisible(path.Stroke.color);
			if (!fill && !stroke)
			{
				// Neither part is visible, so the path is closed off with n and nothing is
				// painted.
				this.writer.Content.EndPath();
			}
			if (!fill && stroke)
			{
				this.writer.Content.Stroke();
			}
			if (fill && !stroke)
			{
				if (evenOdd)
					this.writer.Content.FillEvenOdd();
				else
					this.writer.Content.Fill();
			}
			if (fill && stroke)
			{
				if (evenOdd)
					this.writer.Content.FillStrokeEvenOdd();
				else
					this.writer.Content.B();
			}
		}

		private void WriteText(TextElement text)
		{
			// An invisible fill or stroke is left out of the rendering mode; the whole text element
			// is skipped only when that leaves no part to paint.
			DrawingDefaults mode = text.RenderingMode;
			// Drops each bit of the rendering mode whose color is invisible. For example, a
			// fill-and-stroke mode with an invisible fill keeps only the stroke bit.
			if (text.Fill != null && IsInvisible(text.Fill.color))
				mode &= ~DrawingDefaults.Fill;
			if (text.Stroke != null && IsInvisible(text.Stroke.color))
				mode &= ~DrawingDefaults.Stroke;
			// Returns only when the masking cleared every bit that was set; an element whose
			// original mode is 0 still goes on.
			if (mode == 0 && text.RenderingMode != 0)
				return;
			this.ApplyStyle(text.Fill);
			this.ApplyStyle(text.Stroke);
			// Tr is written only when the mode changes, and the tracked text state records the new
			// value.
			if (mode != this.states.Peek().TextState.RenderingMode)
			{
				this.writer.Content.SetTextRenderingMode(mode);
				this.states.Peek().TextState.RenderingMode = mode;
			}
			// An empty or reversed character range writes nothing more, although its styles have
			// already been applied.
			if (text.Text.End.Index <= text.Text.Start.Index)
				return;
			int maxGlyphs = 234;
			this.textRenderer.Render(text, maxGlyphs);
		}

		private void WriteForm(FormGraphics form)
		{
			// Maps the form's parent bounding box onto the position of the element on the page,
			// then draws the form XObject.
			this.writer.Content.Concat(AffineTransform.CreateMapping(form.Form.Parent.BBox, form.Position));
			this.writer.Content.DrawXObject(this.resources.GetName(form));
		}

		private void WriteBitmap(BitmapElement bitmap)
		{
			// Image XObjects fill the unit square, so mapping (0,0,1,1) onto the position scales
			// the bitmap into place.
			this.writer.Content.Concat(AffineTransform.CreateMapping(new BoundingBox(0, 0, 1, 1), bitmap.Position));
			this.writer.Content.DrawXObject(this.resources.GetName(bitmap));
		}

		/// <summary>
		/// Sets the fill color and its alpha state. The ExtGState is written before the color
		/// comparison, so an alpha or mask change is emitted even when the color itself is
		/// unchanged. The comparison uses the color before conformance conversion, and the tracked
		/// state stores that unconverted color.
		/// </summary>
		private void ApplyStyle(FillStyle fill)
		{
			if (fill == null || IsInvisible(fill.color))
				return;
			Color2 color = fill.color;
			ExtendedGraphicsState extState = CreateFillState(fill);
			if (extState != null)
				this.writer.Content.SetGraphicsState(this.resources.GetName(extState));
			if (fill.color.Equals(this.states.Peek().PathState.FillColor))
				return;
			this.states.Peek().PathState.FillColor = fill.color;
			color = this.conformance.ConvertColor(color);
			switch (color.ColorSpace.Type)
			{
				// A spot color is written as its separation color space with tint 1.0, which is
				// full strength.
				case ColorSpaceKind.SpotColor:
					this.writer.Content.SetFillColorSpace(this.resources.GetName(color.ColorSpace));
					this.writer.Content.SetFillColor(new double[]
					{
						1.0
					});
					break;
				case ColorSpaceKind.CalGray:
				case ColorSpaceKind.CalRGB:
				case ColorSpaceKind.Lab:
				case ColorSpaceKind.ICCBased:
				case ColorSpaceKind.CalCMYK:
					this.writer.Content.SetFillColorSpace(this.resources.GetName(color.ColorSpace));
					this.writer.Content.SetFillColor(color.Components);
					break;
				case ColorSpaceKind.sRGB:
					// All sRGB colors share the writer's single sRGB color space resource.
					this.writer.Content.SetFillColorSpace(this.resources.GetName(this.writer.sRGB));
					this.writer.Content.SetFillColor(color.Components);
					break;
				case ColorSpaceKind.Shading:
				case ColorSpaceKind.Pattern:
				case ColorSpaceKind.Gradient:
					// Gradients, shadings and patterns are painted through the /Pattern space,
					// with the pattern name as the color operand.
					this.writer.Content.SetFillColorSpace("/Pattern");
					this.writer.Content.SetFillColor(this.resources.GetName(color.ColorSpace));
					break;
				case ColorSpaceKind.DeviceRGB:
				case ColorSpaceKind.ICCBased2:
					// These kinds use the device RGB operator directly and need no color space
					// resource.
					this.writer.Content.SetFillRgb(color.Components);
					break;
				case ColorSpaceKind.DeviceCMYK:
					this.writer.Content.SetFillCmyk(color.Components);
					break;
				case ColorSpaceKind.DeviceGray:
					this.writer.Content.SetFillGray(color.Components);
					break;
			}
		}

		/// <summary>
		/// Writes only the stroke parameters that differ from the tracked state, updating each
		/// value as it goes. Line caps map Projecting to 2, Round to 1 and anything else to 0.
		/// </summary>
		private void ApplyStyle(StrokeStyle stroke)
		{
			if (stroke == null || this.IsInvisible(stroke.color))
				return;
			this.ApplyStrokeColor(stroke.color);
			if (this.states.Peek().PathState.LineWidth != stroke.Width)
			{
				this.states.Peek().PathState.LineWidth = stroke.Width;
				this.writer.Content.SetLineWidth(stroke.Width);
			}
			if (this.states.Peek().PathState.LineCap != stroke.LineCap)
			{
				this.states.Peek().PathState.LineCap = stroke.LineCap;
				switch (stroke.LineCap)
				{
					case LineCap2.Projecting:
						this.writer.Content.SetLineCap(2);
						break;
					case LineCap2.Round:
						this.writer.Content.SetLineCap(1);
						break;
					default:
						this.writer.Content.SetLineCap(0);
						break;
				}
			}
			if (this.states.Peek().PathState.LineJoin != stroke.LineJoin)
			{
				this.states.Peek().PathState.LineJoin = stroke.LineJoin;
				switch (stroke.LineJoin)
				{
					// Joins map Projecting to 2, Round to 1 and Cut to 0. Any other join value is
					// recorded in the state without an operator being written.
					case LineCap2.Projecting:
						this.writer.Content.SetLineJoin(2);
						break;
					case LineCap2.Round:
						this.writer.Content.SetLineJoin(1);
						break;
					case LineCap2.Cut:
						this.writer.Content.SetLineJoin(0);
						break;
				}
			}
			if (this.states.Peek().PathState.MiterLimit != stroke.MiterLimit)
			{
				this.states.Peek().PathState.MiterLimit = stroke.MiterLimit;
				this.writer.Content.SetMiterLimit(stroke.MiterLimit);
			}
			// The dash pattern is recorded whenever it differs, but the d operator is written only
			// when a DashStyle is present.
			if (!this.states.Peek().PathState.Dashes.Equals(stroke.Dashes))
			{
				this.states.Peek().PathState.Dashes = stroke.Dashes;
				if (stroke.DashStyle != null)
					this.writer.Content.SetDash(stroke.Dashes);
			}
		}

		/// <summary>
		/// Each segment's Replay calls the MoveTo, LineTo, CurveTo, Rect and ClosePath overrides
		/// above, which write the operators straight into the content. A null path writes nothing
		/// and reports nonzero winding.
		/// </summary>
		private bool EmitPath(PathBase<double> path)
		{
			if (path == null)
				return false;
			// The flag is reset for each path. SetEvenOddFillMode, called from segment visitors, sets it,
			// and the caller uses the result to choose even-odd or nonzero painting.
			this.evenOddFill = false;
			foreach (PathSegment<double> current in path.Segments)
				current.Replay(this);
			return this.evenOddFill;
		}

		/// <summary>
		/// Converts the color for the conformance level first and then compares. Unlike the fill
		/// path, the tracked stroke color stores the converted color.
		/// </summary>
		private void ApplyStrokeColor(Color2 color)
		{
			color = this.conformance.ConvertColor(color);
			if (!color.Equals(this.states.Peek().PathState.StrokeColor))
			{
				this.states.Peek().PathState.StrokeColor = color;
				switch (color.ColorSpace.Type)
				{
					case ColorSpaceKind.Shading:
					case ColorSpaceKind.Pattern:
					case ColorSpaceKind.Gradient:
						this.writer.Content.SetStrokeColorSpace("/Pattern");
						this.writer.Content.SetStrokeColor(this.resources.GetName(color.ColorSpace));
						break;
					case ColorSpaceKind.SpotColor:
						this.writer.Content.SetStrokeColorSpace(this.resources.GetName(color.ColorSpace));
						this.writer.Content.SetStrokeColor(new double[] { 1.0 });
						break;
					case ColorSpaceKind.CalGray:
					case ColorSpaceKind.CalRGB:
					case ColorSpaceKind.Lab:
					case ColorSpaceKind.CalCMYK:
						this.writer.Content.SetStrokeColorSpace(this.resources.GetName(color.ColorSpace));
						this.writer.Content.SetStrokeColor(color.Components);
						break;
					case ColorSpaceKind.sRGB:
						this.writer.Content.SetStrokeColorSpace(this.resources.GetName(this.writer.sRGB));
						this.writer.Content.SetStrokeColor(color.Components);
						break;
					case ColorSpaceKind.ICCBased:
						this.writer.Content.SetStrokeColorSpace(this.resources.GetName(color.ColorSpace));
						this.writer.Content.SetStrokeColor(color.Components);
						break;
					case ColorSpaceKind.DeviceRGB:
					case ColorSpaceKind.ICCBased2:
						this.writer.Content.SetStrokeRgb(color.Components);
						break;
					case ColorSpaceKind.DeviceCMYK:
						this.writer.Content.SetStrokeCmyk(color.Components);
						break;
					case ColorSpaceKind.DeviceGray:
						this.writer.Content.SetStrokeGray(color.Components);
						break;
				}
				// A stroke alpha state is written only together with a color change. It keeps the
				// current fill alpha and mask, and it needs a level that allows transparency.
				if (color.Alpha != this.states.Peek().ExtState.StrokeAlpha && this.conformance.AllowsTransparency)
				{
					var named = new ExtendedGraphicsState(this.states.Peek().ExtState.FillAlpha, color.Alpha, this.states.Peek().ExtState.Mask);
					this.writer.Content.SetGraphicsState(this.resources.GetName(named));
					this.states.Peek().ExtState.StrokeAlpha = color.Alpha;
				}
			}
		}

		/// <summary>
		/// A plain color is invisible below 0.05 alpha; for example, 0.04 is invisible and 0.05 is
		/// not. A gradient is judged only by its stops: it is invisible unless some stop's in or
		/// out color reaches 0.05, so a gradient with no stops counts as invisible.
		/// </summary>
		private bool IsInvisible(Color2 color)
		{
			if (color.ColorSpace is GradientBrush)
			{
				var gradient = color.ColorSpace as GradientBrush;
				bool invisible = true;
				foreach (var stop in gradient.Stops)
				{
					if (stop.InColor != null && stop.InColor.Alpha >= MinVisibleAlpha)
						invisible = false;
					if (stop.Out != null && stop.Out.Alpha >= MinVisibleAlpha)
						invisible = false;
				}
				return invisible;
			}
			else if (color.Alpha < MinVisibleAlpha)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the ExtGState needed for a fill's transparency, or null when nothing changes.
		/// When a gradient's stops have different alphas, it builds a soft mask that reproduces
		/// them. Otherwise it compares the color's overall alpha with the tracked fill alpha.
		/// </summary>
		private ExtendedGraphicsState CreateFillState(FillStyle fill)
		{
			if (!this.conformance.AllowsTransparency)
			{
				return null;
			}
			if (fill == null)
			{
				return null;
			}
			if (fill.color.ColorSpace is GradientBrush)
			{
				var gradient = fill.color.ColorSpace as GradientBrush;
				// Takes the first stop's alpha as the reference, falling back to its out color
				// when there is no in color; a gradient with no stops throws here.
				double alpha = (gradient.Stops[0].InColor ?? gradient.Stops[0].Out).Alpha;
				foreach (var stop in gradient.Stops)
				{
					if (stop.InColor != null && stop.InColor.Alpha != alpha)
						alpha = -1;
					if (stop.Out != null && stop.Out.Alpha != alpha)
						alpha = -1;
				}
				if (alpha == -1)
				{
					var state = new ExtendedGraphicsState(states.Peek().ExtState.FillAlpha, states.Peek().ExtState.StrokeAlpha, null);
					var stops = new List<GradientStop>();
					// Copies each stop into a new GradientStop, so the changes below do not touch
					// the original gradient.
					for (int i = 0; i < gradient.Stops.Count; i++)
						stops.Add(new GradientStop(gradient.Stops[i].Offset, gradient.Stops[i].InColor, gradient.Stops[i].Out));
					var gradientClone = new GradientBrush(gradient.Start, gradient.End, gradient.Interpolation, stops, gradient.Transform);
					var colorClone = new ShadingParams(gradientClone, fill.color.Alpha);
					var fillClone = new FillStyle(colorClone);
					foreach (var stop in ((GradientBrush)fillClone.color.ColorSpace).Stops)
					{
						if (stop.Out != null)
							stop.Out = new Color2(DeviceGray.Instance, new double[] { stop.Out.Alpha });
						if (stop.InColor != null)
							stop.InColor = new Color2(DeviceGray.Instance, new double[] { stop.InColor.Alpha });
					}
					
					// The mask is filled over the first page's bounding box, whichever page is
					// being written. It is also stored in the current state so that nested groups
					// can compare against it.
					state.Mask = new StatefulGraphics(context, context.Pages[0].BBox, new Canvas(fillClone, (StrokeStyle)null));
					state.Mask.SetFillColor(fillClone.color);
					state.Mask.Rect(context.Pages[0].BBox);
					state.Mask.FillPath();
					states.Peek().ExtState.Mask = state.Mask;
					return state;
				}
			}
			// A uniform gradient or a plain color gets here and uses the color's overall alpha.
			// The tracked fill alpha is updated before the new state is returned.
			if (fill.color.Alpha != this.states.Peek().ExtState.FillAlpha && this.conformance.AllowsTransparency)
			{
				this.states.Peek().ExtState.FillAlpha = fill.color.Alpha;
				return new ExtendedGraphicsState(fill.color.Alpha, this.states.Peek().ExtState.StrokeAlpha, null);
			}
			return null;
		}

		/// <summary>
		/// Document-level objects are written in dependency order. The page tree comes first,
		/// because it also writes page objects and their links and leaves the last page's resources
		/// current. Every section that adds a key to the catalog comes before WriteCatalog. The
		/// Info object is written only for the levels that FillTrailer also references it for, and
		/// the trailer comes before the cross-reference table.
		/// </summary>
		private void WriteDocumentEnd()
		{
			this.WritePageTree();
			this.WriteOptionalContent();
			this.WriteDestinations();
			this.WriteOutlines();
			this.WriteEmbeddedFiles();
			this.WriteOutputIntents();
			this.WriteCatalog();
			switch (this.conformance.Level)
			{
				case PdfConformance.Default:
				case PdfConformance.PdfX1a:
				case PdfConformance.PdfX1a2001:
				case PdfConformance.PdfX1a2003:
				case PdfConformance.PdfX32002:
				case PdfConformance.PdfX32003:
					this.WriteInfo();
					break;
				case PdfConformance.PdfX4:
				case PdfConformance.PdfA1a:
				case PdfConformance.PdfA1b:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			this.WriteEncryption(this.Encryption);
			this.writer.WriteTrailer(this.FillTrailer);
			this.writer.WriteCrossReference();
			this.filters.Clear();
		}

		/// <summary>
		/// Uses the pages as the kids of a single Pages node, or a tree of nested arrays when there
		/// are more than 10. The root array is both the catalog's /Pages target and the key of the
		/// root node.
		/// </summary>
		private void WritePageTree()
		{
			object[] kids = new object[this.context.Pages.Count];
			for (int i = 0; i < this.context.Pages.Count; i++)
				kids[i] = this.context.Pages[i];
			if(kids.Length > 10)
				kids = SplitPages(kids);
			this.catalog.Add("/Pages", kids);
			this.WritePagesNode(kids, null);
		}

		/// <summary>
		/// Splits the pages into count = ceil(n/10) groups whose sizes differ by at most one, with
		/// the first n % count groups one larger. For example, 25 pages give 3 groups of 9, 8 and
		/// 8, and 30 pages give 3 groups of 10. If more than 10 groups result, the groups are split
		/// again, so 250 pages become 25 groups of 10, which are then split into 3 groups of 9, 8
		/// and 8.
		/// </summary>
		private static object[] SplitPages(object[] pages)
		{
			var count = (pages.Length / 10) + 1;
			if (pages.Length % 10 == 0)
				count--;
			var mod = pages.Length%count;
			var groups = new object[count][];
			for (int p = 0, k = 0; p < count; p++)
			{
				var size = pages.Length / count;
				if (p < mod)
					size++;
				groups[p] = new object[size];

				for (int j = 0; j < size; j++)
				{
					groups[p][j] = pages[k];
					k++;
				}
			}
			if (count > 10)
				return SplitPages(groups);
			return groups;
		}

		/// <summary>
		/// Writes children before their parent node, and returns the number of leaf pages below it
		/// for /Count. Each kids array is itself the writer key of its Pages node, and pages use
		/// that array as their /Parent.
		/// </summary>
		private int WritePagesNode(object[] kids, object parent)
		{
			int pageCount = 0;
			for (int i = 0; i < kids.Length; i++)
			{
				if (kids[i] is Page)
				{
					pageCount++;
					this.WritePageObject(kids[i] as Page, kids);
				}
				else
					pageCount += this.WritePagesNode((object[])kids[i], kids);
			}
			this.writer.BeginObject(kids);
			this.writer.BeginDictionary();
			this.writer.Dictionary.AddName("/Type", "/Pages");
			if (parent != null)
			{
				this.writer.Dictionary.AddReference("/Parent", parent);
			}
			this.writer.Dictionary.BeginArray("/Kids");
			for (int j = 0; j < kids.Length; j++)
				this.writer.Array.AddReference(kids[j]);
			this.writer.Array.Close();
			this.writer.Dictionary.AddNumber("/Count", pageCount);
			this.writer.Dictionary.Close();
			this.writer.EndObject();
			return pageCount;
		}

		/// <summary>
		/// Writes the Page dictionary using the resources stored by WritePage; a page that was not
		/// written first throws KeyNotFoundException. /Contents refers to page.States, the same key
		/// WriteContents used. The link annotation objects are written only after this object is
		/// closed.
		/// </summary>
		private void WritePageObject(Page page, object parent)
		{		
			this.writer.BeginObject(page);
			this.writer.BeginDictionary();
			this.writer.Dictionary.AddName("/Type", "/Page");
			this.writer.Dictionary.AddReference("/Parent", parent);
			this.writer.Dictionary.AddRectangle("/MediaBox", page.BBox);
			this.writer.Dictionary.AddRectangle("/ArtBox", page.BBox);
			this.resources = this.pageResources[page];
			if (!this.resources.IsEmpty())
				this.writer.Dictionary.AddReference("/Resources", this.resources);
			// When transparency is allowed, each page declares an sRGB transparency group, and the
			// Writing handler makes sure that color space object is written.
			if (this.conformance.AllowsTransparency)
			{
				this.writer.Dictionary.BeginDictionary("/Group");
				this.writer.Dictionary.AddName("/S", "/Transparency");
				this.writer.Dictionary.AddReference("/CS", this.writer.sRGB);
				this.writer.GetEntry(this.writer.sRGB).Writing += PageResources.WriteColorSpace;
				this.writer.Dictionary.Close();
			}
			this.writer.Dictionary.AddReference("/Contents", page.States);
			if (this.conformance.AllowsAnnotations())
			{
				this.writer.Dictionary.BeginArray("/Annots");
				// The signature field is added only to the annotations of the page with index 0.
				if (this.signer != null && this.signer.IsEnabled && page.PageIndex == 0)
				{
					this.signer.SignedPage = page;
					this.writer.Array.AddReference(this.signer.WriteSignatureField(this.writer));
				}
				// Links are gathered per page through VisitLink, which also adds each link's
				// reference to /Annots (once), and are written out right after the page by
				// WriteLinks.
				this.links.Clear();
				page.VisitLinks(this);
				this.writer.Array.Close();
			}
			this.writer.Dictionary.Close();
			this.writer.EndObject();
			this.WriteLinks();
		}

		/// <summary>
		/// Writes the OCProperties dictionary under the key "/OCGs", then the default configuration
		/// under its own key. Each group is also registered on this.resources, which at this point
		/// belongs to the last page written.
		/// </summary>
		private void WriteOptionalContent()
		{
			if (!this.conformance.AllowsOptionalContent)
				return;
			if (this.context.OC.Groups.Count == 0)
				return;
			this.catalog.Add("/OCGs", null);
			this.writer.BeginObject("/OCGs");
			this.writer.BeginDictionary();
			this.writer.Dictionary.BeginArray("/OCGs");
			foreach (var group in this.context.OC.Groups)
			{
				this.writer.Array.AddReference(group);
				this.resources.AddOptionalContent(group);
			}
			this.writer.Array.Close();
			this.writer.Dictionary.AddReference("/D", this.context.OC.Default);
			this.writer.Dictionary.Close();
			this.writer.EndObject();
			var cfg = this.context.OC.Default;
			this.writer.BeginObject(cfg);
			this.writer.BeginDictionary();
			if (!string.IsNullOrEmpty(cfg.Name))
				this.writer.Dictionary.AddString("/Name", cfg.Name);
			if (!string.IsNullOrEmpty(cfg.Creator))
				this.writer.Dictionary.AddString("/Creator", cfg.Creator);

			// A null base state writes /Unchanged and false writes /OFF. True writes nothing.
			if (cfg.BaseState.HasValue)
			{
				if (!cfg.BaseState.Value)
					this.writer.Dictionary.AddName("/BaseState", "/OFF");
			}
			else
				this.writer.Dictionary.AddName("/BaseState", "/Unchanged");

			// Only the groups that differ from the base state are listed: /ON when the base is
			// off, /OFF when the base is on.
			if (cfg.BaseState == false && cfg.States != null)
			{
				this.writer.Dictionary.BeginArray("/ON");
				foreach (var pair in cfg.States)
					if(pair.Value)
						this.writer.Array.AddReference(pair.Key);
				this.writer.Array.Close();
			}

			if (cfg.BaseState == true && cfg.States != null)
			{
				this.writer.Dictionary.BeginArray("/OFF");
				foreach (var pair in cfg.States)
					if(!pair.Value)
						this.writer.Array.AddReference(pair.Key);
				this.writer.Array.Close();
			}

			if (cfg.Locked != null && cfg.Locked.Count != 0)
			{
				this.writer.Dictionary.BeginArray("/Locked");
				foreach (var group in cfg.Locked)
					this.writer.Array.AddReference(group);
				this.writer.Array.Close();
			}

			if (cfg.RadioGroups != null && cfg.RadioGroups.Count != 0)
			{
				this.writer.Dictionary.BeginArray("/RBGroups");
				foreach (var list in cfg.RadioGroups)
				{
					this.writer.Array.BeginArray();
					foreach(var group in list.Items)
						this.writer.Array.AddReference(group);
					this.writer.Array.Close();
				}
				this.writer.Array.Close();
			}

			if (cfg.AutoStates != null && cfg.AutoStates.Count != 0)
			{
				this.writer.Dictionary.BeginArray("/AS");
				foreach (var state in cfg.AutoStates)
				{
					this.writer.Array.BeginDictionary();
					this.writer.Dictionary.AddName("/Event", "/" + state.Event);
					this.writer.Dictionary.BeginArray("/OCGs");
					foreach (var group in state.Groups)
						this.writer.Array.AddReference(group);
					this.writer.Array.Close();
					this.writer.Dictionary.BeginArray("/Category");
					// A category is listed when its bit is clear in Filter. For example, a Filter
					// with only Print set produces every category except /Print.
					if ((state.Filter & UsageCategory.Export) == 0)
						this.writer.Array.AddName("/Export");
					if ((state.Filter & UsageCategory.Language) == 0)
						this.writer.Array.AddName("/Language");
					if ((state.Filter & UsageCategory.Print) == 0)
						this.writer.Array.AddName("/Print");
					if ((state.Filter & UsageCategory.User) == 0)
						this.writer.Array.AddName("/User");
					if ((state.Filter & UsageCategory.View) == 0)
						this.writer.Array.AddName("/View");
					if ((state.Filter & UsageCategory.Zoom) == 0)
						this.writer.Array.AddName("/Zoom");
					this.writer.Array.Close();
					this.writer.Dictionary.Close();
				}
				this.writer.Array.Close();
			}
			if (cfg.Order != null && cfg.Order.Items != null)
			{
				WriteOrder(cfg.Order);
			}
			this.writer.Dictionary.Close();
			this.writer.EndObject();
		}

		/// <summary>
		/// Adds the order entry's group reference to the enclosing array. Then, when it has a label
		/// or children, it opens a nested array (or the /Order array when no array is open yet),
		/// puts the label first as a string and recurses into the children.
		/// </summary>
		private void WriteOrder(OrderEntry order)
		{
			if (order.Group != null)
				this.writer.Array.AddReference(order.Group);
			if (!string.IsNullOrEmpty(order.Label) || (order.Items != null && order.Items.Count != 0))
			{
				if (this.writer.Array != null)
					this.writer.Array.BeginArray();
				else
					this.writer.Dictionary.BeginArray("/Order");
				if (!string.IsNullOrEmpty(order.Label))
					this.writer.Array.AddString(order.Label);
				foreach (var child in order.Items)
					WriteOrder(child);
				this.writer.Array.Close();
			}
		}

		/// <summary>
		/// Writes the named destinations as a flat /Names array of name/destination pairs, under
		/// the key "/Dests". Destinations stored as COS objects are saved as they are. The others
		/// point at their top position with /XYZ, and null left and zoom keep the viewer's current
		/// values. A destination with no positions is left out, name included.
		/// </summary>
		private void WriteDestinations()
		{
			if (this.context.NamedDestinations.Destinations.Count != 0)
			{
				if (!this.catalog.ContainsKey("/Names"))
				{
					this.catalog.Add("/Names", null);
				}
				this.writer.BeginObject("/Dests");
				this.writer.BeginDictionary();
				this.writer.Dictionary.BeginArray("/Names");
				foreach (var dst in this.context.NamedDestinations.Destinations)
				{
					if (dst is CosDestination)
					{
						writer.Array.AddString(dst.Label.Name);
						((CosDestination)dst).Value.Save(writer);
					}
					else if (dst.Positions.Count > 0)
					{
						this.writer.Array.AddString(dst.Label.Name);
						this.writer.Array.BeginArray();
						dst.TryGetTopPosition(out var page, out var point);
						this.writer.Array.AddReference(page);
						this.writer.Array.AddName("/XYZ");
						this.writer.Array.AddName("null");
						this.writer.Array.AddNumber(point.Top);
						this.writer.Array.AddName("null");
						this.writer.Array.Close();
					}
				}
				this.writer.Array.Close();
				this.writer.Dictionary.Close();
				this.writer.EndObject();
			}
		}

		/// <summary>
		/// Writes the outline root under the key "/Outlines", pointing at the first and last
		/// top-level items, and records it in the catalog. Nothing is written when bookmarks are
		/// off or empty.
		/// </summary>
		private void WriteOutlines()
		{
			if (!this.settings.UseBookmarks)
				return;
			if (this.context.Bookmarks.Items.Count == 0)
				return;
			this.writer.BeginObject("/Outlines");
			this.writer.BeginDictionary();
			this.writer.Dictionary.AddName("/Type", "/Outlines");
			this.writer.Dictionary.AddReference("/First", this.context.Bookmarks.Items[0]);
			this.writer.Dictionary.AddReference("/Last", this.context.Bookmarks.Items[this.context.Bookmarks.Items.Count-1]);
			this.writer.Dictionary.Close();
			this.writer.EndObject();
			this.catalog.Add("/Outlines", "/Outlines");
			this.WriteOutlineItems(this.context.Bookmarks, "/Outlines");
		}

		/// <summary>
		/// Writes one sibling level first, then recurses into each item's children with that item
		/// as parent. This order lets every /Prev, /Next, /First and /Last refer to keys written
		/// nearby.
		/// </summary>
		private void WriteOutlineItems(ObjectCollection bookmarks, object parent)
		{
			if (bookmarks.Items.Count == 0)
				return;
			for(int i = 0; i < bookmarks.Items.Count; i++)
			{
				var item = bookmarks.Items[i];
				if (item is CosBookmark)
				{
					var cosNode = item as CosBookmark;

					//set Parent
					var param = new PDFDict(cosNode.Dictionary.Document)
					{
						Target = parent
					};
					// The parent, previous and next links point at writer keys; the targets are
					// resolved when the dictionary is saved.
					cosNode.Dictionary["Parent"] = cosNode.Dictionary.Document.AddIndirect(param);

					//check Prev
					if (i != 0)
					{
						param = new PDFDict(cosNode.Dictionary.Document)
						{
							Target = bookmarks.Items[i - 1]
						};
						cosNode.Dictionary["Prev"] = cosNode.Dictionary.Document.AddIndirect(param);
					}

					//check Next
					if (i != bookmarks.Items.Count - 1)
					{
						param = new PDFDict(cosNode.Dictionary.Document)
						{
							Target = bookmarks.Items[i + 1]
						};
						cosNode.Dictionary["Next"] = cosNode.Dictionary.Document.AddIndirect(param);
					}
					//save Node
					this.writer.BeginObject(cosNode);
					cosNode.Dictionary.Save(this.writer);
					this.writer.EndObject();
				}
				else
				{
					this.writer.BeginObject(item);
					this.writer.BeginDictionary();
					this.writer.Dictionary.AddString("/Title", item.Title);
					var goTo = item.Marker as GotoPair;
					// A label that is a TagLayout links by name, any other GotoPair gets an
					// explicit /Dest, and any other marker is cast to UriAction, which throws for
					// other types.
					if (goTo != null && goTo.Label is TagLayout)
					{
						this.writer.Dictionary.AddString("/Dest", ((TagLayout)goTo.Label).Label.Name);
					}
					else if (goTo != null)
					{
						this.WriteExplicitDestination(goTo.Label as PageDestination);
					}
					else if (item.Marker != null)
					{
						this.writer.Dictionary.BeginDictionary("/A");
						this.writer.Dictionary.AddName("/S", "/URI");
						this.writer.Dictionary.AddString("/URI", ((UriAction)item.Marker).Uri);
						this.writer.Dictionary.Close();
					}
					this.writer.Dictionary.AddReference("/Parent", parent);
					if (i != 0)
					{
						this.writer.Dictionary.AddReference("/Prev", bookmarks.Items[i - 1]);
					}
					if (i != (bookmarks.Items.Count - 1))
					{
						this.writer.Dictionary.AddReference("/Next", bookmarks.Items[i + 1]);
					}
					if (item.Entries.Items.Count != 0)
					{
						this.writer.Dictionary.AddReference("/First", bookmarks.Items[i].Entries.Items[0]);
						this.writer.Dictionary.AddReference("/Last", bookmarks.Items[i].Entries.Items[bookmarks.Items[i].Entries.Items.Count - 1]);
						// /Count is the number of direct children; a positive value shows the item
						// open.
						this.writer.Dictionary.AddNumber("/Count", bookmarks.Items[i].Entries.Items.Count);
					}
					if (item.Color != null)
					{
						this.writer.Dictionary.BeginArray("/C");
						this.writer.Array.AddNumbers(bookmarks.Items[i].Color.Components);
						this.writer.Array.Close();
					}
					// /F style flags: 1 for italic, 2 for bold, 3 for both; other styles write
					// none.
					switch (item.Style)
					{
						case BookmarkStyle.Italic:
						this.writer.Dictionary.AddNumber("/F", 1);
						break;
						case BookmarkStyle.Bold:
						this.writer.Dictionary.AddNumber("/F", 2);
						break;
						case BookmarkStyle.BoldItalic:
						this.writer.Dictionary.AddNumber("/F", 3);
						break;
					}
					this.writer.Dictionary.Close();
					this.writer.EndObject();
				}
			}
			for (int i = 0; i < bookmarks.Items.Count; i++)
			{
				WriteOutlineItems(bookmarks.Items[i].Entries, bookmarks.Items[i]);
			}
		}

		/// <summary>
		/// Called by the TextRenderer for each run. It writes only the text state that changed,
		/// then the glyphs as Tj, or as TJ when adjustments are present. Spacing, scaling, rise and
		/// font size come from element [0] of each per-run array.
		/// </summary>
		private void OnTextRun(AffineTransform transform, TextRenderer.TextRun run)
		{
			// For a CollectionFont the font's own matrix is combined with the transform. A
			// positive stroke width switches this run to stroke rendering, restored at the end,
			// and the stroke color copies the fill color so the outline matches the fill.
			var outlineFont = run.Font as CollectionFont;
			if (outlineFont != null)
			{
				transform = AffineTransform.Multiply(transform, outlineFont.GetMatrix());
				if (outlineFont.StrokeWidth > 0)
				{
					if (this.states.Peek().PathState.LineWidth != outlineFont.StrokeWidth)
					{
						this.writer.Content.SetLineWidth(outlineFont.StrokeWidth);
						this.states.Peek().PathState.LineWidth = outlineFont.StrokeWidth;
					}
					this.writer.Content.SetTextRenderingMode(DrawingDefaults.Stroke);
				}
				this.ApplyStrokeColor(this.states.Peek().PathState.FillColor);
			}	
			if (transform != this.textMatrix)
			{
				// A different scale or rotation needs a full Tm. Otherwise only a Td by the offset
				// between the two matrices is written; for example, identity scale moving from
				// (100,700) to (100,686) writes Td 0 −14.
				if (transform.M11 != this.textMatrix.M11 || transform.M12 != this.textMatrix.M12 || transform.M21 != this.textMatrix.M21 || transform.M22 != this.textMatrix.M22)
					this.writer.Content.SetTextMatrix(transform);
				else
				{
					AffineTransform move = this.textMatrix.Invert().Multiply(transform);
					this.writer.Content.MoveText(move.OffsetX, move.OffsetY);
				}
				this.textMatrix = transform;
			}
			if (this.states.Peek().TextState.HorizontalScaling != run.HorizontalScaling[0])
			{
				// Tz takes a percentage, so a factor of 0.9 is written as 90.
				this.writer.Content.SetHorizontalScaling(run.HorizontalScaling[0] * 100);
				this.states.Peek().TextState.HorizontalScaling = run.HorizontalScaling[0];
			}
			if (this.states.Peek().TextState.CharacterSpacing != run.CharacterSpacing[0])
			{
				this.writer.Content.SetCharacterSpacing(run.CharacterSpacing[0]);
				this.states.Peek().TextState.CharacterSpacing = run.CharacterSpacing[0];
			}
			if (this.states.Peek().TextState.WordSpacing != run.WordSpacing[0])
			{
				this.writer.Content.SetWordSpacing(run.WordSpacing[0]);
				this.states.Peek().TextState.WordSpacing = run.WordSpacing[0];
			}
			if (this.states.Peek().TextState.Rise != run.Rise[0])
			{
				this.writer.Content.SetTextRise(run.Rise[0]);
				this.states.Peek().TextState.Rise = run.Rise[0];
			}
			if (this.states.Peek().TextState.FontName != this.resources.GetName((FontResource)run.Font) || this.states.Peek().TextState.FontSize != run.FontSize[0])
			{
				this.writer.Content.SetFont(this.resources.GetName((FontResource)run.Font), run.FontSize[0]);
				this.states.Peek().TextState.FontSize = run.FontSize[0];
				this.states.Peek().TextState.FontName = this.resources.GetName((FontResource)run.Font);
			}
			this.textMatrix = transform;

			int j;
			// Splits the text into chunks that each end just after a glyph with a non-zero
			// adjustment. Example "abc" with adjustments [0, 0.1, 0]: the first chunk is "ab",
			// followed by −100, then "c", giving [(ab)-100(c)] TJ. With no adjustments at all the
			// whole run is one chunk written with Tj.
			for (int i = 0; i < run.Text.Length; i = j)
			{
				for (j = i; j < run.Text.Length; j++)
				{
					if (j < run.Adjustments.Count)
					{
						if (run.Adjustments[j] != 0.0)
						{
							j++;
							break;
						}
						continue;
					}
					else
						j = run.Text.Length - 1;
				}
				if (i == 0)
				{
					if (j == run.Text.Length)
					{
						this.WriteGlyphs(run, i, j);
						this.writer.Buffer.Append(" Tj\r");
						break;
					}
					this.writer.Buffer.Append('[');
				}
				else if (j == run.Text.Length)
				{
					this.WriteGlyphs(run, i, j);
					this.writer.Buffer.Append("] TJ\n");
					break;
				}
				this.WriteGlyphs(run, i, j);
				// TJ numbers are in thousandths of text space and are subtracted from the
				// position, so an adjustment of 0.1 becomes −100 and widens the gap.
				this.writer.Buffer.Append(-(int)(run.Adjustments[j - 1] * 1000.0));
			}	
			if (outlineFont != null && outlineFont.StrokeWidth > 0)
				this.writer.Content.SetTextRenderingMode(this.states.Peek().TextState.RenderingMode);
		}

		/// <summary>
		/// The encoding of the whole run is chosen from its first glyph's font type, looking
		/// through to the parent of a collection font. Type1, Type1C and Type3 use literal strings,
		/// TrueType uses them only when ANSI encoding is on, and everything else is written as hex
		/// glyph codes. An empty range writes nothing.
		/// </summary>
		private void WriteGlyphs(TextRenderer.TextRun run, int from, int to)
		{
			FontFamilyNames fontType = run.Glyphs[0].Font.FontFamilyNames;
			if(fontType == FontFamilyNames.Collection)
				fontType = (run.Glyphs[0].Font as CollectionFont).Parent.FontFamilyNames;

			if (to > from)
			{
				bool literal;
				switch (fontType)
				{
					case FontFamilyNames.Type1:
					case FontFamilyNames.Type1C:
					case FontFamilyNames.Type3:
						literal = true;
						break;
					case FontFamilyNames.TrueType:
						literal = writer.settings.UseAnsiEncoding;
						break;
					default:
						literal = false;
						break;
				}
				if (literal)
				{
					writer.Buffer.Append('(');
					for (int index = from; index < to; ++index)
					{
						char ch = run.Text[index];
						// Parentheses and backslashes are escaped so they do not end the literal
						// string.
						if(ch == '(' || ch == ')' || ch == '\\')
							writer.Buffer.Append('\\');
						// Characters from 256 upward are dropped, and no-break space (160) is
						// written as a plain space.
						if (ch < 256)
						{
							if (ch == 160)
								ch = ' ';
							writer.Buffer.Append(ch);
						}
					}
					writer.Buffer.Append(')');
					return;
				}
				writer.Buffer.Append('<');
				for (int index = from; index < to; ++index)
				{
					var current = run.Glyphs[index];
					var code = current.GlyphCode;
					// A glyph whose code was never resolved falls back to its character code.
					if (code == -1)
						code = current.Character;
					writer.Buffer.AppendHex(code);
				}
				writer.Buffer.Append('>');
			}
		}

		/// <summary>
		/// Writes the embedded files name tree under the key "/EmbeddedFiles", pairing each name
		/// with its file specification. Files without data are skipped in both passes. Each
		/// specification points through /EF to a stream object keyed by the data stream, whose
		/// length is written afterwards, as with content streams.
		/// </summary>
		private void WriteEmbeddedFiles()
		{
			if (this.context.EmbeddedFiles == null || this.context.EmbeddedFiles.Items.Count == 0)
				return;
			if (!this.catalog.ContainsKey("/Names"))
				this.catalog.Add("/Names", null);
			this.writer.BeginObject("/EmbeddedFiles");
			this.writer.BeginDictionary();
			this.writer.Dictionary.BeginArray("/Names");
			string smallest = null;
			string largest = "";
			foreach (EmbeddedFile file in this.context.EmbeddedFiles.Items)
			{
				Stream data = file.Data;
				if (data != null)
				{
					this.writer.Array.AddString(file.Name);
					if (smallest == null)
						smallest = file.Name;
					if (file.Name.CompareTo(smallest) < 0)
						smallest = file.Name;
					if (file.Name.CompareTo(largest) > 0)
						largest = file.Name;
					this.writer.Array.AddReference(file);
				}
			}
			this.writer.Array.Close();
			this.writer.Dictionary.Close();
			this.writer.EndObject();
			foreach (EmbeddedFile file in this.context.EmbeddedFiles.Items)
			{
				Stream data = file.Data;
				if (data != null)
				{
					this.writer.BeginObject(file);
					this.writer.BeginDictionary();
					this.writer.Dictionary.AddName("/Type", "/Filespec");
					this.writer.Dictionary.AddString("/F", file.Name);
					this.writer.Dictionary.AddString("/Desc", file.Description);
					this.writer.Dictionary.BeginDictionary("/EF");
					this.writer.Dictionary.AddReference("/F", file.Data);
					this.writer.Dictionary.Close();
					this.writer.Dictionary.Close();
					this.writer.EndObject();
					this.writer.BeginObject(file.Data);
					this.writer.BeginDictionary();
					this.writer.Dictionary.BeginDictionary("/Params");
					// /Size appears only for seekable streams, because Length is available only
					// then.
					if (data.CanSeek)
						this.writer.Dictionary.AddNumber("/Size", data.Length);
					this.writer.Dictionary.Close();
					var length = new object();
					this.writer.Dictionary.AddReference("/Length", length);
					this.writer.Dictionary.Close();
					long written = this.writer.WriteStream(data, false, true);
					this.writer.EndObject();
					this.writer.BeginObject(length);
					this.writer.WriteNumber(written);
					this.writer.EndObject();
				}
			}
		}

		/// <summary>
		/// The default level has no output intent. Other levels mark the catalog entry and let the
		/// conformance object write its own intent objects.
		/// </summary>
		private void WriteOutputIntents()
		{
			if (conformance.Level == PdfConformance.Default)
				return;
			this.catalog.Add("/OutputIntents", null);
			this.conformance.Save(writer);
		}

		/// <summary>
		/// The catalog is written after every object it refers to by key has been recorded. Signing
		/// preparation runs between BeginObject and the dictionary. Page labels, the AcroForm and
		/// permissions are written inline. Metadata and the structure tree root follow once the
		/// catalog is closed.
		/// </summary>
		private void WriteCatalog()
		{
			this.writer.BeginObject(this.catalog);
			if (this.signer != null)
				this.signer.Prepare(this.writer, this.catalog);
			this.writer.BeginDictionary();
			this.writer.Dictionary.AddName("/Type", "/Catalog");
			this.writer.Dictionary.AddReference("/Pages", this.catalog["/Pages"]);
			if (this.conformance.MarkInfo)
			{
				this.writer.Dictionary.BeginDictionary("/MarkInfo");
				this.writer.Dictionary.AddBoolean("/Marked", true);
				this.writer.Dictionary.Close();
			}
			if (this.catalog.ContainsKey("/Outlines"))
			{
				this.writer.Dictionary.AddReference("/Outlines", this.catalog["/Outlines"]);
				// A document with outlines opens with the outline panel shown.
				this.writer.Dictionary.AddName("/PageMode", "/UseOutlines");
			}
			if (this.catalog.ContainsKey("/OutputIntents"))
			{
				this.writer.Dictionary.BeginArray("/OutputIntents");
				this.writer.Array.AddReference("/OutputIntents");
				this.writer.Array.Close();
			}
			if (this.catalog.ContainsKey("/AcroForm"))
			{
				this.writer.Dictionary.AddReference("/AcroForm", "/AcroForm");
			}
			if (this.catalog.ContainsKey("/Names"))
			{
				this.writer.Dictionary.BeginDictionary("/Names");
				if (this.context.NamedDestinations != null && this.context.NamedDestinations.Destinations.Count != 0)
				{
					this.writer.Dictionary.AddReference("/Dests", "/Dests");
				}
				if (this.context.EmbeddedFiles != null && this.context.EmbeddedFiles.Items.Count != 0)
				{
					this.writer.Dictionary.AddReference("/EmbeddedFiles", "/EmbeddedFiles");
				}
				this.writer.Dictionary.Close();
			}
			if (this.catalog.ContainsKey("/OCGs"))
			{
				this.writer.Dictionary.AddReference("/OCProperties", "/OCGs");
			}
			this.WritePageLabels();
			if (this.signer != null && this.signer.IsEnabled)
			{
				this.signer.WriteAcroForm(this.writer);
				if (this.signer.Signer.Type == PdfSigner.SignatureType.DocMDP)
					this.signer.WritePermissions(this.writer);
			}
			if (this.conformance.HasMetadata())
			{
				this.writer.Dictionary.AddReference("/Metadata", "/Metadata");
			}
			if (conformance.Level == PdfConformance.PdfA1a || 
				conformance.Level == PdfConformance.PdfA1b)
			{
				this.writer.Dictionary.AddReference("/StructTreeRoot", "/StructTreeRoot");
			}
			this.writer.Dictionary.Close();
			this.writer.EndObject();
			if (this.conformance.HasMetadata())
			{
				this.WriteMetadata();
			}
			this.WriteStructTreeRoot();
		}

		/// <summary>
		/// Writes /PageLabels inline. A plain or accepting numbering starts a new range only when
		/// its format or acceptance differs from the previous range; /St is Start + PageIndex and
		/// is left out when it equals 1 (for example, index 4 with Start 1 writes /St 5). Any other
		/// numbering gets a range for each page whose prefix is the page's full formatted label.
		/// </summary>
		private void WritePageLabels()
		{
			this.writer.Dictionary.BeginDictionary("/PageLabels");
			this.writer.Dictionary.BeginArray("/Nums");
			FormattedNumber.NumberFormat previous = null;
			bool previousAccepted = false;
			foreach (Page current in this.context.Pages)
			{
				bool accepted = current.Numbering.Accepts(current.PageIndex);
				if (current.Numbering.IsPlain || accepted)
				{
					if (previous == null || !previous.Equals(current.Numbering, 0) || accepted != previousAccepted)
					{
						this.writer.Array.AddNumber(current.PageIndex);
						this.writer.Array.BeginDictionary();
						if (current.Numbering is FormattedNumber.DecimalFormat)
							this.writer.Dictionary.AddName("/S", "/D");
						if (current.Numbering is FormattedNumber.RomanFormat)
							this.writer.Dictionary.AddName("/S", ((FormattedNumber.RomanFormat)current.Numbering).Uppercase ? "/R" : "/r");
						if (current.Numbering is FormattedNumber.RepeatedLetterFormat)
							this.writer.Dictionary.AddName("/S", ((FormattedNumber.RepeatedLetterFormat)current.Numbering).Uppercase ? "/A" : "/a");
						if (current.Numbering.Prefix != null)
							this.writer.Dictionary.AddString("/P", current.Numbering.Prefix);
						if (current.Numbering.Start + current.PageIndex != 1)
							this.writer.Dictionary.AddNumber("/St", current.Numbering.Start + current.PageIndex);
						this.writer.Dictionary.Close();
						previous = current.Numbering;
						previousAccepted = accepted;
					}
				}
				else
				{
					previousAccepted = false;
					this.writer.Array.AddNumber(current.PageIndex);
					this.writer.Array.BeginDictionary();
					this.writer.Dictionary.AddString("/P", current.Numbering.GetString(current.PageIndex));
					this.writer.Dictionary.Close();
					previous = current.Numbering;
				}
			}
			this.writer.Array.Close();
			this.writer.Dictionary.Close();
		}

		/// <summary>
		/// Fills an embedded XMP template chosen by resource name suffix and level, using the
		/// current time three times plus the level's part values, and writes it as the "/Metadata"
		/// stream with an indirect length. If no resource matches, nothing is written.
		/// </summary>
		private void WriteMetadata()
		{
			MemoryStream memoryStream = null;

			foreach (var resourceName in System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames())
			{
				if (resourceName.EndsWith("PDFA_metadata") && (conformance.Level == PdfConformance.PdfA1a || conformance.Level == PdfConformance.PdfA1b))
				{
					using (var xmpStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
					{
						var xmpData = new byte[xmpStream.Length];
						// Reads the whole resource in one call into a buffer the size of the
						// stream.
						xmpStream.Read(xmpData, 0, xmpData.Length);
						var xmp = Encoding.Default.GetString(xmpData);
						if (conformance.Level == PdfConformance.PdfA1a)
							xmp = string.Format(xmp, PdfObjectWriter.FormatXmpDate(DateTime.Now), PdfObjectWriter.FormatXmpDate(DateTime.Now), PdfObjectWriter.FormatXmpDate(DateTime.Now), "1", "A");
						else if (conformance.Level == PdfConformance.PdfA1b)
							xmp = string.Format(xmp, PdfObjectWriter.FormatXmpDate(DateTime.Now), PdfObjectWriter.FormatXmpDate(DateTime.Now), PdfObjectWriter.FormatXmpDate(DateTime.Now), "1", "B");
						else 
							throw new ArgumentException("Conformance level is invalid.");
						memoryStream = new MemoryStream(Encoding.Default.GetBytes(xmp));
					}	
				}
				if (resourceName.EndsWith("PDFX_metadata") && conformance.Level == PdfConformance.PdfX4)
				{
					using (var xmpStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
					{
						var xmpData = new byte[xmpStream.Length];
						xmpStream.Read(xmpData, 0, xmpData.Length);
						var xmp = Encoding.Default.GetString(xmpData);
						if (conformance.Level == PdfConformance.PdfX4)
							xmp = string.Format(xmp, PdfObjectWriter.FormatXmpDate(DateTime.Now), PdfObjectWriter.FormatXmpDate(DateTime.Now), PdfObjectWriter.FormatXmpDate(DateTime.Now), "name");
						memoryStream = new MemoryStream(Encoding.Default.GetBytes(xmp));
					}
				}
			}
			if (memoryStream != null)
			{
				this.writer.BeginObject("/Metadata");
				this.writer.BeginDictionary();
				this.writer.Dictionary.AddName("/Type", "/Metadata");
				this.writer.Dictionary.AddName("/Subtype", "/XML");
				var length = new object();
				this.writer.Dictionary.AddReference("/Length", length);
				this.writer.Dictionary.Close();
				long written = this.writer.WriteStream(memoryStream, false, true);
				this.writer.EndObject();
				this.writer.BeginObject(length);
				this.writer.WriteNumber(written);
				this.writer.EndObject();
			}
		}

		/// <summary>
		/// Writes the Info dictionary. Metadata from the render context wins; the configured
		/// metadata is used only when the context has none and it is enabled. Both dates are the
		/// document date, and the PDF/X version key is added for every level except Default and the
		/// PDF/A levels.
		/// </summary>
		private void WriteInfo()
		{
			this.writer.BeginObject("/Info");
			this.writer.BeginDictionary();
			string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			this.writer.Dictionary.AddString("/Producer", "Dalronia XML2PDF " + version);
			if (this.context.Metadata != null)
			{
				if (this.context.Metadata.Author != null)
					this.writer.Dictionary.AddString("/Author", this.context.Metadata.Author);
				if (this.context.Metadata.Subject != null)
					this.writer.Dictionary.AddString("/Subject", this.context.Metadata.Subject);
				if (this.context.Metadata.Keywords != null)
					this.writer.Dictionary.AddString("/Keywords", this.context.Metadata.Keywords);
			}
			else
			{
				var metadata = this.context.Configuration[ConfigurationKey.Metadata] as MetadataOptions;
				if (metadata != null && metadata.Enabled)
				{
					this.writer.Dictionary.AddString("/Title", metadata.Title);
					this.writer.Dictionary.AddString("/Author", metadata.Author);
					this.writer.Dictionary.AddString("/Subject", metadata.Subject);
					this.writer.Dictionary.AddString("/Keywords", metadata.Keywords);
				}
			}
			this.writer.Dictionary.AddDate("/ModDate", documentDate);
			this.writer.Dictionary.AddDate("/CreationDate", documentDate);
			switch (conformance.Level)
			{
				case PdfConformance.Default:
				case PdfConformance.PdfA1a:
				case PdfConformance.PdfA1b:
					break;
				default:
					this.writer.Dictionary.AddString("/GTS_PDFXVersion", this.conformance.Version);
					break;
			}
			this.writer.Dictionary.AddName("/Trapped", "/False");
			this.writer.Dictionary.Close();
			this.writer.EndObject();
		}

		/// <summary>
		/// Writes the standard security handler dictionary: version 2, revision 3, 128-bit key,
		/// with the owner and user keys as hex strings. The permission flags are cast to int, so
		/// set high bits come out negative; for example, 0xFFFFF0C0 is written as −3904.
		/// </summary>
		private void WriteEncryption(EncryptionDictionary encryption)
		{
			if (encryption == null)
				return;
			this.writer.BeginObject(encryption);
			this.writer.BeginDictionary();
			this.writer.Dictionary.AddName("/Filter", "/Standard");
			this.writer.Dictionary.AddNumber("/V", 2);
			this.writer.Dictionary.AddNumber("/Length", 128);
			this.writer.Dictionary.AddNumber("/R", 3);
			this.writer.Dictionary.AddHexString("/O", encryption.OwnerKey, false);
			this.writer.Dictionary.AddHexString("/U", encryption.UserKey, false);
			this.writer.Dictionary.AddNumber("/P", (int)encryption.Flags);
			this.writer.Dictionary.Close();
			this.writer.EndObject();
		}

		private void FillTrailer(PdfObjectWriter trailerWriter)
		{
			// The + 1 counts object 0, the head of the free list, which is not in the object list.
			trailerWriter.Dictionary.AddNumber("/Size", trailerWriter.Objects.Count + 1);
			trailerWriter.Dictionary.AddReference("/Root", this.catalog);
			if (this.Encryption != null)
				trailerWriter.Dictionary.AddReference("/Encrypt", this.Encryption);
			switch (conformance.Level)
			{
				case PdfConformance.Default:
				case PdfConformance.PdfX1a:
				case PdfConformance.PdfX1a2001:
				case PdfConformance.PdfX1a2003:
				case PdfConformance.PdfX32002:
				case PdfConformance.PdfX32003:
					// Keep this list in step with the levels for which WriteDocumentEnd calls
					// WriteInfo.
					trailerWriter.Dictionary.AddReference("/Info", "/Info");
					break;
				case PdfConformance.PdfX4:
				case PdfConformance.PdfA1a:
				case PdfConformance.PdfA1b:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			trailerWriter.Dictionary.BeginArray("/ID");
			// Both parts of /ID are the same hash, since the file is written in one go.
			trailerWriter.Array.AddHexString(this.documentId);
			trailerWriter.Array.AddHexString(this.documentId);
			trailerWriter.Array.Close();
		}

		/// <summary>
		/// PDF/A levels get an empty structure tree root, which the catalog references under this
		/// key.
		/// </summary>
		private void WriteStructTreeRoot()
		{
			if (this.conformance.Level != PdfConformance.PdfA1a && this.conformance.Level != PdfConformance.PdfA1b)
				return;
			this.writer.BeginObject("/StructTreeRoot");
			this.writer.BeginDictionary();
			this.writer.Dictionary.AddName("/Type", "/StructTreeRoot");
			this.writer.Dictionary.Close();
			this.writer.EndObject();
		}

		/// <summary>
		/// Walks the page's element tree before its content is written, resolving glyph codes for
		/// subsettable fonts when ResolveFontWidths is on. Groups and forms are walked recursively;
		/// other kinds need nothing.
		/// </summary>
		private static void PrepareFonts(Page page)
		{
			foreach (FormObject current in page.States)
				PrepareFonts(current.Content);
		}

		private static void PrepareFonts(DisposableGraphics cell)
		{
			switch (cell.Kind)
			{
				case GraphicsKind.Group:
					foreach (DisposableGraphics current in ((GroupElement)cell).Children)
						PrepareFonts(current);
					break;
				case GraphicsKind.Form:
					PrepareFonts(((FormGraphics)cell).Form.Content);
					break;
				case GraphicsKind.Text:
					TextElement textElement = (TextElement)cell;
					Dalronia.Text.TextObject textObject = textElement.Text.Start.Owner;
					// Clamps the end index to the glyph count, so a range that runs past the
					// glyphs stops at the last one.
					int endIndex = Math.Min(textElement.Text.End.Index, textObject.Glyphs.Count);
					// The glyphs from the start index up to, not including, the end index.
					for (int index = textElement.Text.Start.Index; index < endIndex; index++)
					{
						Dalronia.Text.TextObject.GlyphInfo info = textObject.Glyphs[index];
						// Only glyphs still at −1 are resolved, through the font's encoding from
						// the character.
						if (ResolveFontWidths && info.Font != null && info.GlyphCode == -1 && info.Font.CanSubset)
							info.GlyphCode = info.Font.Encoding.GetGlyph(info.Character);
					}
					break;
			}
		}

		/// <summary>
		/// Writes the link annotations gathered for the current page. /Rect is the bounding box of
		/// the transformed quadrilateral, /QuadPoints lists its four corners, /F 4 marks the
		/// annotation printable, and /Border 0 0 0 hides the frame. The target is a named
		/// destination, an explicit destination or a URI action, the last cast from the action.
		/// </summary>
		private void WriteLinks()
		{
			if (!this.conformance.AllowsAnnotations())
				return;
			foreach (var pair in this.links)
			{
				var link = pair.Key;
				this.writer.BeginObject(link);
				this.writer.BeginDictionary();
				this.writer.Dictionary.AddName("/Type", "/Annot");
				this.writer.Dictionary.AddName("/Subtype", "/Link");
				var position = link.Position;
				if (!AffineTransform.IsIdentity(pair.Value))
				{
					position = pair.Value.Transform(position);
				}
				this.writer.Dictionary.AddRectangle("/Rect", position.BBox);
				this.writer.Dictionary.AddNumber("/F", 4);
				this.writer.Dictionary.AddNumbers("/QuadPoints", new double[]{position.X0, position.Y0, position.X1, position.Y1, position.X2, position.Y2, position.X3, position.Y3});
				if (link.Action != null)
				{
					var goTo = link.Action as GotoPair;
					if (goTo != null)
					{
						if (goTo.Label is TagLayout)
						{
							this.writer.Dictionary.AddString("/Dest", ((TagLayout)goTo.Label).Label.Name);
						}
						else
						{
							this.WriteExplicitDestination(goTo.Label as PageDestination);
						}
					}
					else
					{
						this.writer.Dictionary.BeginDictionary("/A");
						this.writer.Dictionary.AddName("/S", "/URI");
						this.writer.Dictionary.AddString("/URI", ((UriAction)link.Action).Uri);
						this.writer.Dictionary.Close();
					}
				}
				if (link.OptionalContent != null)
				{
					this.writer.Dictionary.AddReference("/OC", link.OptionalContent);
					// The link's optional content group is also registered on the current page's
					// resources.
					this.resources.AddOptionalContent(link.OptionalContent);
				}
				this.writer.Dictionary.AddNumbers("/Border", new double[]{0, 0, 0});
				this.writer.Dictionary.Close();
				this.writer.EndObject();
			}
		}

		/// <summary>
		/// The /Dest array of an explicit destination, for links and bookmarks alike.
		/// </summary>
		private void WriteExplicitDestination(PageDestination bookmark)
		{
			this.writer.Dictionary.BeginArray("/Dest");
			if (bookmark != null)
			{
				this.writer.Array.AddReference(bookmark.Page);
				// Each fit mode writes only the coordinates it takes; /FitR, for example, writes
				// left, bottom, right and top. An unlisted mode leaves just the page reference.
				switch (bookmark.PageMode)
				{
					case PageDestination.DestinationMode.Fit:
						this.writer.Array.AddName("/Fit");
						break;
					case PageDestination.DestinationMode.FitB:
						this.writer.Array.AddName("/FitB");
						break;
					case PageDestination.DestinationMode.FitBH:
						this.writer.Array.AddName("/FitBH");
						this.writer.Array.AddNumber(bookmark.Top);
						break;
					case PageDestination.DestinationMode.FitBV:
						this.writer.Array.AddName("/FitBV");
						this.writer.Array.AddNumber(bookmark.Left);
						break;
					case PageDestination.DestinationMode.FitH:
						this.writer.Array.AddName("/FitH");
						this.writer.Array.AddNumber(bookmark.Top);
						break;
					case PageDestination.DestinationMode.FitR:
						this.writer.Array.AddName("/FitR");
						this.writer.Array.AddNumber(bookmark.Left);
						this.writer.Array.AddNumber(bookmark.Bottom);
						this.writer.Array.AddNumber(bookmark.Right);
						this.writer.Array.AddNumber(bookmark.Top);
						break;
					case PageDestination.DestinationMode.FitV:
						this.writer.Array.AddName("/FitV");
						this.writer.Array.AddNumber(bookmark.Left);
						break;
					case PageDestination.DestinationMode.XYZ:
						this.writer.Array.AddName("/XYZ");
						this.writer.Array.AddNumber(bookmark.Left);
						this.writer.Array.AddNumber(bookmark.Top);
						this.writer.Array.AddNumber(bookmark.Zoom);
						break;
				}
			}
			else
				throw new InvalidOperationException("Invaild explicit destination");
			this.writer.Array.Close();
		}

		/// <summary>
		/// Temporarily swaps in the given resources, writes a single form object through a stream
		/// in the same way as WriteContent, and returns the measured byte count, restoring the
		/// previous resources afterwards.
		/// </summary>
		internal long MeasureElementLength(FormObject formObject, PageResources pageResources)
		{
			PageResources previous = this.resources;
			this.resources = pageResources;
			this.writer.BeginStream();
			long start = this.outputStream.Position + this.writer.Buffer.Length;
			this.writer.BeginData(false);
			this.WriteFormObject(formObject);
			this.writer.EndData();
			int contentLength = (int)(this.outputStream.Position + this.writer.Buffer.Length - start);
			this.writer.Buffer.Append('\r');
			this.writer.EndStream();
			this.resources = previous;
			return contentLength;
		}

		/// <summary>
		/// Same swap as above, writing a whole collection through WriteContent.
		/// </summary>
		internal long MeasureCollectionLength(FormObjectCollection objects, PageResources pageResources)
		{
			PageResources previous = this.resources;
			this.resources = pageResources;
			long result = this.WriteContent(objects);
			this.resources = previous;
			return result;
		}

		internal void AddStreamFilters(StreamKind kind)
		{
			// With no filters registered, which is the case after WriteDocumentEnd clears them,
			// streams are written unfiltered.
			if (this.filters.Count == 0)
				return;
			foreach (var current in PdfDocumentWriter.GetStreamFilters(kind, null))
			{
				if (this.filters.ContainsKey(current))
					this.writer.Filters.Add(this.filters[current]);
				else
					this.writer.Filters.Add(this.filters["default"]);
			}
		}
		#endregion

		public bool SupportsAppend
		{
			get { return false; }
		}

		/// <summary>
		/// Called while WritePageObject has the /Annots array open, so the reference goes into that
		/// array. The link itself is written later by WriteLinks.
		/// </summary>
		public void VisitLink(Link link, AffineTransform transform)
		{
			this.links.Add(new KeyValuePair<Link, AffineTransform>(link, transform));
			this.writer.Array.AddReference(link);
		}	

		/// <summary>
		/// Builds the six-letter tag that font subsets are prefixed with. The seed is the document
		/// date's ticks plus the character codes of the document font name, truncated to int. Each
		/// of six draws picks a letter from A to Z, followed by '+', giving the form "ABCDEF+". The
		/// same date and font therefore produce the same prefix.
		/// </summary>
		string FontSaveOptions.GetSubsetPrefix()
		{
			long seed = this.documentDate.Ticks;
			if (this.documentFont != null)
			{
				string fontName = this.documentFont.FontName;
				for (int i = 0; i < fontName.Length; i++)
				{
					char c = fontName[i];
					seed += c;
				}
			}
			Random random = new Random((int)seed);
			string text = "";
			for (int j = 0; j < 6; j++)
				text += ((char)(65 + random.Next(26))).ToString();
			text += '+';
			return text;
		}

		DateTime FontSaveOptions.DocumentDate
		{
			// The date chosen in CreateDocumentId, shared with the font saving code.
			get { return this.documentDate; }
		}
	}
}
