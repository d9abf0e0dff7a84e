using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Dalronia.Configuration;
using Dalronia.Drawing;
using Dalronia.Drawing.Colors;
using Dalronia.Export;
using Dalronia.Export.Svg;
using Dalronia.Mapping;
using Dalronia.PDF;
using Dalronia.Text;
using Xunit;

namespace Dalronia.Tests
{
    public class PdfWriterTests
    {
        private static RenderContext NewContext(out PdfOutputSettings settings)
        {
            RenderContext context = new RenderContext(new FormatDispatcher(false, null, new FontSource()), new DocumentConfiguration());
            Configuration.DocumentOptions options = new Configuration.DocumentOptions { CreationDate = "2024-01-31 14:25:00" };
            settings = new PdfOutputSettings(new SecuritySettings(), options);
            context.Config[ConfigurationKey.PdfOutput] = settings;
            context.Config[ConfigurationKey.DocumentOptions] = options;
            return context;
        }

        private static byte[] Save(PdfDocumentWriter writer)
        {
            MemoryStream output = new MemoryStream();
            writer.Save(output, new Log(), 1);
            return output.ToArray();
        }

        private static void Text(Page page, string text, double x, double y, double size)
        {
            TextStyle style = new TextStyle(new FontDescriptor(new FontFamily2("Helvetica"), 400, FontStyle.Regular, 100, FontWeight.Normal, FontSlant.Normal, false), size);
            TextBuilder builder = new TextBuilder();
            TextRun start = builder.Mark;
            builder.Append(text, style);
            page.DrawText(new TextLayout(start, builder.Mark), x, y, TextFormat.Normal);
            builder.Finish(0, false, new FontSource());
        }

        private static Color2 Rgb(double r, double g, double b, double alpha = 1)
        {
            return new Color2(alpha, DeviceRGB.Instance, new double[] { r, g, b });
        }

        [Fact]
        public void Smoke()
        {
            PdfOutputSettings settings;
            RenderContext context = NewContext(out settings);
            Page page = context.Pages.Add(new BoundingBox(0, 0, 200, 200));
            Color2[] colors =
            {
                new Color2(DeviceGray.Instance, new double[] { 0.5 }), Rgb(1, 0, 0),
                new Color2(DeviceCMYK.Instance, new double[] { 1, 0, 0, 0 }), new Color2(sRGB.Instance, new double[] { 0, 1, 0 })
            };
            for (int i = 0; i < 4; i++)
            {
                page.SetFillColor(colors[i]);
                page.Rect(10 + 40 * i, 10, 40 + 40 * i, 40);
                page.FillPath();
            }
            page.SetFillColor(Rgb(0, 0, 1, 0.5));
            page.Rect(10, 50, 40, 80);
            page.FillPath();
            GradientBrush gradient = new GradientBrush(new GradientOrigin(50, 0), Rgb(0, 0, 0), new GradientOrigin(120, 0), Rgb(1, 1, 1), default(ShadingParams.ShadingType), null);
            page.SetFillColor(new ShadingParams(gradient, 1));
            page.Rect(50, 50, 120, 80);
            page.FillPath();
            int level = page.Save();
            page.Rect(130, 50, 160, 80);
            page.IntersectClip();
            page.SetFillColor(Rgb(1, 0, 0));
            page.Rect(120, 45, 170, 85);
            page.FillPath();
            page.Restore(level);
            page.SetFillColor(Rgb(0, 0, 0));
            page.Rect(10, 90, 50, 130);
            page.Rect(20, 100, 40, 120);
            page.SetEvenOddFillMode();
            page.FillPath();
            StatefulGraphics form = context.Forms.Add(null);
            form.SetFillColor(Rgb(0, 0, 1));
            form.Rect(0, 0, 10, 10);
            form.FillPath();
            page.ApplyState(form.ActiveState, new BoundingBox(60, 90, 100, 130));
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(2, 1);
            bitmap.SetPixel(0, 0, System.Drawing.Color.Red);
            bitmap.SetPixel(1, 0, System.Drawing.Color.Blue);
            page.DrawImage(new Dalronia.Drawing.Graphics.ImageSource(bitmap), new BoundingBox(110, 90, 150, 130));
            page.SetStrokeColor(Rgb(0, 0, 0));
            page.SetLineWidth(6);
            page.SetLineJoin(LineCap2.Round);
            page.SetDashArray(10, 5);
            page.State.Stroke.LineCap = LineCap2.Round;
            page.MoveTo(10, 145);
            page.LineTo(100, 145);
            page.LineTo(100, 155);
            page.StrokePath();
            Text(page, "Hello", 10, 170, 20);
            byte[] pdf = Save(new PdfDocumentWriter(context));
            File.WriteAllBytes("/tmp/pdfw/smoke.pdf", pdf);
        }
    }
}
