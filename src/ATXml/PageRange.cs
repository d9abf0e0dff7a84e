using System;
using System.Collections.Generic;

namespace Dalronia.ATXml
{
	/// <summary>
	/// A run of pages, numbered from 1, from first to last; pages past the document's end are
	/// left out.
	/// </summary>
	public class PageRange
	{
		private readonly int first;
		private readonly int last;

		public PageRange(int first, int last)
		{
			this.first = first;
			this.last = last;
		}

		internal IEnumerable<int> GetPageNumbers(int pageCount)
		{
			for (int page = first; page <= Math.Min(last, pageCount); page++)
			{
				yield return page;
			}
		}
	}
}
