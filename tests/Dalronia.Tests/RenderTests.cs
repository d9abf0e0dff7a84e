/*
 * Each fact builds its own RenderContext and pages or forms, draws or registers content through
 * the public drawing calls, and then checks what results: the element tree and bounds, path
 * geometry, registries, disposal, optional content visibility, and equality rules. Recorder
 * replays a path's segments into a list of points, so outlines and the even-odd flag can be
 * checked without rendering. Leaves flattens a graphics' states into the elements two group levels
 * below each content root. CountingStream counts disposals, which shows whether disposing the
 * context closes a cached image source exactly once. The tests share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalronia.Configuration;
using Dalronia.Drawing;
using Dalronia.Drawing.Colors;
using Dalronia.Drawing.Destinations;
using Dalronia.Drawing.Graphics;
using Dalronia.Drawing.Jumps;
using Dalronia.Drawing.OptionalContent;
using Dalronia.Export;
using Dalronia.Export.Output.Graphics;
using Dalronia.Export.Svg;
using Dalronia.Imaging.Metafiles;
using Dalronia.Mapping;
using Dalronia.Text;
using Xunit;

namespace Dalronia.Tests
{
    public class RenderTests
    {
        /// <summary>
        /// Each call returns a fresh context with a default configuration, so no test sees
        /// another's pages, forms, names or registries.
        /// </summary>
        private static RenderContext NewContext()
        {
            // A font source without resolvers lays text out in the standard fonts only.
            return new RenderContext(new FormatDispatcher(false, null, new FontSource()), new DocumentConfiguration());
        }

        /// <summary>
        /// The arguments are left, bottom, right and top, matching the Left, Bottom, Right and Top
        /// values the assertions read back.
        /// </summary>
        private static BoundingBox Box(double l, double b, double r, double t)
        {
            return new BoundingBox(l, b, r, t);
        }

        /// <summary>
        /// Records the points a path replays, and whether it asks for even-odd filling.
        /// </summary>
        private class Recorder : GlyphPathSink
        {
            /// <summary>
            /// Points are kept in replay order: one for each MoveTo and LineTo, and three for each
            /// CurveTo (two controls, then the end point). The tests index into the list on that
            /// basis.
            /// </summary>
            public readonly List<Point2> Points = new List<Point2>();
            /// <summary>
            /// Set by SetEvenOddFillMode and never cleared, so it stays false for a path that never
            /// asks for even-odd filling.
            /// </summary>
            public bool EvenOdd;

            /// <summary>
            /// The point is recorded first, and then the call goes on to the base sink, so the base
            /// handling still runs.
            /// </summary>
            public override void MoveTo(double x, double y) { Points.Add(new Point2(x, y)); base.MoveTo(x, y); }
            public override void LineTo(double x, double y) { Points.Add(new Point2(x, y)); base.LineTo(x, y); }
            public override void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
            {
                Points.Add(new Point2(x1, y1));
                Points.Add(new Point2(x2, y2));
                Points.Add(new Point2(x3, y3));
                base.CurveTo(x1, y1, x2, y2, x3, y3);
            }
            /// <summary>
            /// The base is not called here, so the only effect is the flag.
            /// </summary>
            public override void SetEvenOddFillMode() { EvenOdd = true; }

            /// <summary>
            /// Each segment is replayed in order into a new recorder, so the points and the flag
            /// show exactly what the path emits.
            /// </summary>
            public static Recorder Of(PathBase<double> path)
            {
                Recorder recorder = new Recorder();
                foreach (PathSegment<double> segment in path.Segments)
                    segment.Replay(recorder);
                return recorder;
            }
        }

        /// <summary>
        /// Takes each state's content root and casts every child of that root to GroupElement,
        /// which throws if a root holds anything else. It then collects the children of those
        /// groups, in state order and then drawing order.
        /// </summary>
        private static List<DisposableGraphics> Leaves(StatefulGraphics graphics)
        {
            return graphics.States.SelectMany(s => s.Content.Children).SelectMany(g => ((GroupElement)g).Children).ToList();
        }

        [Fact]
        public void DrawingOnAPageBuildsTheElementTreeAndItsBounds()
        {
            RenderContext context = NewContext();
            Page page = context.Pages.Add(Box(0, 0, 100, 100));
            // With null bounds, the form measures itself from what is drawn on it, as the next
            // assertion checks.
            StatefulGraphics form = context.Forms.Add(null);
            form.Rect(2, 3, 12, 8);
            form.FillPath();
            // A form made without bounds takes those of what is drawn on it.
            Assert.Equal(new[] { 2.0, 3, 12, 8 }, new[] { form.BBox.Left, form.BBox.Bottom, form.BBox.Right, form.BBox.Top });

            Color2 red = new Color2(sRGB.Instance, new double[] { 1, 0, 0 });
            Color2 blue = new Color2(sRGB.Instance, new double[] { 0, 0, 1 });
            page.SetFillColor(red);
            page.SetStrokeColor(blue);
            page.SetLineWidth(2);
            page.Rect(10, 10, 20, 20);
            // Fill and stroke in one call, so the first group's path carries red fill, blue stroke
            // and width 2.
            page.FillStrokePath();
            // Save returns a level. Restore(level) ends the transform, clip and fill colour set in
            // between, so the image drawn afterwards lands in a new group with no clip and an
            // identity transform.
            int level = page.Save();
            // Scale by 2, then move by 5: the point (1, 1) maps to (2·1 + 5, 2·1 + 5) = (7, 7),
            // and its X is checked on groups[1].
            AffineTransform scale = new AffineTransform(2, 0, 0, 2, 5, 5);
            page.Concatenate(scale);
            page.SetFillColor(blue);
            page.Rect(0, 0, 10, 10);
            // The rectangle becomes the clip rather than being painted, which gives the level its
            // single clip item.
            page.IntersectClip();
            page.Circle(5, 5, 3);
            page.SetEvenOddFillMode();
            page.FillPath();
            page.Restore(level);
            page.DrawImage(new ImageSource(new System.Drawing.Bitmap(1, 1)), Box(50, 50, 60, 60));
            // The same form is placed twice. Both placements share one form object, and the second
            // one ends at right 90.
            page.ApplyState(form.ActiveState, Box(70, 70, 80, 80));
            page.ApplyState(form.ActiveState, Box(80, 80, 90, 90));
            OptionalContentEntry notes = context.OC.Add("Notes", null);
            // BeginOptionalContent returns a marker. RestoreTo(section) ends the section, so the
            // line sits in its own group tagged with notes.
            int section = page.BeginOptionalContent(notes);
            page.MoveTo(0, 0);
            // The line runs to x 200, past the 100-wide page. With width 2, half the width beyond
            // its end pushes the page's right bound to 201.
            page.LineTo(200, 0);
            page.StrokePath();
            page.RestoreTo(section);
            TextStyle style = new TextStyle(new FontDescriptor(new FontFamily2("Helvetica"), 400, FontStyle.Regular, 100, FontWeight.Normal, FontSlant.Normal, false), 10);
            TextBuilder builder = new TextBuilder();
            TextRun start = builder.Mark;
            builder.Append("AV", style);
            // The layout spans the run appended between the two Mark reads. Finish runs after
            // DrawText, and the width is read only later, in the assertions.
            TextElement text = page.DrawText(new TextLayout(start, builder.Mark), 5, 95, TextFormat.Normal);
            builder.Finish(0, false, new FontSource());

            // Five groups in drawing order: the filled square, the saved level, what follows
            // Restore, the optional section, and the text.
            List<GroupElement> groups = page.ActiveState.Content.Children.Cast<GroupElement>().ToList();
            Assert.Equal(5, groups.Count);
            PathElement square = (PathElement)groups[0].Children[0];
            Assert.Same(red, square.Fill.color);
            Assert.Same(blue, square.Stroke.color);
            Assert.Equal(2, square.Stroke.Width);
            // The clipped, transformed level: even-odd fill only, in its own group.
            Assert.Equal(7, groups[1].Transform.Transform(1, 1).X);
            Assert.Single(groups[1].Clip.Items);
            PathElement circle = (PathElement)groups[1].Children[0];
            Assert.Same(blue, circle.Fill.color);
            // FillPath alone records no stroke, unlike FillStrokePath on the square.
            Assert.Null(circle.Stroke);
            Assert.True(Recorder.Of(circle.Path).EvenOdd);
            Assert.False(Recorder.Of(square.Path).EvenOdd);
            // After the restore: no clip, the old colours, the image and the form placed twice.
            Assert.Null(groups[2].Clip);
            Assert.True(AffineTransform.IsIdentity(groups[2].Transform));
            Assert.IsType<BitmapElement>(groups[2].Children[0]);
            FormGraphics[] placed = groups[2].Children.OfType<FormGraphics>().ToArray();
            Assert.Equal(2, placed.Length);
            Assert.Same(placed[0].Form, placed[1].Form);
            Assert.Equal(90, placed[1].Position.Right);
            Assert.Same(notes, groups[3].OptionalContent);
            Assert.Same(text, groups[4].Children.Single());
            // The text takes the fill colour in force when DrawText runs, which is red again after
            // Restore.
            Assert.Same(red, text.Fill.color);
            // Helvetica's A and V are 667 thousandths wide each.
            Assert.Equal(13.34, text.Text.Width, 9);
            // The stroked line reaches past the page, by half the line width too.
            Assert.Equal(201, page.BBox.Right);
            // Top stays at the page's 100 while Right grows, so the bounds widen only where
            // content passes the page.
            Assert.Equal(100, page.BBox.Top);
        }

        [Fact]
        public void ShapesBecomeLinesAndCurvesOnTheirOutline()
        {
            Recorder circle = new Recorder();
            // A circle of radius 3 about (1, 2): a start point plus four curves of three points
            // each, 1 + 4·3 = 13 points.
            circle.Circle(1, 2, 3);
            // Indices 0, 3, 6, 9 and 12 are the segment ends, and each lies exactly 3 from the
            // centre. The control points in between are left out.
            Assert.All(circle.Points.Where((p, i) => i == 0 || i % 3 == 0),
                p => Assert.Equal(3, Math.Sqrt((p.X - 1) * (p.X - 1) + (p.Y - 2) * (p.Y - 2)), 9));
            Assert.Equal(13, circle.Points.Count);

            // Half of the unit circle above the axis, counter-clockwise from (1, 0) to (-1, 0).
            Recorder arc = new Recorder();
            arc.MoveTo(1, 0);
            // From (1, 0) to (-1, 0) on radii 1 and 1 with no rotation. The flags choose the upper
            // half, so Points[3], the end of the first curve, is (0, 1).
            arc.ArcTo(1, 0, -1, 0, 1, 1, 0, false, true);
            Assert.Equal(new Point2(-1, 0).X, arc.Points.Last().X, 9);
            Assert.Equal(0, arc.Points.Last().Y, 9);
            Assert.Equal(0, arc.Points[3].X, 9);
            Assert.Equal(1, arc.Points[3].Y, 9);
            // Radii too small to reach the end are scaled up, so the same arc comes out.
            Recorder small = new Recorder();
            small.MoveTo(1, 0);
            // Radii of 0.5 cannot span the distance of 2 between the ends. They are scaled up to
            // 1, so the first curve again ends at height 1.
            small.ArcTo(1, 0, -1, 0, 0.5, 0.5, 0, false, true);
            Assert.Equal(1, small.Points[3].Y, 9);

            Recorder quad = new Recorder();
            quad.MoveTo(0, 0);
            // A control of (3, 3) between (0, 0) and (6, 0) is raised to a cubic. The controls are
            // start + ⅔(control − start) = (2, 2) and end + ⅔(control − end) = (4, 2).
            quad.QuadraticCurveTo(3, 3, 6, 0);
            Assert.Equal(new[] { 2.0, 2, 4, 2, 6, 0 }, quad.Points.Skip(1).SelectMany(p => new[] { p.X, p.Y }));
        }

        private class CountingStream : MemoryStream
        {
            public int Disposals;

            public CountingStream(byte[] data) : base(data)
            {
            }

            /// <summary>
            /// Every call is counted, repeated ones included, before the base stream is disposed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                Disposals++;
                base.Dispose(disposing);
            }
        }

        [Fact]
        public void TheContextKeepsItsPartsAndDisposesThemOnce()
        {
            RenderContext context = NewContext();
            Page first = context.Pages.Add(Box(0, 0, 10, 10));
            Page second = context.Pages.Add(Box(0, 0, 20, 20));
            // Page indexes follow the order in which pages are added, starting at 0.
            Assert.Equal(new[] { 0, 1 }, context.Pages.Select(p => p.PageIndex));
            Assert.Same(second, context.Pages[1]);
            Assert.NotEqual(first.GetHashCode(), second.GetHashCode());
            StatefulGraphics form = context.Forms.Add(Box(0, 0, 5, 5));
            Assert.Same(form, context.Forms.Single());
            LegendEntry outline = new LegendEntry("Intro", BookmarkStyle.Bold, null, null, null, true, context);
            context.Bookmarks.Items.Add(outline);
            Assert.Same(outline, context.Bookmarks.Items[0]);

            // A "#name" reference inside a document leads to its named destination, made once.
            FormattedResult host = new FormattedResult(null);
            GotoPair jump = (GotoPair)context.Names.ResolveUri("#intro", host, false, null);
            Assert.Same(jump.Label, ((GotoPair)context.Names.ResolveUri("#intro", host, false, null)).Label);
            Assert.Equal("intro", Assert.Single(context.NamedDestinations.Destinations).ToString());
            // A relative "b" with a base ending in "/a/" resolves under that base and comes back
            // as a URI action.
            Assert.Equal("http://example.com/a/b", ((UriAction)context.Names.ResolveUri("b", host, true, "http://example.com/a/")).Uri);

            // The default state has black fill and stroke from the context's own colour objects,
            // width 1, miter limit 10, an identity matrix and an empty clip.
            Canvas state = context.CreateDefaultGraphicsState();
            Assert.Same(context.Colors.Black, state.Fill.color);
            Assert.Same(context.Colors.Black, state.Stroke.color);
            Assert.Equal(1, state.LineWidth);
            Assert.Equal(10, state.Stroke.MiterLimit);
            Assert.True(AffineTransform.IsIdentity(state.Matrix));
            Assert.Empty(state.Clip.Items);

            // A source the fallback reads is kept, and given back while cached.
            MemoryStream png = new MemoryStream();
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(1, 1))
                bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            CountingStream stream = new CountingStream(png.ToArray());
            Dalronia.IO.ImageSource source = new Dalronia.IO.ImageSource(stream, new Uri("http://example.com/a.png"), null, null, "a", true, true, null);
            FormattedResult read = context.Resources.Load(source, new Log(), Box(0, 0, 1, 1));
            Assert.Single(read.Pages);
            // The same source object loaded twice returns the same result, so the second Load is
            // answered from the cache.
            Assert.Same(read, context.Resources.Load(source, new Log(), Box(0, 0, 1, 1)));

            // A placement taken before disposal, so the test can see afterwards that its form is
            // gone.
            first.ApplyState(form.ActiveState, Box(1, 1, 2, 2));
            FormGraphics placed = (FormGraphics)Leaves(first).Single();
            context.Dispose();
            // The second Dispose has to be harmless: the stream's count of one shows that nothing
            // is disposed again.
            context.Dispose();
            Assert.Equal(1, stream.Disposals);
            Assert.Throws<ObjectDisposedException>(() => placed.Form);
            Assert.Null(first.ActiveState.Content);
            Assert.Null(form.ActiveState.Content);
            // Once the context is disposed, Load refuses with InvalidOperationException instead of
            // reading the source again.
            Assert.Throws<InvalidOperationException>(() => context.Resources.Load(source, new Log(), null));
        }

        [Fact]
        public void TheOneArgumentConstructorGivesAGraphicsReadyToDrawAndDispose()
        {
            // Built from the context alone, without registering it as a page or a form.
            StatefulGraphics graphics = new StatefulGraphics(NewContext());
            graphics.Rect(1, 1, 3, 4);
            graphics.FillPath();
            // Rect(1, 1, 3, 4) spans the heights 1 to 4, so the height is 4 − 1 = 3.
            Assert.Equal(3, graphics.BBox.Height);
            // A Save is left open on purpose, and Dispose still brings the stack depth back to
            // zero.
            graphics.Save();
            graphics.Dispose();
            Assert.Equal(0, graphics.StackDepth);
        }

        [Fact]
        public void AppendStateNestsEachSourceStateUnderTheCallersKey()
        {
            RenderContext context = NewContext();
            StatefulGraphics source = context.Forms.Add(Box(0, 0, 10, 10));
            // Selecting states 2 and 3 adds them to the source beside its root state.
            source.SelectState(2);
            source.SelectState(3);
            Page page = context.Pages.Add(Box(0, 0, 100, 100));
            page.SelectState(1);
            // Each source state is nested under the page's active key 1, giving 1.2 and 1.3. The
            // page's root state and its active state stay as they were.
            page.AppendState(source, Box(0, 0, 10, 10));
            Assert.Equal(new[] { "", "1", "1.2", "1.3" }, page.States.Select(s => s.ZIndex.ToString()));
            Assert.Equal("1", page.ActiveState.ZIndex.ToString());
        }

        private class LinkVisitor : Page.ILinkVisitor
        {
            public readonly List<KeyValuePair<Link, AffineTransform>> Visits = new List<KeyValuePair<Link, AffineTransform>>();

            /// <summary>
            /// Records each link with the transform handed over with it, in visit order.
            /// </summary>
            public void VisitLink(Link link, AffineTransform transform)
            {
                Visits.Add(new KeyValuePair<Link, AffineTransform>(link, transform));
            }
        }

        [Fact]
        public void VisitLinksHandsEachLinkOnceInPageSpace()
        {
            RenderContext context = NewContext();
            Page page = context.Pages.Add(Box(0, 0, 300, 300));
            StatefulGraphics form = context.Forms.Add(Box(0, 0, 10, 10));
            Link inForm = new Link(Box(0, 0, 10, 10), null, null, null);
            form.Layers.Add(inForm);
            // Scale 2 is in force when the form is placed, so the transform reported for the
            // form's link includes it.
            page.Concatenate(new AffineTransform(2, 0, 0, 2, 0, 0));
            page.ApplyState(form.ActiveState, Box(5, 5, 15, 15));
            // Content under a moved root, as an importer may set it.
            GroupElement root = new GroupElement(new AffineTransform(1, 0, 0, 1, 100, 0), null, null);
            root.Children.Add(page.ActiveState.Content);
            page.ActiveState.Content = root;
            Link onPage = new Link(Box(1, 1, 2, 2), null, null, null);
            page.Layers.Add(onPage);

            LinkVisitor visitor = new LinkVisitor();
            page.VisitLinks(visitor);
            Assert.Equal(2, visitor.Visits.Count);
            Assert.Same(inForm, visitor.Visits[0].Key);
            // (0, 0) of the form: placed at (5, 5), scaled by 2, moved by 100 once.
            Point2 corner = visitor.Visits[0].Value.Transform(0, 0);
            Assert.Equal(110, corner.X, 9);
            Assert.Equal(10, corner.Y, 9);
            Assert.Same(onPage, visitor.Visits[1].Key);
            // The page's own link comes back with the identity, unaffected by the root's move and
            // by the scale.
            Assert.True(AffineTransform.IsIdentity(visitor.Visits[1].Value));
        }

        [Fact]
        public void BrandingIsDrawnOncePerPage()
        {
            RenderContext context = NewContext();
            Page page = context.Pages.Add(Box(0, 0, 595, 842));
            context.Initialize();
            page.DrawBranding();

            List<DisposableGraphics> leaves = Leaves(page);
            PathElement[] paths = leaves.OfType<PathElement>().ToArray();
            TextElement[] texts = leaves.OfType<TextElement>().ToArray();
            Assert.Equal(2, paths.Length);
            Assert.Equal(2, texts.Length);
            // One link for each of the two drawn texts, both carrying the same URI action.
            Assert.Equal(2, page.Layers.Count);
            Assert.All(page.Layers, l => Assert.Equal("http://www.vendor.example/", ((UriAction)((Link)l).Action).Uri));
            // The logo: filled only, every point (curve controls too) inside its own box.
            Assert.Null(paths[0].Stroke);
            Assert.All(Recorder.Of(paths[0].Path).Points, p => Assert.True(p.X > 213 && p.X < 454 && p.Y > 324 && p.Y < 418, p.X + " " + p.Y));
            // The underline is stroked under the product name, which is laid out in Times.
            Assert.Null(paths[1].Fill);
            Assert.Equal("Times-Roman", texts[1].Text.Start.Owner.Glyphs[0].Font.FontName);
            Assert.True(texts[1].Text.Width > 50);
            // The name's origin sits 69 from the right edge of the 595-wide page: 595 − 69 = 526.
            Assert.Equal(595 - 69, texts[1].Transform.Transform(0, 0).X, 9);
        }

        [Fact]
        public void OptionalContentLayersFollowTheirPoliciesAndConfiguration()
        {
            var oc = NewContext().OC;
            OptionalContentEntry a = oc.Add("A", "a");
            OptionalContentEntry b = oc.Add("B", null);
            // Adding a key a second time returns the entry first made for it. Entries added with a
            // null key are numbered from 0, then 1.
            Assert.Same(a, oc.Add("A again", "a"));
            Assert.Equal(0, b.Key);
            Assert.Equal(1, oc.Add("C", null).Key);
            // Only b is turned off in the default group, and a keeps its on state.
            oc.Default.States[b] = false;
            var view = new OptionalContentContext(oc.Default);
            Assert.True(a.IsVisible(view));
            Assert.False(b.IsVisible(view));
            // With a on and b off, the results are: AllOn false, AnyOn true, AllOff false, AnyOff
            // true, Or true, Xor true, Xor(a, a) false, And false.
            Assert.Equal(new[] { false, true, false, true, true, true, false, false },
                new[] { oc.AllOn(a, b), oc.AnyOn(a, b), oc.AllOff(a, b), oc.AnyOff(a, b), oc.Or(a, b), oc.Xor(a, b), oc.Xor(a, a), oc.And(a, b) }
                    .Select(e => e.IsVisible(view)));
            // Each of the eight combinator calls above recorded one policy.
            Assert.Equal(8, oc.Policies.Count);
            // And collapses one operand to itself and none to null, recording no policy.
            Assert.Same(a, oc.And(null, a));
            Assert.Null(oc.And(null, null));
            Assert.True(oc.And(a, null, a).IsVisible(view));
            Assert.Equal(9, oc.Policies.Count);
            // With the base state off, a becomes hidden, because no explicit state was ever set
            // for it.
            oc.Default.BaseState = false;
            Assert.False(a.IsVisible(view));
            Assert.False(oc.AllOff(b).IsVisible(new OptionalContentContext(new OptionalContentGroup())));

            // The indexer finds groups by name and returns null when no group matches.
            Assert.Null(oc["print"]);
            OptionalContentGroup print = new OptionalContentGroup { Name = "print" };
            oc.Add(print);
            Assert.Same(print, oc["print"]);
            Assert.Null(oc["view"]);
        }

        [Fact]
        public void DestinationsAndOutlineEntriesCompareAsTheirCodeSays()
        {
            RenderContext context = NewContext();
            Page first = context.Pages.Add(Box(0, 0, 10, 10));
            Page second = context.Pages.Add(Box(0, 0, 10, 10));
            foreach (PageDestination.DestinationMode mode in Enum.GetValues(typeof(PageDestination.DestinationMode)))
            {
                // Two destinations with NaN in the same place compare equal, which comparing the
                // doubles with == alone would not give.
                PageDestination d = new PageDestination(mode, first, 1, double.NaN, 3, 4, 1);
                Assert.True(d.Equals((object)new PageDestination(mode, first, 1, double.NaN, 3, 4, 1)));
                Assert.False(d.Equals(new PageDestination(mode, second, 1, double.NaN, 3, 4, 1)));
                // Picks mode 1 when the mode is 0 and mode 0 otherwise, so the mode always
                // differs.
                Assert.False(d.Equals(new PageDestination(mode == 0 ? (PageDestination.DestinationMode)1 : 0, first, 1, double.NaN, 3, 4, 1)));
                // Zoom takes part in equality but not in the hash.
                PageDestination zoomed = new PageDestination(mode, first, 1, double.NaN, 3, 4, 2);
                Assert.False(d.Equals(zoomed));
                Assert.Equal(d.GetHashCode(), zoomed.GetHashCode());
            }
            // The NaN field prints empty, which leaves the run of spaces between 1 and 3.
            Assert.Equal("page 1 FitH  1   3  4  1", new PageDestination(PageDestination.DestinationMode.FitH, first, 1, double.NaN, 3, 4, 1).ToString());

            FormattedResult host = new FormattedResult(null);
            TagLayout tag = new TagLayout(host, new Tag(0, "intro"));
            // With no positions added yet, TryGetTopPosition fails.
            Assert.False(tag.TryGetTopPosition(out Page page, out BoundingBox box));
            tag.AddPosition(second, Box(0, 8, 1, 9));
            tag.AddPosition(first, Box(0, 1, 1, 2));
            tag.AddPosition(first, Box(0, 5, 1, 6));
            // The earlier page wins over a higher box on a later page (top 9). On that page the
            // higher box wins, top 6 over 2.
            Assert.True(tag.TryGetTopPosition(out page, out box));
            Assert.Same(first, page);
            Assert.Equal(6, box.Top);
            // Equality goes by host and tag: a new layout for the same host and tag is equal, and
            // one for another host is not.
            Assert.True(tag.Equals(new TagLayout(host, new Tag(0, "intro"))));
            Assert.False(tag.Equals(new TagLayout(new FormattedResult(null), new Tag(0, "intro"))));

            LegendEntry one = new LegendEntry("Same", BookmarkStyle.Italic, null, host, null, true, context);
            LegendEntry two = new LegendEntry("Same", BookmarkStyle.Italic, null, host, null, true, context);
            // Entries with the same text, style and host are still unequal, and the second's hash
            // is one more than the first's.
            Assert.False(one.Equals(two));
            Assert.True(one.Equals((object)one));
            Assert.Equal(one.GetHashCode() + 1, two.GetHashCode());
            Assert.Equal("Same", one.ToString());
            Assert.Empty(one.Entries.Items);
        }
    }
}
