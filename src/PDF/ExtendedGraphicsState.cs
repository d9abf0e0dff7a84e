/*
 * Holds a fill alpha, a stroke alpha and an optional soft mask. Equals and GetHashCode compare
 * states by value, and Name is generated from the alphas. Save writes the state as an /ExtGState
 * dictionary.
 */
using System.Text;
using Dalronia.Export.Svg;

namespace Dalronia.PDF
{
	/// <summary>
	/// Describes a PDF extended graphics state with fill and stroke transparency.
	/// </summary>
	internal class ExtendedGraphicsState
	{
		private StatefulGraphics mask;
		private string name;
		private double fillAlpha = 1.0;
		private double strokeAlpha = 1.0;

		public ExtendedGraphicsState(double fillAlpha, double strokeAlpha, StatefulGraphics mask)
		{
			this.fillAlpha = fillAlpha;
			this.strokeAlpha = strokeAlpha;
			this.mask = mask;
		}

		/// <summary>
		/// Example: fill 0.5 and stroke 1 give "ca0.5_CA1"; the numbers use default double
		/// formatting, which follows the current culture.
		/// </summary>
		private void BuildName()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("ca" + fillAlpha);

			if (builder.Length != 0)
			{
				builder.Append('_');
			}

			builder.Append("CA" + strokeAlpha);
			name = builder.ToString();
		}

		public string Name
		{
			get
			{
				// Rebuilt on every read, so the name reflects any alpha set since the last call.
				BuildName();
				return name;
			}
		}

		public double FillAlpha
		{
			get { return fillAlpha; }
			set { fillAlpha = value; }
		}

		public double StrokeAlpha
		{
			get { return strokeAlpha; }
			set { strokeAlpha = value; }
		}

		public StatefulGraphics Mask
		{
			get { return mask; }
			set { mask = value; }
		}

		public override bool Equals(object obj)
		{
			ExtendedGraphicsState other = obj as ExtendedGraphicsState;

			if (other == null)
				return false;

			if (fillAlpha != other.fillAlpha)
				return false;

			if (strokeAlpha != other.strokeAlpha)
				return false;

			// Masks are compared with Equals when this state has one. Two null masks match, and a
			// null mask never matches a non-null one.
			if (mask != null && !mask.Equals(other.mask))
				return false;

			if (mask == null && other.Mask != null)
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			if (mask != null)
			{
				// Example: fill 0.5 and stroke 1 with no mask give 500000000 + 1000000 =
				// 501000000.
				return (int)(fillAlpha * 1e9 + strokeAlpha * 1e6 + mask.GetHashCode());
			}

			return (int)(fillAlpha * 1e9 + strokeAlpha * 1e6);
		}

		internal void Save(PdfObjectWriter writer)
		{
			writer.BeginDictionary();
			writer.Dictionary.AddName("/Type", "/ExtGState");
			writer.Dictionary.AddNumber("/ca", fillAlpha);
			writer.Dictionary.AddNumber("/CA", strokeAlpha);
			writer.Dictionary.AddName("/BM", "/Compatible");
			writer.Dictionary.AddBoolean("/AIS", false);
			writer.Dictionary.AddBoolean("/OP", false);
			writer.Dictionary.AddBoolean("/op", false);
			writer.Dictionary.AddBoolean("/SA", true);
			writer.Dictionary.AddNumber("/OPM", 1);

			// Without a mask, /SMask is written as /None instead of being left out.
			if (mask != null)
			{
				writer.Dictionary.AddReference("/SMask", mask);
			}
			else
			{
				writer.Dictionary.AddName("/SMask", "/None");
			}

			writer.Dictionary.Close();
		}
	}
}
