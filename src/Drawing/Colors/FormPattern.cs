using System;
using Dalronia.Export.Svg;

namespace Dalronia.Drawing.Colors {
    /// <summary>
    /// A tiling pattern: the cell's drawing repeated over the painted area, placed by the
    /// transform.
    /// </summary>
    internal class FormPattern : ColorSpace {
        /// <summary>
        /// In which directions the cell repeats.
        /// </summary>
        internal enum PatternMatrix {
            Tile,
            TileX,
            TileY,
            TileXY
        }

        private readonly StatefulGraphics cell;
        private readonly BoundingBox bounds;
        private readonly PatternMatrix tiling;
        private readonly AffineTransform transform;

        public FormPattern(StatefulGraphics cell, BoundingBox bounds, PatternMatrix tiling, AffineTransform transform) {
            this.cell = cell;
            this.bounds = bounds;
            this.tiling = tiling;
            this.transform = transform;
        }

        public StatefulGraphics Cell {
            get { return cell; }
        }

        /// <summary>
        /// The size of one tile.
        /// </summary>
        public BoundingBox Bounds {
            get { return bounds; }
        }

        public PatternMatrix TilingType {
            get { return tiling; }
        }

        /// <summary>
        /// The colour the cell fills with unless it sets its own.
        /// </summary>
        public Color2 BaseColor {
            get { return cell.State.Fill.color; }
        }

        public override ColorSpaceKind Type {
            get { return ColorSpaceKind.Pattern; }
        }

        public override int ComponentCount {
            get { return 0; }
        }

        public override bool IsValid {
            get { return cell != null; }
        }

        /// <summary>
        /// A drawing has no single colour.
        /// </summary>
        public override Color2 ToStandard(Color2 color) {
            throw new NotSupportedException();
        }

        public override Color2 FromStandard(Color2 color) {
            throw new NotSupportedException();
        }

        public override bool Equals(ColorSpace other) {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() {
            return cell == null ? 0 : cell.GetHashCode();
        }
    }
}
