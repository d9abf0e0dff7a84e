using System.Collections.Generic;

namespace Dalronia.Mapping
{
	/// <summary>
	/// The weight names a face answers to, each with the penalty of matching it by that name (0 for
	/// a name that fits as well as the face's own).
	/// </summary>
	internal class WidthAdjustmentList : List<KeyValuePair<GlyphNames, int>>
	{
		public void Add(GlyphNames name)
		{
			Add(name, 0);
		}

		public void Add(GlyphNames name, int penalty)
		{
			Add(new KeyValuePair<GlyphNames, int>(name, penalty));
		}
	}
}
