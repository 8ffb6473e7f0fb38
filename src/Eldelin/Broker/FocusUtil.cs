/*
 * Locates positions in an already sorted sequence of nodes for alphabetical, numeric or date-based
 * jumping. Callers supply a callback that gives each node's sort key, which is normalized before
 * matching. Navigation keys drop whitespace and lowercase; alpha keys drop punctuation and
 * lowercase. Prefixes for navigation are lists of character sets, one set per position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eldelin.Broker.Api;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;



namespace Eldelin.Broker
{
	public static class FocusUtil
	{

		/// <summary>
		/// Example: "The Beatles" → "thebeatles"; null gives "".
		/// </summary>
		private static string _MakeAlphaNavKey(string name)
		{
			if (name == null)
			{
				return "";
			}

			var sb = new StringBuilder();

			foreach (var c in name)
			{
				if (char.IsWhiteSpace(c))
				{
					continue;
				}
				var lc = char.ToLowerInvariant(c);

				sb.Append(lc);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Spaces are kept here, unlike the navigation key. Example: "AC/DC" → "acdc".
		/// </summary>
		private static string _MakeAlphaKey(string name)
		{
			var sb = new StringBuilder();

			foreach (var c in name)
			{
				if (char.IsPunctuation(c))
				{
					continue;
				}
				var lc = char.ToLowerInvariant(c);

				sb.Append(lc);
			}

			return sb.ToString();
		}

		private static List<HashSet<char>> _MakeAlphaNavPrefixKey(IList<IList<char>> prefix)
		{
			return prefix.Select(x => x.ToSet()).ToList();
		}

		/// <summary>
		/// Matches when the character at each position is in that position's set. A key shorter
		/// than the prefix fails, and an empty prefix matches every key.
		/// </summary>
		private static bool _AlphaNavStartsWith(List<HashSet<char>> prefixkey, string alphakey)
		{
			if (prefixkey.Count > alphakey.Length)
			{
				return false;
			}

			for (var i = 0; i < prefixkey.Count; i++)
			{
				if (!prefixkey[i].Contains(alphakey[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Counts, over matching keys, the character that follows the prefix; keys that end exactly
		/// at the prefix are skipped. Example: prefix [{a},{b}] and keys "abc", "abd", "abc", "ab"
		/// give c twice and d once.
		/// </summary>
		public static IList<HistogramItem<char>> AlphaNavNextCharsHelper<T>(IEnumerable<T> nodes
		                                                                  , IList<IList<char>> prefix
		                                                                  , Func<T, string> cb_sortkey)
		{
			var h = new HistogramHelper<char>();

			var prefixkey = _MakeAlphaNavPrefixKey(prefix);

			foreach (var node in nodes)
			{
				var alphakey = _MakeAlphaNavKey(cb_sortkey(node));

				if (!_AlphaNavStartsWith(prefixkey, alphakey))
				{
					continue;
				}
				if (alphakey.Length <= prefixkey.Count)
				{
					continue;
				}

				h.Add(alphakey[prefixkey.Count]);
			}

			return h.OrderBy(x => x.Value).ToList();
		}

		/// <summary>
		/// Returns the index of the first node whose key matches the prefix, -1 when none does, and
		/// 0 for an empty sequence. The sequence is enumerated up to three times.
		/// </summary>
		public static int AlphaNavIndexOfHelper<T>(IEnumerable<T> nodes
		                                         , IList<IList<char>> prefix
		                                         , bool ascending
		                                         , Func<T, string> cb_sortkey)
		{
			if (nodes.Count() == 0)
			{
				return 0;
			}

			var index = 0;

			var prefixkey = _MakeAlphaNavPrefixKey(prefix);

			foreach (var node in nodes)
			{
				var alphakey = _MakeAlphaNavKey(cb_sortkey(node));

				if (_AlphaNavStartsWith(prefixkey, alphakey))
				{
					break;
				}

				index++;
			}

			if (index == nodes.Count())
			{
				return -1;
			}

			return index;
		}

		/// <summary>
		/// FirstPrefixMatch finds the first key starting with value, ignoring case. Other modes
		/// find the first key at or past value in the sort direction. Example: ascending keys
		/// "abba", "beck", "cure" with value "b" stop at "beck", index 1. -1 means no node
		/// qualified.
		/// </summary>
		public static int AlphaIndexOfHelper<T>(IEnumerable<T> nodes
		                                      , string value
		                                      , bool ascending
		                                      , AlphaIndexOfMode mode
											  , Func<T, string> cb_sortkey)
		{
			if (nodes.Count() == 0)
			{
				return 0;
			}

			var index = 0;

			value = _MakeAlphaKey(value);

			foreach (var node in nodes)
			{
				var alphakey = cb_sortkey(node);

				alphakey = _MakeAlphaKey(alphakey);

				if (mode == AlphaIndexOfMode.FirstPrefixMatch)
				{
					if (alphakey.StartsWith(value, StringComparison.OrdinalIgnoreCase))
					{
						break;
					}
				}
				else
				{
					if (ascending && string.Compare(value, alphakey, true) <= 0)
					{
						break;
					}

					if (!ascending && string.Compare(value, alphakey, true) >= 0)
					{
						break;
					}
				}

				index++;
			}

			if (index == nodes.Count())
			{
				return -1;
			}

			return index;
		}

		/// <summary>
		/// Finds the first node at or past value in the sort direction. Unlike the string helpers,
		/// it returns the node count instead of -1 when none qualifies. Example: ascending [1990,
		/// 2000, 2010] with value 2005 gives 2.
		/// </summary>
		public static int NumericIndexOfHelper<T>(IEnumerable<T> nodes
		                                        , int value
		                                        , bool ascending
												, Func<T, int> cb_numeric)
		{
			if (nodes.Count() == 0)
			{
				return 0;
			}

			var index = 0;

			foreach (var node in nodes)
			{
				var numeric = cb_numeric(node);

				if (ascending && value <= numeric)
				{
					break;
				}

				if (!ascending && value >= numeric)
				{
					break;
				}

				index++;
			}

			return index;
		}

		/// <summary>
		/// Fixed-width, zero-padded year and month, so equal-length keys line up; March 1999 →
		/// "1999/03".
		/// </summary>
		internal static string DateToStringForIndexOf(DateTime? date)
		{
			if (date == null)
			{
				return "XXXX/XX";
			}

			return string.Format("{0:0000}/{1:00}", date.Value.Year, date.Value.Month);
		}

		internal static string DateToStringForIndexOf(NullDateValue date)
		{
			if (!date.Exists)
			{
				return "XXXX/XX";
			}

			return string.Format("{0:0000}/{1:00}", date.Year, date.Month);
		}
	}
}
