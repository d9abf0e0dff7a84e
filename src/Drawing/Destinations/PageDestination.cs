/*
 * Holds an immutable jump target made of a page, a mode from the nested enumeration, four edge
 * coordinates and a zoom factor. The constructor sets every field once, and read-only properties
 * expose them. Value equality compares all seven fields. The string form lists the page, the mode
 * and then the numbers in left, bottom, right, top, zoom order, leaving out any that are NaN.
 */
namespace Dalronia.Drawing.Destinations
{
    using System;

    internal class PageDestination : JumpLabel, IEquatable<PageDestination>
    {
        private readonly Dalronia.Export.Svg.Page _Page;

        private readonly double _Left;

        private readonly double _Right;

        private readonly double _Bottom;

        private readonly double _Top;

        private readonly double _Zoom;

        private readonly DestinationMode _PageMode;

        /// <summary>
        /// Coordinates arrive in left, bottom, right, top order, the same order ToString writes
        /// them. No value is checked, so NaN may be passed for an unused coordinate.
        /// </summary>
        internal PageDestination(DestinationMode pageMode, Dalronia.Export.Svg.Page page, double left, double bottom, double right, double top, double zoom)
        {
            this._PageMode = pageMode;
            this._Page = page;
            this._Left = left;
            this._Bottom = bottom;
            this._Right = right;
            this._Top = top;
            this._Zoom = zoom;
        }

        public Dalronia.Export.Svg.Page Page
        {
            get
            {
                return this._Page;
            }
        }

        public double Left
        {
            get
            {
                return this._Left;
            }
        }

        public double Top
        {
            get
            {
                return this._Top;
            }
        }

        public double Bottom
        {
            get
            {
                return this._Bottom;
            }
        }

        public double Right
        {
            get
            {
                return this._Right;
            }
        }

        public double Zoom
        {
            get
            {
                return this._Zoom;
            }
        }

        public DestinationMode PageMode
        {
            get
            {
                return this._PageMode;
            }
        }

        /// <summary>
        /// Returns false at the first field that differs. double.Equals treats NaN as equal to NaN,
        /// unlike ==, so two destinations whose unused coordinates are both NaN still compare
        /// equal.
        /// </summary>
        public bool Equals(PageDestination other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }
            if (object.ReferenceEquals(other, this))
            {
                return true;
            }
            if (object.Equals(this._Page, other._Page))
            {
                if (this._Left.Equals(other._Left))
                {
                    if (this._Right.Equals(other._Right))
                    {
                        if (this._Top.Equals(other._Top))
                        {
                            if (this._Bottom.Equals(other._Bottom))
                            {
                                if (this._Zoom.Equals(other._Zoom))
                                {
                                    return object.Equals(this._PageMode, other._PageMode);
                                }
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PageDestination);
        }

        /// <summary>
        /// XORs the hashes of every field except zoom. Equal objects still get equal hashes, but
        /// destinations that differ only in zoom always collide.
        /// </summary>
        public override int GetHashCode()
        {
            return this._Page.GetHashCode() ^ this._Left.GetHashCode() ^ this._Right.GetHashCode() ^ this._Top.GetHashCode() ^ this._Bottom.GetHashCode() ^ this._PageMode.GetHashCode();
        }

        public override string ToString()
        {
            // Each number comes from the helper below. For example, with all five numbers NaN and
            // mode Fit, the result is the page text, a space, "Fit", then the five separator
            // spaces with nothing between them.
            return string.Format("{0} {1} {2} {3} {4} {5} {6}", new object[] { this._Page, this._PageMode, ToString(this._Left), ToString(this._Bottom), ToString(this._Right), ToString(this._Top), ToString(this._Zoom) });
        }

        /// <summary>
        /// A NaN coordinate counts as absent and yields an empty string. Any other value is
        /// formatted with a leading space.
        /// </summary>
        private static string ToString(double value)
        {
            if (double.IsNaN(value))
            {
                return string.Empty;
            }
            return Formatter.Format(" {0}", value);
        }

        /// <summary>
        /// The names mirror the PDF explicit destination types. The class stores all four
        /// coordinates whatever the mode.
        /// </summary>
        public enum DestinationMode
        {
            XYZ,
            Fit,
            FitH,
            FitV,
            FitR,
            FitB,
            FitBH,
            FitBV
        }
    }
}
