using System;
using System.Text.RegularExpressions;

namespace Zalsabex.Media.FTMSIB
{
/// <summary>
/// Parses "content-range: &lt;unit&gt; &lt;first&gt;-&lt;last&gt;[/&lt;total&gt;]" into an offset,
/// a byte count and an optional total length.
/// </summary>
class ContentRangeParser
{
	private Regex _contentRangeRe1 = new Regex(@"content-range:[ ]*(\w*)[ ]+(\d+)-(\d+)/(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
	private Regex _contentRangeRe2 = new Regex(@"content-range:[ ]*(\w*)[ ]+(\d+)-(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

	/// <summary>
	/// Returns false when the header does not match at all; returns true with error set when it
	/// matches but is semantically wrong, such as a unit other than bytes, last before first, or a
	/// total not past the last byte.
	/// </summary>
	public bool Parse(string header, out long offset, out long count, out long length, out bool error)
	{
		offset = -1;
		count = -1;
		length = -1;
		error = false;

		// regexp wants to have at least offset and bytes, the total length is optional

		Match m = _contentRangeRe1.Match(header);
		// The pattern with a total is tried first; without it, "bytes 0-99/500" would still match
		// the shorter form and the total would be lost.
		if(!m.Success) {
			// try again, optional total length not required
			m = _contentRangeRe2.Match(header);
		}
		if(!m.Success) {
			return false;
		}

		// to handle a queer domain which doesn't bother with doing the right thing
		if(m.Groups[1].Value.Length > 0) {
			// A missing unit is accepted and only a different unit is rejected.
			if(m.Groups[1].Value.ToLower() != "bytes") {
				error = true;
				return true;
			}
		}

		try {
			offset = long.Parse(m.Groups[2].Value);
			long last = long.Parse(m.Groups[3].Value);
			// Both ends are inclusive: "bytes 100-199/1000" gives offset 100, count 100, length
			// 1000.
			count = last - offset + 1;
			if(count < 0) {
				error = true;
			}
			// Group count is fixed by the pattern, so this branch also runs when the short form
			// matched; the empty fourth group then fails to parse and sets error.
			if(m.Groups.Count > 4) { // total length is optional
				length = long.Parse(m.Groups[4].Value);
				if(length <= last) {
					error = true;
				}
			} else {
				length = -1;
			}
		} catch(Exception e) {
			// Digit runs too long for a long raise OverflowException and become a parse error; any
			// other exception propagates.
			if(e is FormatException || e is OverflowException) {
				error = true;
			} else {
				throw;
			}
		}

		return true;
	}
}
}
