namespace Dalronia.Drawing.Colors
{
	using System;
	using Dalronia.Export.Svg;

	/// <summary>
	/// A tiling pattern: a cell drawn once and repeated over the painted area.
	/// </summary>
	internal class FormPattern : ColorSpace
	{
		/// <summary>
		/// How tiles follow each other: as they are, or mirrored across x, y or both.
		/// </summary>
		public enum PatternMatrix
		{
			Tile,
			TileX,
			TileY,
			TileXY
		}

		private readonly StatefulGraphics cell;
		private readonly BoundingBox bounds;
		private readonly PatternMatrix tilingType;

		/// <summary>
		/// The transform of the pattern space is not kept: tiles are laid from the origin of the
		/// space they fill.
		/// </summary>
		public FormPattern(StatefulGraphics cell, BoundingBox bounds, PatternMatrix tilingType, AffineTransform transform)
		{
			this.cell = cell;
			this.bounds = bounds;
			this.tilingType = tilingType;
		}

		public StatefulGraphics Cell
		{
			get { return cell; }
		}

		/// <summary>
		/// The size of one tile.
		/// </summary>
		public BoundingBox Bounds
		{
			get { return bounds; }
		}

		public PatternMatrix TilingType
		{
			get { return tilingType; }
		}

		/// <summary>
		/// The colour the cell fills with unless it sets its own; it stands for the pattern where
		/// one colour is needed.
		/// </summary>
		public Color2 BaseColor
		{
			get { return cell.State.Fill.color; }
		}

		public override ColorSpaceKind Type
		{
			get { return ColorSpaceKind.Pattern; }
		}

		public override int ComponentCount
		{
			get { return 0; }
		}

		public override bool IsValid
		{
			get { return cell != null; }
		}

		public override Color2 ToStandard(Color2 color)
		{
			return BaseColor.ColorSpace.ToStandard(BaseColor);
		}

		public override Color2 FromStandard(Color2 color)
		{
			throw new NotSupportedException();
		}

		public override bool Equals(ColorSpace other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}
	}
}
