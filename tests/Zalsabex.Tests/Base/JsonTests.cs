/*
 * Checks Base's JSON codec and its JDictionary and JList containers. It covers decoding a response
 * body, round trips through encoding with and without indentation, refusal of malformed text,
 * escaping on encode, and deep cloning.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Base;
using Xunit;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Tests.Foundation
{
    public class JsonTests
    {
        const string Body = "{\"name\":\"Zone \\\"A\\\"\\n\\u00e9\\ud83c\\udfb5\",\"volume\":-12.5,\"count\":3,"
                            + "\"on\":true,\"off\":false,\"none\":null,\"tags\":[\"a\",2,[],{}],\"inner\":{\"id\":\"x/y\"}}";

        [Fact]
        public async Task ResponseBody_DecodesAndRoundTripsThroughEncode()
        {
            JDictionary d = await new BodyResult(Body).GetJDictionaryAsync();

            Assert.Equal("Zone \"A\"\n\u00e9\ud83c\udfb5", d.GetString("name"));
            Assert.Equal(-12.5, d.GetDouble("volume"));
            // Decoded numbers are doubles, whatever their text looks like.
            Assert.IsType<double>(d["count"]);
            Assert.Equal(3, d.GetInt("count"));
            Assert.True(d.GetBool("on"));
            Assert.False(d.GetBool("off"));
            Assert.True(d.ContainsKey("none"));
            Assert.Null(d["none"]);
            Assert.Equal("x/y", d.GetObject("inner", o => o.GetString("id")));
            var tags = d.GetList("tags");
            Assert.Equal(4, tags.Count);
            Assert.IsType<JList>(tags[2]);
            Assert.IsType<JDictionary>(tags[3]);

            // The indented and compact encodings must both decode to the same data; the check
            // compares their compact re-encodings.
            foreach (var indent in new[] { false, true })
            {
                var again = (JDictionary) JSON.JsonDecode(JSON.JsonEncode(d, indent));
                Assert.Equal(JSON.JsonEncode(d), JSON.JsonEncode(again));
            }
            Assert.DoesNotContain("\n", d.ToOneLine());
        }

        [Theory]
        [InlineData("null")]
        [InlineData("abc")]
        [InlineData("{\"a\":1")]
        [InlineData("[1,2]x")]
        [InlineData("{\"a\" 1}")]
        [InlineData("\"\\q\"")]
        public void Decode_GivesNullForNullAndForTextThatDoesNotParse(string text)
        {
            // Covers the literal null, a bare word, an unclosed object, trailing text, a missing
            // colon and an unknown escape, and every one gives null.
            Assert.Null(JSON.JsonDecode(text));
        }

        [Fact]
        public void Encode_WritesControlCharactersAsEscapesAndNonFiniteAsNull()
        {
            // The constructor takes alternating keys and values; a List<int> is encoded as an
            // array.
            var d = new JDictionary("s", "\u0001\t", "nan", double.NaN, "n", 1e21, "l", new List<int> { 1, 2 });
            // NaN is written as null, 1e21 as 1E+21, and control characters as escapes.
            Assert.Equal("{\"s\":\"\\u0001\\t\",\"nan\":null,\"n\":1E+21,\"l\":[1,2]}", d.ToOneLine());
            var back = (JDictionary) JSON.JsonDecode(d.ToOneLine());
            Assert.Equal("\u0001\t", back["s"]);
            // Decoding 1E+21 gives the same double back.
            Assert.Equal(1e21, back["n"]);
        }

        [Fact]
        public void Clone_SharesNoNestedValues()
        {
            var d = (JDictionary) JSON.JsonDecode("{\"a\":{\"b\":[1]}}");
            var c = d.Clone();
            ((JList) ((JDictionary) c["a"])["b"]).Add(2.0);
            Assert.Equal("{\"a\":{\"b\":[1]}}", d.ToOneLine());
            Assert.Equal("{\"a\":{\"b\":[1,2]}}", c.ToOneLine());
        }
    }
}
