namespace Dalronia.Configuration
{
    /// <summary>
    /// The four crop margins of a page, in points.
    /// </summary>
    internal class CropMargins
    {
        public readonly double Left;
        public readonly double Bottom;
        public readonly double Right;
        public readonly double Top;

        public CropMargins(double left, double bottom, double right, double top)
        {
            Left = left;
            Bottom = bottom;
            Right = right;
            Top = top;
        }
    }
}
