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
    }
}
