/*
 * Filters one profile's play history by track, album, main performer, text and play date, and
 * returns the matching plays oldest-first or newest-first. The constructor turns the criteria's id
 * lists into tiny persistent ids and compiles the text filter once. Perform walks the history in
 * descending date order, counts every play it sees for EstimatedMaximumCount, and reverses the
 * kept plays when ascending order was asked for. Perform does not sort with the comparer; it
 * relies on the history's own order, while Ordering hands the comparer to callers. Only DatePlayed
 * ordering is supported; any other value makes the constructor throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
    // "Focused" library queries present some narrowed view of the entire
    // collection.
    class LibraryHistoryFocusQuery : IQueryCriteria<LibraryPlay>
    {
        private readonly Zalsabex.Broker.Api.HistoryQueryCriteria _criteria;
        private readonly Library _library;
        private readonly IComparer<LibraryPlay> _comparer;
        private readonly SortEnv _env;
        private readonly Guid _profileid;
        private readonly LibraryProfileHistory _history;
        private readonly TinyPersistentAlbumId[] _requirealbums;
        private readonly TinyPersistentAlbumId[] _excludealbums;
        private readonly TinyPersistentTrackId[] _requiretracks;
        private readonly TinyPersistentTrackId[] _excludetracks;
        private readonly TinyPersistentPerformerId[] _requiremainperformers;
        private readonly TinyPersistentPerformerId[] _excludemainperformers;
        private readonly Regex _keytextfilter;
        /// <summary>
        /// Number of plays the last Perform scanned before filtering; null until Perform has run.
        /// </summary>
        private int? _last_play_count;

        /// <summary>
        /// Throws ArgumentException for any ordering other than DatePlayed, so the direction only
        /// applies to date order.
        /// </summary>
        static bool GetIsAscending(HistoryOrdering ordering, OrderingDirection direction)
        {
            var asc = direction == OrderingDirection.Ascending;
            switch (ordering)
            {
                case HistoryOrdering.DatePlayed:
                    return asc;
            }
            throw new ArgumentException("ordering");
        }

        public static IComparer<LibraryPlay> GetComparer(Sooid profileid, HistoryOrdering ordering, OrderingDirection direction)
        {
            var asc = GetIsAscending(ordering, direction);

            switch (ordering)
            {
                case HistoryOrdering.DatePlayed:
                    return new LibraryHistoryPlayOrdering(asc);
            }
            throw new ArgumentException("ordering");
        }

        /// <summary>
        /// Overwritten by the constructor; true makes Perform reverse the newest-first history.
        /// </summary>
        bool _asc = true;

        public LibraryHistoryFocusQuery(Library library, LibraryProfileHistory history, Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria)
        {
            _criteria = criteria;
            _library = library;
            _env = new SortEnv { Library = library, Language = criteria.UiLanguage, LanguagePreferences = criteria.LanguagePreferences };
            _profileid = profileid.ToProfileGuid();
            _comparer = GetComparer(profileid, criteria.Ordering.Ordering, criteria.Ordering.Direction);
            _asc = GetIsAscending(criteria.Ordering.Ordering, criteria.Ordering.Direction);
            _history = history;

            if (!String.IsNullOrEmpty(_criteria.TextFilter))
                _keytextfilter = LibraryUtils.GenerateKeyTextFilter(_criteria.TextFilter);

            // Each list in the criteria is enumerated here, so a null list would throw; an empty
            // one yields an empty array, which Accepts treats as no constraint.
            _requirealbums = criteria.RequireAlbums.Select(x => x.ToTinyPersistentId()).ToArray();
            _excludealbums = criteria.ExcludeAlbums.Select(x => x.ToTinyPersistentId()).ToArray();
            _requiremainperformers = criteria.RequireMainPerformers.Select(x => x.ToTinyPersistentId()).ToArray();
            _excludemainperformers = criteria.ExcludeMainPerformers.Select(x => x.ToTinyPersistentId()).ToArray();
            _requiretracks = criteria.RequireTracks.Select(x => x.ToTinyPersistentId()).ToArray();
            _excludetracks = criteria.ExcludeTracks.Select(x => x.ToTinyPersistentId()).ToArray();
        }

        public List<LibraryPlay> Perform()
        {
            // Reset at each run so the count covers only this pass; it counts plays before Accepts
            // filters them, so it is an upper bound on the result size.
            _last_play_count = 0;
            // Don't protect against error 403 since consumer is ultimately broker
            // using this library criteria

            var result = new List<LibraryPlay>();

            // Plays arrive newest first, so the result is already in descending order without
            // sorting.
            foreach (var i in _history.GetAllPlaysInDescendingDateOrderSyncOrFail())
            {
                _last_play_count++;
                if (Accepts(i)) result.Add(i);
            }

            // For ascending order the kept plays are reversed: plays at times 3, 2, 1 come back as
            // 1, 2, 3.
            if (_asc)
                result.Reverse();

            return result;
        }

        // Test to see if the specified node matches the current criteria
        public bool Accepts(LibraryPlay node)
        {
            // validate profile
            if (node.ProfileId != _history.ProfileId)
            {
                // A play whose ProfileId differs from the history's is rejected before any other
                // check.
                return false;
            }

            // validate text (exclude album and performer fields in text filter if desired)
            if (node.LibraryTrack != null)
            {
                // Library tracks and metadata tracks get the same checks; a play with neither
                // skips straight to the date checks.
                LibraryTrack track = node.LibraryTrack;

                if (_keytextfilter != null)
                {
                    // The text filter passes if the track key, the album key (unless ignored) or
                    // any main performer key matches; each later test runs only while nothing has
                    // matched.
                    bool valid = false;

                    // test track title
                    valid = _keytextfilter.MatchKeyTextFilterFast(track.FilterKey);

                    // optionally test album title
                    if (!valid && !_criteria.TextFilterIgnoresAlbum)
                        valid = _keytextfilter.MatchKeyTextFilterFast(track.Album.GetFilterKey(_env));

                    // optionally test artist name
                    if (!valid && !_criteria.TextFilterIgnoresMainPerformer)
                        valid = track.Album.MainPerformers.Any(x => _keytextfilter.MatchKeyTextFilterFast(x.GetFilterKey(_env)));

                    if (!valid)
                        return false;
                }

                // Each require list passes if any entry matches and each exclude list fails if any
                // entry matches; an empty list is skipped.
                if (_requirealbums.Length > 0 && !_requirealbums.Any(x => track.Album.Matches(x)))
                    return false;

                if (_excludealbums.Length > 0 && _excludealbums.Any(x => track.Album.Matches(x)))
                    return false;

                // A main-performer constraint is met when any listed id matches any of the album's
                // main performers.
                if (_requiremainperformers.Length > 0 && !_requiremainperformers.Any(x => track.Album.MainPerformers.Any(y => y.Matches(x))))
                    return false;

                if (_excludemainperformers.Length > 0 && _excludemainperformers.Any(x => track.Album.MainPerformers.Any(y => y.Matches(x))))
                    return false;

                if (_requiretracks.Length > 0 && !_requiretracks.Any(x => track.Matches(x)))
                    return false;

                if (_excludetracks.Length > 0 && _excludetracks.Any(x => track.Matches(x)))
                    return false;
            }
            else if (node.MetadataTrack != null)
            {
                var track = node.MetadataTrack;

                if (_keytextfilter != null)
                {
                    bool valid = false;

                    // test track title
                    valid = _keytextfilter.MatchKeyTextFilterFast(track.FilterKey);

                    // optionally test album title
                    if (!valid && !_criteria.TextFilterIgnoresAlbum)
                        valid = _keytextfilter.MatchKeyTextFilterFast(track.Album.GetFilterKey(_env));

                    // optionally test artist name
                    if (!valid && !_criteria.TextFilterIgnoresMainPerformer)
                        valid = track.Album.MainPerformers.Any(x => _keytextfilter.MatchKeyTextFilterFast(((MetadataPerformerLite)x).GetFilterKey(_env)));

                    if (!valid)
                        return false;
                }

                if (_requirealbums.Length > 0 && !_requirealbums.Any(x => track.Album.Matches(x)))
                    return false;

                if (_excludealbums.Length > 0 && _excludealbums.Any(x => track.Album.Matches(x)))
                    return false;

                // Main performers of metadata albums are cast to MetadataPerformerLite to reach
                // Matches and GetFilterKey; an element of another type would throw
                // InvalidCastException.
                if (_requiremainperformers.Length > 0 && !_requiremainperformers.Any(x => track.Album.MainPerformers.Any(y => ((MetadataPerformerLite)y).Matches(x))))
                    return false;

                if (_excludemainperformers.Length > 0 && _excludemainperformers.Any(x => track.Album.MainPerformers.Any(y => ((MetadataPerformerLite)y).Matches(x))))
                    return false;

                if (_requiretracks.Length > 0 && !_requiretracks.Any(x => track.Matches(x)))
                    return false;

                if (_excludetracks.Length > 0 && _excludetracks.Any(x => track.Matches(x)))
                    return false;
            }

            // With the invert flag and both bounds set, plays inside the range are dropped; a
            // single bound is handled the same way in both branches.
            if (_criteria.InvertPlayDateRange)
            {
                if (_criteria.MinPlayDate.HasValue && _criteria.MaxPlayDate.HasValue)
                {
                    // With bounds 10 and 20, a play at 15 is dropped, while plays at 5 or 25 are
                    // kept; both ends are inclusive.
                    if (node.Time >= _criteria.MinPlayDate.Value && node.Time <= _criteria.MaxPlayDate.Value)
                        return false;
                }
                else if (_criteria.MinPlayDate.HasValue)
                {
                    if (node.Time < _criteria.MinPlayDate.Value)
                        return false;
                }
                else if (_criteria.MaxPlayDate.HasValue)
                {
                    if (node.Time > _criteria.MaxPlayDate.Value)
                        return false;
                }
            }
            else
            {
                // Both bounds are inclusive: a play exactly at MinPlayDate or MaxPlayDate is kept.
                if (_criteria.MinPlayDate.HasValue)
                {
                    if (node.Time < _criteria.MinPlayDate.Value)
                        return false;
                }

                if (_criteria.MaxPlayDate.HasValue)
                {
                    if (node.Time > _criteria.MaxPlayDate.Value)
                        return false;
                }
            }

            return true;
        }

        public IComparer<LibraryPlay> Ordering
        {
            get { return _comparer; }
        }

        /// <summary>
        /// Null before the first Perform; afterwards the total number of plays scanned, not the
        /// number accepted.
        /// </summary>
        public int? EstimatedMaximumCount { get { return _last_play_count; } }

        public void NotifyEndUpdates()
        {
        }
    }

    /// <summary>
    /// Orders plays by Time, with HistoryPlayId breaking ties between plays at the same time.
    /// </summary>
    class LibraryHistoryPlayOrdering : IComparer<LibraryPlay>
    {
        bool _asc;

        public LibraryHistoryPlayOrdering(bool asc)
        {
            _asc = asc;
        }

        public int _Compare(LibraryPlay x, LibraryPlay y)
        {
            int result = 0;

            if (result == 0)
                result = x.Time.CompareTo(y.Time);

            if (result == 0)
                result = x.HistoryPlayId.CompareTo(y.HistoryPlayId);

            return result;
        }

        public int Compare(LibraryPlay x, LibraryPlay y)
        {
            // Descending order swaps the arguments, so plays sharing a Time are also ordered by
            // HistoryPlayId descending.
            if (!_asc)
                return _Compare(y, x);
            return _Compare(x, y);
        }
    }
}
