/*
 * These tests drive three settings sections through their own properties, through the
 * TypeDescriptor view a property grid uses, and through an XML round trip. A section built with a
 * parent reads values it has not set from that parent. The private Write and Read helpers wrap
 * SettingsBase.WriteXml and ReadXml, so a test can serialize a section to a string and load it
 * into a fresh object.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Dalronia.Configuration;
using Dalronia.Xml.Attributes;
using Xunit;

namespace Dalronia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void PdfOutputSectionInheritsParsesSavesAndDescribesItself()
        {
            PdfOutputSettings parent = new PdfOutputSettings(new SecuritySettings(), new DocumentOptions());
            PdfOutputSettings settings = new PdfOutputSettings(new SecuritySettings(), new DocumentOptions(), parent);
            Assert.True(settings.EmbedFonts);
            Assert.Equal("custom", settings.RegistryName);
            Assert.Equal(PdfConformance.Default, settings.Conformance);
            parent.UseAnsiEncoding = true;
            Assert.True(settings.UseAnsiEncoding);
            settings.Conformance = PdfConformance.PdfX1a;
            Assert.Equal(PdfConformance.PdfX1a, settings.Conformance);

            // The grid sees the descriptor list, with its texts, converters and nested children.
            PropertyDescriptorCollection grid = TypeDescriptor.GetProperties(settings, new Attribute[0]);
            // This count covers every descriptor on the section, so adding or removing a property
            // changes it.
            Assert.Equal(10, grid.Count);
            PropertyDescriptor embed = grid["embed-fonts"];
            Assert.Equal("Embed Fonts", embed.DisplayName);
            Assert.Equal("General", embed.Category);
            // The boolean converter shows true as "Yes" and parses "No" back, while unknown text
            // throws ArgumentException rather than FormatException.
            Assert.Equal("Yes", embed.Converter.ConvertToString(embed.GetValue(settings)));
            embed.SetValue(settings, embed.Converter.ConvertFromString("No"));
            Assert.False(settings.EmbedFonts);
            Assert.Throws<ArgumentException>(() => embed.Converter.ConvertFromString("maybe"));
            PropertyDescriptor conformance = grid["conformance-level"];
            Assert.Contains("PDF/A-1b", conformance.Converter.GetStandardValues().Cast<string>());
            // The registry name is not a top-level entry; it is reached as a child of the
            // conformance value through that converter's GetProperties, and setting it there
            // updates the section itself.
            PropertyDescriptor registry = conformance.Converter.GetProperties(conformance.GetValue(settings))["registry-name"];
            Assert.Contains("FOGRA39", registry.Converter.GetStandardValues().Cast<string>());
            registry.SetValue(conformance.GetValue(settings), "FOGRA39");
            Assert.Equal("FOGRA39", settings.RegistryName);

            // Only values that differ from the inherited ones are saved.
            string xml = Write(settings, false);
            Assert.DoesNotContain("use-ansi-encoding", xml);
            // The copy gets no security or document options, only the parent, and reading the XML
            // restores the three locally changed values.
            PdfOutputSettings copy = new PdfOutputSettings(null, null, parent);
            Read(copy, xml);
            Assert.False(copy.EmbedFonts);
            Assert.Equal(PdfConformance.PdfX1a, copy.Conformance);
            Assert.Equal("FOGRA39", copy.RegistryName);
            // With writeAll true both objects write every value, so equal strings show that the
            // copy matches in full.
            Assert.Equal(Write(settings, true), Write(copy, true));
            // A property name the section does not know makes ReadXml throw.
            Assert.Throws<ArgumentException>(() => Read(copy, "<section name=\"pdf-output\"><property name=\"subset-fonts\" value=\"yes\"/></section>"));
        }

        [Fact]
        public void PageSectionParsesLengthsCopiesPresetsAndRoundTrips()
        {
            PageSettings parent = new PageSettings();
            PageSettings page = new PageSettings(parent);
            // The default width is checked to two decimals.
            Assert.Equal(595.28, page.Width, 2);
            Assert.Equal(0, page.CropTop);
            parent.Height = 500;
            Assert.Equal(500, page.Height);

            PropertyDescriptorCollection grid = TypeDescriptor.GetProperties(page, new Attribute[0]);
            PropertyDescriptor size = grid["size"];
            PropertyDescriptor crops = grid["crops"];
            PropertyDescriptor width = size.Converter.GetProperties(size.GetValue(page))["width"];
            // The size reads "(custom)" while the dimensions match no preset, and choosing
            // "Letter" sets the height to 792.
            Assert.Equal("(custom)", size.Converter.ConvertToString(size.GetValue(page)));
            size.SetValue(page, "Letter");
            Assert.Equal(792, page.Height);
            Assert.Equal("Letter", size.Converter.ConvertToString(size.GetValue(page)));
            page.CropTop = page.CropBottom = 10;
            Assert.Equal("10pt 0pt", crops.Converter.ConvertToString(crops.GetValue(page)));
            // The crops converter only displays text and cannot parse it.
            Assert.False(crops.Converter.CanConvertFrom(typeof(string)));

            // Width text: a number and a unit; a missing or cut unit is a format error.
            Assert.Equal(new LengthValue(12, LengthUnit.Millimeter), width.Converter.ConvertFromString(" 12MM"));
            Assert.Throws<FormatException>(() => width.Converter.ConvertFromString("12"));
            Assert.Throws<FormatException>(() => width.Converter.ConvertFromString("12p"));
            Assert.Throws<FormatException>(() => width.Converter.ConvertFromString("12mm x"));
            // One millimetre is 72 / 25.4, about 2.83pt, which is below the 10pt minimum, so the
            // setter throws.
            ArgumentOutOfRangeException small = Assert.Throws<ArgumentOutOfRangeException>(() => width.SetValue(size.GetValue(page), new LengthValue(1, LengthUnit.Millimeter)));
            Assert.StartsWith("Value must be non less than 10pt", small.Message);

            // Set copies the preset in whole, so the A3 height of 42 cm becomes 42 × 72 / 2.54 ≈
            // 1190.55pt and CropTop returns to 0.
            page.Set(PageSettings.PaperA3);
            Assert.Equal(42 * 72 / 2.54, page.Height, 6);
            Assert.Equal(0, page.CropTop);
            // Preset instances are read-only, so assigning to them throws.
            Assert.Throws<InvalidOperationException>(() => PageSettings.PaperA4.Width = 100);

            PageSettings copy = new PageSettings();
            Read(copy, Write(page, true));
            // After the round trip the copy is recognized as A3 again.
            Assert.Equal("A3", size.Converter.ConvertToString(size.GetValue(copy)));
            Assert.Equal(Write(page, true), Write(copy, true));
        }

        [Fact]
        public void NumberSectionChecksBoundsAndText()
        {
            GeneralInputOptions options = new GeneralInputOptions();
            Assert.Equal(96, options.PixelsPerInch);
            // 12.5 is below the minimum of 36, so the setter throws.
            ArgumentOutOfRangeException error = Assert.Throws<ArgumentOutOfRangeException>(() => options.PixelsPerInch = 12.5);
            Assert.StartsWith("Value must be non less than 36", error.Message);
            PropertyDescriptor ppi = TypeDescriptor.GetProperties(options, new Attribute[0])["px-per-inch"];
            Assert.Equal("96", ppi.Converter.ConvertToString(ppi.GetValue(options)));
            // Surrounding spaces are trimmed, but trailing unit text is a format error.
            Assert.Equal(72.5, ppi.Converter.ConvertFromString(" 72.5 "));
            Assert.Throws<FormatException>(() => ppi.Converter.ConvertFromString("72 dpi"));
        }

        private static string Write(SettingsBase settings, bool writeAll)
        {
            StringBuilder text = new StringBuilder();
            // Leaving out the declaration keeps the strings comparable, and disposing the writer
            // flushes it before ToString.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                settings.WriteXml(writer, writeAll);
            }
            return text.ToString();
        }

        private static void Read(SettingsBase settings, string xml)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                // MoveToContent puts the reader on the section element before ReadXml.
                reader.MoveToContent();
                settings.ReadXml(reader);
            }
        }
    }
}
