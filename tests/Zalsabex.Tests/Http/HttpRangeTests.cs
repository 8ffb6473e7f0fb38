/*
 * Exercises HttpRange in two steps. Requested reads the Range and If-Range headers and gives null
 * when the header is unusable or names another version. Resolve then clamps the range to the
 * entity length and gives null when no part of it lies inside.
 */
using Xunit;
using Zalsabex.Http;

namespace Zalsabex.Tests.Http
{
    // The Range rules the file and download handlers answer partial requests by.
    public class HttpRangeTests
    {
        /// <summary>
        /// The ?. carries a null from either step through, so null here means the whole entity or
        /// an unsatisfiable range.
        /// </summary>
        static HttpContentRange Resolve(string range, long length, string ifRange = null, string lastModified = null)
        {
            var headers = new HttpHeaders();
            headers.Add("Range", range);
            if (ifRange != null)
                headers.Add("If-Range", ifRange);
            return HttpRange.Requested(headers, length, lastModified)?.Resolve(length);
        }

        [Fact]
        public void RangesResolveAgainstTheEntityLength()
        {
            Assert.Equal("bytes 0-46/47", Resolve("bytes=0-", 47).ToString());
            Assert.Equal("bytes 10-19/47", Resolve("bytes=10-19", 47).ToString());
            // End 100 is clamped to the last byte, 46, of a 47-byte entity.
            Assert.Equal("bytes 40-46/47", Resolve("bytes=40-100", 47).ToString());
            // A suffix range counts from the end: the last 10 of 47 bytes start at 47 - 10 = 37.
            Assert.Equal("bytes 37-46/47", Resolve("bytes=-10", 47).ToString());
            // A suffix longer than the entity gives all 47 bytes.
            Assert.Equal("bytes 0-46/47", Resolve("bytes=-100", 47).ToString());
        }

        [Fact]
        public void UnusableRangesGiveTheWholeEntityOrNothing()
        {
            // past the end: unsatisfiable
            Assert.Null(Resolve("bytes=47-", 47));
            // malformed or reversed: the header is ignored
            Assert.Null(HttpRange.Requested(Headers("bytes=20-10"), 47, null));
            // A unit other than bytes is not read as a range at all.
            Assert.Null(HttpRange.Requested(Headers("items=0-1"), 47, null));
            // If-Range naming another version: the whole entity
            Assert.Null(Resolve("bytes=0-9", 47, "Tue, 01 Jan 2030 00:00:00 GMT", "Mon, 01 Jan 2029 00:00:00 GMT"));
            // An If-Range equal to the Last-Modified value keeps the range.
            Assert.NotNull(Resolve("bytes=0-9", 47, "Mon, 01 Jan 2029 00:00:00 GMT", "Mon, 01 Jan 2029 00:00:00 GMT"));
        }

        static HttpHeaders Headers(string range)
        {
            var headers = new HttpHeaders();
            headers.Add("Range", range);
            return headers;
        }
    }
}
