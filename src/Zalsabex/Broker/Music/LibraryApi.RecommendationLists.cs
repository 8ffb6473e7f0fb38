/*
 * Part of LibraryApi that holds three nested helpers for recommendations and recent history.
 * OpenableAnswers remembers an AlbumLite per (album id, scope) pair, expires each entry after one
 * day of Stopwatch time, and clears itself completely when full. RecommendationList keeps the
 * items whose AlbumLite, obtained through a callback, is not dismissed and, if requested, not
 * already in the library. Update re-runs that filter after albums become dismissed or linked.
 * RecentsList fills its raw list from profile history for the "played" and "searches" modes,
 * starts empty for every other mode, and then calls Compute.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using Base;
using MusicDb;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex;

namespace Zalsabex.Broker.Music;
using Profile = Zalsabex.Broker.Api.Profile;

public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Zalsabex.Broker.Api.Library {
    public partial class EditState {
    }

    internal sealed class OpenableAnswers
    {
        private const int MaxAnswers = 4096;
        /// <summary>
        /// One day in Stopwatch ticks, so it can be compared directly with GetTimestamp
        /// differences; with a Frequency of 1,000,000 this is 86,400 × 1,000,000 = 86,400,000,000
        /// ticks.
        /// </summary>
        private static readonly long MaxAge = (long)(TimeSpan.FromDays(1).TotalSeconds * Stopwatch.Frequency);

        private readonly Func<long> _now;
        private readonly Dictionary<(long, string), (AlbumLite Album, long At)> _answers = new Dictionary<(long, string), (AlbumLite Album, long At)>();

        /// <summary>
        /// A null clock falls back to Stopwatch.GetTimestamp, which keeps stored timestamps in the
        /// same units as MaxAge.
        /// </summary>
        public OpenableAnswers(Func<long> now = null) {
            _now = now ?? Stopwatch.GetTimestamp;
        }

        // The memory is small and dies with the process; nothing outlives a restart.
        public bool TryGet(long albumid, string scope, out AlbumLite album) {
            album = null;
            if (!_answers.TryGetValue((albumid, scope), out var answer)) {
                return false;
            }

            // Expiry is checked lazily on read, and a stale entry is dropped here so it stops
            // counting toward MaxAnswers.
            if (_now() - answer.At > MaxAge) {
                _answers.Remove((albumid, scope));
                return false;
            }

            album = answer.Album;
            return true;
        }

        public void Put(long albumid, string scope, AlbumLite album) {
            // There is no per-entry eviction: once 4096 entries exist, the next Put wipes the
            // whole map and leaves only the new entry. This happens even when the key being
            // written is already present.
            if (_answers.Count >= MaxAnswers) {
                _answers.Clear();
            }

            _answers[(albumid, scope)] = (album, _now());
        }
    }

    /// <summary>
    /// The class constraint lets FirstOrDefault's null result mean "no reviewed item found".
    /// </summary>
    private class RecommendationList<TItem> : SharedList<TItem>, IRecommendationList where TItem : class {
        public string Key { get; private set; }

        public RecommendationList(Library library, IEnumerable<TItem> albums, Func<TItem, AlbumLite> cb_album,
                                  string key, bool remove_library_items_initial = true,
                                  bool remove_library_items_later = false) {
            // The dismissed set must be loaded before PopulateList runs, because PopulateList
            // filters against it.
            _dismissed = library.Database.LoadDismissedRecommendations(key).Select(x => x.objectid).ToSet();
            _library           = library;
            _cb_album          = cb_album;
            PopulateList(albums, remove_library_items_initial);
            // This flag is set only after the initial fill, so the initial and later removal rules
            // can differ; Update uses this later value.
            _remove_library_items = remove_library_items_later;
            Key                   = key;
        }

        private void PopulateList(IEnumerable<TItem> items, bool remove_library_items) {
            foreach (TItem x in items) {
                AlbumLite album = _cb_album(x);

                // Albums already linked to a library album are skipped when the removal flag is
                // set.
                if (remove_library_items && album.LibraryAlbumId != null) {
                    continue;
                }

                // This check also catches albums whose LibraryAlbumId is null but which the
                // library can still find by their own AlbumId.
                if (remove_library_items && _library.GetAlbumById(album.AlbumId, true, true) != null) {
                    continue;
                }

                if (_dismissed.Contains(album.AlbumId)) {
                    continue;
                }

                Add(x);
            }

            // Move the first reviewed album to the top.
            if (typeof(TItem) == typeof(AlbumWithExtras) && Count > 0 && ((AlbumWithExtras)(object)this[0]).Review == null) {
                TItem reviewed = this.FirstOrDefault(x => ((AlbumWithExtras)(object)x).Review != null);
                if (reviewed != null) {
                    Remove(reviewed);
                    Insert(0, reviewed);
                }
            }
        }

        public void Update() {
            // The cheap test looks only at LibraryAlbumId and dismissals, not at GetAlbumById. The
            // list is rebuilt only when at least one entry would now be filtered out.
            if (this.Any(x => (_remove_library_items && _cb_album(x).LibraryAlbumId != null) ||
                              _dismissed.Contains(_cb_album(x).AlbumId))) {
                var tempalbum = this.ToList();
                Clear();
                PopulateList(tempalbum, _remove_library_items);
            }
        }

        /// <summary>
        /// Recording a dismissal does not remove the item; it disappears on the next Update.
        /// </summary>
        public void NotifyDismissed(long id) {
            _dismissed.Add(id);
        }

        private readonly Library _library;
        private readonly HashSet<long> _dismissed;
        private readonly bool _remove_library_items;
        private readonly Func<TItem, AlbumLite> _cb_album;
    }

    private partial class RecentsList : SharedList<RecentItem> {
        /// <summary>
        /// The chained constructor runs first, including its Compute call, before _langPreferences
        /// is assigned.
        /// </summary>
        public RecentsList(Library library, Profile profile, int maxcount, string mode, IList<string> langPreferences) : this(library, profile, maxcount, mode) {
            _langPreferences = langPreferences;
        }

        public RecentsList(Library library, Profile profile, int maxcount, string mode) {
            _library  = library;
            _profile  = profile;
            _maxcount = maxcount;
            _mode     = mode;

            // "played" and "searches" both load profile history without add_to_library and genre
            // entries, keep only items RealizeRecent can turn into a non-null result, and cap the
            // list at maxcount.
            if (_mode == "added")
            {
                _rawlist = new List<RecentItem>();
            }
            else if (_mode == "played" || _mode == "searches")
            {
                // For played or search list, load history from the profile database
                _rawlist = _library.ProfileDb
                    .LoadRecents(_profile.ProfileId.GuidData)
                    .Where(x => x.Type != "add_to_library")
                    .Where(x => x.DataType != "genre")
                    .Select(x => _library.RealizeRecent(profile, x))
                    .Where(x => x != null)
                    .Take(_maxcount)
                    .ToList();
            }
            else
            {
                _rawlist = new List<RecentItem>();
            }
            Compute();
        }

        private bool Accepts(RecentItem item) {
            // Genre items are rejected in every mode, and "added" or any unknown mode accepts
            // nothing.
            if (item.DataType == "genre")
                return false;
                
            if (_mode == "added") {
                return false;
            } else if (_mode == "searches") {
                return item.Type == "search";
            } else if (_mode == "played") {
                return item.Type == "radio" || item.Type == "play";
            } else {
                return false;
            }
        }

        private readonly List<RecentItem> _rawlist;
        private readonly Profile _profile;
        private readonly Library _library;
        private readonly int     _maxcount;
        private readonly string _mode;
        private readonly IList<string> _langPreferences;
        private IEnumerable<RecentItem> _last_historyitems;
        private long _last_statetoken;
    }
}
