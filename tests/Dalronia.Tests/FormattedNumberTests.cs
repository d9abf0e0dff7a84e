/*
 * Tests the number formats' output text, their equality and plainness, and a range error. Each
 * format takes a start value, a prefix and a suffix first. In the decimal and Roman cases,
 * indexing with n writes start + n: for example, [2] on a start of 1 writes 3.
 */
using Dalronia.Export;
using Xunit;

namespace Dalronia.Tests
{
    public class FormattedNumberTests
    {
        private const string Lower = "abcdefghijklmnopqrstuvwxyz";
        private const string Upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        [Fact]
        public void FormatsGiveTheExpectedText()
        {
            Assert.Equal("(3)", new FormattedNumber.DecimalFormat(1, "(", ")")[2].ToString());
            Assert.Equal("0", new FormattedNumber.DecimalFormat(0, null, null)[0].ToString());
            // The arguments after the suffix give the group size, its separator and a minimum
            // digit count.
            Assert.Equal("1,234,567", new FormattedNumber.DecimalFormat(0, null, null, 3, ",", 4)[1234567].ToString());
            // 5 is padded to four digits, 0005, and then grouped in threes from the right, giving
            // 0,005.
            Assert.Equal("0,005", new FormattedNumber.DecimalFormat(0, null, null, 3, ",", 4)[5].ToString());
            // A trailing null argument leaves the output unchanged.
            Assert.Equal("0,005", new FormattedNumber.DecimalFormat(0, null, null, 3, ",", 4, null)[5].ToString());
            // Start 1 plus index 1993 writes 1994.
            Assert.Equal("MCMXCIV", new FormattedNumber.RomanFormat(1, null, null, true)[1993].ToString());
            Assert.Equal("xiv", new FormattedNumber.RomanFormat(1, null, null, false)[13].ToString());
            Assert.Equal("j", new FormattedNumber.RepeatedLetterFormat(1, null, null, Lower)[9].ToString());
            // Value 27 is one past Z, so the letter repeats: A twice.
            Assert.Equal("AA", new FormattedNumber.RepeatedLetterFormat(1, null, null, Upper)[26].ToString());
            Assert.Equal("bb", new FormattedNumber.BijectiveLetterFormat(1, null, null, Lower)[27].ToString());
            Assert.Equal("a", new FormattedNumber.PositionalFormat(1, null, null, Lower)[0].ToString());
            Assert.Equal("ba", new FormattedNumber.PositionalFormat(1, null, null, Lower)[26].ToString());
            Assert.Equal("p-x", new FormattedNumber.LiteralFormat(1, "p-", null, "x")[5].ToString());
        }

        [Fact]
        public void StandardAlphabetIsPlainAndEqualityFollowsTheSequence()
        {
            // The standard lowercase alphabet counts as plain; a custom letter string such as xyz
            // does not.
            Assert.True(new FormattedNumber.PositionalFormat(1, null, null, Lower).IsPlain);
            Assert.True(new FormattedNumber.RepeatedLetterFormat(1, null, null, Upper).Uppercase);
            Assert.False(new FormattedNumber.PositionalFormat(1, null, null, "xyz").IsPlain);
            // The two-argument Equals is given 4, the gap between the starts 1 and 5, and then
            // treats the two Roman formats as equal.
            Assert.True(new FormattedNumber.RomanFormat(1, null, null, true).Equals(new FormattedNumber.RomanFormat(5, null, null, true), 4));
            // Case alone makes these two Roman formats unequal.
            Assert.False(new FormattedNumber.RomanFormat(1, null, null, true).Equals(new FormattedNumber.RomanFormat(1, null, null, false)));
            // Index 4999 on start 1 is the value 5000, which the Roman format refuses with an
            // exception.
            Assert.Throws<System.InvalidOperationException>(() => new FormattedNumber.RomanFormat(1, null, null, true)[4999]);
        }

        [Fact]
        public void DecimalAndLiteralFormatsCompareByWhatTheyWriteAndAcceptZero()
        {
            // Only the minimum digit count differs here, and that is enough for inequality.
            Assert.False(new FormattedNumber.DecimalFormat(0, null, null, 3, ",", 4).Equals(new FormattedNumber.DecimalFormat(0, null, null, 3, ",", 2)));
            Assert.True(new FormattedNumber.DecimalFormat(0, null, null, 3, ",", 4).Equals(new FormattedNumber.DecimalFormat(0, null, null, 3, ",", 4)));
            FormattedNumber.LiteralFormat x = new FormattedNumber.LiteralFormat(1, null, null, "x");
            Assert.False(x.Equals(new FormattedNumber.LiteralFormat(1, null, null, "y")));
            Assert.True(x.Equals(new FormattedNumber.LiteralFormat(1, null, null, "x")));
            // A literal and a decimal format compare unequal even with the same start.
            Assert.False(x.Equals(new FormattedNumber.DecimalFormat(1, null, null)));
            // A suffix makes the format non-plain; its "#" pattern writes zero as "0".
            Assert.True(new FormattedNumber.DecimalFormat(0, null, ")").Accepts(0));
        }
    }
}
