namespace Dalronia.Drawing
{
    using System;

    /// <summary>
    /// Which parts of a path or text are painted.
    /// </summary>
    [Flags]
    internal enum DrawingDefaults
    {
        Fill = 1,
        Stroke = 2,
        FillStroke = Fill | Stroke,
        // Every part the element has.
        Default = FillStroke
    }
}
