/*
 * Turns a raw stream-title string into a display subtitle. Blank input, the literal "Service
 * Unavailable" and any title carrying an adContext attribute give null, and plain text passes
 * through with a trailing " -" removed. For key="value" titles it joins the text before the first
 * attribute with the first text attribute.
 */
using System;
using System.Text.RegularExpressions;

namespace Zalsabex.Broker.Transport.Radio;

public static partial class IcyStreamTitle
{
	[GeneratedRegex("(\\w+)=\"([^\"]*)\"", RegexOptions.CultureInvariant)]
	private static partial Regex AttrRegex();

	public static string ToDisplaySubtitle(string raw)
	{
		if (string.IsNullOrWhiteSpace(raw)) return null;
		raw = raw.Trim();
		if (raw == "Service Unavailable") return null;

		var attrs = AttrRegex().Matches(raw);
		if (attrs.Count == 0) return NullIfEmpty(StripTrailingDash(raw));

		string text = null;
		foreach (Match m in attrs)
		{
			if (m.Groups[1].Value == "adContext") return null;
			if (m.Groups[1].Value == "text" && text == null) text = m.Groups[2].Value.Trim();
		}

		// Example: 'Foo - Bar - text="Live"' has the prefix "Foo - Bar -", which is stripped to
		// "Foo - Bar", so the result is "Foo - Bar - Live".
		var streamUrl = StripTrailingDash(raw[..attrs[0].Index].Trim());
		var hasStream = !string.IsNullOrEmpty(streamUrl);
		var hasText = !string.IsNullOrEmpty(text);

		if (hasStream && hasText) return streamUrl + " - " + text;
		if (hasText) return text;
		if (hasStream) return streamUrl;
		return null;
	}

	private static string StripTrailingDash(string s)
		=> s.EndsWith(" -", StringComparison.Ordinal) ? s[..^2].TrimEnd() : s;

	private static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;
}
