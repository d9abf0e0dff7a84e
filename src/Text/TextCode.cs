namespace Dalronia.Text
{
    /// <summary>
    /// A code a glyph carries and the render mode it is painted with.
    /// </summary>
    internal struct TextCode
    {
        public static readonly TextCode Default = Create(0, TextRenderMode.Fill);

        public int Code;
        public TextRenderMode Mode;

        public static TextCode Create(int code, TextRenderMode mode)
        {
            return new TextCode { Code = code, Mode = mode };
        }
    }
}
