/*
 * Wraps a performer query for virtual display, adding letter sections under name ordering and a
 * summary of the current selection. The constructor stores the library, criteria and profile guid,
 * then builds sections. OnComputeSelection recounts the export, listen-later, favorite, banned and
 * identified figures and the tag histograms over the selected items. The public properties return
 * those stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music{
	//this handles the sections as the indicator bar on the left hand side
	public class VirtualPerformerLiteQuery : VirtualQuery<VirtualPerformerLiteQuery,PerformerLite,PerformerBase,MediaThread>, Zalsabex.Broker.Api.VirtualPerformerLiteQuery
	{
		readonly PerformerQueryCriteria _criteria;
		readonly Library _library;
		/// <summary>
		/// Profile key used for the per-profile listen-later, favorite and banned checks in
		/// OnComputeSelection.
		/// </summary>
		readonly Guid _profileguid;
		/// <summary>
		/// Selection summary fields: OnComputeSelection resets and rebuilds all of them, and the
		/// properties below only read them.
		/// </summary>
		bool _selection_contains_library_items;
		int _selection_addable_listen_later_items_count;
		int _selection_removable_listen_later_items_count;
		int _selection_editable_count;
		int _selection_exportable_count;
		int _selection_composer_exportable_count;
		int _selection_is_favorite_count;
		int _selection_is_banned_count;
		int _selection_is_identified_count;
		DataList<HistogramItem<TagLite>> _selection_performer_tags;
		DataList<HistogramItem<TagLite>> _selection_composer_tags;

		public VirtualPerformerLiteQuery(Sooid profileid,PerformerQueryCriteria criteria,Zalsabex.Broker.Api.Query<PerformerLite> query,VirtualQueryParameters parameters,Library library)
		: base(query,parameters)
		{
			_library=library;
			_profileguid=profileid.ToProfileGuid();
			_criteria=criteria;
			OnComputeSections();
		}
		/// <summary>
		/// Getters return the values last stored by OnComputeSelection, read through the base
		/// class's Read. The two Supports flags are true when the matching count is nonzero.
		/// </summary>
		public bool SelectionSupportsExport{
			get { return Read(self=>self._selection_exportable_count!=0); }
		}
		public bool SelectionSupportsComposerExport{
			get { return Read(self=>self._selection_composer_exportable_count!=0); }
		}
		public bool SelectionContainsLibraryItems{
			get { return Read(self=>self._selection_contains_library_items); }
		}
		public int SelectionAddableListenLaterItemsCount{
			get { return Read(self=>self._selection_addable_listen_later_items_count); }
		}
		public int SelectionRemovableListenLaterItemsCount{
			get { return Read(self=>self._selection_removable_listen_later_items_count); }
		}
		public int SelectionEditableCount{
			get { return Read(self=>self._selection_editable_count); }
		}
		public int SelectionExportableCount{
			get { return Read(self=>self._selection_exportable_count); }
		}
		public int SelectionComposerExportableCount{
			get { return Read(self=>self._selection_composer_exportable_count); }
		}
		public int SelectionIsFavoriteCount{
			get { return Read(self=>self._selection_is_favorite_count); }
		}
		public int SelectionIsBannedCount{
			get { return Read(self=>self._selection_is_banned_count); }
		}
		public int SelectionIsIdentifiedCount{
			get { return Read(self=>self._selection_is_identified_count); }
		}
		public DataList<HistogramItem<TagLite>> SelectionPerformerTags{
			get { return Read(self=>self._selection_performer_tags); }
		}
		public DataList<HistogramItem<TagLite>> SelectionComposerTags{
			get { return Read(self=>self._selection_composer_tags); }
		}

		protected override PerformerBase GetBaseItem(PerformerLite item){
			// Wraps the performer id in a PerformerLink bound to the core module's API.
			return new PerformerLink(Modules.Core.Api,item.PerformerId);
		}		
		protected override void OnComputeSelection(){
			// The base selection is computed first. Every counter is then zeroed, so the totals
			// describe only the current selection.
			base.OnComputeSelection();
			_selection_contains_library_items=false;
			_selection_addable_listen_later_items_count=0;
			_selection_removable_listen_later_items_count=0;
			_selection_editable_count=0;
			_selection_exportable_count=0;
			_selection_composer_exportable_count=0;
			_selection_is_favorite_count=0;
			_selection_is_banned_count=0;
			_selection_is_identified_count=0;
			var dict1=new Dictionary<LibraryTag,int>();
			var dict2=new Dictionary<LibraryTag,int>();
			foreach(var item in SelectedItemsUnordered){
				if(item.Source==MediaSource.Library){
					_selection_contains_library_items=true;
				}
				if(item.IsExportSupported){
					_selection_exportable_count++;
				}
				if(item.IsComposerExportSupported){
					_selection_composer_exportable_count++;
				}
				if(item.IsIdentified){
					_selection_is_identified_count++;
				}
				// Each item adds 1 to exactly one of these two counts. With 3 items, 1 of them
				// already on listen later, addable becomes 2 and removable becomes 1.
				_selection_addable_listen_later_items_count+=item.GetIsListenLater(_profileguid)?0:1;
				_selection_removable_listen_later_items_count+=item.GetIsListenLater(_profileguid)?1:0;
				// Only LibraryPerformer items count as editable and feed the favorite, banned and
				// tag tallies. Other items still count toward the library, export, identified and
				// listen-later figures above.
				var obj=item as LibraryPerformer;
				if(obj!=null ){
					_selection_editable_count++;
					if(obj.GetIsFavorite(_profileguid)){
						_selection_is_favorite_count++;
					}
					if(obj.GetIsBanned(_profileguid)){
						_selection_is_banned_count++;
					}
					foreach(var tag in obj.PerformerTags){
						int count;
						// On a miss, TryGetValue leaves count at 0, so a tag's first sighting
						// stores 1. Two selected performers sharing a tag give it 2.
						dict1.TryGetValue(tag,out count);
						dict1[tag]=count+1;
					}
					foreach(var tag in obj.ComposerTags){
						int count;
						dict2.TryGetValue(tag,out count);
						dict2[tag]=count+1;
					}
				}
			}
			_selection_performer_tags=dict1.Select(x=>new HistogramItem<TagLite>(x.Key,x.Value)).ToDataList();
			_selection_composer_tags=dict2.Select(x=>new HistogramItem<TagLite>(x.Key,x.Value)).ToDataList();
		}

		protected override void OnComputeSections(){
			var env=new SortEnv {
				Library=_library,
				OrderComposersByLastFirstName=_criteria.Ordering.OrderComposersByLastFirstName,
				OrderByLastFirstName=_criteria.Ordering.OrderByLastFirstName,
				LanguagePreferences=_criteria.LanguagePreferences
			};
			//the performer sections are per letter every other ordering just displays the count in each section.
			if(_criteria.Ordering.Ordering==PerformerOrdering.Name){
				// Only name ordering builds sections here, keyed on the first character of the
				// performer sort key. Math.Min turns an empty key into an empty string instead of
				// letting Substring throw. The second lambda uppercases, so a key beginning with
				// 'b' gives 'B'.
				Sections=BuildSections(performer=>((ISortablePerformer)performer).GetPerformerSortKey(env).Substring(0,Math.Min(1,((ISortablePerformer)performer).GetPerformerSortKey(env).Length)),longstring=>longstring.ToUpper());
			}
		}
	}
}
