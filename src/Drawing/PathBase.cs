using System.Collections.Generic;
using System.Numerics;

namespace Dalronia.Drawing
{
    /// <summary>
    /// A path as the list of segments that replay it.
    /// </summary>
    internal abstract class PathBase<T> where T : INumberBase<T>
    {
        public abstract IEnumerable<PathSegment<T>> Segments { get; }
    }
}
