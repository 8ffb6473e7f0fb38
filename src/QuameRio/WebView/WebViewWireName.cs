using System;

namespace QuameRio.WebView
{
	/// <summary>The one rule governing how PascalCase wire names are turned into the names Broo uses, worked out as a
	/// pure function so every build answers for it the same way.</summary>
	internal static class WebViewWireName
	{
		/// <summary>The Broo (camelCase) form of a PascalCase wire name.</summary>
		/// <remarks>
		/// <para>A leading run of capitals is lower-cased except its last capital, which starts the word that follows
		/// it: <c>URLPath</c> becomes <c>urlPath</c>, <c>GraphicsOffAction</c> becomes <c>graphicsOffAction</c>.</para>
		/// </remarks>
		public static string Camel(string value)
		{
			// Null, empty, or not starting with a capital is returned unchanged.
			if (string.IsNullOrEmpty(value) || char.IsUpper(value[0]) != true)
				return value;
			var c = value.ToCharArray();
			for (var i = 0; i < c.Length; i++)
			{
				// A single leading capital: only it is lowered. In a longer run, the capital before a lower-case letter stays.
				if (i == 1 && char.IsUpper(c[i]) != true)
					break;
				var next = i + 1 < c.Length;
				// A capital followed by a non-capital starts the next word and stays upper, as the
				// P in URLPath becomes urlPath; the last character of an all-capital name has no
				// follower and is lowered, so URL becomes url.
				if (i > 0 && next && char.IsUpper(c[i + 1]) != true)
				{
					// A separator after the capital does not start a word: the capital is lowered,
					// as AB C becomes ab C.
					if (char.IsSeparator(c[i + 1]) != true)
						break;
					c[i] = char.ToLowerInvariant(c[i]);
					break;
				}
				c[i] = char.ToLowerInvariant(c[i]);
			}
			return new string(c);
		}
	}
}
