/*
 * Exposes a music folder listing as a virtual query and keeps summary statistics about its
 * contents and the current selection. OnComputeSelection rebuilds every cached count, flag and the
 * tag histogram by walking the listed items, the selected items and the tracks reached by
 * recursively expanding the selection. The public Selection* properties only read these cached
 * fields through Read. Expand flattens library folders into an ordered track list using a comparer
 * built from the query criteria. The same flattening backs the asynchronous calls that return
 * track links for the selection or the whole listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Modules;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music
{
    public class VirtualFolderItemQuery : VirtualQuery<VirtualFolderItemQuery, FolderItem, FolderItem, MediaThread>,
                                          Zalsabex.Broker.Api.VirtualFolderItemQuery
    {
        /// <summary>
        /// The fields must be assigned before OnComputeSelection runs, because it reads
        /// _profileguid for favorite and banned checks and builds a comparer from _profileid,
        /// _library and _criteria.
        /// </summary>
        public VirtualFolderItemQuery(Library library, Sooid profileid, FolderItemQueryCriteria criteria,
                                      Query<FolderItem> query, VirtualQueryParameters parameters)
            : base(query, parameters)
        {
            _library = library;
            _profileid = profileid;
            // The profile id is turned into a Guid once here, so the per-track favorite and banned
            // lookups do not repeat the conversion.
            _profileguid = _profileid.ToProfileGuid();
            _criteria = criteria;

            OnComputeSelection ();
        }

        public bool SelectionSupportsExport
        {
            // Export is reported as supported when at least one expanded selected track supports
            // export, not only when all of them do.
            get => Read(self => self._selection_exportable_count != 0);
        }

        public bool SelectionContainsLibraryItems
        {
            get => Read(self => self._selection_contains_library_items);
        }

        public bool SelectionContainsLocalItems
        {
            get => Read(self => self._selection_contains_local_items);
        }

        public bool SelectionSupportsAddToLibrary
        {
            get => Read(self => self._selection_supports_add_to_library);
        }

        public int SelectionEditableCount
        {
            get => Read(self => self._selection_editable_count);
        }

        public int SelectionExportableCount
        {
            get => Read(self => self._selection_exportable_count);
        }


        public int SelectionIsFavoriteCount
        {
            get => Read(self => self._selection_is_favorite_count);
        }

        public int SelectionIsBannedCount
        {
            get => Read(self => self._selection_is_banned_count);
        }

        public int SelectionIsHiddenCount
        {
            get => Read(self => self._selection_is_hidden_count);
        }

        public int SelectionNotIsHiddenCount
        {
            get => Read(self => self._selection_not_is_hidden_count);
        }

        public int SelectionIsPlayableCount
        {
            get => Read(self => self._selection_is_playable_count);
        }

        public int SelectionIsIdentifiedCount
        {
            get => Read(self => self._selection_is_identified_count);
        }

        public DataList <HistogramItem <TagLite> > SelectionTags
        {
            get => Read(self => self._selection_tags);
        }

        public bool SelectionContainsTracks
        {
            get => Read(self => self._selection_contains_tracks);
        }

        public bool SelectionContainsFolders
        {
            get => Read(self => self._selection_contains_folders);
        }

        public bool SelectionContainsSkippedFiles
        {
            get => Read(self => self._selection_contains_skipped_files);
        }

        public bool SelectionContainsAuxFiles
        {
            get => Read(self => self._selection_contains_aux_files);
        }

        /// <summary>
        /// This counts tracks reached by expanding selected folders, so selecting one folder that
        /// holds three library tracks gives 3.
        /// </summary>
        public int SelectedTrackCountRecursive
        {
            get => Read(self => self._selected_track_count_recursive);
        }

        /// <summary>
        /// FileCount and FolderCount cover the listed Items without recursion, unlike the selection
        /// counts, which come from expanded tracks.
        /// </summary>
        public int FileCount
        {
            get => Read(self => self._file_count);
        }

        public int FolderCount
        {
            get => Read(self => self._folder_count);
        }

        /// <summary>
        /// Items and base items have the same type here, so each item is its own base item.
        /// </summary>
        protected override FolderItem GetBaseItem(FolderItem item)
        {
            return item;
        }

        /// <summary>
        /// Each call starts by resetting every cached value, so the results describe only the
        /// current Items and selection and never build on an earlier run.
        /// </summary>
        protected override void OnComputeSelection()
        {
            base.OnComputeSelection();

            _selection_supports_add_to_library = false;
            _selection_contains_library_items = false;
            _selection_contains_local_items = false;
            _selection_editable_count = 0;
            _selection_exportable_count = 0;
            _selection_is_favorite_count = 0;
            _selection_is_banned_count = 0;
            _selection_is_hidden_count = 0;
            _selection_not_is_hidden_count = 0;
            _selection_is_playable_count = 0;
            _selection_is_identified_count = 0;
            _file_count = 0;
            _folder_count = 0;
            _selection_contains_tracks = false;
            _selection_contains_folders = false;
            _selection_contains_skipped_files = false;
            _selection_contains_aux_files = false;
            _selected_track_count_recursive = 0;

            var tags = new Dictionary <LibraryTag, int>();

            // Tracks and auxiliary files both add to _file_count, so the file count covers both
            // kinds.
            foreach ( var item in Items )
            {
                if ( item is TrackLite )
                {
                    _file_count++;
                }
                if ( item is Folder )
                {
                    _folder_count++;
                }
                if ( item is AuxFile )
                {
                    _file_count++;
                }
            }

            // These flags come from the selected items as they are, without expansion, so a
            // selected folder sets only the folder flag here.
            foreach ( var item in SelectedItemsUnordered )
            {
                if ( item is TrackLite )
                {
                    _selection_contains_tracks = true;
                }
                if ( item is Folder )
                {
                    _selection_contains_folders = true;
                }
                if ( item is AuxFile )
                {
                    _selection_contains_aux_files = true;
                }
            }

            // Every statistic from here on is computed over SelectedTracks, which expands selected
            // library folders recursively. As a result, the hidden and not-hidden counts always
            // add up to _selected_track_count_recursive.
            foreach ( var track in SelectedTracks )
            {
                _selected_track_count_recursive++;
                if ( track.ContentSource == MediaSource.Library )
                {
                    _selection_contains_local_items = true;
                }
                if ( track.Source == MediaSource.Library )
                {
                    _selection_contains_library_items = true;
                    _selection_editable_count++;
                }
                // One selected track that has no library track id is enough to allow adding the
                // selection to the library.
                if ( track.LibraryTrackId == null )
                {
                    _selection_supports_add_to_library = true;
                }
                if ( track.IsExportSupported )
                {
                    _selection_exportable_count++;
                }
                if ( track.IsHidden )
                {
                    _selection_is_hidden_count++;
                }
                else
                {
                    _selection_not_is_hidden_count++;
                }
                if ( track.IsPlayable )
                {
                    _selection_is_playable_count++;
                }

                var library_track = track as LibraryTrack;
                if ( library_track != null )
                {
                    // A track is counted as editable once when its Source is Library, or else once
                    // when it is a LibraryTrack. A LibraryTrack whose Source is Library therefore
                    // adds 1, not 2.
                    if ( track.Source != MediaSource.Library )
                    {
                        _selection_editable_count++;
                    }
                    if ( library_track.GetIsFavorite(_profileguid) )
                    {
                        _selection_is_favorite_count++;
                    }
                    if ( library_track.GetIsBanned(_profileguid) )
                    {
                        _selection_is_banned_count++;
                    }
                    if ( library_track.IsIdentified )
                    {
                        _selection_is_identified_count++;
                    }
                    foreach ( var tag in library_track.Tags )
                    {
                        // When the tag is missing, TryGetValue leaves count at 0, so the first
                        // occurrence stores 1. Two selected tracks that share tag X end with X
                        // mapped to 2.
                        tags.TryGetValue(tag, out var count);
                        tags[tag] = count + 1;
                    }
                }
            }

            // Each distinct tag becomes one histogram entry that pairs the tag with the number of
            // selected library tracks carrying it.
            _selection_tags = tags.Select(x => new HistogramItem <TagLite> (x.Key, x.Value)).ToDataList();
        }

        /// <summary>
        /// Sorts the items at each level before visiting them, then appends tracks in that order
        /// while descending depth-first into folders. A folder's tracks therefore appear where the
        /// folder sorts among its siblings. Only LibraryTrack and LibraryFolder items are handled;
        /// items of any other type add nothing to ret.
        /// </summary>
        private void Expand(IEnumerable <FolderItem> items, IComparer <FolderItem> comparer, List <TrackLite> ret)
        {
            var sorted = items.ToList();
            sorted.Sort(comparer);

            foreach ( var item in sorted )
            {
                if ( item is LibraryTrack tv )
                {
                    ret.Add(tv);
                    continue;
                }

                if ( item is LibraryFolder folder )
                {
                    Expand(folder.Items, comparer, ret);
                }
            }
        }

        private IComparer <FolderItem> GetComparer()
        {
            // Ordering, direction, UI language and language preferences all come from the
            // criteria, so expanded track order follows the listing's own sort settings.
            return ComparerFactory.CreateFolderItemComparer(new SortEnv {ProfileId = _profileid, Library = _library, Language = _criteria.UiLanguage, LanguagePreferences = _criteria.LanguagePreferences}, _criteria.Ordering.Ordering, _criteria.Ordering.Direction);
        }

        /// <summary>
        /// The list is rebuilt on every access, with a fresh comparer, by expanding all listed
        /// Items.
        /// </summary>
        private IList <TrackLite> Tracks
        {
            get
            {
                var ret = new List <TrackLite>();
                Expand(Items, GetComparer(), ret);
                return ret;
            }
        }

        public override bool CanSelect(FolderItem item)
        {
            // Only tracks and folders can be selected, so other item types never appear in
            // SelectedItems.
            return item is TrackBase || item is Zalsabex.Broker.Api.Folder;
        }

        /// <summary>
        /// This is rebuilt on each access by expanding the selected items, so it always reflects
        /// the selection at the moment of the call.
        /// </summary>
        private IList <TrackLite> SelectedTracks
        {
            get
            {
                var ret = new List <TrackLite>();
                Expand(SelectedItems, GetComparer(), ret);
                return ret;
            }
        }

        public void GetSelectedTracksRecursive(ResultCallback <IList <TrackBase> > cb_result)
        {
            // The expansion runs inside the posted work. The result is then handed to cb_result
            // through clientcx.Post rather than invoked directly.
            Post(clientcx =>
            {
                // Each expanded track becomes a TrackLink that holds only its TrackId and the core
                // module API.
                var ret = SelectedTracks.Select(x => (TrackBase) new TrackLink(Zalsabex.Broker.Modules.Core.Api, x.TrackId)).ToList();
                clientcx.Post(() => cb_result(ret));
            });
        }

        public void GetTracksRecursive(ResultCallback <IList <TrackBase> > cb_result)
        {
            Post(clientcx =>
            {
                // This works like the selected variant but expands every listed item, so selection
                // has no effect on the result.
                var ret = Tracks.Select(x => (TrackBase) new TrackLink(Zalsabex.Broker.Modules.Core.Api, x.TrackId)).ToList();
                clientcx.Post(() => cb_result(ret));
            });
        }

        private readonly FolderItemQueryCriteria _criteria;
        private readonly Sooid _profileid;
        private readonly Library _library;
        private readonly System.Guid _profileguid;

        /// <summary>
        /// These fields are written only by OnComputeSelection and read through the Selection*,
        /// FileCount and FolderCount properties.
        /// </summary>
        private bool _selection_supports_add_to_library;
        private bool _selection_contains_library_items;
        private bool _selection_contains_local_items;
        private int  _selection_editable_count;
        private int  _selection_exportable_count;
        private int  _selection_is_favorite_count;
        private int  _selection_is_banned_count;
        private int  _selection_is_hidden_count;
        private int  _selection_not_is_hidden_count;
        private int  _selection_is_playable_count;
        private int  _selection_is_identified_count;
        private DataList <HistogramItem <TagLite> > _selection_tags;
        private bool _selection_contains_tracks;
        private bool _selection_contains_folders;
        private bool _selection_contains_skipped_files;
        private bool _selection_contains_aux_files;
        private int  _selected_track_count_recursive;
        private int  _file_count;
        private int  _folder_count;
    }
}
