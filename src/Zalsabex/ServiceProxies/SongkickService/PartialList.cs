/*
 * Wraps one page of a paged JSON response: the items under a caller-chosen key plus the page
 * number, page size and total entry count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Zalsabex.JSONExtensions.Extensions;

namespace Zalsabex.ServiceProxies.SongkickService
{
	public class PartialList<T>
	{
		#region Properties

		public List<T> Items { get; set; }
		public int Page { get; set; }
		public int PerPage { get; set; }
		public int TotalCount { get; set; }

		#endregion

		#region API

		public override string ToString()
		{
			return $"{{ Items = {{{string.Join(",", Items)}}}, Page = {Page}, PerPage = {PerPage}, TotalCount = {TotalCount} }}";
		}

		public static PartialList<T> FromJSON(string json, string key, Func<object, T> transform)
		{
			var obj = Base.JSON.JsonDecode(json);
			return FromJSONObj(obj, key, transform);
		}

		/// <summary>
		/// Reads the page metadata from resultsPage and the items from resultsPage.results[key],
		/// converting each element with transform; the proxy passes key event with
		/// Event.FromJSONObj.
		/// </summary>
		public static PartialList<T> FromJSONObj(object obj, string key, Func<object, T> transform)
		{
			var resultsPage = obj.GetObject("resultsPage");
			var results = resultsPage.GetObject("results");
			return new PartialList<T>
			{
				Items = results.GetList(key, transform).ToList(),
				Page = resultsPage.GetInt("page"),
				PerPage = resultsPage.GetInt("perPage"),
				TotalCount = resultsPage.GetInt("totalEntries")
			};
		}

		#endregion
	}
}
