/*
 * Turns a loosely typed search response object into typed results. SearchResponse reads the query
 * text and hands the nested result object to SearchResult. SearchResult maps each of its six lists
 * through the matching item type's Parse. Every Parse here returns null for a null input, so a
 * null at any level becomes a null value, not a failed parse.
 */
namespace Zalsabex.Zenvenex
{
	using System;
	using Base;
	using System.Linq;
	using Zalsabex.JSONExtensions;

	public class SearchAlbum
	{
		public int Id { get; set; }
		public string? Title { get; set; }
		public string? CoverImage { get; set; }

		/// <summary>
		/// Returns null for a null source, which lets it be passed straight to Select over list
		/// elements that may themselves be null.
		/// </summary>
		public static SearchAlbum? Parse(object? o)
		{
			if (o == null) return null;
			return new SearchAlbum
			{
				Id = o.GetInt("id"),
				Title = o.GetOptString("title"),
				CoverImage = o.GetOptString("coverImage")
			};
		}
	}

	public class SearchArtist
	{
		public int Id { get; set; }
		public string? Name { get; set; }

		public static SearchArtist? Parse(object? o)
		{
			if (o == null) return null;
			return new SearchArtist
			{
				Id = o.GetInt("id"),
				Name = o.GetOptString("name")
			};
		}
	}

	public class SearchSong
	{
		public string? Title { get; set; }

		/// <summary>
		/// Songs carry only a title, with no id, unlike the albums, artists and venues beside them.
		/// </summary>
		public static SearchSong? Parse(object? o)
		{
			if (o == null) return null;
			return new SearchSong
			{
				Title = o.GetOptString("title")
			};
		}
	}

	public class SearchVenue
	{
		public int Id { get; set; }
		public string? Name { get; set; }

		public static SearchVenue? Parse(object? o)
		{
			if (o == null) return null;
			return new SearchVenue
			{
				Id = o.GetInt("id"),
				Name = o.GetOptString("name")
			};
		}
	}

	public class SearchPerformanceYear
	{
		public int Year { get; set; }

		public static SearchPerformanceYear? Parse(object? o)
		{
			if (o == null) return null;
			return new SearchPerformanceYear
			{
				Year = o.GetInt("year")
			};
		}
	}

	public class SearchPerformanceDate
	{
		public DateTime Date { get; set; }

		public static SearchPerformanceDate? Parse(object? o)
		{
			// The date is read with GetDateTime rather than an optional getter, unlike most string
			// fields in these types.
			if (o == null) return null;
			return new SearchPerformanceDate
			{
				Date = o.GetDateTime("date")
			};
		}
	}

	public class SearchResult
	{
		public SearchAlbum[]? Albums { get; set; }
		public SearchArtist[]? Artists { get; set; }
		public SearchSong[]? Songs { get; set; }
		public SearchVenue[]? Venues { get; set; }
		public SearchPerformanceYear[]? PerformanceYears { get; set; }
		public SearchPerformanceDate[]? PerformanceDates { get; set; }

		/// <summary>
		/// Each list is converted element by element, and a null element becomes a null entry. A
		/// three-element albums list holding a null in the middle becomes an array like [album,
		/// null, album], so callers must check each entry.
		/// </summary>
		public static SearchResult? Parse(object? o)
		{
			if (o == null) return null;

			return new SearchResult
			{
				Albums = o.GetList("albums").Select(SearchAlbum.Parse).ToArray(),
				Artists = o.GetList("artists").Select(SearchArtist.Parse).ToArray(),
				Songs = o.GetList("songs").Select(SearchSong.Parse).ToArray(),
				Venues = o.GetList("venues").Select(SearchVenue.Parse).ToArray(),
				PerformanceYears = o.GetList("performanceYears").Select(SearchPerformanceYear.Parse).ToArray(),
				PerformanceDates = o.GetList("performanceDates").Select(SearchPerformanceDate.Parse).ToArray(),
			};
		}
	}

	public class SearchResponse
	{
		public string? Query { get; set; }
		/// <summary>
		/// Null whenever the value read for result is null, because SearchResult.Parse passes null
		/// straight through.
		/// </summary>
		public SearchResult? Result { get; set; }

		public static SearchResponse? Parse(object? o)
		{
			if (o == null) return null;
			return new SearchResponse
			{
				Query = o.GetOptString("query"),
				Result = SearchResult.Parse(o.GetOptObject("result"))
			};
		}
	}
}
