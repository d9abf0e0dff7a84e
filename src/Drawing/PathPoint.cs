namespace Dalronia.Drawing
{
    /// <summary>
    /// A point of a path being read.
    /// </summary>
    internal struct PathPoint
    {
        public double X;
        public double Y;
    }
}
