/*
 * Playlist-item virtual query that keeps summary facts about the current selection. The base class
 * calls OnComputeSelection, which resets every flag and count and then walks the selected items
 * once. In that pass it records the items' sources and their export, hidden, playable and
 * listen-later status. It also records per-profile favorite and banned counts, plus a histogram of
 * library tags. Each public property returns its field through the base class's Read, passing the
 * instance to the lambda.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using System;
using Zalsabex;
using MusicDb;
using MusicDb;
using Zalsabex.Storage;
using Zalsabex.Logging;
using Sqlite.Schema;
using Zalsabex.Metadata;
using Zalsabex.Kv;
using System.Linq;

namespace Zalsabex.Broker.Music
{
    internal class VirtualPlaylistItemQuery :
        VirtualQuery<VirtualPlaylistItemQuery, Api.PlaylistItem, PlaylistItemBase, MediaThread>,
        Api.VirtualPlaylistItemQuery
    {
        private readonly PlaylistItemQueryCriteria _criteria;
        /// <summary>
        /// The profile whose per-user flags are counted: listen-later, favorite and banned.
        /// </summary>
        private readonly Guid _profileguid;

        /// <summary>
        /// These fields are written only in OnComputeSelection and hold the result of the last
        /// selection computed.
        /// </summary>
        private Boolean _selection_supports_add_to_library;
        private Boolean _selection_contains_library_items;
        private Boolean _selection_contains_local_items;
        private int _selection_editable_count;
        private int _selection_exportable_count;
        private int _selection_is_favorite_count;
        private int _selection_is_banned_count;
        private int _selection_is_hidden_count;
        private int _selection_not_is_hidden_count;
        private int _selection_is_playable_count;
        /// <summary>
        /// The all-source flags start true, and any selected item without that source clears them.
        /// An empty selection therefore reports all three as true.
        /// </summary>
        private Boolean _selection_is_all_tidal;
        private Boolean _selection_is_all_qobuz;
        private Boolean _selection_is_all_kkbox;
        private int _selection_addable_listen_later_items_count;
        private int _selection_removable_listen_later_items_count;
        private DataList<HistogramItem<Api.TagLite>> _selection_tags;

        public VirtualPlaylistItemQuery(
            Sooid profileid,
            PlaylistItemQueryCriteria criteria,
            Query<Api.PlaylistItem> query, 
            VirtualQueryParameters parameters = null
        ) : base(query, parameters)
        {
            _profileguid = profileid.ToProfileGuid();
            _criteria = criteria;
        }

        /// <summary>
        /// Export is offered as soon as at least one selected item is exportable.
        /// </summary>
        public Boolean SelectionSupportsExport => Read((self) => self._selection_exportable_count != 0);
        public Boolean SelectionContainsLibraryItems => Read((self) => self._selection_contains_library_items);
        public Boolean SelectionContainsLocalItems => Read((self) => self._selection_contains_local_items);
        public Boolean SelectionSupportsAddToLibrary => Read((self) => self._selection_supports_add_to_library);
        public int SelectionAddableListenLaterItemsCount => Read((self) => self._selection_addable_listen_later_items_count);
        public int SelectionRemovableListenLaterItemsCount => Read((self) => self._selection_removable_listen_later_items_count);
        public int SelectionEditableCount => Read((self) => self._selection_editable_count);
        public int SelectionExportableCount => Read((self) => self._selection_exportable_count);
        public int SelectionIsFavoriteCount => Read((self) => self._selection_is_favorite_count);
        public int SelectionIsBannedCount => Read((self) => self._selection_is_banned_count);
        public int SelectionIsHiddenCount => Read((self) => self._selection_is_hidden_count);
        public int SelectionNotIsHiddenCount => Read((self) => self._selection_not_is_hidden_count);
        public int SelectionIsPlayableCount => Read((self) => self._selection_is_playable_count);
        public DataList<HistogramItem<Api.TagLite>> SelectionTags => Read((self) => self._selection_tags);
        public Boolean SelectionIsAllTidal => Read((self) => self._selection_is_all_tidal);
        public Boolean SelectionIsAllQobuz => Read((self) => self._selection_is_all_qobuz);
        public Boolean SelectionIsAllKKBox => Read((self) => self._selection_is_all_kkbox);

        protected override PlaylistItemLink GetBaseItem(Api.PlaylistItem item)
        {
            return new PlaylistItemLink(item);
        }

        protected override void OnComputeSelection()
        {
            // The base class runs its own selection handling first. The counters are then zeroed
            // so that no totals carry over from the previous selection.
            base.OnComputeSelection();
            _selection_supports_add_to_library = false;
            _selection_contains_library_items = false;
            _selection_contains_local_items = false;
            _selection_addable_listen_later_items_count = 0;
            _selection_removable_listen_later_items_count = 0;
            _selection_editable_count = 0;
            _selection_exportable_count = 0;
            _selection_is_favorite_count = 0;
            _selection_is_banned_count = 0;
            _selection_is_hidden_count = 0;
            _selection_not_is_hidden_count = 0;
            _selection_is_playable_count = 0;
            _selection_is_all_tidal = true;
            _selection_is_all_qobuz = true;
            _selection_is_all_kkbox = true;

            var temp = new Dictionary<LibraryTag, int>();

            // Only totals and flags are gathered here, so the order in which selected items arrive
            // does not matter.
            foreach (var plifocus in SelectedItemsUnordered)
            {
                var track = plifocus.Track;
                // Local needs the content source to equal Local exactly. The streaming-service
                // checks use HasFlag, so they also match sources that combine several flags.
                if (track.ContentSource == MediaSource.Local)
                    _selection_contains_local_items = true;
                if (track.Source == Broker.Api.MediaSource.Library)
                    _selection_contains_library_items = true;
                if (!track.ContentSource.HasFlag(MediaSource.Tidal))
                    _selection_is_all_tidal = false;
                if (!track.ContentSource.HasFlag(MediaSource.Qobuz))
                    _selection_is_all_qobuz = false;
                if (!track.ContentSource.HasFlag(MediaSource.KKBox))
                    _selection_is_all_kkbox = false;

                // One item with no library track id is enough to offer adding the selection to the
                // library.
                if (track.LibraryTrackId == null)
                    _selection_supports_add_to_library = true;
                if (track.IsExportSupported)
                    _selection_exportable_count++;
                // Every item falls into exactly one of the hidden and not-hidden counts, so the
                // two counts add up to the selection size.
                if (track.IsHidden)
                    _selection_is_hidden_count++;
                else
                    _selection_not_is_hidden_count++;
                if (track.IsPlayable)
                    _selection_is_playable_count++;

                // Each item counts once, either as addable or as removable. For example, 3
                // selected items with 1 already marked listen-later give addable 2 and removable
                // 1.
                _selection_addable_listen_later_items_count += (!track.GetIsListenLater(_profileguid)) ? 1 : 0;
                _selection_removable_listen_later_items_count += (track.GetIsListenLater(_profileguid)) ? 1 : 0;

                // Only library tracks count as editable, and only they add to the favorite count
                // and the tag histogram.
                var track2 = track as LibraryTrack;
                if (track2 != null)
                {
                    _selection_editable_count++;
                    if (track2.GetIsFavorite(_profileguid))
                        _selection_is_favorite_count++;
                    if (track2.GetIsBanned(_profileguid))
                        _selection_is_banned_count++;
                    foreach (var tag in track2.Tags)
                    {
                        // TryGetValue leaves previous at 0 when the tag is new, so a tag's first
                        // sighting stores 1. A tag found on two selected tracks ends at 2.
                        temp.TryGetValue(tag, out var previous);
                        temp[tag] = previous + 1;
                    }
                }
                else if ((track as Broker.Metadata.MetadataTrackLite is { } track3) && track3.GetIsBanned(_profileguid))
                {
                    // A metadata-only track that is not a library track can still add to the
                    // banned count, but to nothing else in this branch.
                    _selection_is_banned_count++;
                }
            }

            // The histogram has one entry per distinct tag, with the number of selected library
            // tracks that carry it. Its order follows the dictionary's enumeration order, which is
            // not defined.
            _selection_tags = temp.Select((x) => new HistogramItem<Broker.Api.TagLite>(x.Key, x.Value)).ToDataList();
        }
    }
}
