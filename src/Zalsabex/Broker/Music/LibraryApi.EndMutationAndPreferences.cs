/*
 * Exposes library statistics and content preferences for the music library, and refreshes them
 * after each library mutation. Each statistic getter returns one slot of the 48-entry _stats array
 * through Read. EndMutation compares that array with the index's stats. On any difference it
 * replaces the array, raises OnChanged, and sends device push data and analytics, each at most
 * once per ten minutes with a trailing one-shot timer. It then calls each feature's
 * end-of-mutation hook. Preferences are loaded from persisted settings in the constructor; each
 * setter posts work that persists the value, updates the in-memory copy, reports analytics and
 * notifies listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using Zalsabex.Analytics;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Kv;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.MetadataService2;
using Eldelin;
using Sqlite.Kv;
using static System.FormattableString;
using Zalsabex.BitsManagement;
using Zalsabex.Storage;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.BrowseService;
using Eldelin;
using Zalsabex.Metadata;
using Zalsabex.JSONExtensions;

using LocalizationPicker = Zalsabex.Broker.Api.LocalizationPicker;
using Event = Zalsabex.Analytics.Event;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : Zalsabex.Concurrency.SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
    {
        /// <summary>
        /// Returns the core module's Api, not any state held by this instance.
        /// </summary>
        Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.Library.Broker
        {
            get
            {
                return Zalsabex.Broker.Modules.Core.Api;
            }
        }
        /// <summary>
        /// Write-only. It must be set before EndMutation or the push and analytics updates run,
        /// because those dereference _library without a null check.
        /// </summary>
        public Zalsabex.Broker.Music.Library Library
        {
            set
            {
                this._library = value;
            }
        }

        /// <summary>
        /// Set once in the constructor, from the persisted registry value or the current UTC time.
        /// </summary>
        System.DateTime Zalsabex.Broker.Api.Library.FirstRun
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._firstrun; });
            }
        }

        /// <summary>
        /// Each count getter returns one fixed slot of _stats, which only EndMutation refreshes.
        /// Slot 0 is albums, the same slot reported as "albums" in push data and "library_albums"
        /// in analytics.
        /// </summary>
        int Zalsabex.Broker.Api.Library.AlbumCount
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[0]; });
            }
        }

        int Zalsabex.Broker.Api.Library.PerformerCount
        {
            get
            {
                // Slot 2 is reported to analytics as "library_performers", while slot 5 below is
                // reported as "library_artists".
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[2]; });
            }
        }

        int Zalsabex.Broker.Api.Library.MainPerformerCount
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[5]; });
            }
        }

        int Zalsabex.Broker.Api.Library.MainPerformerCountIncludingHidden
        {
            get
            {
                // Slot 6 is read only here; neither push data nor analytics sends it.
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[6]; });
            }
        }

        int Zalsabex.Broker.Api.Library.ComposerCount
        {
            get
            {
                // The composer and classical slots are not in property order: composers are 23,
                // classical works 24 and classical composers 25.
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[23]; });
            }
        }

        int Zalsabex.Broker.Api.Library.ClassicalComposerCount
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[25]; });
            }
        }

        int Zalsabex.Broker.Api.Library.ClassicalWorkCount
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[24]; });
            }
        }

        /// <summary>
        /// Public rather than an explicit interface member, so it can be read without casting to
        /// Library. Slot 1 is also the "tracks" value in push data.
        /// </summary>
        public int TrackCount
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[1]; });
            }
        }

        int Zalsabex.Broker.Api.Library.WorkCount
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[3]; });
            }
        }

        int Zalsabex.Broker.Api.Library.PerformanceCount
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[4]; });
            }
        }

        int Zalsabex.Broker.Api.Library.DuplicateAlbumCount
        {
            get
            {
                // Slots 19 to 25 are read only by these getters and are not sent in push or
                // analytics data.
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[19]; });
            }
        }

        int Zalsabex.Broker.Api.Library.HiddenTrackCount
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[20]; });
            }
        }

        int Zalsabex.Broker.Api.Library.HiddenAlbumCount
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[21]; });
            }
        }

        int Zalsabex.Broker.Api.Library.HiddenWorkCount
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[22]; });
            }
        }

        int Zalsabex.Broker.Api.Library.CreditCount
        {
            get
            {
                return Read(delegate(Zalsabex.Broker.Music.LibraryApi self) { return self._stats[7]; });
            }
        }

        int Zalsabex.Broker.Api.Library.AlbumsWithExtendedMetadata
        {
            get
            {
                // Slots 8 to 11 count items with extended metadata; analytics reports slots 8 and
                // 9 as "identified" albums and tracks.
                return Read(delegate (Zalsabex.Broker.Music.LibraryApi self) { return self._stats[8]; });
            }
        }

        int Zalsabex.Broker.Api.Library.TracksWithExtendedMetadata
        {
            get
            {
                return Read(delegate (Zalsabex.Broker.Music.LibraryApi self) { return self._stats[9]; });
            }
        }

        int Zalsabex.Broker.Api.Library.MainPerformersWithExtendedMetadata
        {
            get
            {
                return Read(delegate (Zalsabex.Broker.Music.LibraryApi self) { return self._stats[10]; });
            }
        }

        int Zalsabex.Broker.Api.Library.PerformersWithExtendedMetadata
        {
            get
            {
                return Read(delegate (Zalsabex.Broker.Music.LibraryApi self) { return self._stats[11]; });
            }
        }

        int Zalsabex.Broker.Api.Library.AlbumsWithCovers
        {
            get
            {
                // Slots 12 to 14 (covers and images) are also sent under the "with_images" keys in
                // push and analytics data.
                return Read(delegate (Zalsabex.Broker.Music.LibraryApi self) { return self._stats[12]; });
            }
        }

        int Zalsabex.Broker.Api.Library.MainPerformersWithImages
        {
            get
            {
                return Read(delegate (Zalsabex.Broker.Music.LibraryApi self) { return self._stats[13]; });
            }
        }

        int Zalsabex.Broker.Api.Library.PerformersWithImages
        {
            get
            {
                return Read(delegate (Zalsabex.Broker.Music.LibraryApi self) { return self._stats[14]; });
            }
        }

        int Zalsabex.Broker.Api.Library.TracksWithLyrics
        {
            get
            {
                return Read(delegate (Zalsabex.Broker.Music.LibraryApi self) { return self._stats[15]; });
            }
        }

        int Zalsabex.Broker.Api.Library.AlbumsWithReview
        {
            get
            {
                // Constant zero; unlike the other counts, it does not read _stats.
                return 0;
            }
        }

        int Zalsabex.Broker.Api.Library.MainPerformersWithBiography
        {
            get
            {
                // Constant zero, like AlbumsWithReview.
                return 0;
            }
        }

        /// <summary>
        /// Starts as the shared empty list and is replaced at the end of every EndMutation call.
        /// </summary>
        private Zalsabex.Broker.Api.DataList<string> _toplevelgenrenames = Zalsabex.Broker.Api.EmptyDataList<string>.Instance;
        public Zalsabex.Broker.Api.DataList<string> ToplevelGenreNames => _toplevelgenrenames;

        private object _instantSearchLock = new object();
        private readonly Dictionary<string, CancellationTokenSource> _autocompleteCancellation = new Dictionary<string, CancellationTokenSource>();

        private readonly Queue<Action<Action>> _edit_q = new Queue<Action<Action>>();
        private readonly ProgressPair _edit_progress = new ProgressPair();

        /// <summary>
        /// Loads the first-run time, the content sources and the three content preferences, then
        /// subscribes to load-status and account changes. The settings fields used here are
        /// initialized by their field initializers before this body runs.
        /// </summary>
        public LibraryApi(Zalsabex.Broker.State state)
        {
            _state = state;
            var first_run = new Eldelin.EldelinRegistry("Core", "firstrun");
            // If the stored value exists but cannot be parsed, it is overwritten with the current
            // UTC time, the same as on a true first run. The text is written with
            // DateTime.ToString and read back with DateTime.Parse, both in the current culture.
            if (first_run.Exists)
            {
                try
                {
                    _firstrun = System.DateTime.Parse(first_run.String);
                    Eldelin.Debug.WriteInfo("[libraryapi] loaded first run time " + _firstrun.ToString());
                }
                catch
                {
                    Eldelin.Debug.WriteWarning("[libraryapi] failed to load first run time");
                    _firstrun = System.DateTime.UtcNow;
                    first_run.String = _firstrun.ToString();
                    Eldelin.Debug.WriteInfo("[libraryapi] set first run time " + _firstrun.ToString());
                }
            }
            else
            {
                _firstrun = System.DateTime.UtcNow;
                first_run.String = _firstrun.ToString();
                Eldelin.Debug.WriteInfo("[libraryapi] set first run time " + _firstrun.ToString());
            }
            // Read once here; SupportedMetadataContentSources later returns a list built from this
            // stored list.
            _supportedMetadataContentSources = LoadSupportedContentSources();

            _supports_listen_later = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.supports_listen_later.prod").GetBool(true);
            _supports_daily_picks = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.supports_daily_picks.prod").GetBool(true);           

            // Reports the stored preferences to analytics once, then sets the flag so later
            // constructions skip it. This can run before _contentPreferences is filled because
            // ReportChangedContentPreferences reads the persisted settings directly.
            var first_content_preferences_run = new Eldelin.EldelinRegistry("Core", "content_preferences_first_run");
            if (!first_content_preferences_run.Exists)
            {
                ReportChangedContentPreferences();
                first_content_preferences_run.Bool = true;
            }

            // With no stored value, "None" is passed in, and it falls to the default case of
            // StringToStreamingPreference, giving StreamingServicePreference.Default.
            if (_content_preferences_streaming_service.Exists)
            {
                _contentPreferences.PreferredStreamingService = StringToStreamingPreference(_content_preferences_streaming_service.String);
            }
            else
            {
                _contentPreferences.PreferredStreamingService = StringToStreamingPreference("None");
            }

            if (_content_preferences_edited.Exists)
            {
                // A stored false maps to Default, so there is no separate "avoid edited" state.
                _contentPreferences.EditedContentPreference = _content_preferences_edited.Bool ? EditedContentPreference.Prefer : EditedContentPreference.Default;
            }
            else
            {
                _contentPreferences.EditedContentPreference = EditedContentPreference.Default;
            }

            if (_content_preferences_mqa.Exists)
            {
                _contentPreferences.MqaContentPreference = StringToMqaPreference(_content_preferences_mqa.String);
            }
            else
            {
                // "Default" matches no case in StringToMqaPreference and falls through to
                // MqaContentPreference.Default.
                _contentPreferences.MqaContentPreference = StringToMqaPreference("Default");
            }

            _state.LoadStatus.Changed += ev_loadstatus_changed;
            // Accounts may be null here, so the handler is attached only when it exists; load
            // status is always subscribed.
            if (_state.Accounts != null)
            {
                _state.Accounts.Changed += ev_accounts_changed;
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares every reference field with the source,
        /// including _stats and all dictionaries and lists. State that must differ between copies
        /// has to be replaced, not modified in place.
        /// </summary>
        protected override LibraryApi Copy()
        {
            return (LibraryApi)MemberwiseClone();
        }

        /// <summary>
        /// Runs only the listen-later hook, passing on whether a mutation happened; the other hooks
        /// run in EndMutation.
        /// </summary>
        public void EndMutationInternal(bool did_mutate)
        {
            ListenLaterEndMutation(did_mutate);
        }

        /// <summary>
        /// Refreshes statistics and derived data after a library mutation. The stats comparison,
        /// OnChanged and the push and analytics updates run only when a count changed; the feature
        /// hooks and the genre-name refresh run every time.
        /// </summary>
        public void EndMutation()
        {
            int[] stats = _library.Index.Stats;
            bool changed = false;
            // The index's stats array must have at least 48 entries. The loop stops at the first
            // differing slot, because one difference is enough to trigger a refresh.
            for (int i = 0; i < 48; i++)
            {
                if (_stats[i] != stats[i])
                {
                    changed = true;
                    break;
                }
            }

            if (changed)
            {
                // WriteBarrier is called before _stats is reassigned. The new array is allocated
                // instead of being overwritten in place, so a shallow copy made by Copy keeps its
                // old values.
                WriteBarrier(false);
                _stats = new int[48];
                stats.CopyTo(_stats, 0);
                OnChanged();
                // Both updates are throttled separately. A burst of mutations produces at most one
                // immediate send and one timer-driven send in each ten-minute window.
                _UpdatePushData();
                _UpdateAnalyticsData();
            }

            // These hooks run even when no statistic changed, because the data they refresh can
            // change without affecting the counts.
            OldDiscoverEndMutation();
            DiscoverEndMutation();
            ProfileStatsEndMutation();
            RecentsEndMutation();
            ZalsabexEditorialPlaylistsEndMutation();
            EditEndMutation();
            FoldersEndMutation();

            // Falls back to the shared empty list when the library or its genre hierarchy is null.
            _toplevelgenrenames = _library?.GenreHierarchy?.ToplevelGenreNames ?? Zalsabex.Broker.Api.EmptyDataList<string>.Instance;
        }

        /// <summary>
        /// The discover results handed out by GetDiscoverData recompute after each mutation.
        /// </summary>
        private void OldDiscoverEndMutation()
        {
            foreach (DiscoverResult result in _discover_results)
            {
                result.EndMutation();
            }
        }

        /// <summary>
        /// The recommendation lists handed out drop the items that a mutation put in the library.
        /// </summary>
        private void DiscoverEndMutation()
        {
            foreach (IRecommendationList list in _recc_lists)
            {
                list.Update();
            }
        }

        /// <summary>
        /// Reports library and profile statistics to analytics, at most once every ten minutes.
        /// Example: a report at t=0 sets the last-update time. A call at t=3 min finds the window
        /// still open and arms a ten-minute timer, and calls from t=3 to t=13 return early on the
        /// pending flag. At t=13 the timer clears the flag and the time, then calls again, so the
        /// newest _stats are reported.
        /// </summary>
        private void _UpdateAnalyticsData()
        {
            // Nothing is reported during the initial load; the first EndMutation after it sends
            // the data.
            if (_library.IsInitialLoad)
            {
                return;
            }

            if (_analytics_data_timer_pending)
            {
                return;
            }

            var now = System.DateTime.UtcNow;
            if (!_last_update_analytics_data.HasValue || now - _last_update_analytics_data.Value > TimeSpan.FromMinutes(10))
            {
                _last_update_analytics_data = now;

                // The event carries the two radio channel counts and their sum.
                int customChannels = _state.Radio.Library.CustomChannels.Count;
                int directoryChannels = _state.Radio.Library.DirectoryChannels.Count;
                int totalChannels = customChannels + directoryChannels;

                EventManager.Instance.Report(new Event()
                {
                    Type = "core.library.stats",
                    Properties =
                    {
                        { "library_albums", _stats[0] },
                        { "library_tracks", _stats[1] },
                        { "library_artists", _stats[5] },
                        { "library_performers", _stats[2] },
                        { "library_local_albums", _stats[36] },
                        { "library_local_tracks", _stats[35] },
                        { "library_tidal_albums", _stats[30] },
                        { "library_tidal_tracks", _stats[29] },
                        { "library_qobuz_albums", _stats[32] },
                        { "library_qobuz_tracks", _stats[31] },
                        { "library_kkbox_albums", _stats[34] },
                        { "library_kkbox_tracks", _stats[33] },
                        { "library_albums_identified", _stats[8] },
                        { "library_tracks_identified", _stats[9] },
                        { "library_artists_with_images", _stats[13] },
                        { "library_performers_with_images", _stats[14] },
                        { "library_albums_with_images", _stats[12] },
                        { "library_multi_disc_albums", _stats[37] },
                        { "library_multi_disc_albums_identified", _stats[38] },
                        { "media_count_histogram", _stats.Skip(39).Take(9).ToArray() },
                        { "data_directory_size_mb", _state.Database.DataDirectorySizeMb },
                        { "broker_db_size_mb", _state.Database.BrokerDatabaseSizeMb },
                        { "playlist_count", _library.PlaylistManager.AllPlaylists.Count },
                        { "smart_playlist_count", _library.PlaylistManager.AllPlaylists.Where(x => x.Type == PlaylistType.Smart).Count() },
                        { "library_radio_stations_total", totalChannels },
                        { "library_radio_stations_custom", customChannels },
                        { "library_radio_stations_directory", directoryChannels }
                    }
                });

                // Sends one "core.profile.stats" event per profile of the signed-in account, with
                // properties built by GetListenLaterProfileAnalytics; none are sent when no
                // account is signed in.
                if (_library.State.Accounts.Account != null)
                {
                    var account = _library.State.Accounts.Account;
                    var profiles = account?.Profiles.ToList();
                    foreach (var profile in profiles)
                    {
                        var properties = GetListenLaterProfileAnalytics(profile.ProfileId);
                        EventManager.Instance.Report(new Event()
                        {
                            Type = "core.profile.stats",
                            Properties = properties
                        });
                    }
                }
            }
            else if (!_analytics_data_timer_pending)
            {
                _analytics_data_timer_pending = true;
                CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(10), () =>
                {
                    // The last-update time is cleared before the call so the recursive call passes
                    // the time check and reports immediately.
                    _analytics_data_timer_pending = false;
                    _last_update_analytics_data = null;
                    _UpdateAnalyticsData();
                }, null);
            }
        }

        /// <summary>
        /// Publishes a subset of the library counts under the "library" key of DeviceMap. It uses
        /// the same ten-minute throttle and trailing timer as _UpdateAnalyticsData, with its own
        /// flag and timestamp. The histogram, sizes, playlists and radio counts are sent only to
        /// analytics.
        /// </summary>
        private void _UpdatePushData()
        {
            if (_library.IsInitialLoad)
            {
                return;
            }

            if (_push_data_timer_pending)
            {
                return;
            }

            var now = System.DateTime.UtcNow;
            if (!_last_update_push_data.HasValue || now - _last_update_push_data.Value > TimeSpan.FromMinutes(10))
            {
                _last_update_push_data = now;
                DeviceMap.Instance.ChangeMyInfo("library", new Base.JDictionary(new object[]
                {
                    "albums", _stats[0],
                    "tracks", _stats[1],
                    "artists", _stats[5],
                    "performers", _stats[2],
                    "local_albums", _stats[36],
                    "local_tracks", _stats[35],
                    "qobuz_albums", _stats[32],
                    "qobuz_tracks", _stats[31],
                    "tidal_albums", _stats[30],
                    "tidal_tracks", _stats[29],
                    "kkbox_albums", _stats[34],
                    "kkbox_tracks", _stats[33],
                    "albums_identified", _stats[8],
                    "tracks_identified", _stats[9],
                    "artists_with_images", _stats[13],
                    "performers_with_images", _stats[14],
                    "albums_with_images", _stats[12]
                }));
                // After a send, the method returns so no timer is armed; a timer is armed only for
                // calls inside the ten-minute window.
                return;
            }

            if (!_push_data_timer_pending)
            {
                _push_data_timer_pending = true;
                CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(10), () =>
                {
                    _push_data_timer_pending = false;
                    _last_update_push_data = null;
                    _UpdatePushData();
                }, null);
            }
        }

        /// <summary>
        /// All 48 slots start at zero, so the first EndMutation that sees any nonzero count treats
        /// it as a change.
        /// </summary>
        private int[] _stats = new int[48];

        /// <summary>
        /// Returns the matching track on the root of the album's DuplicateOf chain, or the given
        /// track when it has no duplicate parent or no match exists. Example: if album A is a
        /// duplicate of B, and B of C, the result is C's track with the same RecordingId. The chain
        /// must end, and track.Album must not be null.
        /// </summary>
        internal LibraryTrack MapTrackToPrimaryAlbum(LibraryTrack track)
        {
            if (track == null)
            {
                return null;
            }

            // The V2 flag is a constant true, so the mapping always continues past this check.
            if (!IsStreamingContentPreferencesSupportedV2)
            {
                return track;
            }

            if (track.Album.DuplicateOf == null)
            {
                return track;
            }

            var primaryAlbum = track.Album;
            while (primaryAlbum.DuplicateOf != null)
            {
                primaryAlbum = primaryAlbum.DuplicateOf;
            }

            // Tracks are matched only by RecordingId; when C has no such track, the original track
            // from A is returned.
            var primaryTrack = primaryAlbum.Tracks.FirstOrDefault(t => t.RecordingId == track.RecordingId);

            return primaryTrack ?? track;
        }

        public bool IsLocalizedNamesEnabled { get => true; }

        public bool IsLocalizedContentSourcesEnabled { get => true; }

        public DataList<MetadataLanguage> SupportedMetadataLanguages
        {
            get
            {
                // Builds a new DataList from the picker on each access.
                return LocalizationPicker.GetSupportedLanguages().ToDataList();
            }
        }

        public DataList<MetadataContentSource> SupportedMetadataContentSources
        {
            get
            {
                return _supportedMetadataContentSources.ToDataList();
            }
        }

        /// <summary>
        /// Returns the entity's text blobs from the metadata text service, ordered by the source
        /// preferences, with links (and, for Wikipedia, images) resolved against the library.
        /// selfid is the entity's own id; -1 derives it from the sooid.
        /// </summary>
        public void GetLocalizedEntityText(Sooid? id, long selfid, string blobtype, IList<string> sourcePrefs, ResultCallback<LocalizedDescriptionContainer> cb)
        {
            // Runs on the object's own thread. Every outcome, including the null-id error and
            // service failures, is delivered to the callback through clientcx.Post.
            Post(async clientcx =>
            {
                if (id == null)
                {
                    clientcx.Post(() => cb(new Result<LocalizedDescriptionContainer>(Status.InvalidArgument, "got null sooid parameter in GetLocalizedEntityText")));
                    return;
                }
                if (selfid == -1)
                {
                    // -1 is the marker for "not given"; the id is then derived from the sooid with
                    // TinySooid.Get.
                    selfid = TinySooid.Get(id.Value);
                }
                // Uses the streaming context's collections when any streaming service is logged
                // in, and otherwise the generic context's.
                var collections = LoggedInStreamingServices.Count() > 0 ? _state.Metadata.StreamingContext.Collections : _state.Metadata.GenericContext.Collections;
                var result = await _state.Metadata.MetadataTextProxy.GetEntityTextBlobs(id.ToString(),
                                                                                        blobtype,
                                                                                        string.Join(",", sourcePrefs),
                                                                                        collections,
                                                                                        ContentPreferencesString);
                if (result.IsSuccess)
                {
                    // Each resolution callback increments completed and calls PostBlob. PostBlob
                    // answers only when completed equals the number of blobs, so the callback
                    // fires once, after the last resolution.
                    int completed = 0;
                    Dictionary<string, Zalsabex.Broker.Api.Image> image_dictionary = new Dictionary<string, Zalsabex.Broker.Api.Image>();
                    var container = new LocalizedDescriptionContainer();
                    foreach (var b in result.Value.blobs)
                    {
                        // Wikipedia blobs also return images. These are merged into one dictionary
                        // keyed by name, so a later blob overwrites an earlier entry with the same
                        // key.
                        if (b.source.ToString() == "Wikipedia") //special handling for images
                        {
                            LibraryUtils.ResolveMarkdownLinksAndImagesV2(_library, selfid, b.text, b.availableIds, (resolved)=>
                            {
                                b.text = resolved.Item1;
                                resolved.Item2.ToList().ForEach(x => { image_dictionary[x.Key] = x.Value; });
                                completed++;
                                PostBlob();
                            });
                        }
                        else
                        {
                            LibraryUtils.ResolveLinksV2(_library, selfid, b.text, b.availableIds, (newtext) =>
                            {
                                b.text = newtext;
                                completed++;
                                PostBlob();
                            });
                        }
                    }
                    // we may have gotten no blobs back, in which case PostBlob will never get called
                    if (result.Value.blobs.Length == 0)
                    {
                        clientcx.Post(() => cb(new Result<LocalizedDescriptionContainer>(Status.NotFound, $"No blobs returned for Sooid {id.ToString()}, sources: {string.Join(",", sourcePrefs)}")));
                    }
                    void PostBlob()
                    {
                        if (completed != result.Value.blobs.Length)
                            return;

                        // Each preference is cut at its first colon, so "Wikipedia:en" becomes
                        // "Wikipedia". Every entry must contain a colon, because IndexOf returns
                        // -1 otherwise and Substring(0, -1) throws.
                        var sourceorder = sourcePrefs.Select(x => x.Substring(0, x.IndexOf(':'))).ToList();

                        // Blobs are sorted by the position of their source in sourceorder. A
                        // source not in the list gets -1 and sorts first; OrderBy is stable, so
                        // equal positions keep the service's order.
                        var blobs = result.Value.blobs.Select(blob => new LocalizedDescriptionText
                        {
                            Source = blob.source.ToString(),
                            Language = blob.language,
                            Text = blob.text,
                            Author = blob.author,
                            SourceUrl = blob.sourceUrl
                        }).OrderBy(x => sourceorder.IndexOf(x.Source));

                        container.Blobs = blobs.ToDataList();
                        // The images are copied into a new dictionary before the container is
                        // posted.
                        container.Images = new Dictionary<string, Zalsabex.Broker.Api.Image>(image_dictionary);

                        clientcx.Post(() => { cb(container); });
                    };
                }
                else
                {
                    // A failed lookup is passed on with the service's own status and message.
                    clientcx.Post(() => cb(new Result<LocalizedDescriptionContainer>(result)));
                }
            });
        }

        /// <summary>
        /// Without an id, selfid becomes -1.
        /// </summary>
        public void GetLocalizedEntityText(Sooid? id, string blobtype, IList<string> sourcePrefs, ResultCallback<LocalizedDescriptionContainer> cb)
        {
            GetLocalizedEntityText(id, (id.HasValue ? TinySooid.Get(id.Value) : -1), blobtype, sourcePrefs, cb);
        }

        /// <summary>
        /// The compact form of the current preferences, passed to the metadata text service with
        /// each text request.
        /// </summary>
        public string ContentPreferencesString
        {
            get
            {
                return Read(self => self._contentPreferences.ToCompactString());
            }
        }

        /// <summary>
        /// Reads the bundled contentsources.json resource. A null result gives an empty list;
        /// otherwise each entry of "sources" becomes one MetadataContentSource built from its
        /// "source", "language", "tag" and "display" fields.
        /// </summary>
        public static IList<MetadataContentSource> LoadSupportedContentSources()
        {
            var config = Zalsabex.AppEnvironment.ReadResourceText("contentsources.json");

            var supportedMetadataContentSources = new List<MetadataContentSource>();

            if (config != null)
            {
                supportedMetadataContentSources = Base.JSON.JsonDecode(config).GetList("sources", (object l) =>
                    new MetadataContentSource()
                    {
                        SourceName = l.GetString("source"),
                        LanguageName = l.GetString("language"),
                        LanguageTag = l.GetString("tag"),
                        DisplayName = l.GetString("display")
                    }).ToList();
            }

            return supportedMetadataContentSources;
        }

        public bool SupportsLayeredGenres { get => true; }

        public bool IsStreamingContentPreferencesSupported { get => false; }

        public bool IsStreamingContentPreferencesSupportedV2 { get => true; }

        public MediaSource? PreferredStreamingService
        {
            get
            {
                // Preference names are turned into a MediaSource through the enum's ToString text.
                // Default is returned directly, so the mapping is never asked about it.
                return Read<MediaSource>(self => self._contentPreferences.PreferredStreamingService != StreamingServicePreference.Default ?
                    LibraryUtils.StringToMediaSource(self._contentPreferences.PreferredStreamingService.ToString()) :
                    MediaSource.None);
            }
        }

        /// <summary>
        /// True only for Prefer. Default, which a stored false also maps to, gives false.
        /// </summary>
        public bool? PreferEditedVersions
        {
            get
            {
                return Read(self => self._contentPreferences.EditedContentPreference == EditedContentPreference.Prefer);
            }
        }

        public string MqaPreference
        {
            get
            {
                // Returns the enum member's name, such as "ReallyAvoid", not the stored text.
                return Read(self => self._contentPreferences.MqaContentPreference.ToString());
            }
        }

        public IList<MediaSource> LoggedInStreamingServices
        {
            get
            {
                // Builds a new list on each access. GetLocalizedEntityText uses its count to
                // choose which metadata collections to query.
                return Read(self => LibraryUtils.GetLoggedInMediaSources(self._library).ToList());
            }
        }

        /// <summary>
        /// Reports the raw stored strings and bool, not the parsed in-memory preferences; each
        /// missing setting is sent as null. Because of this, setters must persist the new value
        /// before calling it.
        /// </summary>
        public void ReportChangedContentPreferences()
        {
            string preferredStreamingService = null;
            bool? editedContentPreference = null;
            string mqaPreference = null;

            if (_content_preferences_streaming_service.Exists)
            {
                preferredStreamingService = _content_preferences_streaming_service.String;
            }
            if (_content_preferences_edited.Exists)
            {
                editedContentPreference = _content_preferences_edited.Bool;
            }
            if (_content_preferences_mqa.Exists)
            {
                mqaPreference = _content_preferences_mqa.String;
            }

            EventManager.Instance.Report(new Event()
            {
                Type = "core.library.streaming_content_preferences",
                Properties =
                {
                    { "streaming_service_preference", preferredStreamingService },
                    { "is_prefer_edited_versions", editedContentPreference },
                    { "mqa_preference", mqaPreference }
                }
            });
        }

        /// <summary>
        /// Runs on the object's thread: checks loading, calls the write barrier, persists the
        /// value, updates the in-memory preference, reports and notifies. The raw string is stored
        /// as given, so an unknown name like "spotify" is saved but parses to Default.
        /// </summary>
        public void SetPreferredStreamingService(string value, Base.ResultCallback cb_result)
        {
            Post(
                delegate(ClientContext clientcx)
                {
                    if (!EnsureLoaded(clientcx, cb_result))
                    {
                        return;
                    }

                    WriteBarrier(false);

                    _content_preferences_streaming_service.String = value;
                    _contentPreferences.PreferredStreamingService = StringToStreamingPreference(value);

                    ReportChangedContentPreferences();

                    // Only the streaming-service setter raises this specific event, using the
                    // parsed preference; the other setters only call OnChanged.
                    OnStreamingPreferenceChanged(_contentPreferences.PreferredStreamingService);
                    OnChanged();

                    clientcx.Post(
                        delegate()
                        {
                            cb_result(Base.Status.Success);
                        }
                    );
                }
            );
        }

        public void SetPreferEditedVersions(bool value, Base.ResultCallback cb_result)
        {
            Post(
                delegate(ClientContext clientcx)
                {
                    if (!EnsureLoaded(clientcx, cb_result))
                    {
                        return;
                    }

                    WriteBarrier(false);

                    // The bool is stored as given. A false value reads back as Default, both here
                    // and in the constructor.
                    _content_preferences_edited.Bool = value;

                    if (value)
                    {
                        _contentPreferences.EditedContentPreference = EditedContentPreference.Prefer;
                    }
                    else
                    {
                        _contentPreferences.EditedContentPreference = EditedContentPreference.Default;
                    }

                    ReportChangedContentPreferences();

                    OnChanged();

                    clientcx.Post(
                        delegate()
                        {
                            cb_result(Base.Status.Success);
                        }
                    );
                }
            );
        }

        public void SetMqaPreference(string value, Base.ResultCallback cb_result)
        {
            Post(
                delegate(ClientContext clientcx)
                {
                    if (!EnsureLoaded(clientcx, cb_result))
                    {
                        return;
                    }

                    WriteBarrier(false);

                    // The raw string is stored as given; StringToMqaPreference maps unknown text
                    // to Default.
                    _content_preferences_mqa.String = value;
                    _contentPreferences.MqaContentPreference = StringToMqaPreference(value);

                    ReportChangedContentPreferences();

                    OnChanged();

                    clientcx.Post(
                        delegate()
                        {
                            cb_result(Base.Status.Success);
                        }
                    );
                }
            );
        }

        /// <summary>
        /// Case-insensitive, so "TIDAL" and "tidal" both give Tidal. Any other text, including
        /// "None", gives Default. A null argument throws on ToLowerInvariant.
        /// </summary>
        private StreamingServicePreference StringToStreamingPreference(string source)
        {
            switch (source.ToLowerInvariant())
            {
                case "tidal":
                    return StreamingServicePreference.Tidal;
                case "qobuz":
                    return StreamingServicePreference.Qobuz;
                case "kkbox":
                    return StreamingServicePreference.KKBox;
                default:
                    return StreamingServicePreference.Default;
            }
        }

        /// <summary>
        /// Case-insensitive; "reallyavoid" must be one word with no separator. Anything else,
        /// including "Default", gives Default.
        /// </summary>
        private MqaContentPreference StringToMqaPreference(string preference)
        {
            switch (preference.ToLowerInvariant())
            {
                case "prefer":
                    return MqaContentPreference.Prefer;
                case "avoid":
                    return MqaContentPreference.Avoid;
                case "reallyavoid":
                    return MqaContentPreference.ReallyAvoid;
                default:
                    return MqaContentPreference.Default;
            }
        }

        /// <summary>
        /// Persisted settings. The constructor parses them into _contentPreferences, the setters
        /// write them, and ReportChangedContentPreferences reads them directly.
        /// </summary>
        private Eldelin.EldelinSettings _content_preferences_streaming_service = new Eldelin.EldelinSettings("content_preferences_preferred_streaming_service");
        private Eldelin.EldelinSettings _content_preferences_edited = new Eldelin.EldelinSettings("content_preferences_prefer_edited_versions");
        private Eldelin.EldelinSettings _content_preferences_mqa = new Eldelin.EldelinSettings("content_preferences_mqa_preference");

        /// <summary>
        /// In-memory parsed form of the three settings. The getters read it through Read, and
        /// ContentPreferencesString serializes it.
        /// </summary>
        private ContentPreferences _contentPreferences = new ContentPreferences();
        private readonly OpenableAnswers _openable = new OpenableAnswers(null);
        /// <summary>
        /// Walked by OldDiscoverEndMutation, which calls EndMutation on each result after every
        /// library mutation.
        /// </summary>
        private readonly WeakList<DiscoverResult> _discover_results = new WeakList<DiscoverResult>();
        /// <summary>
        /// Walked by DiscoverEndMutation, which calls Update on each list after every library
        /// mutation.
        /// </summary>
        private readonly WeakList<IRecommendationList> _recc_lists = new WeakList<IRecommendationList>();
        private readonly Dictionary<Guid, Dictionary<long, DateOnly>> _homeRecommendationBlacklists = new Dictionary<Guid, Dictionary<long, DateOnly>>();
        private DailyPicksBlacklistGate _blacklistGate = new DailyPicksBlacklistGate();
        private System.Collections.Generic.HashSet<Sooid> _mixes_started_bgfetch = new System.Collections.Generic.HashSet<Sooid>();

        private readonly WeakValueDictionary<Sooid, ZalsabexEditorialPlaylist> _zalsabexEditorialPlaylists = new WeakValueDictionary<Sooid, ZalsabexEditorialPlaylist>();

        private readonly DropsLicensingPairing _droppairing = new DropsLicensingPairing();

        private readonly WeakList<RecentsList> _recents_lists = new WeakList<RecentsList>();
        private readonly WeakValueDictionary<Sooid, ListenLaterList> _listen_later_lists = new WeakValueDictionary<Sooid, ListenLaterList>();

        private readonly Zalsabex.ServiceProxies.BrowseService.Proxy _browse = new Zalsabex.ServiceProxies.BrowseService.Proxy(null);

        // Profile-related tables

        private readonly WeakValueDictionary<Guid, ProfileListening> _profilelistening = new WeakValueDictionary<Guid, ProfileListening>();
        private readonly WeakValueDictionary<(Guid, string), ProfileStats> _profilestats = new WeakValueDictionary<(Guid, string), ProfileStats>();

        private readonly WeakList<FolderBrowserToplevel> _folderbrowsers = new WeakList<FolderBrowserToplevel>();
    }
}
