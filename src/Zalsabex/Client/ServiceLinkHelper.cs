/*
 * Turns inline links written as [[target|text]] into style and link markup for display, or back
 * into plain text. One compiled regex, built once in the static constructor, finds each link or
 * unescaped lone bracket. Both methods walk its matches in order, copy the untouched text between
 * them, and rebuild the string in a StringBuilder. Text with no matches is returned as the same
 * string.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Zalsabex.Client {
	public static class ServiceLinkHelper
	{
		/// <summary>
		/// The prefix matches an even run of backslashes that has no backslash before it, so a
		/// bracket after an odd count, such as \[, counts as escaped and is not matched.
		/// </summary>
		private const string REGEX = @"((?<!\\)(\\\\)*)(((?<link_start>\[\[)(?<link>.+?)\|(?<text>.+?)(?<!\\)((?<!\\)(\\\\)*)(\]\]))|(?<solo_ctrlchar>(\[|\])))";
		//                             prefix            link start       link                          text                          link end     solo control char
		private const RegexOptions OPTIONS = RegexOptions.None | RegexOptions.ExplicitCapture | RegexOptions.Compiled;
		private static Regex _linkRegex;

		static ServiceLinkHelper() {
			_linkRegex = new Regex(REGEX, OPTIONS);
		}

		public static string FormatLinksAndEscapeText(string text, string style)
		{
			if (text == null)
				return null;
			var matches = _linkRegex.Matches(text);
			if (matches.Count == 0)
				return text;
			var ret = new StringBuilder();
			var start = 0;
			var linkNum = 0;
			foreach(Match m in matches)
			{
				var groups = m.Groups;
				var linkstart = groups["link_start"];
				if(linkstart.Success)
				{
					// found a link
					var linkstartindex = linkstart.Index;
					var link = groups["link"].Value;
					var linktext = groups["text"].Value;
					if (linkstartindex > start)
						ret.Append(text, start, linkstartindex - start);
					// Links are numbered from zero on each call; with style x, "see [[a|b]]"
					// becomes "see [s:x][r:0:a]b[/][/]".
					ret.Append($"[s:{style}][r:{linkNum++}:{link}]{linktext}[/][/]");
				}
				else
				{
					// found solo control char to escape
					var ctrlchar = groups["solo_ctrlchar"];
					if(ctrlchar.Success)
					{
						var ctrlcharindex = ctrlchar.Index;
						if(ctrlcharindex > start)
							ret.Append(text, start, ctrlcharindex - start);
						ret.Append($@"\{ctrlchar.Value}");
					}
				}
				start = m.Index + m.Length;
			}
			if (start < text.Length)
				ret.Append(text, start, text.Length - start);
			return ret.ToString();
		}

		public static string RemoveLinks(string text)
		{
			if (text == null)
				return null;
			var matches = _linkRegex.Matches(text);
			if (matches.Count == 0)
				return text;
			var ret = new StringBuilder();
			var start = 0;
			foreach (Match m in matches)
			{
				var groups = m.Groups;
				var linkstart = groups["link_start"];
				if (linkstart.Success)
				{
					var linkstartindex = linkstart.Index;
					var linktext = groups["text"].Value;
					if (linkstartindex > start)
						ret.Append(text, start, linkstartindex - start);
					ret.Append(linktext);
					start = m.Index + m.Length;
				}
			}
			ret.Append(text, start, text.Length - start);
			// Only links are replaced here; lone brackets are copied unchanged, and then escaped
			// brackets and pipes lose their backslash.
			return ret.ToString().Replace(@"\[","[").Replace(@"\]","]").Replace(@"\|","|");
		}
	}
}
