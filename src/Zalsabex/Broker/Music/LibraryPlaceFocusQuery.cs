/*
 * Selects the library's places that have references, match the optional text filter and satisfy
 * the birth-place and death-place flags in the criteria, then sorts them by sort key. Perform runs
 * each place through Accepts and sorts the kept places with the static comparer that Ordering also
 * returns.
 */
using Eldelin;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
	sealed class LibraryPlaceFocusQuery : IQueryCriteria<LibraryPlace>
	{
		static readonly PlaceFocusOrdering __ordering=new PlaceFocusOrdering();
		
		readonly Library _library;
		readonly PlaceQueryCriteria _criteria;
		
		public LibraryPlaceFocusQuery(Library library,Sooid profileid,PlaceQueryCriteria criteria)
		{
			_library=library;
			_criteria=criteria;
		}
		
		public List<LibraryPlace> Perform() {
			var list=new List<LibraryPlace>();
			foreach(var place in _library.Places.Values )
			{
				if ( Accepts(place) ) {
					list.Add(place);
				}
			}
			list.Sort(__ordering);
			return list;
		}

		public bool Accepts(LibraryPlace place)
		{
			if ( !place.HasReferences ) {
				return false;
			}
			
			// A null filter matches everything. The helper's name asks for a lowercase filter, and
			// the filter is lowercased before it is passed.
			if ( _criteria.TextFilter!=null &&!UnicodeSubstringHelper.ContainsInnerStringMustBeLowercase(place.SortKey,_criteria.TextFilter.ToLowerInvariant()) ) {
				return false;
			}

			// Each flag pair works on its own: a Require flag keeps only places that have the
			// property, and an Exclude flag drops them. Setting both RequireIsBirthPlace and
			// ExcludeIsBirthPlace rejects every place, and leaving both false ignores the
			// property.
			if ( _criteria.RequireIsBirthPlace && !place.IsBirthPlace ) {
				return false;
			}
			if ( _criteria.ExcludeIsBirthPlace && place.IsBirthPlace ) {
				return false;
			}
			
			if ( _criteria.RequireIsDeathPlace && !place.IsDeathPlace ) {
				return false;
			}
			if ( _criteria.ExcludeIsDeathPlace && place.IsDeathPlace ) {
				return false;
			}
			return true;
		}
		
		
		public IComparer<LibraryPlace> Ordering{ get{ return __ordering; } }
		/// <summary>
		/// Null gives no estimate of the result size.
		/// </summary>
		public int? EstimatedMaximumCount{ get { return null; } }
		
		public void NotifyEndUpdates()
		{}

		sealed class PlaceFocusOrdering : IComparer<LibraryPlace>
		{
			
			public int Compare(LibraryPlace x,LibraryPlace y)
			{
				return string.Compare((x ).SortKey,(y ).SortKey);
			}
		}
	}
}
