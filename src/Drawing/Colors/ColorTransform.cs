/*
 * Base for color conversions that map one Color2 to another.
 */
using System;

namespace Dalronia.Drawing.Colors
{
  internal abstract class ColorTransform
  {
    public abstract Color2 Convert(Color2 color);
  }
}
