namespace Dalronia.Text
{
    /// <summary>
    /// How the glyphs of text are painted, as in PDF; the modes from 4 on also clip.
    /// </summary>
    internal enum TextRenderMode
    {
        Fill,
        Stroke,
        FillStroke,
        Invisible,
        FillClip,
        StrokeClip,
        FillStrokeClip,
        Clip
    }
}
