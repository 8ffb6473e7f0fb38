/*
 * Static helpers used across the broker. DeepEquals compares a ShortList with an array, and the
 * year-range helpers turn text ranges, year ranges and decades into a start year and span capped
 * near the present. The text helpers decode HTML and strip tags, FakeFileExtension maps formats to
 * extensions, and the IsPlayable overloads test streaming rights against the current UTC time.
 * Derepeat and SpreadShuffleOrder reorder lists so similar items sit apart: Derepeat works
 * greedily with a caller predicate, and SpreadShuffleOrder places groups at evenly spaced points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base;
using Eldelin.Msg.Metadata;
using Eldelin.Metadata;


using MusicDb;
using Zalsabex;
using Zalsabex.Metadata;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Broker;
using YearRange = Eldelin.Msg.Metadata.YearRange;
using FileFormat = Zalsabex.Broker.Api.FileFormat;



namespace Eldelin.Broker
{
	public static class BrokerUtils
	{
		/// <summary>
		/// Read once when the type initializes, so the year caps below keep that year for the life
		/// of the process.
		/// </summary>
		private static readonly int ThisYear = DateTime.Now.Year;

		/// <summary>
		/// Equal only when the counts match and every element matches at the same index.
		/// </summary>
		public static bool DeepEquals(ShortList<long> a
		                            , long[] b)
		{
			if (a.Count == 0 && b.Length == 0)
			{
				return true;
			}
			if (a.Count != b.Length)
			{
				return false;
			}

			for (var i = 0; i < b.Length; i++)
			{
				if (a[i] != b[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Each entry must be exactly 9 characters, with the start year in characters 0–3 and the
		/// end year in 5–8. The result starts at the earliest start year, and its span runs to the
		/// latest end year, capped at next year. Example: ["1990-2005", "1985-1995"] gives start
		/// 1985 and span 20.
		/// </summary>
		public static YearRangeValue ConvertYearsActive(this IList<string> ranges)
		{
			if (ranges.Count == 0)
			{
				return YearRangeValue.Empty;
			}

			var min_yr = int.MaxValue;
			var max_yr = int.MinValue;

			foreach (var range in ranges)
			{
				// Any entry of the wrong length aborts the whole conversion with FormatException.
				if (range.Length != 9)
				{
					throw new FormatException("invalid year range '" + range + "'");
				}

				min_yr = Math.Min(Base.Utils.ParseInt(range.Substring(0, 4)), min_yr);

				max_yr = Math.Max(Base.Utils.ParseInt(range.Substring(5, 4)), max_yr);
			}

			// Keeps an end year in the future from reaching past next year.
			max_yr = Math.Min(max_yr, ThisYear+1);

			return new YearRangeValue(min_yr, max_yr - min_yr);
		}

		/// <summary>
		/// Merges explicit ranges with decades; a decade d counts as d to d + 10. Example: no
		/// ranges and decades [1970, 1990] give min 1970 and max 2000, so the result is start 1970
		/// and span 30.
		/// </summary>
		public static YearRangeValue ConvertYearsActive(this IList<YearRange> ranges
		                                              , IList<int> decades)
		{
			if (ranges.Count == 0 && decades.Count == 0)
			{
				return YearRangeValue.Empty;
			}

			var min_yr = int.MaxValue;
			var max_yr = int.MinValue;

			foreach (var range in ranges)
			{
				min_yr = Math.Min(range.StartYear, min_yr);
				max_yr = Math.Max(range.EndYear, max_yr);
			}

			foreach (var decade in decades)
			{
				min_yr = Math.Min(decade, min_yr);
				max_yr = Math.Max(decade + 10, max_yr);
			}

			max_yr = Math.Min(max_yr, ThisYear+1);

			return new YearRangeValue(min_yr, max_yr - min_yr);
		}

		/// <summary>
		/// Decodes entities before stripping, so encoded markup such as "&amp;lt;b&amp;gt;" becomes
		/// a real tag and is removed too.
		/// </summary>
		public static string CleanXml(string s)
		{
			return StripTags(System.Web.HttpUtility.HtmlDecode(s));
		}

		/// <summary>
		/// Drops every character from a '&lt;' through the next '&gt;', brackets included, with no
		/// nesting. An unclosed '&lt;' drops the rest of the string. Example:
		/// "a&lt;b&gt;c&lt;/b&gt;d" → "acd".
		/// </summary>
		public static string StripTags(string s)
		{
			var cleantext = new StringBuilder();
			var intag = false;

			foreach (var letter in s)
			{
				switch (letter)
				{
				case '<':
					intag = true;
					break;

				case '>':
					intag = false;
					break;

				default:
					if (!intag)
					{
						cleantext.Append(letter);
					}
					break;
				}
			}
			return cleantext.ToString();
		}

		/// <summary>
		/// Both Alac and Aac map to ".m4a"; null and unlisted formats give ".unknown".
		/// </summary>
		public static string FakeFileExtension(FileFormat? format)
		{
			if (format == null)
			{
				return ".unknown";
			}

			switch (format.Value)
			{
			case FileFormat.Flac:
				return ".flac";

			case FileFormat.Alac:
			case FileFormat.Aac:
				return ".m4a";

			case FileFormat.Mp3:
				return ".mp3";

			case FileFormat.Wav:
				return ".wav";

			case FileFormat.Ogg:
				return ".ogg";

			case FileFormat.Aiff:
				return ".aiff";

			case FileFormat.Wma:
				return ".wma";

			case FileFormat.Dsf:
				return ".dsf";

			case FileFormat.Dff:
				return ".dff";

			default:
				return ".unknown";
			}
		}

		/// <summary>
		/// Playable only when streaming is allowed and the current UTC time lies inside the
		/// optional start and end dates. Both bounds are inclusive, and null data is not playable.
		/// </summary>
		public static bool IsPlayable(TrackRightsData data)
		{
			if (data == null)
			{
				return false;
			}

			if (!data.AllowStreaming)
			{
				return false;
			}

			var now = RealTime.UtcNow;

			if (data.StreamingStartDate != null)
			{
				if (now < data.StreamingStartDate)
				{
					return false;
				}
			}

			if (data.StreamingEndDate != null)
			{
				if (now > data.StreamingEndDate)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Same rule as above, but the dates arrive as strings and go through DateTime.Parse, which
		/// throws on text it cannot parse.
		/// </summary>
		public static bool IsPlayable(Zalsabex.ServiceProxies.MetadataService2.StreamingRights data)
		{
			if (data == null)
			{
				return false;
			}

			if (!data.allowStreaming)
			{
				return false;
			}

			var now = RealTime.UtcNow;

			if (data.streamingStartDate != null)
			{
				var start = DateTime.Parse(data.streamingStartDate);
				if (now < start)
				{
					return false;
				}
			}

			if (data.streamingEndDate != null)
			{
				var end = DateTime.Parse(data.streamingEndDate);
				if (now > end)
				{
					return false;
				}
			}

			return true;
		}


		public static bool IsPlayable(TidalTrackData data)
		{
			if (data == null)
			{
				return false;
			}

			if (data.Copyright == null)
			{
				return false;
			}

			if (!data.Copyright.AllowStreaming)
			{
				return false;
			}

			var now = RealTime.UtcNow;

			if (data.Copyright.StreamingStartDate != null)
			{
				var start = data.Copyright.StreamingStartDate.ToUtcDateTime();

				if (now < start)
				{
					return false;
				}
			}

			if (data.Copyright.StreamingEndDate != null)
			{
				var end = data.Copyright.StreamingEndDate.ToUtcDateTime();

				if (now > end)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Reorders items so that an item is held back while isrepeat(earlier, item, distance)
		/// holds for any of the last interval results. Distance 1 is the most recent result. Each
		/// pass walks the remaining items, places the first one that passes and defers all the
		/// rest, so each pass adds at most one item. The random generator is seeded from the item
		/// type's name rather than the items.
		/// </summary>
		public static List<TItem> Derepeat<TItem>(IEnumerable<TItem> eitems
		                                        , Func<TItem, TItem, int, bool> isrepeat
		                                        , int interval = 20)
		{
			var rnd = new Random(typeof(TItem).FullName.GetHashCode());
			var items = eitems.ToList();
			var results = new List<TItem>();
			var repeats = new List<TItem>();

			while (items.Count > 0)
			{
				var orig_count = results.Count;

				// Once one item is placed in this pass, every later item goes straight to the next
				// pass.
				var passed_first_repeat = false;

				foreach (var item in items)
				{
					if (passed_first_repeat)
					{
						repeats.Add(item);
						continue;
					}

					var repeat = false;

					// Scans only the last interval results; with an empty result list the loop is
					// skipped, so the first item is always placed.
					for (var j = Math.Max(0, results.Count - interval); j < results.Count; j++)
					{
						var result = results[j];

						if (isrepeat(result, item, results.Count - j))
						{
							repeat = true;
							break;
						}
						// A coin flip, made once per item, can also defer it, which spreads out the placement.
						if (j == results.Count - 1 && rnd.Next(2) == 1)
						{
							repeat = true;
							break;
						}
					}

					if (repeat)
					{
						repeats.Add(item);
					}
					else
					{
						results.Add(item);
						passed_first_repeat = true;
					}
				}

				// A pass that placed nothing ends the loop by appending the leftovers in their
				// current order, which keeps the loop finite.
				if (orig_count == results.Count)
				{
					results.AddRange(items);
					break;
				}

				// Deferred items keep their relative order into the next pass.
				items = repeats;
				repeats = new List<TItem>();
			}

			return results;
		}

		/// <summary>
		/// A shuffled order of the indexes 0..count-1 that spreads out items sharing an artist key,
		/// and within an artist those sharing an album key: each group of k items is placed at
		/// evenly spaced points (offset + j) / k with its own random offset, and all points are then
		/// sorted.
		/// </summary>
		public static int[] SpreadShuffleOrder(int count
		                                     , Func<int, long> artistkey
		                                     , Func<int, long> albumkey
		                                     , Random rng)
		{
			var all = Enumerable.Range(0, count).ToList();
			// Each artist's own items are ordered by spreading their albums before the artist
			// groups themselves are spread over the whole list.
			return _Spread(all, artistkey, rng, artist => _Spread(artist, albumkey, rng, null)).ToArray();
		}

		/// <summary>
		/// Places the groups on [0, 1): a group of k members with random offset o takes positions
		/// (o + j) / k for j = 0..k−1. For example, k = 4 and o = 0.3 give 0.075, 0.325, 0.575 and
		/// 0.825. Members keep the order given by ordergroup, or are shuffled when ordergroup is
		/// null.
		/// </summary>
		static List<int> _Spread(List<int> items
		                       , Func<int, long> key
		                       , Random rng
		                       , Func<List<int>, List<int>> ordergroup)
		{
			var placed = new List<(double pos, double tie, int item)>(items.Count);
			foreach (var group in items.GroupBy(key))
			{
				var members = group.ToList();
				if (ordergroup != null)
				{
					members = ordergroup(members);
				}
				else
				{
					// Fisher–Yates shuffle of the group's members.
					for (var i = members.Count - 1; i > 0; i--)
					{
						var j = rng.Next(i + 1);
						(members[i], members[j]) = (members[j], members[i]);
					}
				}

				var offset = rng.NextDouble();
				for (var j = 0; j < members.Count; j++)
				{
					placed.Add(((offset + j) / members.Count, rng.NextDouble(), members[j]));
				}
			}

			// Equal positions from different groups are ordered by the random tie value drawn for
			// each member.
			placed.Sort((a, b) => a.pos != b.pos ? a.pos.CompareTo(b.pos) : a.tie.CompareTo(b.tie));
			return placed.Select(x => x.item).ToList();
		}
	}
}
