namespace Dalronia.Mapping
{
	/// <summary>
	/// One font of a font collection; its program is the collection's, held by the parent.
	/// </summary>
	internal abstract class CollectionFont : Font
	{
		private readonly Font parent;

		protected CollectionFont(Font parent) : base(null)
		{
			this.parent = parent;
			family = FontFamilyNames.CollectionFont;
		}

		public Font Parent
		{
			get { return parent; }
		}
	}
}
