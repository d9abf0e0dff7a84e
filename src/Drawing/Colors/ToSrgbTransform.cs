/*
 * Converts a Color2 to sRGB according to its color space kind and keeps its alpha; any other kind
 * throws NotSupportedException.
 */
using System;
using System.Text;

namespace Dalronia.Drawing.Colors
{
  internal class ToSrgbTransform: ColorTransform
  {
    public override Color2 Convert(Color2 color)
    {
      switch (color.ColorSpace.Type)
      {
        case ColorSpaceKind.sRGB:
          return color;
        case ColorSpaceKind.CalGray:
          // CalGray's single component is copied to red, green and blue.
          return new Color2(color.Alpha, sRGB.Instance,
              new double[] {
                color.Components[0],
                color.Components[0],
                color.Components[0]
              });
        case ColorSpaceKind.Separation2:
        {
          // Each channel is 1 minus the sum of its component and this fourth one, capped so it
          // stays at least 0. For example, 0.2 with k = 0.5 gives 0.3, and 0.7 with k = 0.5 gives
          // 0.
          double k = color.Components[3];
          return new Color2(color.Alpha, sRGB.Instance,
              new double[] {
                1 - Math.Min(1, color.Components[0] + k),
                1 - Math.Min(1, color.Components[1] + k),
                1 - Math.Min(1, color.Components[2] + k)
              });
        }
        default:
          throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Converts first, then scales each 0–1 value to 0–255 with truncation, so 0.5 becomes 127.
    /// </summary>
    public System.Drawing.Color ToColor(Color2 color)
    {
      Color2 converted = this.Convert(color);
      return System.Drawing.Color.FromArgb(
          (int)(converted.Alpha * 255),
          (int)(converted.Components[0] * 255),
          (int)(converted.Components[1] * 255),
          (int)(converted.Components[2] * 255)
        );
    }
  }
}
