using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Text;

namespace Dalronia.Drawing.Fonts
{
  /// <summary>
  /// Turns mapped fonts into GDI+ fonts and caches them by font and size. Disposing this object
  /// disposes every Font and FontFamily it handed out, and frees the font memory the collection
  /// reads from.
  /// </summary>
  internal class GlyphFontCache : IDisposable
  {
    private struct FontKey
    {
      private readonly Dalronia.Mapping.Font font;
      private readonly double size;

      public FontKey(Dalronia.Mapping.Font font, double size)
      {
        this.font = font;
        this.size = size;
      }

      /// <summary>
      /// The key relies on the default struct equality, which compares both fields.
      /// </summary>
      public override int GetHashCode()
      {
        return base.GetHashCode() ^
          font.GetHashCode() ^
          size.GetHashCode();
      }
    }

    private readonly PrivateFontCollection fontCollection =
      new PrivateFontCollection();

    private readonly Dictionary<
        Dalronia.Mapping.Font, FontFamily> families =
      new Dictionary<Dalronia.Mapping.Font, FontFamily>();

    private readonly Dictionary<
        FontKey,
        Font> fonts =
      new Dictionary<FontKey, Font>();

    // Memory handed to the collection by AddMemoryFont, which it reads until it is disposed.
    private readonly List<IntPtr> fontMemory = new List<IntPtr>();

    private FontFamily this[Dalronia.Mapping.Font font]
    {
      get
      {
        // A font from a collection is loaded through its parent, so all members share one family
        // entry.
        if (font.FontFamilyNames == Dalronia.Mapping.FontFamilyNames.Collection)
        {
          font = ((Dalronia.Mapping.CollectionFont)font).Parent;
        }
        if (!families.ContainsKey(font))
        {
          FontFamily[] known = fontCollection.Families;
          switch (font.FontFamilyNames)
          {
            case Dalronia.Mapping.FontFamilyNames.TrueType:
              if (!string.IsNullOrEmpty(font.Source.Path))
              {
                fontCollection.AddFontFile(font.Source.Path);
              }
              else
              {
                System.IO.Stream stream = font.Source.OpenRead();
                System.IO.MemoryStream memoryStream =
                  new System.IO.MemoryStream();
                byte[] buffer = new byte[2048];
                int readCount;
                while ((readCount = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                  memoryStream.Write(buffer, 0, readCount);
                }
                readCount = (int)memoryStream.Length;
                // AddMemoryFont is given unmanaged memory, so the font bytes are copied out of the
                // managed buffer; GetBuffer can be longer than the data, so only Length bytes are
                // copied. The collection reads this memory as long as it is used, so it is freed in
                // Dispose.
                IntPtr pFont = System.Runtime.InteropServices.Marshal.AllocHGlobal(readCount);
                System.Runtime.InteropServices.Marshal.Copy(memoryStream.GetBuffer(), 0, pFont, readCount);
                fontCollection.AddMemoryFont(pFont, readCount);
                fontMemory.Add(pFont);
                // The stream is closed only if the font source owns it.
                if (font.Source.OwnsStream)
                {
                  stream.Close();
                }
              }
              break;

            default:
            {
              // Fonts that are not TrueType are converted and saved to memory so GDI+ can load
              // them.
              System.IO.MemoryStream ms = new System.IO.MemoryStream();
              Dalronia.Mapping.FontConverter.Convert(font).Save(
                ms, null);
              int readCount = (int)ms.Length;
              IntPtr pFont = System.Runtime.InteropServices.Marshal.AllocHGlobal(readCount);
              System.Runtime.InteropServices.Marshal.Copy(ms.GetBuffer(), 0, pFont, readCount);
              fontCollection.AddMemoryFont(pFont, readCount);
              fontMemory.Add(pFont);
            }
              break;
          }
          // match on name
          foreach (FontFamily family in fontCollection.Families)
          {
            if (family.Name.ToUpper().Equals(font.FontFamily.ToUpper()))
            {
              return families[font] = family;
            }
          }
          // A font whose program names its family otherwise takes the family it added.
          foreach (FontFamily family in fontCollection.Families)
          {
            if (Array.TrueForAll(known, k => k.Name != family.Name))
            {
              return families[font] = family;
            }
          }
        }
        return families[font];
      }
    }

    public Font GetFont(
      Dalronia.Drawing.Text.TextRenderer.TextRun run)
    {
      Font font;
      if (!fonts.TryGetValue(
          new FontKey(run.Font, run.FontSize[0]), out font))
      {
        FontStyle style = FontStyle.Regular;
        if ((run.Font.Style & Dalronia.Mapping.FontStyle.Italic) != 0)
          style = FontStyle.Italic;
        // A weight of 600 or more adds Bold to Italic.
        if (run.Font.Weight >= 600)
          style |= FontStyle.Bold;
        try
        {
          // A font that cannot be loaded, or whose family is not found, falls back to Arial in the
          // same style.
          FontFamily family = this[run.Font];
          font = new Font(family, (float)run.FontSize[0],
            style, GraphicsUnit.Point);
        }
        catch (Exception)
        {
          font = new Font(
            new FontFamily("Arial"),
            (float)run.FontSize[0],
            style, GraphicsUnit.Point);
        }
        fonts.Add(new FontKey(run.Font, run.FontSize[0]), font);
      }
      return font;
    }

    public int Count
    {
      get { return fonts.Count; }
    }

    public void Dispose()
    {
      foreach (Font font in fonts.Values)
      {
        font.Dispose();
      }
      foreach (FontFamily family in families.Values)
      {
        family.Dispose();
      }
      fontCollection.Dispose();
      foreach (IntPtr pFont in fontMemory)
      {
        System.Runtime.InteropServices.Marshal.FreeHGlobal(pFont);
      }
    }
  }
}
