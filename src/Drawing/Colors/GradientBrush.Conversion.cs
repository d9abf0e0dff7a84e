using System;
using System.Collections.Generic;

namespace Dalronia.Drawing.Colors
{
    internal partial class GradientBrush
    {
        /// <summary>
        /// A gradient needs at least one stop to give any colour.
        /// </summary>
        public override bool IsValid
        {
            get { return stops.Count > 0; }
        }

        /// <summary>
        /// Gives the same gradient (origins, interpolation, transform) with every stop colour
        /// converted to the standard space; a missing in or out colour stays missing.
        /// </summary>
        public override Color2 ToStandard(Color2 color)
        {
            List<GradientStop> converted = new List<GradientStop>();
            foreach (GradientStop stop in stops.Values)
            {
                converted.Add(new GradientStop(stop.Offset, ToStandardColor(stop.InColor), ToStandardColor(stop.Out)));
            }
            return new Color2(color.Alpha, new GradientBrush(start, end, interpolation, converted, transform), null);
        }

        /// <summary>
        /// A single standard colour holds no gradient to rebuild.
        /// </summary>
        public override Color2 FromStandard(Color2 color)
        {
            throw new NotSupportedException();
        }

        private static Color2 ToStandardColor(Color2 color)
        {
            return color == null ? null : color.ColorSpace.ToStandard(color);
        }
    }
}
