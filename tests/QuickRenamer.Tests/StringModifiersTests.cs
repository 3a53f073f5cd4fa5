/*
 * Checks StringModifiers chains that AddModifier builds and that ModifyText applies in the order
 * they were added.
 */
using Xunit;

namespace QuickRenamer.Tests
{
    public class StringModifiersTests
    {
        static string Apply(string text, params StringModifiers[] chain)
        {
            var modifiers = new StringModifiers();
            foreach (StringModifiers m in chain)
                modifiers.AddModifier(m);
            return modifiers.ModifyText(text);
        }

        /// <summary>
        /// Traced on abcdef: start 1, length 2 gives bc from the head and de from the tail; start
        /// 4, length 5 is cut to what is left, ef or ab; start 9 is past the end and gives an empty
        /// string.
        /// </summary>
        [Theory]
        [InlineData(1, 2, true, "bc")]
        [InlineData(1, 2, false, "de")]
        [InlineData(4, 5, true, "ef")]
        [InlineData(4, 5, false, "ab")]
        [InlineData(9, 2, true, "")]
        public void SubstringCountsFromHeadOrTailAndClampsOversizedValues(int start, int length, bool fromHead, string expected)
        {
            Assert.Equal(expected, Apply("abcdef", new StringModifiers.Substring(start, length, fromHead)));
        }

        [Fact]
        public void CharAtCaseAndTrimApplyInTheOrderTheyWereAdded()
        {
            // CharAt past the end gives an empty string, and the last two lines show that order
            // matters: taking one character of " abc" before trimming leaves nothing.
            Assert.Equal("b", Apply("abc", new StringModifiers.CharAt(1)));
            Assert.Equal("", Apply("ab", new StringModifiers.CharAt(4)));
            Assert.Equal("AB", Apply(" ab ", new StringModifiers.Trim(), new StringModifiers.ConvertCase()));
            Assert.Equal("ab", Apply("aB ", new StringModifiers.ConvertCase(false), new StringModifiers.Substring(0, 2)));
            Assert.Equal("a", Apply(" abc", new StringModifiers.Trim(), new StringModifiers.Substring(0, 1)));
            Assert.Equal("", Apply(" abc", new StringModifiers.Substring(0, 1), new StringModifiers.Trim()));
        }
    }
}
