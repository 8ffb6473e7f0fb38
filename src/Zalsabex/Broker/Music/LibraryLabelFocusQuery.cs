/*
 * Returns the library's labels that have references and whose sort key contains the text filter,
 * when one is set, ordered by sort key with a culture-sensitive string comparison. Perform passes
 * every entry of the label collection through Accepts and sorts the kept labels with the static
 * comparer, the same object that Ordering returns.
 */
using Eldelin;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music{
	sealed class LibraryLabelFocusQuery : IQueryCriteria<LibraryLabel>
	{
		static readonly _LabelFocusOrdering __ordering=new _LabelFocusOrdering();
		
		
		readonly Library _library;
		readonly LabelQueryCriteria _criteria;
		
		
		public LibraryLabelFocusQuery(Library library,Sooid profileid,LabelQueryCriteria criteria)
		{
			_library=library;
			_criteria=criteria;
		}
		
		public List<LibraryLabel> Perform()
		{
			var list=new List<LibraryLabel>();
			foreach ( var label in _library.Labels.Values ) {
				if ( Accepts(label) ) {
					list.Add(label);
				}
			}
			list.Sort(__ordering);
			return list;
		}
		
		public bool Accepts(LibraryLabel label)
		{
			// Labels without references are dropped before the text filter is checked.
			if ( !label.HasReferences ) {
				return false;
			}
			
			// A null filter matches everything. The helper's name asks for a lowercase filter, and
			// the filter is lowercased before it is passed.
			if ( _criteria.TextFilter!=null &&!UnicodeSubstringHelper.ContainsInnerStringMustBeLowercase(label.SortKey,_criteria.TextFilter.ToLowerInvariant()) ) {
				return false;
			}
	
			return true;
		}
		
		
		public   IComparer<LibraryLabel> Ordering{ get{ return __ordering; } }
		/// <summary>
		/// Null means the query gives no estimate of the result size.
		/// </summary>
		public int? EstimatedMaximumCount{ get{ return null; } }
		
		public void NotifyEndUpdates()
		{}

		sealed class _LabelFocusOrdering : IComparer<LibraryLabel>
		{
			
			public int Compare(LibraryLabel x,LibraryLabel y)
			{
				return string.Compare((x ).SortKey,(y ).SortKey);
			}
		}
	}	
}
