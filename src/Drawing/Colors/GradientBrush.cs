/*
 * Models a gradient as a ColorSpace with no components. It holds two GradientOrigins (a point, or
 * a circle when radial), an interpolation type, a transform, and GradientStops keyed by offset in
 * a SortedList, so Stops and NormalizeStops always see stops in ascending offset. Each stop has a
 * colour for its incoming side and one for its outgoing side, which lets a sharp colour change sit
 * at a single offset. NormalizeStops merges stops that lie within 1e-4 of each other into new
 * objects. Equality is by reference only.
 */
using System.Collections.Generic;
using System;

namespace Dalronia.Drawing.Colors
{
    #region GradientBrush

    internal partial class GradientBrush : ColorSpace
    {
        private readonly GradientOrigin end;
        private readonly ShadingParams.ShadingType interpolation;
        /// <summary>
        /// AddStop uses SortedList.Add, which throws ArgumentException on a duplicate offset. The
        /// stop-list constructor uses the indexer, so a later stop at the same offset replaces the
        /// earlier one.
        /// </summary>
        private readonly SortedList<double, GradientStop> stops;
        private GradientOrigin start;
        private AffineTransform transform;

        public GradientBrush(GradientOrigin start, Color2 startColor, GradientOrigin end, Color2 endColor,
            ShadingParams.ShadingType type, AffineTransform transform)
            : base(new double[0])
        {
            this.start = start;
            this.end = end;
            // This constructor replaces a null transform with a new AffineTransform; the stop-list
            // constructor stores whatever it is given, null included.
            this.transform = transform ?? new AffineTransform();
            this.interpolation = type;
            this.stops = new SortedList<double, GradientStop>();
            // The start stop gets only an outgoing colour and the end stop only an incoming one,
            // since nothing lies before 0 or after 1.
            this.AddStop(0.0, null, startColor);
            this.AddStop(1.0, endColor, null);
        }

        public GradientBrush(GradientOrigin start, GradientOrigin end,  ShadingParams.ShadingType type, 
            IEnumerable<GradientStop> stops, AffineTransform transform)
            : base(new double[0])
        {
            this.start = start;
            this.end = end;
            this.interpolation = type;

            this.stops = new SortedList<double, GradientStop>();
            if (stops != null)
            {
                foreach (GradientStop stop in stops)
                    this.stops[stop.Offset] = stop;
            }

            this.transform = transform;
        }

        public AffineTransform Transform
        {
            get { return transform; }
            set { transform = value; }
        }

        public ShadingParams.ShadingType Interpolation
        {
            get { return interpolation; }
        }

        public IList<GradientStop> Stops
        {
            // SortedList.Values is a live, read-only view in offset order: later AddStop calls
            // show up in it, and writing through it throws NotSupportedException.
            get { return stops.Values; }
        }


        public GradientOrigin Start
        {
            get { return start;  }
            set { start = value; }
        }

        public GradientOrigin End
        {
            get { return end; }
        }

        public bool HasRadial
        {
            // True if either end is radial, so a gradient from a point to a circle counts as
            // radial.
            get { return this.Start.IsRadial || this.End.IsRadial; }
        }

        public override ColorSpaceKind Type
        {
            get { return ColorSpaceKind.Gradient; }
        }

        public override int ComponentCount
        {
            // Zero components, matching the empty component array passed to the base.
            get { return 0; }
        }


        public void AddStop(double offset, Color2 inColor, Color2 outColor)
        {
            GradientStop stop = new GradientStop(offset, inColor, outColor);
            this.stops.Add(stop.Offset, stop);
        }

        public void AddStop(double offset, Color2 color)
        {
            // Using one colour on both sides makes the gradient pass through this stop with no
            // sharp change.
            GradientStop stop = new GradientStop(offset, color, color);
            this.stops.Add(stop.Offset, stop);
        }

        /// <summary>
        /// Works on copies and leaves the stored stops untouched; with no stops it returns an empty
        /// list. Example with stops at 0, 0.5 (in blue) and 0.50005 (out green), then 1: 0 is
        /// emitted, 0.5 becomes current, 0.50005 lies within 1e-4 so only its Out (green) is merged
        /// into current, and 1 ends the list. The result is three stops.
        /// </summary>
        public IList<GradientStop> NormalizeStops()
        {
            List<GradientStop> result = new List<GradientStop>();
            GradientStop current = null;
            foreach (GradientStop stop in stops.Values)
            {
                if (current == null)
                {
                    current = new GradientStop(stop.Offset, stop.InColor, stop.Out);
                    continue;
                }

                // Each stop is compared against the first stop of the current group, not the one
                // just before it.
                if (Math.Abs(current.Offset - stop.Offset) < 1e-4)
                {
                    current.Out = stop.Out;
                }
                else
                {
                    result.Add(current);
                    current = new GradientStop(stop.Offset, stop.InColor, stop.Out);
                }
            }

            if (current != null)
            {
                // The last stop is moved to offset 1 whatever its stored offset; a single stop
                // becomes one stop at 1.
                current.Offset = 1; // force
                result.Add(current);
            }

            return result;
        }

        #region ColorSpace Members
        public override int GetHashCode()
        {
            // SortedList does not override GetHashCode, so this mixes the list's identity hash
            // with the interpolation, in keeping with reference-only Equals.
            return interpolation.GetHashCode() + stops.GetHashCode();
        }

        public override bool Equals(ColorSpace other)
        {
            return ReferenceEquals(this, other);
        }
        #endregion
    }
    #endregion

    #region GradientStop
    /// <summary>
    /// A mutable stop: NormalizeStops changes Offset and Out on its copies while merging.
    /// </summary>
    internal class GradientStop
    {
        private double offset;
        private Color2 inColor;
        private Color2 outColor;

        public GradientStop(double offset, Color2 inColor, Color2 outColor)
        {
            this.offset = offset;
            this.inColor = inColor;
            this.outColor = outColor;
        }

        public double Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public Color2 InColor
        {
            get { return inColor; }
            set { inColor = value; }
        }

        public Color2 Out
        {
            get { return outColor; }
            set { outColor = value; }
        }
    }
    #endregion
}
