namespace Dalronia.Export
{
    using System;
    using System.Text;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    ///  Represents number formatted from some specified index.
    /// </summary>
    internal struct FormattedNumber
    {
        /// <summary>
        /// An immutable pairing of a value with the text its format produced for it.
        /// </summary>
        private readonly NumberFormat format;
        private readonly string text;
        private readonly int value;

        private FormattedNumber(NumberFormat format, int value, String text)
        {
            this.format = format;
            this.value = value;
            this.text = text;
        }

        /// <summary>
        /// Gets a format formatting the number.
        /// </summary>
        public NumberFormat Format
        {
            get { return format; }
        }

        /// <summary>
        /// Gets a value to format.
        /// </summary>
        public int Value
        {
            get { return this.value; }
        }

        /// <summary> 
		/// Returns a string representation of the number format.
		/// </summary>
        /// <returns>A string representation of the number format.</returns>
        public override string ToString() {
            if (!String.IsNullOrEmpty(text))
            {
                return this.text;
            }
            else
            {
                // An empty or null rendering is shown as "#empty" so it stays visible in output.
                return "#empty";
            }
        }

		/// <summary>
		/// Represents format.
		/// </summary>
        public static readonly DecimalFormat Default = new DecimalFormat(1, null, null);

        /// <summary>
        /// Defines the basic methods to format numbers.
        /// </summary>
        public abstract class NumberFormat : IEquatable<NumberFormat>
        {
            private readonly String prefix;
            private readonly String suffix;
            private int start;
            /// <summary>
            /// Derived formats clear this when their output differs from plain numbering, which
            /// Accepts and Equals rely on.
            /// </summary>
            protected bool isPlain;

            internal NumberFormat(int start, String prefix, String suffix) {
                this.start = start;
                this.prefix = prefix;
                this.suffix = suffix;
                this.isPlain = true;

                // Any non-empty suffix makes the format non-plain; a prefix alone does not.
                if (suffix != null && suffix != "")
                {
                    this.isPlain = false;
                }
            }

            /// <summary>
            /// Creates number formatted from some specified index.
            /// </summary>
            /// <param name="number"> The index to start.</param>
            /// <returns> Number formatted from some specified index.</returns>
            public FormattedNumber this[int number]
            {
                // Each access renders anew; the number is an offset from Start, not the final
                // value.
                get
                {
                    return new FormattedNumber(this, number, this.GetString(number));
                }
            }

            /// <summary>
            /// Gets a prefix.
            /// </summary>
            public string Prefix
            {
                get { return this.prefix; }
            }

            /// <summary>
            /// Gets or sets an index of the first number of sequence.
            /// </summary>
            public int Start
            {
                get { return start; }
                set { start = value; }
            }

            /// <summary>
            /// Gets a value indicating whether a number must not be prefixes.
            /// </summary>
            public bool IsPlain {
                get {
                    return this.isPlain;
                }
            }

            /// <summary>
            /// Gets postfix.
            /// </summary>
            public string Suffix
            {
                get { return this.suffix; }
            }

            internal abstract String Render(int number);

            internal abstract  Boolean Accepts(int value);

            /// <summary>
            /// Returns a value indicating whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="other">An object to compare with this object.</param>
            /// <returns><see langword="true"/> if the current object is equal to the other parameter; otherwise, <see langword="false"/>.</returns>
            public bool Equals(NumberFormat other) {
                // Equality is the offset form with offset 0, so Start values must match exactly.
                return other != null && this.Equals(other, 0);
            }

            /// <summary>
            ///  Returns how number will be represented per prefix , number , and postfix.
            /// </summary>
            /// <param name="number">The number to represent.</param>
            /// <returns> How number will be represented per prefix , number , and postfix.</returns>
            public String GetString(int number) {
                // The rendered value is number + Start; e.g. Start 1, prefix "(", suffix ")" and
                // number 2 give "(3)" in decimal. Null prefix or suffix format as empty.
                return String.Format("{0}{1}{2}",this.Prefix, this.Render(number + this.Start), this.Suffix);
            }

            /// <summary>
            /// Determines whether two instances of <see cref="NumberFormat"/> are the same.
            /// </summary>
            /// <param name="format"> The format to compare.</param>
            /// <param name="offset">The index to compare.</param>
            /// <returns><see langword="true"/> if instances are the same; otherwise, <see langword="false"/>.</returns>
            public virtual bool Equals([NonNull] NumberFormat format, Int32 offset) {
                // Offset lets two formats count as equal when one continues the other's sequence;
                // e.g. Start 1 with offset 4 matches a format with Start 5.
                if (this.Start + offset != format.Start)
                {
                    return false;
                }
                if (!EqualityHelper.Equals<string>(this.Prefix, format.Prefix))
                {
                    return false;
                }
                if (!EqualityHelper.Equals<string>(this.Suffix, format.Suffix))
                {
                    return false;
                }
                if (format.isPlain != this.isPlain)
                {
                    return false;
                }
                return true;
            }

            /// <summary>Determines whether the specified object is equal to the current object.</summary>
            /// <returns><see langword="true"/> if the specified object is equal to the current object; otherwise, <see langword="false"/>.</returns>
            /// <param name="obj">The object to compare with the current object. </param>
            public override bool Equals(object obj) {
                return this.Equals(obj as NumberFormat);
            }

            /// <summary>Serves as a hash function for a particular type.</summary>
            /// <returns>A hash code for the current <see cref="T:System.Object"></see>.</returns>
            public override int GetHashCode() {
                // isPlain is left out of the hash; formats differing only there still compare
                // unequal, which keeps the hash consistent with Equals.
                int hc = this.Start;
                hc = hc * 359 + EqualityHelper.GetHashCode(this.Prefix);
                hc = hc * 359 + EqualityHelper.GetHashCode(this.Suffix);
                return hc;
            }
        }

        /// <summary>
        /// Represents format to format individual numbers.
        /// </summary>
        public class DecimalFormat : NumberFormat
        {
            /// <summary>
            /// Shared by all formats without grouping or padding; Equals and GetHashCode detect it
            /// by reference.
            /// </summary>
            private static readonly NumberFormatInfo defaultNumberFormat = new NumberFormatInfo();
            private readonly NumberFormatInfo numberFormat;
            private readonly String pattern;

            /// <summary>
            /// Initializes a new instance of the <see cref="DecimalFormat"/> class.
            /// </summary>
            /// <param name="start">An index of the first number of sequence.</param>
            /// <param name="prefix"> Prefix.</param>
            /// <param name="suffix"> Postfix .</param>
            public DecimalFormat(Int32 start, String prefix, String suffix) : base(start, prefix, suffix) {
                this.numberFormat = defaultNumberFormat;
                this.pattern = "#";
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DecimalFormat"/> class.
            /// </summary>
            /// <param name="start"> An index of the first number of sequence.</param>
            /// <param name="prefix">  Prefix.</param>
            /// <param name="suffix"> Postfix .</param>
            /// <param name="groupSize">  Determines how to group digits to the left of the specified string; the first number in the array specifies
            /// the number of digits in the current group immediately to the left of the specified string.
            /// </param>
            /// <param name="groupSeparator"> Symbol specifying how to group integral digits.</param>
            /// <param name="minDigits"> Minimum count of integer digits appearing before the decimal.</param>
            public DecimalFormat(int start, string prefix, string suffix, int groupSize, string groupSeparator, int minDigits) : base(start, prefix, suffix) {
                // Grouping or padding needs a private NumberFormatInfo; otherwise the shared
                // default is used and the pattern stays "#".
                if (groupSize > 0 || minDigits > 0) {
                    this.numberFormat = new NumberFormatInfo();
                    this.numberFormat.NumberGroupSizes = new int[] { groupSize };
                    this.numberFormat.NumberGroupSeparator = groupSeparator;
                    // NumberGroupSizes must be set before CreateString, which reads them to place
                    // separators.
                    this.pattern = CreateString(minDigits);
                    this.isPlain = false;
                } else {
                    this.numberFormat = defaultNumberFormat;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="DecimalFormat"/> class.
            /// </summary>
            /// <param name="start">An index of the first number of sequence.</param>
            /// <param name="prefix">Prefix.</param>
            /// <param name="suffix">Postfix.</param>
            /// <param name="groupSize">Determines how to group digits to the left of the specified string; 
            /// the first number in the array specifies the number of digits in the current group immediately to the left of the specified string.
            /// </param>
            /// <param name="groupSeparator">Symbol specifying how to group integral digits.</param>
            /// <param name="minDigits">Minimum count of integer digits appearing before the decimal.</param>
            /// <param name="nativeDigits">Set of native digits.</param>
            public DecimalFormat(int start, string prefix, string suffix, int groupSize, string groupSeparator, int minDigits, string[] nativeDigits) : base(start, prefix, suffix) {
                // Native digits alone also force a private NumberFormatInfo, as the other two
                // options do.
                if (groupSize > 0 || minDigits > 0 || nativeDigits != null) {
                    this.numberFormat = new NumberFormatInfo();
                    this.numberFormat.NumberGroupSizes = new int[] { groupSize };
                    this.numberFormat.NumberGroupSeparator = groupSeparator;
                    if (nativeDigits != null)
                        this.numberFormat.NativeDigits = nativeDigits;
                    this.pattern = CreateString(minDigits);
                    this.isPlain = false;
                } else {
                    this.numberFormat = defaultNumberFormat;
                }
            }

            /// <summary>
            /// Builds a pattern of minDigits zeros with ',' inserted per the group sizes; e.g.
            /// minDigits 5 with group size 3 gives "00,000". The string is built from the right and
            /// inverted at the end.
            /// </summary>
            private String CreateString(Int32 minDigits)
            {
                // One digit or fewer needs no padding, so the plain "#" pattern is used.
                if (minDigits <= 1)
                {
                    return "#";
                }

                this.isPlain = false;
                StringBuilder result = new StringBuilder();
                result.Append('0');
                int groupPos = 0;
                int count = 1;

                for (int i = 1; i < minDigits; i++)
                {
                    if (groupPos < EqualityHelper.Count<int>(this.numberFormat.NumberGroupSizes))
                    {
                        if (count >= this.numberFormat.NumberGroupSizes[groupPos])
                        {
                            groupPos++;
                            count = 0;
                            result.Append(',');
                            // Wrapping the index to 0 repeats the group sizes for the rest of the
                            // digits.
                            if (groupPos == EqualityHelper.Count<int>(this.numberFormat.NumberGroupSizes))
                            {
                                groupPos = 0;
                            }
                        }
                        result.Append('0');
                        count++;
                    }
                    else
                    {
                        result.Append('0');
                    }
                }

                return EqualityHelper.Invert(result).ToString();
            }

            internal override string Render(int number) {
                // The "#" pattern renders zero as an empty string, so zero is special-cased to
                // "0".
                if (number == 0 && this.pattern == "#") {
                    return "0";
                }
                return number.ToString(this.pattern, this.numberFormat);
            }

            /// <summary>
            /// Reports whether this format could have produced a value, so non-plain formats are
            /// held to a stricter check.
            /// </summary>
            internal override bool Accepts(int value) {
                if (isPlain) {
                    return true;
                }

                // Custom native digits differ from what the rest of this check compares against,
                // so they are rejected.
                for (int i = 0; i < numberFormat.NativeDigits.Length; i++) {
                    if (!numberFormat.NativeDigits[i].Equals(defaultNumberFormat.NativeDigits[i])) {
                        return false;
                    }
                }
                string rendered = (value + this.Start).ToString(this.pattern, this.numberFormat);
                // A leading '0' means padding was applied, which this check rejects.
                if (rendered.StartsWith('0')) {
                    return false;
                }
                if (numberFormat.NumberGroupSeparator != null) {
                    // Compares the rendered length against the first group size only.
                    if ((value + Start).ToString(pattern, numberFormat).Length > numberFormat.NumberGroupSizes[0]) {
                        return false;
                    }
                }
                return true;
            }

            public override bool Equals([NonNull] NumberFormat other, Int32 offset)
            {
                DecimalFormat df = other as DecimalFormat;
                if (df == null)
                {
                    return false;
                }

                if (!base.Equals(df, offset))
                {
                    return false;
                }
                // The same NumberFormatInfo instance needs no field-by-field comparison.
                if (!ReferenceEquals(this.numberFormat, df.numberFormat))
                {
                    if (!EqualityHelper.Equals<int>(this.numberFormat.NumberGroupSizes, df.numberFormat.NumberGroupSizes))
                    {
                        return false;
                    }
                    if (!EqualityHelper.Equals<string>(this.numberFormat.NumberGroupSeparator, df.numberFormat.NumberGroupSeparator))
                    {
                        return false;
                    }
                    if (!EqualityHelper.Equals<string>(this.numberFormat.NativeDigits, df.numberFormat.NativeDigits))
                    {
                        return false;
                    }
                    if (this.pattern != df.pattern)
                    {
                        return false;
                    }
                }
                return true;
            }

            public override int GetHashCode() {
                int hc = base.GetHashCode();
                // Only a private NumberFormatInfo contributes extra hash terms, matching Equals,
                // which compares those fields only when instances differ.
                if (!ReferenceEquals(this.numberFormat, defaultNumberFormat)) {
                    hc = hc * 359 + EqualityHelper.GetHashCode<int>(this.numberFormat.NumberGroupSizes);
                    hc = hc * 359 + EqualityHelper.GetHashCode(this.numberFormat.NumberGroupSeparator);
                    hc = hc * 359 + EqualityHelper.GetHashCode<string>(this.numberFormat.NativeDigits);
                }
                return hc;
            }
        }

        /// <summary>
        /// Represents format to format strings denoting decimal numbers with Roman numbers.
        /// </summary>
        public class RomanFormat : NumberFormat
        {
            /// <summary>
            /// Values in descending order, with subtractive pairs, so a greedy pass gives canonical
            /// numerals, e.g. 1994 becomes "MCMXCIV".
            /// </summary>
            private readonly int[] arabicValues = new int[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            private readonly string[] lowerNumerals = new string[] { "m", "cm", "d", "cd", "c", "xc", "l", "xl", "x", "ix", "v", "iv", "i" };
            private readonly bool uppercase;
            private readonly string[] upperNumerals = new string[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

            /// <summary>
            /// Initializes a new instance of the <see cref="RomanFormat"/> class.
            /// </summary>
            /// <param name="start">An index of the first number of sequence.</param>
            /// <param name="prefix"> The prefix.</param>
            /// <param name="suffix"> The postfix.</param>
            /// <param name="uppercase">A value indicating whether number must be represented in uppercase.</param>
            public RomanFormat(int start, string prefix, string suffix, bool uppercase) : base(start, prefix, suffix) {
                this.uppercase = uppercase;
            }

            /// <summary>
            /// Gets a value indicating whether number must be represented in uppercase.
            /// </summary>
            public bool Uppercase
            {
                get { return uppercase; }
            }

            internal override string Render(int number) {

                // Only 1 to 4999 is renderable; beyond that four or more M's would be needed, and
                // there is no zero or negative numeral.
                if (number >= 5000 || number < 1) {
                    throw new InvalidOperationException();
                }

                StringBuilder res = new StringBuilder();

                int i = 0;
                // Greedy subtraction: take the largest value that still fits, otherwise move to
                // the next smaller one.
                while (number != 0) {
                    if (number >= this.arabicValues[i]) {
                        if (uppercase) {
                            res.Append(this.upperNumerals[i]);
                        } else {
                            res.Append(this.lowerNumerals[i]);
                        }
                        number -= arabicValues[i];
                    } else {
                        i++;
                    }
                }

                return res.ToString();
            }

            public override bool Equals(NumberFormat format, int offset) {
                RomanFormat rf = format as RomanFormat;
                if (rf == null) {
                    return false;
                }
                if (!base.Equals(rf, offset)) {
                    return false;
                }
                if (rf.uppercase != uppercase) {
                    return false;
                }
                return true;
            }

            public override int GetHashCode() {
                int hc = base.GetHashCode();
                return hc * 359 + this.uppercase.GetHashCode();
            }

            internal override bool Accepts(int value) {
                return true;
            }
        }

        /// <summary>
        /// Represents format to format strings denoting characters. Strings are derived from letters.
        /// </summary>
        public class RepeatedLetterFormat : NumberFormat
        {
            private readonly String symbolSet;
            private readonly Boolean isStandard;
            private readonly Boolean uppercase;

            /// <summary>
            /// Initializes a new instance of the <see cref="RepeatedLetterFormat"/> class.
            /// </summary>
            /// <param name="start">An index of the first number of sequence.</param>
            /// <param name="prefix"> Prefix .</param>
            /// <param name="suffix"> Postfix. </param>
            /// <param name="symbolSet">Symbol set.</param>
            public RepeatedLetterFormat(int start, String prefix, String suffix, String symbolSet) :
                base(start, prefix, suffix)
            {
                this.symbolSet = symbolSet;

                this.uppercase = false;
                // Only these exact strings count as the standard alphabet; any other set makes the
                // format non-plain.
                if (symbolSet == "abcdefghijklmnopqrstuvwxyz")
                {
                    this.isStandard = true;
                }
                else if (symbolSet == "ABCDEFGHIJKLMNOPQRSTUVWXYZ")
                {
                    this.isStandard = true;
                    this.uppercase = true;
                }
                else
                {
                    this.isPlain = false;

                }
            }

            /// <summary>Gets a value indicating whether character representation must be in uppercase.</summary>
            public bool Uppercase
            {
                get { return uppercase; }
            }

            /// <summary>Gets a value indicating whether the symbol set is the standard alphabet.</summary>
            public bool IsStandard
            {
                get { return isStandard; }
            }

            /// <summary>
            /// Repeats one letter: the letter cycles through the set and the count grows each full
            /// cycle; with 26 symbols, 1 gives "a", 27 gives "aa", 28 gives "bb".
            /// </summary>
            internal override string Render(int number) {
                StringBuilder sb = new StringBuilder();

                // Zero has no letter form and is rejected; negative numbers are not checked here.
                if (number == 0) {
                    throw new InvalidOperationException();
                }
                int symbolCount = symbolSet.Length;
                int first = (number - 1) % symbolCount;
                char letter = symbolSet[first];
                int count = (number - first - 1) / symbolCount;
                for (int j = 0; j < count + 1; j++) {
                    sb.Append(letter);
                }
                return sb.ToString();
            }

            internal override bool Accepts(int value) {
                return true;
            }

            public override bool Equals(NumberFormat format, Int32 offset) {
                RepeatedLetterFormat rlf = format as RepeatedLetterFormat;
                if (rlf == null) {
                    return false;
                }
                if (!base.Equals(rlf, offset)) {
                    return false;
                }
                if (rlf.IsStandard != this.IsStandard) {
                    return false;
                }
                if (rlf.symbolSet != this.symbolSet) {
                    return false;
                }
                return true;
            }

            public override int GetHashCode() {
                int hc = base.GetHashCode();
                hc = hc * 359 + this.IsStandard.GetHashCode();
                return hc * 359 + this.symbolSet.GetHashCode();
            }
        }

        /// <summary>
        /// Represents format to format strings denoting characters based on encoding : "A", "B", "C"... "AA", "BB", "CC" ....
        /// </summary>
        public class BijectiveLetterFormat : NumberFormat 
        {
            private readonly String symbolSet;
            private readonly Boolean isStandard;
            private readonly Boolean uppercase;

            /// <summary>
            /// Initializes a new instance of the <see cref="BijectiveLetterFormat"/> class.
            /// </summary>
            /// <param name="start">An index of the first number of sequence.</param>
            /// <param name="prefix">Prefix.</param>
            /// <param name="postfix">Postfix.</param>
            /// <param name="symbolSet">Symbol set.</param>
            public BijectiveLetterFormat(int start, String prefix, String postfix, String symbolSet) :
                base(start, prefix, postfix)
            {
                this.symbolSet = symbolSet;

                this.uppercase = false;
                if (symbolSet == "abcdefghijklmnopqrstuvwxyz")
                {
                    this.isStandard = true;
                }
                else if (symbolSet == "ABCDEFGHIJKLMNOPQRSTUVWXYZ")
                {
                    this.isStandard = true;
                    this.uppercase = true;
                }
                else
                {
                    this.isPlain = false;

                }
            }

            /// <summary>Gets a value indicating whether character representation must be in uppercase.</summary>
            public bool Uppercase
            {
                get { return uppercase; }
            }

            /// <summary>Gets a value indicating whether the symbol set is the standard alphabet.</summary>
            public bool IsStandard
            {
                get { return isStandard; }
            }

            /// <summary>
            /// Same repetition scheme as the repeated-letter format, but the letter starts from the
            /// first character of symbolSet.
            /// </summary>
            internal override string Render(int number) {

                StringBuilder sb = new StringBuilder();

                if (number == 0) {
                    throw new InvalidOperationException();
                }
                int symbolCount = symbolSet.Length;
                int first = (number - 1) % symbolCount;
                // Assumes the symbol set holds consecutive character codes starting at its first
                // character; other characters in the set are never used.
                char letter = Convert.ToChar(symbolSet[0] + first);
                int count = (number - first - 1) / symbolCount;
                for (int j = 0; j < count + 1; j++) {
                    sb.Append(letter);
                }
                return sb.ToString();
            }

            internal override bool Accepts(int value) {
                return true;
            }

            public override bool Equals(NumberFormat format, Int32 offset) {
                BijectiveLetterFormat blf = format as BijectiveLetterFormat;
                if (blf == null) {
                    return false;
                }
                if (!base.Equals(blf, offset)) {
                    return false;
                }
                if (blf.IsStandard != this.IsStandard) {
                    return false;
                }
                if (blf.symbolSet != this.symbolSet) {
                    return false;
                }
                return true;
            }

            public override int GetHashCode() {
                int hc = base.GetHashCode();
                hc = hc * 359 + this.IsStandard.GetHashCode();
                return hc * 359 + this.symbolSet.GetHashCode();
            }
        }

        /// <summary>
        /// Represents format to format strings denoting characters based on encoding: "A", "B", "C"... "AA", "AB", "AC" ....
        /// </summary>
        public class PositionalFormat : NumberFormat
        {
            private readonly string symbolSet;
            private readonly bool isStandard;
            private readonly bool uppercase;
            private readonly List<int> digits = new List<int>(3);

            /// <summary>
            /// Initializes a new instance of the <see cref="PositionalFormat"/> class.
            /// </summary>
            /// <param name="start">An index of the first number of sequence.</param>
            /// <param name="prefix"> Prefix.</param>
            /// <param name="suffix"> Postfix.</param>
            /// <param name="symbolSet">Symbol set.</param>
            public PositionalFormat(int start, String prefix, String suffix, String symbolSet) :
                base(start, prefix, suffix) {
                this.symbolSet = symbolSet;

                uppercase = false;
                if (symbolSet == "abcdefghijklmnopqrstuvwxyz") {
                    isStandard = true;
                } else if (symbolSet == "ABCDEFGHIJKLMNOPQRSTUVWXYZ") {
                    isStandard = true;
                    uppercase = true;
                } else {
                    isPlain = false;
                }
            }

            /// <summary>Gets a value indicating whether character representation must be in uppercase.</summary>
            public bool Uppercase
            {
                get { return uppercase; }
            }

            /// <summary>Gets a value indicating whether the symbol set is the standard alphabet.</summary>
            public bool IsStandard
            {
                get { return isStandard; }
            }

            /// <summary>
            /// Base-N digits over symbolSet with the first symbol as zero; e.g. with 26 letters, 0
            /// gives "a", 26 gives "ba".
            /// </summary>
            internal override string Render(int number) {
                String symbols = symbolSet;
                // Start is subtracted here after GetString has added it, so the digits are taken
                // from the caller's offset rather than the full value.
                number -= this.Start;

                StringBuilder sb = new StringBuilder();

                // Values below Start cannot be represented and throw.
                if (number < 0) {
                    throw new InvalidOperationException();
                }

                int radix = symbols.Length;

                // The digit buffer is reused per instance, so concurrent calls on one instance
                // would interfere.
                digits.Clear();
                // Zero still yields one digit, the first symbol, rather than an empty string.
                if (number == 0) {
                    digits.Add(0);
                } else {
                    while (number > 0) {
                        digits.Add(number % radix);
                        number = number / radix;
                    }
                }

                for (int i = digits.Count - 1; i >= 0; i--) {
                    sb.Append(symbols[digits[i]]);
                }

                return sb.ToString();
            }

            internal override bool Accepts(int value) {
                return true;
            }

            public override bool Equals(NumberFormat format, Int32 offset) {
                PositionalFormat pf = format as PositionalFormat;
                if (pf == null) {
                    return false;
                }
                if (!base.Equals(pf, offset)) {
                    return false;
                }
                if (pf.IsStandard != this.IsStandard) {
                    return false;
                }
                if (pf.symbolSet != this.symbolSet) {
                    return false;
                }
                return true;
            }

            public override int GetHashCode() {
                int hc = base.GetHashCode();
                hc = hc * 359 + this.IsStandard.GetHashCode();
                return hc * 359 + this.symbolSet.GetHashCode();
            }
        }

        /// <summary>
        /// Represents format to format strings with custom representation.
        /// </summary>
        public class LiteralFormat : NumberFormat
        {
            private readonly string text;

            /// <summary>
            /// Initializes a new instance of the <see cref="LiteralFormat"/> class.
            /// </summary>
            /// <param name="start">An index of the first number of sequence.</param>
            /// <param name="prefix"> Prefix.</param>
            /// <param name="suffix"> Postfix.</param>
            /// <param name="text">The number.</param>
            public LiteralFormat(int start, String prefix, String suffix, String text) : 
                base(start, prefix, suffix) {
                    this.text = text;
            }

            /// <summary>
            /// Always returns the same fixed text whatever the number.
            /// </summary>
            internal override string Render(int number) {
                return text;
            }

            /// <summary>
            /// Never claims a value, since fixed text cannot represent any particular number.
            /// </summary>
            internal override bool Accepts(int value) {
                return false;
            }

            public override bool Equals(NumberFormat format, Int32 offset) {
                LiteralFormat lf = format as LiteralFormat;
                if (lf == null) {
                    return false;
                }
                if (!base.Equals(lf, offset)) {
                    return false;
                }
                if (lf.text != this.text) {
                    return false;
                }
                return true;
            }

            public override int GetHashCode() {
                int hc = base.GetHashCode();
                return hc * 359 + EqualityHelper.GetHashCode(this.text);
            }
        }
    }
}
