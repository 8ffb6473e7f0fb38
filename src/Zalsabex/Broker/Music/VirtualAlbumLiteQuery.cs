/*
 * Tracks selection statistics and section keys for a virtual query over albums. The constructor
 * stores the profile, criteria and library, then builds sections at once from the criteria's
 * ordering. OnComputeSelection runs the base selection logic, clears its own fields, and recounts
 * them in one pass over the selected albums. The public Selection properties return those fields
 * through Read, so they show the result of the last recomputation. OnComputeSections picks a key
 * function for the chosen ordering and passes it to BuildSections, together with a second function
 * applied to those keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zalsabex.Broker.Api;

using broker = Zalsabex.Broker.Api;
using extensions = Zalsabex.Broker.Extensions;

using histogram = Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Adds album-specific selection counts and section keys on top of the generic virtual query
    /// base.
    /// </summary>
    public class VirtualAlbumLiteQuery :
        VirtualQuery<VirtualAlbumLiteQuery, AlbumLite, AlbumBase, MediaThread>,
        Broker.Api.VirtualAlbumLiteQuery
    {
        /// <summary>
        /// Supplies the ordering mode, the name-order flags and the language preferences used when
        /// building sections.
        /// </summary>
        private readonly AlbumQueryCriteria _criteria;
        private readonly Library            _library;
        /// <summary>
        /// Per-profile key passed to the listen-later, favorite and banned lookups, so those counts
        /// depend on the profile the query was created for.
        /// </summary>
        private readonly Guid               _profileguid;

        /// <summary>
        /// OnComputeSections reads _criteria and _library, so it has to run after both are assigned
        /// and not before.
        /// </summary>
        public VirtualAlbumLiteQuery(Sooid profileid, broker.AlbumQueryCriteria criteria, broker.Query<AlbumLite> query, broker.VirtualQueryParameters parameters, Library library) : 
            base(query, parameters)
        {
            _library     = library;
            _profileguid = profileid.ToProfileGuid();
            _criteria    = criteria;

            OnComputeSections();
        }

        /// <summary>
        /// Derived from the exportable count, so it is true as soon as at least one selected album
        /// supports export.
        /// </summary>
        public bool SelectionSupportsExport => 
        
            Read(self => self._selection_exportable_count != 0);

        public bool SelectionContainsLibraryItems =>

            Read(self => self._selection_contains_library_items);

        public bool SelectionContainsLocalItems =>

            Read(self => self._selection_contains_local_items);

        public bool SelectionSupportsAddToLibrary =>

            Read(self => self._selection_supports_add_to_library);

        public int SelectionAddableListenLaterItemsCount =>

            Read(self => self._selection_addable_listen_later_items_count);

        public int SelectionRemovableListenLaterItemsCount =>

            Read(self => self._selection_removable_listen_later_items_count);

        public int SelectionEditableCount =>

            Read(self => self._selection_editable_count);

        public int SelectionExportableCount =>

            Read(self => self._selection_exportable_count);

        public int SelectionDownloadableCount =>

            Read(self => self._selection_downloadable_count);

        public int SelectionIsFavoriteCount =>
        
            Read(self => self._selection_is_favorite_count);

        public int SelectionIsBannedCount =>

            Read(self => self._selection_is_banned_count);

        public int SelectionIsHiddenCount =>

            Read(self => self._selection_is_hidden_count);

        public int SelectionNotIsHiddenCount =>

            Read(self => self._selection_not_is_hidden_count);

        public int SelectionIsIdentifiedCount =>

            Read(self => self._selection_is_identified_count);

        public DataList<histogram> SelectionTags =>

            Read(self => self._selection_tags);

        // ==============================================================================================================
        // IMPLEMENTATION (Zalsabex.Broker.Music.VirtualQuery)

        protected override AlbumBase GetBaseItem(AlbumLite item)

            => new AlbumLink(Broker.Modules.Core.Api, item.AlbumId);

        // ==============================================================================================================

        private bool           _selection_supports_add_to_library;
        /// <summary>
        /// These fields are written only in OnComputeSelection, so until it first runs they keep
        /// their defaults: false, 0, and a null tag list.
        /// </summary>
        private bool           _selection_contains_library_items;
        private bool           _selection_contains_local_items;
        private int            _selection_addable_listen_later_items_count;
        private int            _selection_removable_listen_later_items_count;
        private int            _selection_editable_count;
        private int            _selection_exportable_count;
        private int            _selection_downloadable_count;
        private int            _selection_is_favorite_count;
        private int            _selection_is_banned_count;
        private int            _selection_is_hidden_count;
        private int            _selection_not_is_hidden_count;
        private int            _selection_is_identified_count;
        private DataList<histogram> _selection_tags;

        /// <summary>
        /// Runs the base logic first; the loop below then reads SelectedItemsUnordered, so counts
        /// do not depend on selection order.
        /// </summary>
        protected override void OnComputeSelection()
        {
            // ==========================================================================================================
            // Base

            base.OnComputeSelection();

            // ==========================================================================================================
            // Compute selection

            _selection_supports_add_to_library = false;
            // Every field is reset before counting; without this, each recomputation would add to
            // the totals left by the previous selection.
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
            _selection_is_identified_count = 0;

            // Counts how many selected library albums carry each tag; for example, albums tagged
            // {A, B} and {A} give A = 2 and B = 1. After the loop it is turned into histogram
            // items in the dictionary's enumeration order.
            var tags_histogram = new Dictionary<LibraryTag, int>();

            foreach (var album in SelectedItemsUnordered)
            {
                // ======================================================================================================
                // COUNTING

                if (album.Source == MediaSource.Library)
                {
                    // The two checks on Source are complementary, so a mixed selection sets both
                    // this flag and the add-to-library flag.
                    _selection_contains_library_items = true;
                }
                if (album.Source != MediaSource.Library)
                {
                    _selection_supports_add_to_library = true;
                }

                // This flag is keyed on ContentSource rather than Source, so it can differ from
                // the library-items flag for the same album.
                if (album.ContentSource == MediaSource.Library)
                {
                    _selection_contains_local_items = true;
                }
                if (album.IsExportSupported)
                {
                    _selection_exportable_count++;
                }
                if (album.IsDownloadSupported)
                {
                    _selection_downloadable_count++;
                }
                // Every album falls into exactly one of the hidden or not-hidden counts, so
                // together they add up to the selection size.
                if (album.IsHidden)
                {
                    _selection_is_hidden_count++;
                }
                else
                {
                    _selection_not_is_hidden_count++;
                }
                if (album.IsIdentified)
                {
                    _selection_is_identified_count++;
                }

                // The two tests are complementary, so each album adds to exactly one of these
                // counts; their sum always equals the number of selected albums.
                _selection_addable_listen_later_items_count += (album.GetIsListenLater(_profileguid) == false ? 1 : 0);
                _selection_removable_listen_later_items_count += (album.GetIsListenLater(_profileguid) != false ? 1 : 0);

                // ======================================================================================================
                // COUNTING (Albums only)

                var libalbum = album as LibraryAlbum;
                // Only LibraryAlbum instances count as editable and can count as favorites.
                if (libalbum != null)
                {
                    _selection_editable_count++;

                    if (libalbum.GetIsFavorite(_profileguid))
                    {
                        _selection_is_favorite_count++;
                    }
                    if (libalbum.GetIsBanned(_profileguid))
                    {
                        _selection_is_banned_count++;
                    }
                }
                else
                {
                    // A non-library album still counts as banned if it is a MetadataAlbumLite
                    // banned for this profile; no favorite count is kept for such albums.
                    if (album is Metadata.MetadataAlbumLite metalbum && metalbum.GetIsBanned(_profileguid))
                    {
                        _selection_is_banned_count++;
                    }
                }
                
                // ======================================================================================================
                // TAGS HISTOGRAM (Albums only)

                if (libalbum != null)
                {
                    foreach (var tag in libalbum.Tags)
                    {
                        // When the tag is not yet present, TryGetValue leaves previous at 0, so a
                        // tag's first occurrence stores 1.
                        tags_histogram.TryGetValue(tag, out var previous);
                        tags_histogram[tag] = previous + 1;
                    }
                }
            }

            // ==========================================================================================================
            // Compute more derived properties from counting and other primary selection properties
            
            _selection_tags =
                (from x in tags_histogram
                select new histogram(x.Key, x.Value)).ToDataList();
        }

        /// <summary>
        /// Orderings without a case here leave Sections unchanged.
        /// </summary>
        protected override void OnComputeSections()
        {
            // Carries the library, the name-order flags, the language preferences and the date
            // preference into the ISortableAlbum key and date methods used below.
            var env = new SortEnv
            {
                Library  = _library,
                OrderComposersByLastFirstName = _criteria.Ordering.OrderComposersByLastFirstName,
                OrderByLastFirstName = _criteria.Ordering.OrderByLastFirstName,
                LanguagePreferences = _criteria.LanguagePreferences,
                AlbumDatePreference = _criteria.Ordering.AlbumDatePreference,
            };

            switch (_criteria.Ordering.Ordering)
            {
                case AlbumOrdering.MainPerformerName:
                    // The key is the first character of the album's sort key; an empty sort key
                    // makes FirstOrDefault return the default char, which becomes a one-character
                    // string, not an empty one.
                    Sections = BuildSections(album =>
                    {
                        var longstring = string.Empty;
                        if (album.IsVariousArtists)
                        {
                            // IsNullOrEmpty also treats an empty configured key as absent here,
                            // whereas the helper's ?? fallback keeps an empty key.
                            longstring = string.IsNullOrEmpty(_criteria.Ordering.VariousArtistsSortKey)
                                ? ((ISortableAlbum)album).GetLocalizedSortKey(env)
                                : _criteria.Ordering.VariousArtistsSortKey;
                        }
                        else
                        {
                            longstring = ((ISortableAlbum)album).GetPerformedBySortKey(env);
                        }
                        // Keys are uppercased by the second function, so a sort key starting with
                        // "b" groups under "B".
                        return longstring.FirstOrDefault().ToString();},
                        longstring => longstring.ToUpper());
                    break;
                
                case AlbumOrdering.Title:
                    // Min(1, Length) keeps Substring in range: an empty sort key gives "", and any
                    // other key gives its first character. The sort key is computed twice for each
                    // album.
                    Sections = BuildSections(
                        album => ((ISortableAlbum)album).GetLocalizedSortKey(env).Substring(0, Math.Min(1, ((ISortableAlbum)album).GetLocalizedSortKey(env).Length)), 
                        longstring => longstring.ToUpper());
                    break;
                
                case AlbumOrdering.ImportDate:
                    // The key follows the yyyy-MM pattern, and the second function cuts it to its
                    // first four characters, which is the year. Albums with no import date get ""
                    // and stay "".
                    Sections = BuildSections(
                        album => album.ImportDate != null ? album.ImportDate.Value.ToString("yyyy-MM") : "", 
                      longstring => longstring.Substring(0, Math.Min(longstring.Length, 4)));
                    break;
                
                case AlbumOrdering.Date:
                    // The key is already the year, so cutting to four characters leaves a
                    // four-digit year as it is.
                    Sections = BuildSections(
                        album =>
                        {
                            // Library and metadata albums alike are dated through ISortableAlbum.
                            var date = ((ISortableAlbum)album).GetDate(env);
                            // An album without a date gets the empty key instead of a year.
                            return date.HasValue ? date.Year.ToString() : "";
                        }, 
                      longstring => longstring.Substring(0, Math.Min(longstring.Length, 4)));
                    break;
            }
        }
    }
}
