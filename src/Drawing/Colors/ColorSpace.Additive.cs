namespace Dalronia.Drawing.Colors
{
	abstract partial class ColorSpace
	{
		/// <summary>
		/// Whether colours of this space mix additively, as light does; true unless a space says
		/// otherwise.
		/// </summary>
		public virtual bool IsAdditive
		{
			get { return true; }
		}
	}
}
