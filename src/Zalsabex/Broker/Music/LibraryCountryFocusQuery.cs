/*
 * Lists the library's countries that have references and whose sort key contains the text filter,
 * when one is set, sorted by sort key. Perform walks every country, keeps those that Accepts
 * approves, and sorts the result with the shared comparer that Ordering also exposes.
 */
using Eldelin;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
	sealed class LibraryCountryFocusQuery : IQueryCriteria<LibraryCountry>
	{
		/// <summary>
		/// One comparer instance is shared by every query, which works because the comparer holds
		/// no state.
		/// </summary>
		static readonly CountryFocusOrdering __ordering=new CountryFocusOrdering();

		readonly Library _library;
		readonly CountryQueryCriteria _criteria;
		
		public LibraryCountryFocusQuery(Library library,Sooid profileid,CountryQueryCriteria criteria)
		{
			_library=library;
			_criteria=criteria;
		}
		
		public List<LibraryCountry> Perform()
		{
			var list=new List<LibraryCountry>();
			foreach ( var country in _library.Countries.Values ) {
				if ( Accepts(country) ) {
					list.Add(country);
				}
			}
			// string.Compare compares sort keys using the current culture. List.Sort is unstable,
			// so countries with equal keys may come back in any order.
			list.Sort(__ordering);
			return list;
		}
		
		public bool Accepts(LibraryCountry country)
		{
			if ( !country.HasReferences ) {
				return false;
			}
			// A null filter matches everything. The helper's name asks for a lowercase filter, and
			// the filter is lowercased before it is passed.
			if ( _criteria.TextFilter!=null &&!UnicodeSubstringHelper.ContainsInnerStringMustBeLowercase(country.SortKey,_criteria.TextFilter.ToLowerInvariant()) ) {
				return false;
			}
			return true;
		}
				
		public IComparer<LibraryCountry> Ordering{ get{ return __ordering; } }
		public int? EstimatedMaximumCount{ get{ return null; } }
		
		public void NotifyEndUpdates()
		{}

		sealed class CountryFocusOrdering : IComparer<LibraryCountry>
		{
			
			public int Compare(LibraryCountry x,LibraryCountry y)
			{
				return string.Compare((x ).SortKey,(y ).SortKey);
			}
		}
	}
}
