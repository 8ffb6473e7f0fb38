/*
 * Summarizes the current selection of a virtualized track list so that actions can be enabled or
 * disabled. Each property reads a cached field through the base class's Read accessor.
 * OnComputeSelection recomputes every field in one pass over the selected items, after calling the
 * base version. Per-profile flags such as listen-later, favorite and banned are looked up with the
 * profile guid, which is converted once in the constructor. Tag counts are gathered only from
 * library tracks and are exposed as a histogram.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
   public class VirtualTrackLiteQuery : VirtualQuery<VirtualTrackLiteQuery, TrackLite, TrackBase, MediaThread>, Api.VirtualTrackLiteQuery
   {
      private readonly TrackQueryCriteria _criteria;
      private readonly Guid _profileguid;

      public VirtualTrackLiteQuery(Sooid profileid, TrackQueryCriteria criteria, Query<TrackLite> query, VirtualQueryParameters parameters) : base(query, parameters)
      {
         _profileguid = profileid.ToProfileGuid();
         _criteria = criteria;
      }

      /// <summary>
      /// Export is reported as supported when at least one selected item supports it.
      /// </summary>
      public bool SelectionSupportsExport => Read(self => self._selection_exportable_count != 0);
      public bool SelectionContainsLibraryItems => Read(self => self._selection_contains_library_items);
      public bool SelectionContainsLocalItems => Read(self => self._selection_contains_local_items);

      public bool SelectionSupportsAddToLibrary => Read(self => self._selection_supports_add_to_library);
      public int SelectionEditableCount => Read(self => self._selection_editable_count);
      public int SelectionExportableCount => Read(self => self._selection_exportable_count);
      public int SelectionDownloadableCount => Read(self => self._selection_downloadable_count);
      public int SelectionIsFavoriteCount => Read(self => self._selection_is_favorite_count);
      public int SelectionIsBannedCount => Read(self => self._selection_is_banned_count);
      public int SelectionIsHiddenCount => Read(self => self._selection_is_hidden_count);
      public int SelectionNotIsHiddenCount => Read(self => self._selection_not_is_hidden_count);
      public int SelectionIsPlayableCount => Read(self => self._selection_is_playable_count);
      public DataList<HistogramItem<TagLite>> SelectionTags => Read(self => self._selection_tags);
      public bool SelectionIsAllTidal => Read(self => self._selection_is_all_tidal);
      public bool SelectionIsAllQobuz => Read(self => self._selection_is_all_qobuz);
      public bool SelectionIsAllKKBox => Read(self => self._selection_is_all_kkbox);

      public int SelectionIsIdentifiedCount => Read(self => self._selection_is_identified_count);
      public int SelectionAddableListenLaterItemsCount => Read(self => self._selection_addable_listen_later_items_count);
      public int SelectionRemovableListenLaterItemsCount => Read(self => self._selection_removable_listen_later_items_count);

      private bool _selection_supports_add_to_library;
      private bool _selection_contains_library_items;
      private bool _selection_contains_local_items;
      private int _selection_addable_listen_later_items_count;
      private int _selection_removable_listen_later_items_count;
      private int _selection_editable_count;
      private int _selection_exportable_count;
      private int _selection_downloadable_count;
      private int _selection_is_favorite_count;
      private int _selection_is_banned_count;
      private int _selection_is_hidden_count;
      private int _selection_not_is_hidden_count;
      private int _selection_is_playable_count;
      private int _selection_is_identified_count;
      private bool _selection_is_all_tidal;
      private bool _selection_is_all_qobuz;
      private bool _selection_is_all_kkbox;
      private DataList<HistogramItem<TagLite>> _selection_tags;

      /// <summary>
      /// Maps a list item to its base track by wrapping its track id in a TrackLink through the
      /// core API.
      /// </summary>
      protected override TrackBase GetBaseItem(TrackLite item)
      {
         return new TrackLink(Modules.Core.Api, item.TrackId);
      }

      protected override void OnComputeSelection()
      {
         base.OnComputeSelection();

         // Every field is reset before the loop. The three "all" service flags start true and are
         // cleared by any item without that flag, so an empty selection reports true for all
         // three.
         _selection_supports_add_to_library = false;
         _selection_contains_library_items = false;
         _selection_contains_local_items = false;
         _selection_addable_listen_later_items_count = 0;
         _selection_removable_listen_later_items_count = 0;
         _selection_editable_count = 0;
         _selection_exportable_count = 0;
         _selection_downloadable_count = 0;
         _selection_is_favorite_count = 0;
         _selection_is_banned_count = 0;
         _selection_is_hidden_count = 0;
         _selection_not_is_hidden_count = 0;
         _selection_is_playable_count = 0;
         _selection_is_identified_count = 0;
         _selection_is_all_tidal = true;
         _selection_is_all_qobuz = true;
         _selection_is_all_kkbox = true;

         var tally = new Dictionary<LibraryTag, int>();

         foreach (var item in SelectedItemsUnordered)
         {
            if (item.ContentSource == MediaSource.Local) _selection_contains_local_items = true;
            // An item whose source is Library is counted as editable here, and a LibraryTrack
            // whose source is something else is counted further down, so each item is counted at
            // most once.
            if (item.Source == MediaSource.Library)
            {
               _selection_contains_library_items = true;
               _selection_editable_count++;
            }

            // Each item lands in exactly one of these two counts, so addable plus removable equals
            // the number of selected items. The same holds for the hidden and not-hidden counts
            // below.
            _selection_addable_listen_later_items_count += (!item.GetIsListenLater(_profileguid)) ? 1 : 0;
            _selection_removable_listen_later_items_count += (item.GetIsListenLater(_profileguid)) ? 1 : 0;
            // HasFlag is used because ContentSource can combine several sources, so an item with
            // Tidal among other sources still counts as Tidal.
            if (!item.ContentSource.HasFlag(MediaSource.Tidal)) _selection_is_all_tidal = false;
            if (!item.ContentSource.HasFlag(MediaSource.Qobuz)) _selection_is_all_qobuz = false;
            if (!item.ContentSource.HasFlag(MediaSource.KKBox)) _selection_is_all_kkbox = false;
            // The selection can be added to the library if any one item has no library track id.
            if (!item.LibraryTrackId.HasValue) _selection_supports_add_to_library = true;
            if (item.IsIdentified) _selection_is_identified_count++;
            if (item.IsExportSupported) _selection_exportable_count++;
            if (item.IsDownloadSupported) _selection_downloadable_count++;
            if (item.IsHidden) _selection_is_hidden_count++; else _selection_not_is_hidden_count++;
            if (item.IsPlayable) _selection_is_playable_count++;

            var track = item as LibraryTrack;
            if (track != null)
            {
               if (item.Source != MediaSource.Library) _selection_editable_count++;
               if (track.GetIsFavorite(_profileguid)) _selection_is_favorite_count ++;
               if (track.GetIsBanned(_profileguid)) _selection_is_banned_count ++;

               // Each tag occurrence adds one to its count. For example, two tracks tagged A and
               // one tagged B give A: 2 and B: 1.
               foreach (var tag in track.Tags)
               {
                  tally.TryGetValue(tag, out int count);
                  tally[tag] = count + 1;
               }
            }
         }

         _selection_tags = tally.Select(x => new HistogramItem<TagLite>(x.Key, x.Value)).ToDataList();
      }
   }
}
