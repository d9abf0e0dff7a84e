/*
 * Represents one output page as a stateful graphics surface that carries its page number, reports
 * its hyperlinks, draws a one-time branding mark and fits a template page into its box. VisitLinks
 * walks each state's content tree through VisitObjectLinks, which builds up transforms through
 * form and group nodes and passes each link with its transform to an ILinkVisitor, then reports
 * the page's own Layers links. DrawBranding and LoadAndFitPage each do their work at most once per
 * instance, guarded by their flags, and both choose the last state in States. DrawBranding adds
 * its link rectangles to Layers, so a later VisitLinks call reports them. The hash code comes from
 * a counter on the shared context, taken at construction.
 */
using System;
using System.IO;
using Dalronia.Export.Output.Graphics;
using Dalronia.Text;
using Dalronia.Mapping;
using Dalronia.Drawing;
using Dalronia.Drawing.Colors;
using Dalronia.Drawing.Annotations;
using Dalronia.IO;

namespace Dalronia.Export.Svg
{
    /// <summary>
    /// Relies on the base class for States, Layers, BBox, Context and the drawing operators used by
    /// the methods below.
    /// </summary>
    internal class Page : StatefulGraphics
    {
        /// <summary>
        /// Holds both the numeric value and its display format; the Numbering setter replaces it
        /// rather than changing it in place.
        /// </summary>
        private FormattedNumber number;
        /// <summary>
        /// Pages built from the same context get distinct values, since each construction takes
        /// NextId and advances it.
        /// </summary>
        private int id;
        /// <summary>
        /// Set on the first DrawBranding call, so later calls return at once.
        /// </summary>
        private bool brandingDrawn;
        /// <summary>
        /// Set only after ApplyState returns, so a call that throws part way leaves the page
        /// unfitted and a later call tries again.
        /// </summary>
        private bool pageFitted;

        internal Page(RenderContext context, BoundingBox bounds, Canvas canvas, int pageNumber)
            :
            base(context, bounds, canvas)
        {
            // Indexing the format object by a value yields a FormattedNumber that pairs the value
            // with that format; the Numbering setter uses the same indexing.
            this.number = new FormattedNumber.DecimalFormat(1, null, null)[pageNumber];

            // Post-increment: this page keeps the counter's current value and the next page built
            // from the context gets one more.
            id = context.NextId++;
        }

/// <summary>
/// Links inside the state content trees are reported first, then the page-level links in Layers,
/// whose boxes are already in page space.
/// </summary>
public void VisitLinks(ILinkVisitor visitor)
{
	// States without content are skipped. Each state's links start from the identity: the Group
	// case applies the content's own transform, once.
	foreach (FormObject state in States)
	{
		if (state.Content != null)
		{
			VisitObjectLinks(state.Content, AffineTransform.Identity, visitor);
		}
	}
	foreach (Link link in Layers)
	{
		visitor.VisitLink(link, AffineTransform.Identity);
	}
}

/// <summary>
/// Recursion runs only through Form and Group nodes; any other kind adds no links and ends that
/// branch.
/// </summary>
public void VisitObjectLinks(DisposableGraphics graphics, AffineTransform transform, ILinkVisitor visitor)
{
	switch (graphics.Kind)
	{
	case GraphicsKind.Form:
	{
		FormGraphics formGraphics = (FormGraphics)graphics;
		// Mapping the parent's BBox onto the placement position and combining it with the
		// inherited transform puts links drawn in form space where the form sits on the page.
		transform = transform.Multiply(AffineTransform.CreateMapping(formGraphics.Form.Parent.BBox, formGraphics.Position));
		foreach (Link link in formGraphics.Form.Parent.Layers)
		{
			visitor.VisitLink(link, transform);
		}
		// The form's content is visited with its own transform (applied once, by the Group case)
		// rather than the accumulated one. The accumulated transform applies only to the form's
		// direct links above.
		VisitObjectLinks(formGraphics.Form.Content, AffineTransform.Identity, visitor);
		break;
	}
	case GraphicsKind.Group:
	{
		// The group's transform is folded in once, and the same result goes to every child, so
		// siblings never pick up each other's transforms.
		transform = transform.Multiply(((GroupElement)graphics).Transform);
		foreach (DisposableGraphics child in ((GroupElement)graphics).Children)
		{
			VisitObjectLinks(child, transform, visitor);
		}
		break;
	}
	}
}
/// <summary>
/// Receives each link with the transform accumulated on the way to it; page-level links get the
/// identity.
/// </summary>
public interface ILinkVisitor
{
	void VisitLink(Link link, AffineTransform transform);
}
/// <summary>
/// Fills a logo at the lower left and draws a two-colour caption with an underline at the lower
/// right, then adds a link rectangle over each to Layers.
/// </summary>
public void DrawBranding()
{
	if (brandingDrawn)
	{
		return;
	}
	brandingDrawn = true;
	// The logo and the underline reach past a narrow page; what they add to the bounds goes into
	// a copy, and the page keeps its box.
	BoundingBox pageBox = BBox;
	// The replacement has the same edges as the saved box; the final step assigns the saved box
	// back.
	BBox = new BoundingBox(pageBox.Left, pageBox.Bottom, pageBox.Right, pageBox.Top);
	Zoom2 zoom = null;
	// The loop leaves zoom holding the ZIndex of the last state enumerated; with no states at all,
	// a Zoom2 of 0.0 is selected instead.
	foreach (FormObject state in States)
	{
		zoom = state.ZIndex;
	}
	SelectState(zoom ?? new Zoom2(0.0));
	double unit = 14.0;
	double size = unit * 2.5;
	// With unit 14, size is 35, so scaleX = 35 / 250 = 0.14 and scaleY = 14 / 100 = 0.14, keeping
	// the logo's proportions.
	double scaleX = size / 250.0;
	double scaleY = unit / 100.0;
	// Subtracting the scaled offsets makes path coordinate x = 209 land on the box's left edge and
	// y = 321 on its bottom edge.
	double originX = BBox.Left - scaleX * 209.0;
	double originY = BBox.Bottom - scaleY * 321.0;
	// Restore with this token comes right after Paint, closing the section that set the logo's
	// colours and transform before the caption is drawn.
	int logoState = Save();
	SetFillColor(new Color2(sRGB.Instance, new double[] { 102.0, 0, 0 }));
	// Kept in a variable because the same transform later maps the logo's area into page space for
	// its link.
	AffineTransform logoTransform = new AffineTransform(scaleX, 0, 0, scaleY, originX, originY);
	Concatenate(logoTransform);
	SetFillColor(new Color2(sRGB.Instance, new double[] { 0.39999, 0, 0 }));
	SetStrokeColor(new Color2(sRGB.Instance, new double[] { 0.39999, 0, 0 }));
	// Nothing is painted until the Paint call after the last subpath, so every subpath below is
	// filled together under the logo transform.
	MoveTo(268.91992, 417.52783);
	LineTo(331.41602, 324.50391);
	LineTo(249.33594, 324.79199);
	LineTo(280.51221, 344.52002);
	LineTo(292.17578, 325.43994);
	LineTo(329.75977, 325.36816);
	LineTo(304.41602, 362.52002);
	LineTo(280.65625, 347.32813);
	LineTo(268.91992, 370.15186);
	LineTo(246.38379, 324.50391);
	LineTo(213.04785, 324.50391);
	LineTo(268.91992, 417.52783);
	ClosePath();
	MoveTo(303.91211, 356.3999);
	LineTo(304.2002, 356.3999);
	LineTo(305.56787, 354.31201);
	LineTo(307.65625, 351.07178);
	LineTo(311.75977, 344.80811);
	LineTo(315.0, 339.76807);
	LineTo(316.72803, 337.17578);
	LineTo(318.88818, 333.93604);
	LineTo(312.12012, 329.90381);
	LineTo(309.09619, 335.23193);
	LineTo(303.91211, 334.94385);
	LineTo(303.91211, 339.83984);
	LineTo(306.79199, 340.05615);
	LineTo(303.91211, 345.74414);
	LineTo(303.91211, 345.67188);
	LineTo(303.91211, 356.3999);
	MoveTo(290.08789, 333.57617);
	LineTo(293.11182, 338.54395);
	LineTo(293.97607, 339.98389);
	LineTo(294.76807, 341.35205);
	LineTo(295.91992, 343.2959);
	LineTo(297.14404, 345.24023);
	LineTo(298.51221, 347.61621);
	LineTo(299.73584, 349.63184);
	LineTo(300.6001, 351.14404);
	LineTo(301.53613, 352.65625);
	LineTo(302.61621, 354.38379);
	LineTo(303.83984, 356.3999);
	LineTo(303.91211, 356.3999);
	LineTo(303.91211, 345.67188);
	LineTo(303.26416, 344.52002);
	LineTo(302.68799, 343.22412);
	LineTo(301.96777, 341.71191);
	LineTo(300.95996, 339.6958);
	LineTo(303.91211, 339.83984);
	LineTo(303.91211, 334.94385);
	LineTo(298.7998, 334.58398);
	LineTo(298.2959, 333.57617);
	LineTo(297.79199, 332.42383);
	LineTo(297.14404, 331.12793);
	LineTo(296.56787, 329.90381);
	LineTo(290.08789, 333.57617);
	ClosePath();
	MoveTo(330.26416, 355.24805);
	LineTo(330.19189, 349.34375);
	LineTo(330.12012, 347.04004);
	LineTo(330.12012, 344.52002);
	LineTo(330.12012, 342.43213);
	LineTo(330.12012, 336.88818);
	CurveTo(331.27197, 336.88818, 332.64014, 336.88818, 334.36816, 336.95996);
	CurveTo(336.09619, 337.03223, 337.17578, 337.03223, 337.75195, 337.03223);
	LineTo(337.75195, 330.6958);
	LineTo(335.08789, 330.76807);
	LineTo(330.62402, 330.91211);
	LineTo(325.43994, 330.98389);
	LineTo(322.34375, 330.98389);
	LineTo(322.34375, 333.50391);
	LineTo(322.41602, 336.31201);
	LineTo(322.41602, 342.64795);
	LineTo(322.34375, 355.24805);
	LineTo(330.26416, 355.24805);
	ClosePath();
	MoveTo(338.90381, 355.104);
	LineTo(341.49609, 354.95996);
	LineTo(344.73584, 354.88818);
	LineTo(348.19189, 354.88818);
	LineTo(351.35986, 354.88818);
	LineTo(352.72803, 354.88818);
	LineTo(353.95215, 354.88818);
	LineTo(356.32813, 354.88818);
	LineTo(357.55176, 354.88818);
	LineTo(358.63184, 354.95996);
	LineTo(361.58398, 355.104);
	LineTo(361.58398, 349.2002);
	LineTo(358.12793, 349.27197);
	LineTo(354.09619, 349.34375);
	LineTo(354.09619, 346.68018);
	LineTo(354.09619, 344.23193);
	LineTo(354.16797, 340.12793);
	LineTo(354.16797, 336.6001);
	LineTo(354.16797, 331.05615);
	LineTo(346.39209, 331.05615);
	LineTo(346.39209, 340.05615);
	LineTo(346.39209, 343.43994);
	LineTo(346.46387, 349.34375);
	LineTo(338.90381, 349.2002);
	LineTo(338.90381, 355.104);
	ClosePath();
	MoveTo(364.60791, 351.21582);
	CurveTo(365.61621, 352.22412, 367.05615, 353.1601, 369.07178, 354.09619);
	CurveTo(371.01611, 354.95996, 373.46387, 355.53613, 376.27197, 355.82422);
	LineTo(377.27979, 350.13574);
	CurveTo(376.41602, 350.13574, 375.76807, 350.13574, 375.33594, 350.06396);
	CurveTo(374.90381, 350.06396, 374.3999, 349.99219, 373.96777, 349.91992);
	CurveTo(373.46387, 349.84814, 373.03223, 349.77588, 372.81592, 349.7041);
	CurveTo(372.52783, 349.63184, 372.16797, 349.48779, 371.80811, 349.34375);
	CurveTo(371.16016, 349.05615, 370.87207, 348.55176, 370.87207, 347.97607);
	CurveTo(370.87207, 347.68799, 371.01611, 347.3999, 371.37598, 347.18408);
	CurveTo(371.73584, 346.896, 372.31201, 346.53613, 373.24805, 346.104);
	LineTo(373.96777, 345.74414);
	LineTo(374.54395, 345.38379);
	LineTo(375.04785, 345.09619);
	CurveTo(377.56787, 343.7998, 378.86426, 342.07178, 378.86426, 340.12793);
	LineTo(378.79199, 339.55176);
	LineTo(378.79199, 339.04785);
	CurveTo(378.57617, 337.96777, 378.14404, 336.95996, 377.42383, 336.02393);
	CurveTo(376.63184, 335.08789, 375.6958, 334.22412, 374.3999, 333.43213);
	CurveTo(373.104, 332.64014, 371.66406, 331.99219, 370.00781, 331.48779);
	CurveTo(369.21582, 331.27197, 368.35205, 331.05615, 367.48779, 330.83984);
	CurveTo(366.55176, 330.6958, 365.61621, 330.55176, 364.60791, 330.4082);
	LineTo(363.67188, 336.24023);
	CurveTo(365.47217, 336.24023, 367.12793, 336.45605, 368.49609, 336.81592);
	CurveTo(369.86426, 337.24805, 370.58398, 337.896, 370.58398, 338.61621);
	CurveTo(370.58398, 338.97607, 370.43994, 339.26416, 370.08008, 339.55176);
	CurveTo(369.72021, 339.83984, 369.35986, 340.05615, 369.07178, 340.2002);
	CurveTo(369.0, 340.34375, 368.64014, 340.48779, 368.13574, 340.77588);
	LineTo(366.26416, 341.92822);
	CurveTo(363.81592, 343.43994, 362.66406, 345.09619, 362.66406, 346.96777);
	CurveTo(362.66406, 347.75977, 362.87988, 348.55176, 363.24023, 349.34375);
	CurveTo(363.6001, 350.06396, 364.03223, 350.64014, 364.60791, 351.21582);
	ClosePath();
	MoveTo(395.42383, 350.42383);
	CurveTo(395.42383, 350.42383, 395.42383, 350.42383, 395.35205, 350.42383);
	LineTo(395.35205, 355.68018);
	CurveTo(395.42383, 355.68018, 395.42383, 355.68018, 395.42383, 355.68018);
	CurveTo(397.87207, 355.68018, 399.81592, 355.46387, 401.18408, 355.03223);
	CurveTo(402.62402, 354.6001, 403.84814, 354.02393, 404.85596, 353.3042);
	CurveTo(405.43213, 352.94385, 405.86426, 352.58398, 406.2959, 352.15186);
	CurveTo(406.65625, 351.72021, 407.01611, 351.28809, 407.37598, 350.71191);
	CurveTo(408.02393, 349.77588, 408.52783, 348.62402, 408.88818, 347.32813);
	CurveTo(409.24805, 345.95996, 409.39209, 344.5918, 409.39209, 343.22412);
	CurveTo(409.39209, 342.43213, 409.31982, 341.64014, 409.17578, 340.99219);
	CurveTo(409.03223, 340.27197, 408.74414, 339.47998, 408.38379, 338.61621);
	CurveTo(407.73584, 337.104, 406.87207, 335.73584, 405.64795, 334.58398);
	CurveTo(404.49609, 333.35986, 403.05615, 332.42383, 401.32813, 331.7041);
	CurveTo(400.39209, 331.34375, 399.45605, 331.05615, 398.52002, 330.83984);
	CurveTo(397.58398, 330.62402, 396.57617, 330.47998, 395.42383, 330.47998);
	CurveTo(395.42383, 330.47998, 395.42383, 330.47998, 395.35205, 330.47998);
	LineTo(395.35205, 335.73584);
	LineTo(395.42383, 335.73584);
	CurveTo(396.86426, 335.80811, 397.94385, 336.31201, 398.73584, 337.03223);
	CurveTo(399.6001, 337.82422, 400.17578, 338.68799, 400.53613, 339.76807);
	CurveTo(400.68018, 340.34375, 400.82422, 340.91992, 400.896, 341.49609);
	CurveTo(400.96777, 342.0, 401.04004, 342.57617, 401.04004, 343.22412);
	CurveTo(401.04004, 345.52783, 400.53613, 347.32813, 399.6001, 348.62402);
	CurveTo(398.66406, 349.84814, 397.36816, 350.42383, 395.78418, 350.42383);
	LineTo(395.42383, 350.42383);
	LineTo(395.35205, 350.42383);
	CurveTo(394.84814, 350.42383, 394.41602, 350.35205, 393.98389, 350.20801);
	CurveTo(393.55176, 350.06396, 393.04785, 349.77588, 392.61621, 349.41602);
	CurveTo(391.75195, 348.76807, 391.03223, 347.97607, 390.6001, 346.896);
	CurveTo(390.31201, 346.46387, 390.09619, 345.88818, 389.95215, 345.24023);
	CurveTo(389.80811, 344.66406, 389.73584, 344.01611, 389.73584, 343.22412);
	CurveTo(389.73584, 340.84814, 390.24023, 338.97607, 391.24805, 337.68018);
	CurveTo(392.25586, 336.38379, 393.47998, 335.73584, 394.99219, 335.73584);
	LineTo(395.35205, 335.73584);
	LineTo(395.35205, 330.47998);
	CurveTo(393.26416, 330.47998, 391.39209, 330.83984, 389.66406, 331.41602);
	CurveTo(387.93604, 331.99219, 386.42383, 332.85596, 385.2002, 333.93604);
	CurveTo(383.90381, 335.01611, 382.96777, 336.24023, 382.31982, 337.60791);
	CurveTo(382.03223, 338.25586, 381.81592, 338.97607, 381.6001, 339.76807);
	CurveTo(381.45605, 340.48779, 381.38379, 341.20801, 381.38379, 342.0);
	LineTo(381.45605, 343.22412);
	CurveTo(381.74414, 345.88818, 382.53613, 348.12012, 383.97607, 349.99219);
	CurveTo(385.34375, 351.93604, 387.07178, 353.3042, 389.16016, 354.24023);
	CurveTo(391.24805, 355.24805, 393.33594, 355.68018, 395.35205, 355.68018);
	LineTo(395.35205, 350.42383);
	ClosePath();
	MoveTo(414.28809, 355.24805);
	LineTo(420.91211, 355.39209);
	LineTo(429.12012, 355.68018);
	LineTo(429.26416, 350.13574);
	LineTo(421.7041, 349.91992);
	LineTo(421.7041, 344.5918);
	LineTo(425.16016, 344.87988);
	LineTo(428.54395, 345.02393);
	LineTo(428.68799, 339.6958);
	CurveTo(427.82422, 339.6958, 426.6001, 339.6958, 425.01611, 339.6958);
	CurveTo(423.43213, 339.6958, 422.35205, 339.6958, 421.7041, 339.6958);
	LineTo(421.77588, 331.05615);
	LineTo(414.28809, 331.05615);
	LineTo(414.28809, 335.01611);
	LineTo(414.35986, 337.75195);
	LineTo(414.35986, 340.77588);
	LineTo(414.35986, 344.37598);
	LineTo(414.28809, 355.24805);
	ClosePath();
	MoveTo(430.99219, 355.104);
	LineTo(433.51221, 354.95996);
	LineTo(436.75195, 354.88818);
	LineTo(440.27979, 354.88818);
	LineTo(443.37598, 354.88818);
	LineTo(444.74414, 354.88818);
	LineTo(445.96777, 354.88818);
	LineTo(448.34375, 354.88818);
	LineTo(449.56787, 354.88818);
	LineTo(450.72021, 354.95996);
	LineTo(453.6001, 355.104);
	LineTo(453.6001, 349.2002);
	LineTo(450.14404, 349.27197);
	LineTo(446.11182, 349.34375);
	LineTo(446.11182, 346.68018);
	LineTo(446.18408, 344.23193);
	LineTo(446.18408, 340.12793);
	LineTo(446.25586, 336.6001);
	LineTo(446.25586, 331.05615);
	LineTo(438.4082, 331.05615);
	LineTo(438.4082, 340.05615);
	LineTo(438.47998, 343.43994);
	LineTo(438.47998, 349.34375);
	LineTo(430.99219, 349.2002);
	LineTo(430.99219, 355.104);
	ClosePath();
	Paint(DrawingDefaults.Fill);
	Restore(logoState);
	{
		// These edges are the extreme path coordinates above; through the transform they span
		// about 0.56 to 34.2 units right of the left edge and 0.49 to 13.5 above the bottom.
		BoundingBox logoArea = new BoundingBox(213.04785, 324.50391, 453.6001, 417.52783);
		Layers.Add(new Link(logoTransform.Transform(logoArea), null, Context.Names.ResolveUri("http://www.vendor.example/", null, true, null), null));
	}
	double width = BBox.Width;
	double fontSize = 9.0;
	// The link is 13 tall from the page bottom, enough to cover the 9-unit text on its baseline
	// and the underline below it.
	double linkHeight = fontSize + 4.0;
	double textWidth = 122.0;
	// Since Left + Width is the right edge, the caption starts 122 units in from the right; the
	// name starts 69 in, the underline ends 3 in, and linkX equals nameX. For a box from 0 to 595,
	// the caption starts at 473, the name and the link at 526, and the underline and link end at
	// 592.
	double textX = BBox.Left + width - textWidth;
	double textY = BBox.Bottom + 3.0;
	double nameWidth = 69.0;
	double underlineWidth = 66.0;
	double nameX = textX + textWidth - nameWidth;
	double underlineEnd = nameX + underlineWidth;
	// Drawn 1.5 below the text baseline, which sits 3 above the page bottom.
	double underlineY = textY - 1.5;
	double linkX = BBox.Right - nameWidth;
	double linkY = BBox.Bottom;

	int textState = Save();

	TextStyle style = new TextStyle(new FontDescriptor(new FontFamily2("Times New Roman"), 400, FontStyle.Regular, 100, FontWeight.Normal, FontSlant.Normal, false), fontSize);
	TextBuilder builder = new TextBuilder();
	// The marks split the built text into a prefix run and a name run, drawn separately so each
	// gets its own colour and x position.
	TextRun start = builder.Mark;
	builder.Append("Produced by ", style);
	TextRun nameStart = builder.Mark;
	builder.Append("Dalronia XML2PDF", style);
	TextRun end = builder.Mark;
	// A fresh three-element array is zero in every component, which sets the prefix's sRGB fill
	// colour.
	SetFillColor(new Color2(sRGB.Instance, new double[3]));
	DrawText(new TextLayout(start, nameStart), textX, textY, TextFormat.Normal);
	SetFillColor(new Color2(sRGB.Instance, new double[] { 0.3984375, 0, 0 }));
	DrawText(new TextLayout(nameStart, end), nameX, textY, TextFormat.Normal);
	SetStrokeColor(new Color2(sRGB.Instance, new double[] { 0.3984375, 0, 0 }));
	SetLineWidth(0.25);
	MoveTo(nameX, underlineY);
	LineTo(underlineEnd, underlineY);
	StrokePath();
	builder.Finish(0, false, Resources.Default);
	BoundingBox linkArea = new BoundingBox(linkX, linkY, linkX + underlineWidth, linkY + linkHeight);
	Layers.Add(new Link(linkArea, null, Context.Names.ResolveUri("http://www.vendor.example/", null, true, null), null));
	Restore(textState);
	BBox = pageBox;
}
/// <summary>
/// Places the first page of a template document, loaded once per context, into this page's last
/// state, scaled to fit 80% of the page box and centred.
/// </summary>
public void LoadAndFitPage()
{
	if (pageFitted)
	{
		return;
	}
	// Context.Output is held on the context, so the embedded resource is loaded only by the first
	// page that finds it empty.
	if (Context.Output == null)
	{
		// The stream and the source are both disposed as soon as Load returns, so Load must finish
		// reading them before then.
		using (Stream stream = typeof(Page).Assembly.GetManifestResourceStream("Aliases.dat"))
		{
			using (ImageSource source = new ImageSource(stream, new Uri("http://www.vendor.example"), null, null, "wtm", true, false, Context.Writer.Options))
			{
				Context.Output = Context.Resources.Load(source, new Log(), null);
			}
		}
	}
	FormObject target = null;
	foreach (FormObject state in States)
	{
		target = state;
	}
	// With no states, the target is whatever States returns for a Zoom2 of 1.0.
	if (target == null)
	{
		target = States[new Zoom2(1.0)];
	}
	// Only the first page of the loaded output is used, through its destination's active state.
	FormObject template = Context.Output.Pages[0].Dest.ActiveState;
	// The smaller of the two ratios keeps the aspect ratio. For a 600 by 800 box and a 300 by 300
	// template, scale = min(480/300, 640/300) = 1.6.
	double scale = Math.Min(0.8 * BBox.Width / template.Parent.BBox.Width, 0.8 * BBox.Height / template.Parent.BBox.Height);
	// Half the unused part of the 80% area plus a tenth of the box on each side; with the example,
	// marginX = (480 - 480) / 2 + 60 = 60 and marginY = (640 - 480) / 2 + 80 = 160.
	double marginX = (0.8 * BBox.Width - template.Parent.BBox.Width * scale) / 2.0 + BBox.Width / 10.0;
	double marginY = (0.8 * BBox.Height - template.Parent.BBox.Height * scale) / 2.0 + BBox.Height / 10.0;
	// The resulting bounds are exactly template size times scale and centred: 60 to 540 by 160 to
	// 640 in the example, that is 480 by 480.
	BoundingBox bounds = new BoundingBox(BBox.Left + marginX, BBox.Bottom + marginY, BBox.Right - marginX, BBox.Top - marginY);
	target.ApplyState(template, bounds);
	pageFitted = true;
}
/// <summary>
/// The plain numeric value, whatever format is in use.
/// </summary>
public int PageIndex
{
	get
	{
		return number.Value;
	}
}
public FormattedNumber.NumberFormat Numbering
{
	get
	{
		return number.Format;
	}
	set
	{
		// The replacement is taken from the new format at the current Value, so only the format is
		// meant to change.
		number = value[number.Value];
	}
}
public FormattedNumber CurrentPage
{
	get
	{
		return number;
	}
}
/// <summary>
/// Based on the construction-time id, so the hash stays the same when Numbering replaces number.
/// </summary>
public override int GetHashCode()
{
	return id;
}

public override string ToString()
{
	// string.Format uses number's own string form, so the text follows the current Numbering.
	return string.Format("page {0}", number);
}

    }
}
