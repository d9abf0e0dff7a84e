/*
 * Turns drawing calls into PDF content-stream text. Each ContentWriter method writes its operands
 * as space-separated tokens through the owning PdfObjectWriter's Write, with numbers formatted by
 * FormatNumber, then the operator name and a line end, all into the shared Buffer. The writer
 * keeps no state besides its owner, so the caller must nest graphics states, pair text objects and
 * frame the stream around this text. Content creates one ContentWriter per PdfObjectWriter on
 * first use. The owner-taking constructor ties an object writer to a document writer, its output
 * settings and the owner's encryption.
 */
using Dalronia.Configuration;
using Dalronia.Drawing;

namespace Dalronia.PDF
{
	internal partial class PdfObjectWriter
	{
		/// <summary>
		/// Writes content-stream operators into Buffer, each on a line of its own after its
		/// operands; names are given with their slash.
		/// </summary>
		internal class ContentWriter
		{
			/// <summary>
			/// All output goes through this object writer, so operators share its Buffer and its
			/// rule for spacing tokens.
			/// </summary>
			private readonly PdfObjectWriter writer;

			internal ContentWriter(PdfObjectWriter writer)
			{
				this.writer = writer;
			}

			/// <summary>
			/// With no operands only the name is written; MoveTo(10, 20.5) writes the tokens 10 and
			/// 20.5, then the operator name.
			/// </summary>
			private void Operator(string name, params double[] operands)
			{
				foreach (double operand in operands)
					this.writer.Write(FormatNumber(operand));
				this.writer.Write(name);
				// The line end lets the next operand start without a leading space, since Write
				// adds none after a line end.
				this.writer.Buffer.Append('\n');
			}

			/// <summary>
			/// The operand is a ready token, such as a resource name with its slash, written
			/// unchanged before the operator.
			/// </summary>
			private void Operator(string name, string operand)
			{
				this.writer.Write(operand);
				this.Operator(name);
			}

			private void Operator(string name, AffineTransform t)
			{
				// The six entries go in the PDF matrix order a b c d e f.
				this.Operator(name, t.M11, t.M12, t.M21, t.M22, t.OffsetX, t.OffsetY);
			}

			public void MoveTo(double x, double y) { this.Operator(PdfOperators.MoveTo, x, y); }
			public void LineTo(double x, double y) { this.Operator(PdfOperators.LineTo, x, y); }
			public void Rectangle(double x, double y, double width, double height) { this.Operator(PdfOperators.AppendRectangle, x, y, width, height); }
			public void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3) { this.Operator(PdfOperators.CurveTo, x1, y1, x2, y2, x3, y3); }
			public void ClosePath() { this.Operator(PdfOperators.ClosePath); }

			public void EndPath() { this.Operator(PdfOperators.EndPath); }
			public void Stroke() { this.Operator(PdfOperators.StrokePath); }
			public void Fill() { this.Operator(PdfOperators.FillPath); }
			public void FillEvenOdd() { this.Operator(PdfOperators.FillPathEvenOdd); }
			public void B() { this.Operator(PdfOperators.B); }
			public void FillStrokeEvenOdd() { this.Operator(PdfOperators.FillStrokeEvenOdd); }
			public void W() { this.Operator(PdfOperators.W); }
			public void ClipEvenOdd() { this.Operator(PdfOperators.ClipEvenOddNoFill); }

			public void SaveState() { this.Operator(PdfOperators.SaveState); }
			public void RestoreState() { this.Operator(PdfOperators.RestoreState); }
			public void Concat(AffineTransform transform) { this.Operator(PdfOperators.ConcatMatrix, transform); }
			public void SetGraphicsState(string name) { this.Operator(PdfOperators.SetExtGState, name); }
			public void DrawXObject(string name) { this.Operator(PdfOperators.PaintXObject, name); }

			/// <summary>
			/// A comment line; line breaks in the text become spaces.
			/// </summary>
			public void Comment(string text)
			{
				// Without the replacement, text after a line break would fall outside the comment
				// and be read as content.
				this.writer.Buffer.Append('%').Append(text.Replace('\r', ' ').Replace('\n', ' ')).Append('\n');
			}

			public void BeginOptionalContent(string name)
			{
				// Pair each call with EndOptionalContent; the /OC tag and the name are the
				// operator's two operands.
				this.writer.Write("/OC");
				this.Operator(PdfOperators.BeginMarkedContent, name);
			}

			public void EndOptionalContent() { this.Operator(PdfOperators.EndMarkedContent); }

			public void SetFillColorSpace(string name) { this.Operator(PdfOperators.SetFillColorSpace, name); }
			public void SetFillColor(double[] components) { this.Operator(PdfOperators.SetFillColor, components); }
			public void SetFillColor(string pattern) { this.Operator(PdfOperators.SetFillColor, pattern); }
			public void SetFillRgb(double[] components) { this.Operator(PdfOperators.SetRgbFill, components); }
			public void SetFillCmyk(double[] components) { this.Operator(PdfOperators.SetCmykFill, components); }
			public void SetFillGray(double[] components) { this.Operator(PdfOperators.SetGrayFill, components); }
			public void SetStrokeColorSpace(string name) { this.Operator(PdfOperators.SetStrokeColorSpace, name); }
			public void SetStrokeColor(double[] components) { this.Operator(PdfOperators.SetStrokeColor, components); }
			public void SetStrokeColor(string pattern) { this.Operator(PdfOperators.SetStrokeColor, pattern); }
			public void SetStrokeRgb(double[] components) { this.Operator(PdfOperators.SetRgbStroke, components); }
			public void SetStrokeCmyk(double[] components) { this.Operator(PdfOperators.SetCmykStroke, components); }
			public void SetStrokeGray(double[] components) { this.Operator(PdfOperators.SetGrayStroke, components); }

			public void SetLineWidth(double width) { this.Operator(PdfOperators.SetLineWidth, width); }
			/// <summary>
			/// The int is widened to double, and FormatNumber writes whole values without a
			/// fraction, so cap 1 comes out as 1.
			/// </summary>
			public void SetLineCap(int cap) { this.Operator(PdfOperators.SetLineCap, cap); }
			public void SetLineJoin(int join) { this.Operator(PdfOperators.SetLineJoin, join); }
			public void SetMiterLimit(double limit) { this.Operator(PdfOperators.SetMiterLimit, limit); }

			/// <summary>
			/// The dash lengths in an array, then the phase (the style's last entry).
			/// </summary>
			public void SetDash(DashStyle style)
			{
				// For dashes {3, 2, 1} the array holds 3 and 2 and the phase is 1; {4} gives an
				// empty array with phase 4; an empty style gives an empty array with phase 0.
				double[] dashes = style.Dashes;
				this.writer.BeginArray();
				for (int i = 0; i < dashes.Length - 1; i++)
					this.writer.Write(FormatNumber(dashes[i]));
				// Array is not null here because BeginArray has just pushed an array; Close pops
				// it and writes the bracket.
				this.writer.Array.Close();
				this.Operator(PdfOperators.SetDashPattern, dashes.Length == 0 ? 0 : dashes[dashes.Length - 1]);
			}

			public void BeginText() { this.Operator(PdfOperators.BeginText); }
			public void EndText() { this.Operator(PdfOperators.EndText); }

			/// <summary>
			/// Tr 0 fills, 1 strokes, 2 does both and 3 neither.
			/// </summary>
			public void SetTextRenderingMode(DrawingDefaults mode)
			{
				// Other bits of mode are ignored, so only the presence of Fill and Stroke chooses
				// the mode.
				bool fill = (mode & DrawingDefaults.Fill) != 0, stroke = (mode & DrawingDefaults.Stroke) != 0;
				this.Operator(PdfOperators.SetTextRenderingMode, fill ? (stroke ? 2 : 0) : (stroke ? 1 : 3));
			}

			public void SetTextMatrix(AffineTransform transform) { this.Operator(PdfOperators.SetTextMatrix, transform); }
			public void MoveText(double x, double y) { this.Operator(PdfOperators.MoveText, x, y); }
			/// <summary>
			/// The value is a percentage: 100 leaves glyph widths unscaled and 50 halves them.
			/// </summary>
			public void SetHorizontalScaling(double percent) { this.Operator(PdfOperators.SetHorizontalScaling, percent); }
			public void SetCharacterSpacing(double spacing) { this.Operator(PdfOperators.SetCharacterSpacing, spacing); }
			public void SetWordSpacing(double spacing) { this.Operator(PdfOperators.SetWordSpacing, spacing); }
			public void SetTextRise(double rise) { this.Operator(PdfOperators.SetTextRise, rise); }

			public void SetFont(string name, double size)
			{
				// The font resource name comes before the size, so SetFont("/F1", 12) gives the
				// tokens /F1 and 12, then the operator.
				this.writer.Write(name);
				this.Operator(PdfOperators.SetFont, size);
			}
		}

		/// <summary>
		/// Created by Content on first use.
		/// </summary>
		private ContentWriter content;

		/// <summary>
		/// The document writer this writes for; null for a save of an opened document.
		/// </summary>
		internal readonly PdfDocumentWriter Owner;

		/// <summary>
		/// Encrypts with the owner's encryption dictionary, when it has one.
		/// </summary>
		internal PdfObjectWriter(PdfDocumentWriter owner, PDFBufferedStream stream, PdfOutputSettings settings) : this(stream)
		{
			// The chained constructor has already set the stream and the dictionary and array
			// writers.
			this.Owner = owner;
			this.settings = settings;
			// A null Encryption leaves encryption off, since BeginObject encrypts only when this
			// field is set.
			this.encryption = owner.Encryption;
		}

		internal ContentWriter Content
		{
			get
			{
				// Sharing one instance is harmless because ContentWriter holds nothing but its
				// owner.
				if (this.content == null)
					this.content = new ContentWriter(this);
				return this.content;
			}
		}
	}
}
