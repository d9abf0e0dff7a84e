/*
 * Abstract base for color spaces: each subclass reports its kind, component count and validity,
 * converts colors to and from a standard form, and defines its own equality.
 */
using System;

namespace Dalronia.Drawing.Colors
{
	abstract partial class ColorSpace : IEquatable<ColorSpace>
	{
		protected double[] components;

		#region Properties

		public abstract ColorSpaceKind Type { get; }

		public abstract int ComponentCount { get; }
		public abstract bool IsValid { get; }

		#endregion

		#region Methods

        public abstract Color2 ToStandard(Color2 color);
        public abstract Color2 FromStandard(Color2 color);

        public abstract bool Equals(ColorSpace other);
        public abstract override int GetHashCode();

        protected ColorSpace(params double[] components)
        {
            // Keeps the caller's array itself when one is passed, so later changes to it show
            // through here.
            this.components = components;
        }

		#endregion

		#region Public methods

		public virtual ColorSpace Alternate
        {
            get { return null; }
        }

        public virtual ColorSpace Inverse
        {
            get { return null; }
        }

		/// <summary>
		/// Sealed so every comparison goes through the typed Equals; a non-ColorSpace argument
		/// arrives there as null.
		/// </summary>
		public sealed override bool Equals(object obj)
		{
            return Equals(obj as ColorSpace);
        }

		#endregion
	}
}
