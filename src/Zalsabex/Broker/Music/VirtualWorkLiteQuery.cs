/*
 * Extends a virtual query over WorkLite items with aggregate facts about the current selection,
 * seen from one profile. Each time the selection is recomputed, OnComputeSelection walks the
 * selected items once and rebuilds the counters, the library flag and the tag histogram held in
 * fields. The public properties then return those fields through Read. GetBaseItem maps each lite
 * item to a WorkLink by its work id.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Modules;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Music
{
    public class VirtualWorkLiteQuery : VirtualQuery<VirtualWorkLiteQuery, WorkLite, WorkBase, MediaThread>,
        Zalsabex.Broker.Api.VirtualWorkLiteQuery
    {
        private readonly WorkQueryCriteria _criteria;
        /// <summary>
        /// Derived once from the profile id and used to look up the favorite and banned flags of
        /// library works for that profile.
        /// </summary>
        private readonly Guid _profileguid;

        private int _selection_editable_count;
        private int _selection_exportable_count;
        private int _selection_is_favorite_count;
        private int _selection_is_banned_count;
        private bool _selection_contains_library_items;
        /// <summary>
        /// Tag histogram over the selected library works; as an unassigned reference field it is
        /// null until the first selection computation.
        /// </summary>
        private DataList<HistogramItem<TagLite>> _selection_tags;

        public VirtualWorkLiteQuery(
            Sooid profileid,
            WorkQueryCriteria criteria, 
            Query<WorkLite> query, 
            VirtualQueryParameters parameters) : base(query, parameters)
        {
            _profileguid = profileid.ToProfileGuid();
            _criteria = criteria;
        }

        public bool SelectionSupportsExport
        {
            // True when at least one selected item supports export; for example, three selected
            // items with one exportable give true.
            get { return Read(self => self._selection_exportable_count > 0); }
        }

        public bool SelectionContainsLibraryItems
        {
            get { return Read(self => self._selection_contains_library_items); }
        }

        public int SelectionEditableCount
        {
            get { return Read(self => self._selection_editable_count); }
        }

        public int SelectionExportableCount
        {
            get { return Read(self => self._selection_exportable_count); }
        }

        public int SelectionIsFavoriteCount
        {
            get { return Read(self => self._selection_is_favorite_count); }
        }

        public int SelectionIsBannedCount
        {
            get { return Read(self => self._selection_is_banned_count); }
        }

        public DataList<HistogramItem<TagLite>> SelectionTags
        {
            get { return Read(self => self._selection_tags); }
        }

        protected override WorkBase GetBaseItem(WorkLite item)
        {
            return new WorkLink(Modules.Core.Api, item.WorkId);
        }

        protected override void OnComputeSelection()
        {
            base.OnComputeSelection();

            // The totals are reset rather than adjusted, so each call recounts the whole selection
            // from scratch.
            _selection_contains_library_items = false;
            _selection_editable_count = 0;
            _selection_exportable_count = 0;
            _selection_is_favorite_count = 0;
            _selection_is_banned_count = 0;

            var tags = new Dictionary<LibraryTag, int>();

            foreach (var item in SelectedItemsUnordered)
            {
                // This tests the item source, not its type, so an item can set this flag without
                // being a LibraryWork and without being counted below.
                if (item.Source == MediaSource.Library)
                {
                    _selection_contains_library_items = true;
                }

                if (item.IsExportSupported)
                {
                    _selection_exportable_count++;
                }

                // Only LibraryWork items count as editable and add to the favorite, banned and tag
                // counts; other items affect only the library flag and the export count.
                if (item is LibraryWork work)
                {
                    _selection_editable_count++;

                    if (work.GetIsFavorite(_profileguid))
                    {
                        _selection_is_favorite_count++;
                    }

                    if (work.GetIsBanned(_profileguid))
                    {
                        _selection_is_banned_count++;
                    }

                    // Each occurrence of a tag adds one; works tagged {A, B} and {A} give A 2 and
                    // B 1.
                    foreach (var tag in work.Tags)
                    {
                        var count = 0;
                        // TryGetValue leaves count at 0 for a tag not seen yet, so its first
                        // occurrence stores 1.
                        tags.TryGetValue(tag, out count);
                        tags[tag] = count + 1;
                    }
                }
            }

            // The histogram is a new list on every computation, and its order follows dictionary
            // enumeration, which is not defined.
            _selection_tags = tags.Select(x => new HistogramItem<TagLite>(x.Key, x.Value)).ToDataList();
        }
    }
}
