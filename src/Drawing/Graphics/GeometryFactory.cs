using System.Collections.Generic;

namespace Dalronia.Drawing.Graphics
{
    /// <summary>
    /// A set of clip paths; the drawing is clipped by every one of them.
    /// </summary>
    internal class GeometryFactory
    {
        private readonly List<PathGeometry<double>> items = new List<PathGeometry<double>>();

        public List<PathGeometry<double>> Items
        {
            get { return items; }
        }

        /// <summary>
        /// The starting clip of a graphics state: no paths, so nothing is clipped away.
        /// </summary>
        public static GeometryFactory CreateEmpty()
        {
            return new GeometryFactory();
        }

        /// <summary>
        /// Narrows clip by path. A new set replaces clip, so a state saved with the old set keeps it.
        /// </summary>
        public static void Intersect(ref GeometryFactory clip, PathGeometry<double> path)
        {
            GeometryFactory result = new GeometryFactory();
            if (clip != null)
                result.items.AddRange(clip.items);
            result.items.Add(path);
            clip = result;
        }
    }
}
