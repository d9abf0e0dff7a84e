namespace Dalronia
{
    /// <summary>
    /// A quadrilateral given by its four corners, counter-clockwise from the first, that can be
    /// scaled and moved.
    /// </summary>
    internal interface IGeometry
    {
        double X0 { get; }
        double Y0 { get; }
        double X1 { get; }
        double Y1 { get; }
        double X2 { get; }
        double Y2 { get; }
        double X3 { get; }
        double Y3 { get; }

        BoundingBox BBox { get; }

        IGeometry Transform(double sx, double sy, double tx, double ty);
    }

    /// <summary>
    /// A shape that grows to take in points and stroked segments.
    /// </summary>
    internal interface IExpandable
    {
        void IncludePoint(Point2 p);

        void ExpandAlongSegment(Point2 from, Point2 to, double weight);
    }
}
