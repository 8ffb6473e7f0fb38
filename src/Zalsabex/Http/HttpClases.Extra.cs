/*
 * Parses and formats HTTP byte-range and date headers, and holds small upload and error types.
 * HttpRange reads a client "bytes=" Range header into an offset and count or a suffix length.
 * Resolve then clips it against the entity length to give an HttpContentRange, which formats the
 * matching Content-Range response header or parses one back. Requested pairs the request's Range
 * with an If-Range check, so a partial response is only offered when the validator matches.
 * HttpDate accepts the three HTTP date layouts and compares If-Modified-Since at whole-second
 * precision. UploadedFile owns a stream and an optional temporary file that Dispose or the
 * finalizer removes.
 */
using System;
using System.Globalization;
using System.IO;

namespace Zalsabex.Http
{ 
    /// <summary>
    /// Plain byte counters with no logic of their own.
    /// </summary>
    public sealed class HttpTransactionStats
    {
        public long BytesReceived   { get; set; }
        public long BytesSent       { get; set; }
    }

    /// <summary>
    /// Range of bytes within an entity being returned by the server.
    /// https://tools.ietf.org/html/rfc7233#section-4.2
    /// </summary>
    public sealed class HttpContentRange
    {
        /// <summary>
        /// Index of the first byte read (inclusive), or -1 if unsatisfied.
        /// </summary>
        public long Offset { get; set; }

        /// <summary>
        /// Number of bytes read, or 0 if unsatisfied.
        /// </summary>
        public long Count { get; set; }

        /// <summary>
        /// Overall size of response entity.
        /// </summary>
        public long TotalCount { get; set; }

        /// <summary>
        /// Parses a Content-Range header.
        /// </summary>
        /// <exception cref="FormatException"/>
        public HttpContentRange(string s)
        {
            // The prefix match is ordinal and case-sensitive, so "Bytes 0-1/2" is rejected;
            // Substring(6) then drops exactly the "bytes " prefix.
            if (!s.StartsWith("bytes ", StringComparison.Ordinal))
                throw new FormatException();
            s = s.Substring(6);

            // Splitting on '/' must give exactly a range part and a total part; "bytes 0-1" or
            // "bytes 0-1/2/3" throws.
            var parts = s.Split('/');
            if (parts.Length != 2)
                throw new FormatException();

            var range = parts[0].Split('-');
            // The range part is either "first-last" or a lone "*"; "*" splits into one piece, so
            // it needs its own exemption here.
            if (range.Length != 2 && parts[0] != "*")
                throw new FormatException();

            // bytes 0-46/47
            // bytes 47-47/47
            // bytes */46

            if (parts[1] == "*")
                TotalCount = -1;
            else
                TotalCount = HttpRange.ParseDigits(parts[1]);

            if (parts[0] == "*")
            {
                // *
                if (TotalCount < 0)
                    throw new FormatException();

                Offset = -1;
            }
            else
            {
                // ParseDigits rejects signs and whitespace, so a negative offset can never be
                // parsed.
                Offset = HttpRange.ParseDigits(range[0]);
                var Until = HttpRange.ParseDigits(range[1]);

                // The last byte may not come before the first and must lie inside a known total:
                // "bytes 47-47/47" throws because index 47 is past the end of a 47-byte entity.
                if (Until < Offset || (TotalCount >= 0 && Until >= TotalCount))
                    throw new FormatException();

                // This guard keeps Until + 1 below from overflowing.
                if (Until == long.MaxValue)
                    throw new FormatException();

                // Both ends are inclusive: "bytes 0-46/47" gives Count 46 + 1 - 0 = 47.
                Count = Until + 1 - Offset;
            }
        }

        /// <summary>
        /// Describes the bytes read.
        /// </summary>
        public HttpContentRange(long offset, long count, long total)
        {
            Offset = offset;
            Count = count;
            TotalCount = total;
        }

        /// <summary>
        /// An unsatisfied range for an entity of the given length.
        /// </summary>
        public static HttpContentRange Unsatisfied(long total)
        {
            return new HttpContentRange(-1, 0, total);
        }

        /// <summary>
        /// Mirrors the parser: Offset 10, Count 5, TotalCount 100 gives "bytes 10-14/100"; a
        /// negative total prints "*".
        /// </summary>
        public override string ToString()
        {
            if (Offset < 0)
                return string.Format("bytes */{0}", TotalCount);

            return string.Format("bytes {0}-{1}/{2}",
                Offset, Offset + Count - 1,
                TotalCount < 0 ? "*" : TotalCount.ToString());
        }
    }

    /// <summary>
    /// Supports parsing and formatting of HTTP date values.
    /// </summary>
    public static class HttpDate
    {
        /// <summary>
        /// TryParseExact tries these in order. The invariant culture used with them keeps day and
        /// month names in English whatever the server locale is.
        /// </summary>
        static readonly string[] Formats =
        {
            "r", // RFC 2822, 3339, 5322
            "dddd, dd-MMM-yy HH':'mm':'ss 'GMT'", // RFC 850
            "ddd MMM d HH':'mm':'ss yyyy" // ANSI C's asctime()
        };

        /// <summary>
        /// Parses a HTTP date in any one of its formats.
        /// </summary>
        public static bool TryParse(string s, out DateTime utc)
        {
            // AssumeUniversal plus AdjustToUniversal yield a UTC value even for the zone-less
            // asctime layout. AllowInnerWhite accepts asctime's padded day, as in "Nov  6". Null
            // or unmatched text returns false.
            return DateTime.TryParseExact(s, Formats, CultureInfo.InvariantCulture,
                DateTimeStyles.AllowInnerWhite | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                out utc);
        }

        /// <summary>
        /// Determines whether an If-Modified-Since header conflicts with the given Last-Modified time.
        /// </summary>
        public static bool NotModifiedSince(DateTime lastWriteUtc, string ifModifiedSince)
        {
            DateTime time;
            // HTTP dates carry whole seconds, so sub-second ticks are cut from lastWriteUtc first.
            // A file written at 12:00:00.700 with a header of 12:00:00 counts as not modified. An
            // unparseable header gives false.
            return TryParse(ifModifiedSince, out time)
                && (lastWriteUtc.AddTicks(-(lastWriteUtc.Ticks % TimeSpan.TicksPerSecond)) <= time);
        }
    }

    /// <summary>
    /// Range of bytes within an entity being requested by the client.
    /// https://tools.ietf.org/html/rfc7233#section-2.1
    /// </summary>
    public sealed class HttpRange
    {
        /// <summary>
        /// Index of the first byte to read (inclusive). 0 if <see cref="SuffixLength"/> is set.
        /// </summary>
        public long Offset { get; set; }

        /// <summary>
        /// Number of bytes to read. Null if requesting to the end.
        /// </summary>
        public long? Count { get; set; }

        /// <summary>
        /// If set, read this many bytes from the end of the entity.
        /// </summary>
        public long? SuffixLength { get; private set; }

        /// <summary>
        /// Accepts a single spec in one of three forms: "first-last", "first-" or "-suffix". A list
        /// such as "bytes=0-1,5-6" fails, because "1,5-6" is not all digits.
        /// </summary>
        internal HttpRange(string s)
        {
            if (!s.StartsWith("bytes=", StringComparison.Ordinal))
                throw new FormatException();
            s = s.Substring(6);

            int dash = s.IndexOf('-');
            if (dash < 0)
                throw new FormatException();

            // A leading dash is the suffix form: "bytes=-500" asks for the last 500 bytes, while
            // Offset stays 0 and Count stays null.
            if (dash == 0)
            {
                // Negative Range
                SuffixLength = ParseDigits(s.Substring(1));
                return;
            }

            long length;

            // When nothing follows the dash, Count stays null and the range runs to the end, as in
            // "bytes=100-".
            Offset = ParseDigits(s.Substring(0, dash));
            if (s.Substring(dash + 1).Trim().Length != 0)
            {
                long last = ParseDigits(s.Substring(dash + 1));
                if (last < Offset)
                    throw new FormatException();

                // The last index is inclusive: "bytes=0-499" gives length 499 and Count 500. When
                // last - Offset is long.MaxValue, the +1 would overflow, so Count is capped
                // instead.
                length = last - Offset;
                Count = length == long.MaxValue ? long.MaxValue : length + 1;
            }
        }

        /// <summary>
        /// NumberStyles.None allows digits only, with no sign, spaces or separators. Empty or
        /// overflowing text throws FormatException, which the constructors pass on to their
        /// callers.
        /// </summary>
        internal static long ParseDigits(string s)
        {
            long result;
            if (!long.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out result))
                throw new FormatException();
            return result;
        }

        /// <summary>
        /// Clips the requested range to an entity of the given length; null means the request
        /// cannot be satisfied.
        /// </summary>
        public HttpContentRange Resolve(long length)
        {
            if (SuffixLength != null)
            {
                if (SuffixLength <= 0 || length <= 0)
                    return null;

                // A suffix longer than the entity is clipped. With length 300, "-500" gives Offset
                // 0 and Count 300; with length 1000 it gives Offset 500 and Count 500.
                long count = Math.Min(SuffixLength.Value, length);
                return new HttpContentRange(length - count, count, length);
            }

            // An offset at or past the end cannot be satisfied: with length 100, "bytes=100-"
            // returns null.
            if (Offset < 0 || Offset >= length)
                return null;

            // A null Count compares false here, so open-ended ranges pass this check; the parser
            // never yields a Count of zero or less, but the setter is public.
            if (Count <= 0)
                return null;

            long max = length - Offset;
            // Count is clipped to the bytes that remain: with length 100, "bytes=90-199" gives
            // Offset 90 and Count min(110, 10) = 10.
            return new HttpContentRange(Offset, Math.Min(Count ?? max, max), length);
        }

        /// <summary>
        /// Determines whether the If-Range header value will be matched, given
        /// your resource's ETag and Last-Modified time.
        /// </summary>
        public static bool IfRangeHolds(string ifRange, string lastModified, string etag = null)
        {
            // A missing If-Range always holds. Otherwise the header must equal the Last-Modified
            // text exactly or equal a strong ETag; a weak ETag starting with "W/" never matches.
            return ifRange == null || ifRange == lastModified
                || (etag != null && ifRange == etag && !etag.StartsWith("W/", StringComparison.Ordinal));
        }

        /// <summary>
        /// Inspects the request for a usable Range header.
        /// </summary>
        public static HttpRange Requested(HttpHeaders request, long length, string lastModified, string etag = null)
        {
            HttpRange range = request.Range;
            // Zero-length entities never get a partial response.
            if (range == null || length <= 0)
                return null;

            string IfRange;
            // A failed If-Range returns null just as a missing Range does, so the whole entity is
            // served.
            if (request.TryGetValue("If-Range", out IfRange)
                && !IfRangeHolds(IfRange, lastModified, etag))
                return null;

            return range;
        }

        /// <summary>
        /// Gives "bytes=-500" for a suffix, "bytes=100-" when open-ended, and "bytes=0-499" for
        /// Offset 0 with Count 500.
        /// </summary>
        public override string ToString()
        {
            if (SuffixLength != null)
                return string.Format("bytes=-{0}", SuffixLength);

            if (Count == null)
                return string.Format("bytes={0}-", Offset);

            return string.Format("bytes={0}-{1}",
                Offset,
                Offset + Count - 1);
        }
    }

    /// <summary>
    /// Length reads straight from Contents. Dispose closes the stream and then tries to delete the
    /// temporary file, ignoring any failure to delete; nulling both fields makes a repeated call do
    /// nothing.
    /// </summary>
    public sealed class UploadedFile : IDisposable
    {
        public string Name          { get; internal set; }
        public string ContentType   { get; internal set; }
        public Stream Contents      { get; internal set; }
        public long Length          { get { return Contents.Length; } }

        internal string TempFilePath { get; set; }

        public void Dispose()
        {
            if (Contents != null)
            {
                Contents.Close();
                Contents = null;
            }

            if (TempFilePath != null)
            {
                try { System.IO.File.Delete(TempFilePath); }
                catch { }
                TempFilePath = null;
            }
        }

        /// <summary>
        /// The finalizer runs the same cleanup, so the temporary file of an upload that was never
        /// disposed is still deleted when it is collected.
        /// </summary>
        ~UploadedFile()
        {
            Dispose();
        }
    }

    public class HttpException : Exception
    {
        public HttpException(string error) : base(error) { }
        public HttpException(string error, Exception cause) : base(error, cause) { }
    }
}
