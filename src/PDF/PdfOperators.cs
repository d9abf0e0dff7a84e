/*
 * Collects PDF content-stream operator tokens as string constants, covering path construction and
 * painting, graphics state, color, marked content, clipping and text.
 */
namespace Dalronia.PDF
{
  internal class PdfOperators
  {
    public const string B = "B";
    /// <summary>
    /// The asterisk forms use the even-odd rule instead of nonzero winding to decide which areas
    /// are inside.
    /// </summary>
    public const string FillStrokeEvenOdd = "B*";
    public const string CloseFillStroke = "b";
    public const string BeginMarkedContent = "BDC";
    public const string CurveTo = "c";
    public const string ClosePath = "h";
    public const string SetDashPattern = "d";
    public const string PaintXObject = "Do";
    public const string EndMarkedContent = "EMC";
    public const string F = "F";
    public const string SetFillColorSpace = "cs";
    /// <summary>
    /// scn and SCN set a color in the current fill or stroke color space chosen with cs or CS.
    /// </summary>
    public const string SetFillColor = "scn";
    public const string FillPath = "f";
    public const string FillPathEvenOdd = "f*";
    public const string SetCmykFill = "k";
    public const string SetGrayFill = "g";
    public const string SetRgbFill = "rg";
    public const string SetExtGState = " gs";
    public const string LineTo = "l";
    public const string SetLineCap = "J";
    public const string SetLineJoin = "j";
    public const string SetLineWidth = "w";
    public const string SetMiterLimit = "M";
    public const string MoveTo = "m";
    public const string EndPath = "n";
    public const string SaveState = "q";
    public const string RestoreState = "Q";
    /// <summary>
    /// re takes x, y, width and height operands and appends a closed rectangle subpath.
    /// </summary>
    public const string AppendRectangle = "re";
    public const string ClosePathStroke = "s";
    public const string StrokePath = "S";
    public const string SetCmykStroke = "K";
    public const string SetGrayStroke = "G";
    public const string SetRgbStroke = "RG";
    public const string SetStrokeColorSpace = "CS";
    public const string SetStrokeColor = "SCN";
    /// <summary>
    /// In v the first control point is the current point; in y the second control point is the end
    /// point.
    /// </summary>
    public const string CurveToInitial = "v";
    public const string CurveToFinal = "y";
    public const string W = "W n";
    public const string ClipEvenOddNoFill = "W* n";
    /// <summary>
    /// cm takes six numbers and multiplies them into the current transformation matrix.
    /// </summary>
    public const string ConcatMatrix = "cm";
    public const string BeginText = "BT";
    public const string EndText = "ET";
    public const string SetFont = "Tf";
    public const string SetTextMatrix = "Tm";
    public const string MoveText = "Td";
    public const string SetCharacterSpacing = "Tc";
    public const string SetWordSpacing = "Tw";
    public const string SetHorizontalScaling = "Tz";
    public const string SetTextRise = "Ts";
    public const string SetTextRenderingMode = "Tr";
  }
}
