namespace Dalronia
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Dalronia.Drawing;

    /// <summary>
    /// Null-safe equality, hashing and search helpers shared across the library.
    /// </summary>
    internal static class EqualityHelper
    {
        public static int GetHashCode(object value)
        {
            return value == null ? 0 : value.GetHashCode();
        }

        public static int GetHashCode<T>(T[] values)
        {
            int hash = 0;
            if (values != null)
            {
                foreach (T value in values)
                {
                    hash = hash * 31 + GetHashCode(value);
                }
            }
            return hash;
        }

        public static bool Equals<T>(T first, T second)
        {
            return EqualityComparer<T>.Default.Equals(first, second);
        }

        /// <summary>
        /// Compares two arrays item by item; two null arrays are equal.
        /// </summary>
        public static bool Equals<T>(T[] first, T[] second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (first == null || second == null || first.Length != second.Length)
            {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (!Equals<T>(first[i], second[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The length of an array, 0 for null.
        /// </summary>
        public static int Count<T>(T[] values)
        {
            return values == null ? 0 : values.Length;
        }

        /// <summary>
        /// Guards an argument that must be set: null throws, anything else comes back unchanged.
        /// </summary>
        public static T NotNull<T>(T value) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(typeof(T).Name);
            }
            return value;
        }

        /// <summary>
        /// Lets go of an object no longer used: a disposable one is disposed, any other is left to
        /// the collector.
        /// </summary>
        public static void Release<T>(T value)
        {
            IDisposable disposable = value as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Reverses the text in place and returns the same builder.
        /// </summary>
        public static StringBuilder Invert(StringBuilder text)
        {
            for (int i = 0, j = text.Length - 1; i < j; i++, j--)
            {
                char c = text[i];
                text[i] = text[j];
                text[j] = c;
            }
            return text;
        }

        /// <summary>
        /// Binary search of a sorted list by a key; returns the index of the item whose CompareTo
        /// gives 0, or -1 when there is none.
        /// </summary>
        public static int BinarySearch<TItem, TKey>(List<TItem> list, TKey key) where TItem : IComparable<TKey>
        {
            int low = 0;
            int high = list.Count - 1;
            while (low <= high)
            {
                int middle = low + (high - low) / 2;
                int order = list[middle].CompareTo(key);
                if (order == 0)
                {
                    return middle;
                }
                if (order < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Formats the number culture-invariantly, rounded to at most the given decimals.
        /// </summary>
        public static string FormatNumber(double value, int decimals)
        {
            return Math.Round(value, decimals).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static void FormatNumber(double value, StringBuilder target, int decimals)
        {
            target.Append(FormatNumber(value, decimals));
        }

        /// <summary>
        /// The numbers formatted as FormatNumber does, joined by the separator, e.g. "3,1".
        /// </summary>
        public static string FormatArray(double[] values, string separator, int decimals)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                {
                    text.Append(separator);
                }
                FormatNumber(values[i], text, decimals);
            }
            return text.ToString();
        }

        /// <summary>
        /// The join (by the numbers PDF gives joins: Cut for miter, Projecting for bevel) as SVG
        /// names it; compact output leaves out the default, miter, as null.
        /// </summary>
        public static string FormatLineJoin(LineCap2 join, bool compact)
        {
            switch (join)
            {
                case LineCap2.Round:
                    return "round";
                case LineCap2.Projecting:
                    return "bevel";
                default:
                    return compact ? null : "miter";
            }
        }

        /// <summary>
        /// The cap as SVG names it; compact output leaves out the default, butt, as null.
        /// </summary>
        public static string FormatLineCap(LineCap2 cap, bool compact)
        {
            switch (cap)
            {
                case LineCap2.Round:
                    return "round";
                case LineCap2.Projecting:
                    return "square";
                default:
                    return compact ? null : "butt";
            }
        }

        /// <summary>
        /// Whether the byte is an ASCII hex digit.
        /// </summary>
        public static bool IsHexDigit(byte value)
        {
            return HexDigit(value) >= 0;
        }

        /// <summary>
        /// The byte that a high and a low hex digit make; a character that is no hex digit (such as
        /// the 0 passed for a missing low digit) counts as 0.
        /// </summary>
        public static int HexByte(int high, int low)
        {
            return Math.Max(HexDigit(high), 0) * 16 + Math.Max(HexDigit(low), 0);
        }

        private static int HexDigit(int c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            c |= 0x20;
            return c >= 'a' && c <= 'f' ? c - 'a' + 10 : -1;
        }

        /// <summary>
        /// The text as Latin-1 bytes: each character's low byte.
        /// </summary>
        public static byte[] ToLatin1Bytes(string text)
        {
            byte[] bytes = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                bytes[i] = (byte)text[i];
            }
            return bytes;
        }

        /// <summary>
        /// Copies the rest of the source stream into the target.
        /// </summary>
        public static void WriteTo(System.IO.Stream source, System.IO.Stream target)
        {
            source.CopyTo(target);
        }
    }
}
