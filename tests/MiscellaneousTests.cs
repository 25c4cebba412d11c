/*
 * Checks three small helpers: marker-based extraction from HTML, decoding of percent-encoded
 * UTF-8, and conversion of duration text to seconds. The two ref-based helpers must return false
 * and leave the caller's value untouched when they cannot produce a result.
 */
using ValriNo.Miscellaneous;

using Xunit;

namespace ValriNo.Tests
{
    public class MiscellaneousTests
    {
        [Fact]
        public void GetHtmlElement_TakesTheTextBetweenTheMarkers_AndKeepsTheValueWhenOneIsAbsent()
        {
            string value = "earlier";

            // With two matches the first one wins, so the result is "one", not "two".
            Assert.True(Misc.getHtmlElement("<b>one</b><b>two</b>", "<b>", "</b>", ref value));
            Assert.Equal("one", value);

            value = "earlier";
            Assert.False(Misc.getHtmlElement("<b>one</b>", "<i>", "</i>", ref value));
            Assert.Equal("earlier", value);
            // A start marker without an end marker also counts as absent and keeps the earlier
            // value.
            Assert.False(Misc.getHtmlElement("<b>one", "<b>", "</b>", ref value));
            Assert.Equal("earlier", value);
        }

        [Fact]
        public void FromUTF8toString_DecodesPercentEncodedUtf8_AndRefusesNull()
        {
            string result = "earlier";

            Assert.True(HexOperations.fromUTF8toString("plain text", ref result));
            Assert.Equal("plain text", result);
            // Multi-byte sequences must be decoded as UTF-8: Cyrillic letters take two bytes each,
            // and é is %C3%A9.
            Assert.True(HexOperations.fromUTF8toString("%D0%9F%D1%80%D0%B8%D0%B2%D0%B5%D1%82 caf%C3%A9", ref result));
            Assert.Equal("Привет café", result);

            result = "earlier";
            Assert.False(HexOperations.fromUTF8toString(null, ref result));
            Assert.Equal("earlier", result);
        }

        [Theory]
        [InlineData("95", 95)]
        [InlineData("1:02:05", 3725)]
        [InlineData(null, 0)]
        public void TotalSeconds_ReadsEachFormOfTheDurationText(string text, long seconds)
        {
            // TotalSeconds is an extension method, so calling it on null reaches the method, which
            // must give 0. "1:02:05" gives 1×3600 + 2×60 + 5 = 3725.
            Assert.Equal(seconds, text.TotalSeconds());
        }
    }
}
