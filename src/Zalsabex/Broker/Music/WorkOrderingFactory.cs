/*
 * Makes the sort keys and comparers for work browsers. Browse service items use the key the
 * service sent. Library works get a key built locally, with fields joined by newline and tab and
 * the work id last as a tie breaker. The primary key is the text before the first separator.
 * Create pairs a key function with a direction, using the spec's direction or a per-ordering
 * default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Metadata;

namespace Zalsabex.Broker.Music
{
	public static class WorkOrderingFactory
	{
		static string TitleSortKeyFunction(WorkBrowserItem work)
		{
			if (work.BrowseItem != null) {
				return work.BrowseItem.sortKey;
			} else {
				var value = work.LibraryWork;
				return $"{value.SortKey}\n{value.WorkId}"; // Use the work ID as a tie breaker
			}
		}
		static string PopularitySortKeyFunction(WorkBrowserItem work)
		{
			if (work.BrowseItem != null) {
				return work.BrowseItem.sortKey;
			} else {
				var value = work.LibraryWork;
				// Popularity is scaled by 1000 and zero padded to four digits so text order
				// matches numeric order, for example 0.25 gives "0250" and no popularity gives
				// "0000".
				return $"{(int)((value.Popularity ?? 0) * 1000),4:D4}\n{value.SortKey}\t{value.WorkId}";
			}
		}
		static string CompositionDateSortKeyFunction(WorkBrowserItem work)
		{
			if (work.BrowseItem != null) {
				return work.BrowseItem.sortKey;
			} else {
				var value = work.LibraryWork;
				// A work with no composition date gets an empty date part.
				var composition_date = value.CompositionDate != null ? value.CompositionDate.ToYYYYMMDDString() : "";
				return $"{composition_date}\n{value.SortKey}\t{value.WorkId}";
			}
		}
		static Func<WorkBrowserItem, string> CatalogSortKeyFunction(string system)
		{
			return work => {
				if (work.BrowseItem != null) {
					return work.BrowseItem.sortKey;
				} else {
					var value = work.LibraryWork;
					var catalognumber = SortCatalogNumber(value);
					// The munged catalogue number leads the key. Popularity is inverted next, so
					// 0.8 gives "0200", and within an equal number the more popular work sorts
					// first when ascending.
					catalognumber = Zalsabex.Metadata.CatalogNumberMunge.NormalizeCatalogNumberForSorting(catalognumber);
					return $"{catalognumber}\n{(int)(1000 - (value.Popularity ?? 0) * 1000),4:D4}\t{value.SortKey}\t{value.WorkId}";
				}
			};
			string SortCatalogNumber(LibraryWork value)
			{
				// Opus numbers get an "op " prefix and other systems a space. With no Opus number,
				// a WoO number is used as "woo " plus the number, so it groups apart from opus
				// numbers. A work with neither gets "".
				bool opus = system == "Opus";
				foreach (var cn in value.CatalogNumbers) {
					if (cn.SystemName == system)
						return (opus ? "op " : " ") + cn.Number;
				}
				if (system == "Opus") {
					foreach (var cn in value.CatalogNumbers) {
						if (cn.SystemName == "WoO")
							return "woo " + cn.Number;
					}
				}
				return "";
			}
		}

		static readonly char[] _sortkey_separators = new char[] { '\t', '\n' };
		static Func<WorkBrowserItem, string> PrimarySortKey(Func<WorkBrowserItem, string> fun)
		{
			// Splitting on either separator keeps only the leading field, so "0250\nTitle\tid"
			// gives "0250".
			return item => fun(item).Split(_sortkey_separators)[0];
		}
		public static Func<WorkBrowserItem, string> GetPrimarySortKey(WorkBrowserSpec spec)
		{
			return PrimarySortKey(GetSortKey(spec));
		}
		public static Func<WorkBrowserItem, string> GetSortKey(WorkBrowserSpec spec)
		{
			switch (spec.Ordering) {
				case "Popularity":
					return PopularitySortKeyFunction;
				case "CompositionDate":
					return CompositionDateSortKeyFunction;
				case "Title":
					return TitleSortKeyFunction;
				case "CatalogNumber":
					return CatalogSortKeyFunction(spec.CatalogNumberingSystem);
				default:
					// Any ordering name not listed throws, and so does Create for the same names.
					throw new InvalidOperationException();
			}
		}

		public static IComparer<WorkBrowserItem> Create(WorkBrowserSpec spec)
		{
			static bool GetDefaultIsAscending(string ordering)
			{
				switch (ordering) {
					case "Popularity":    return false;
					case "CompositionDate": return true;
					case "Title":         return true;
					case "CatalogNumber": return true;
					default:
						throw new InvalidOperationException();
				}
			}
			// An explicit direction in the spec wins; otherwise popularity defaults to descending
			// and the other orderings to ascending.
			bool isascending = spec.OrderingIsAscending ?? GetDefaultIsAscending(spec.Ordering);
			return new SortKeyOrdering<WorkBrowserItem>(GetSortKey(spec), isascending);
		}

	}
}
