using System.Collections.Generic;

namespace Dalronia.PDF.Cos
{
	internal sealed class PDFArray : PDFObject
	{
		/// <summary>
		/// The items as they stand, references unresolved.
		/// </summary>
		internal readonly List<PDFObject> Items = new List<PDFObject>();

		internal int Count
		{
			get { return this.Items.Count; }
		}

		internal void Add(PDFObject item)
		{
			this.Items.Add(item);
		}

		/// <summary>
		/// The item at the index with its reference resolved.
		/// </summary>
		internal PDFObject Get(int index)
		{
			return this.Items[index].Resolve();
		}

		/// <summary>
		/// The resolved items read as numbers; an item that is not a number reads as 0.
		/// </summary>
		internal double[] ToNumbers()
		{
			double[] values = new double[this.Items.Count];
			for (int i = 0; i < values.Length; i++)
			{
				PDFNumber number = this.Get(i) as PDFNumber;
				values[i] = number == null ? 0 : number.Value;
			}
			return values;
		}

		internal override void Save(PdfObjectWriter writer)
		{
			writer.BeginArray();
			foreach (PDFObject item in this.Items)
				item.Save(writer);
			writer.Array.Close();
		}
	}
}
