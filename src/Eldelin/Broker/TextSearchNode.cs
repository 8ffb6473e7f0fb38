using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Eldelin.Messaging;
using Eldelin.Msg.Common;

namespace Eldelin.Broker
{
	public class TextQuery
	{
		public readonly string Query;
		public readonly string KeyQuery;
		public readonly string[] Words;
		public readonly bool[] IsNumber;
		public bool RequirePrefixMatch;

		public TextQuery(string query, bool prefix = false)
		{
			Query = query;
			// Words come from the sort-key form of the query, split on spaces and lowercased;
			// IsNumber[i] is true when Words[i] is all digits.
			KeyQuery = KeyNameHelper.DefaultSortKey(query).Trim();
			Words = KeyQuery
				.Split(new[] {' '}, System.StringSplitOptions.RemoveEmptyEntries)
				.Select(x => x.Trim().ToLowerInvariant())
				.Where(x => !string.IsNullOrWhiteSpace(x))
				.ToArray();
			IsNumber = Words.Select(x => x.All(y => char.IsDigit(y))).ToArray();
			RequirePrefixMatch = prefix;
		}

		public bool IsEmpty => Words.Length == 0;

		public double Score(IEnumerable<string> searchkeys, IEnumerable<string> secondary_searchkeys = null, double? popularity = null)
		{
			var score = ScoreInternal(searchkeys, secondary_searchkeys);
			if (popularity != null)
			{
				// Popularity scales the score from 0.7 to 1.0 for values 0 to 1; with popularity
				// 0.5 a score of 11 becomes 11 × 0.85 = 9.35.
				score *= 0.7 + (popularity.Value*0.3);
			}
			return score;
		}

		public double ScoreInternal(IEnumerable<string> searchkeys, IEnumerable<string> secondary_searchkeys = null)
		{
			// Matches are done with ordinal IndexOf, so the keys are expected to be lowercased
			// like Words.
			var ret = 1.0; // start at 1 jut in case some of the strings don't match with _any_ words.

			var k = 0;
			foreach (var w in Words)
			{
				var skip = false;
				var isnumber = IsNumber[k++];

				// see if this matches any of the primary search keys
				foreach (var sk in searchkeys)
				{
					if (sk == null) continue;

					var idx = sk.IndexOf(w, System.StringComparison.Ordinal);
					if (idx == -1) continue;

					var start = idx;
					var end = idx + w.Length;

					// A word counts as a whole-word hit only when both ends touch whitespace or a
					// key boundary. Searching "rock" in "hard rock": prefix and suffix are both
					// true, so it adds 10.
					var prefix = (start == 0) || (char.IsWhiteSpace(sk[start - 1]));
					var suffix = (end == sk.Length) || (char.IsWhiteSpace(sk[end]));

					// Only fold matches that hit the start of a key word.
					if (!prefix && RequirePrefixMatch) continue;

					// Score whole words higher than prefixes of words and numbers.
					// Numbers must match exactly (no suffix).
					if (prefix && suffix) ret += 10; else if (isnumber) continue; else ret++;
					// Every matching primary key adds to the score, so a word found in three keys
					// counts three times.
					skip = true;
				}
				if (skip) continue;

				// if none of the primary keys matched, see if any of the secondary keys match.
				if (secondary_searchkeys != null)
				{
					foreach (var sk in secondary_searchkeys)
					{
						if (sk == null) continue;

						if (sk.IndexOf(w, System.StringComparison.Ordinal) == -1)
						{
							continue;
						}
						skip = true;
						break;
					}
				}
				// A word found in neither primary nor secondary keys zeroes the result. A
				// secondary hit only keeps the score alive and adds nothing.
				if (!skip) return 0;
			}

			return ret;
		}

		public double Score(string searchkey, bool require_all_words = true, double? popularity = null)
		{
			var score = ScoreInternal(searchkey, require_all_words);
			if (popularity != null)
			{
				score *= 0.7 + (popularity.Value*0.3);
			}
			return score;
		}

		public double ScoreInternal(string searchkey, bool require_all_words = true)
		{
			// Unlike the multi-key version, this starts at 0, so a query whose every word is
			// skipped scores 0.
			var ret = 0.0;

			//Bump up the results if you have an exactly matching sort key
			if (searchkey == KeyQuery) { return 1000; }

			var k = 0;
			foreach (var w in Words)
			{
				var isnumber = IsNumber[k++];
				// When not every word is required, words shorter than 3 characters are ignored.
				if (!require_all_words && w.Length < 3) continue;

				var idx = searchkey.IndexOf(w, System.StringComparison.Ordinal);
				if (idx != -1)
				{
					var start = idx;
					var end = idx + w.Length;

					var prefix = (start == 0) || (char.IsWhiteSpace(searchkey[start - 1]));
					var suffix = (end == searchkey.Length) || (char.IsWhiteSpace(searchkey[end]));

					// Only fold matches that hit the start of a key word.
					// Score whole words higher than prefixes of words and numbers.
					// Numbers must match exactly (no suffix).
					if (!prefix && RequirePrefixMatch) continue;
					// A number found only inside a longer token adds nothing but does not fail the
					// match either.
					if (prefix && suffix) ret += 10; else if (isnumber) continue; else ret++;
				}
				else if (require_all_words)
				{
					return 0;
				}
			}

			return ret;
		}
	}

	public struct TextSearchResult<T, CONTEXT> : ITextSearchResult
		where T : class, ITextSearchNode<CONTEXT>
	{
		public readonly T Node;
		public readonly double Score;

		private readonly CONTEXT _cx;

		internal TextSearchResult(T node, CONTEXT cx, double score)
		{
			this.Node = node;
			this._cx = cx;
			this.Score = score; 
		}

		public CONTEXT Context
		{
			get { return this._cx; }
		}

		object ITextSearchResult.Node => this.Node;

		double ITextSearchResult.Score => this.Score;
	}

	public static class TextSearch<NODETYPE, CONTEXTTYPE>
		where NODETYPE : class, ITextSearchNode<CONTEXTTYPE>
	{
		
		public static bool __debug = false;

		public static System.Collections.Generic.ICollection<TextSearchResult<NODETYPE, CONTEXTTYPE>> Search(System.Collections.Generic.IEnumerable<NODETYPE> nodes, CONTEXTTYPE context, string query)
		{
			// Blank queries, and queries whose sort key yields no words, return an empty array
			// without scoring any node.
			var ret = new TextSearchResult<NODETYPE, CONTEXTTYPE>[0];

			if (string.IsNullOrWhiteSpace(query))
			{
				return ret;
			}

			var q = new TextQuery(query);
			if (q.IsEmpty)
			{
				return ret;
			}

			// Nodes are scored by their own Score implementation. Only positive scores are kept,
			// in input order, with no sorting.
			var node_scores = from node in nodes
								select new
										{
											node = node,
											score = node.Score(context, q)
										} into t
								where t.score > 0
								select new TextSearchResult<NODETYPE, CONTEXTTYPE>(t.node, context, t.score);

			var list = node_scores.ToList();
			if (__debug == true)
			{
				Debug.WriteDebug("TextSearch: returning " + list.Count.ToString() + " results");
			}
			return list;
		}
	};

}
