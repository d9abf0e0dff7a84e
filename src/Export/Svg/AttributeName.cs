namespace Dalronia.Export.Svg
{
    /// <summary>
    /// The elements and attributes an XML vector exporter writes; each exporter maps them to the
    /// names of its format.
    /// </summary>
    internal enum AttributeName
    {
        Page,
        GroupElement,
        OpenGroup,
        Path,
        PathData,
        Fill,
        FillOpacity,
        FillRule,
        StrokeColor,
        StrokeOpacity,
        StrokeLineJoin,
        StrokeLineCap,
        StrokeMiterLimit,
        StrokeWidth,
        StrokeDashArray,
        StrokeDashOffset,
        Transform,
        ClipPath,
        Mask,
        Text,
        Form,
        FormName,
        FormMatrix,
        FormExtra,
        FormList,
        FormElement,
        FormId
    }
}
