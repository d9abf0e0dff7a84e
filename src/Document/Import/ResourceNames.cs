/*
 * Resolves each attribute name of the dialect once, in the constructor, through
 * XmlContext.GetName. It keeps the resulting NameIndex values in readonly fields, so code that
 * reads attributes can refer to a name by its field instead of by its string.
 */
using Dalronia.Xml;

namespace Dalronia.Document.Import
{
	/// <summary>
	/// The attribute names of the page-description dialect, interned in the parser's name table.
	/// </summary>
	class ResourceNames
	{
		/// <summary>
		/// Most fields are named after their string, but Data is "d", EndPoint is "end", StartPoint
		/// is "start", FormReference is "form" and PatternContent is "content". When matching the
		/// markup, search by the string, not by the field name.
		/// </summary>
		public readonly NameIndex Advances, BlackPoint, Bounds, CharCodes, CharSpacings, Clip, Codes, Data, EndPoint, Extend,
			Fill, FillOpacity, Fonts, FormReference, Gamma, Glyphs, Id, Levels, Mask, Matrix, Name, OffsetsX, OffsetsY,
			PatternContent, PatternMatrix, RenderMode, Scales, ShadingType, StartPoint, Stops, Stroke, StrokeDashArray,
			StrokeDashOffset, StrokeLineCap, StrokeLineJoin, StrokeMiterLimit, StrokeOpacity, StrokeWidth, Transform,
			WhitePoint, WordSpacings, ZIndex, Range, Uri;

		/// <summary>
		/// Every field is assigned here and only here, since all are readonly; adding an attribute
		/// needs both a field above and a GetName call below.
		/// </summary>
		public ResourceNames(XmlContext context)
		{
			Advances = context.GetName("advances");
			BlackPoint = context.GetName("black-point");
			Bounds = context.GetName("bounds");
			CharCodes = context.GetName("char-codes");
			CharSpacings = context.GetName("char-spacings");
			Clip = context.GetName("clip");
			Codes = context.GetName("codes");
			Data = context.GetName("d");
			EndPoint = context.GetName("end");
			Extend = context.GetName("extend");
			Fill = context.GetName("fill");
			FillOpacity = context.GetName("fill-opacity");
			Fonts = context.GetName("fonts");
			FormReference = context.GetName("form");
			Gamma = context.GetName("gamma");
			Glyphs = context.GetName("glyphs");
			Id = context.GetName("id");
			Levels = context.GetName("levels");
			Mask = context.GetName("mask");
			Matrix = context.GetName("matrix");
			Name = context.GetName("name");
			OffsetsX = context.GetName("offsets-x");
			OffsetsY = context.GetName("offsets-y");
			// The string is "content", without the pattern prefix that PatternMatrix keeps in
			// "pattern-matrix".
			PatternContent = context.GetName("content");
			PatternMatrix = context.GetName("pattern-matrix");
			RenderMode = context.GetName("render-mode");
			Scales = context.GetName("scales");
			ShadingType = context.GetName("shading-type");
			StartPoint = context.GetName("start");
			Stops = context.GetName("stops");
			Stroke = context.GetName("stroke");
			StrokeDashArray = context.GetName("stroke-dasharray");
			StrokeDashOffset = context.GetName("stroke-dashoffset");
			StrokeLineCap = context.GetName("stroke-linecap");
			StrokeLineJoin = context.GetName("stroke-linejoin");
			StrokeMiterLimit = context.GetName("stroke-miterlimit");
			StrokeOpacity = context.GetName("stroke-opacity");
			StrokeWidth = context.GetName("stroke-width");
			Transform = context.GetName("transform");
			WhitePoint = context.GetName("white-point");
			WordSpacings = context.GetName("word-spacings");
			ZIndex = context.GetName("z-index");
			Range = context.GetName("range");
			Uri = context.GetName("uri");
		}
	}
}
