/*
 * Tracks, for one playlist, the results of four improver types and exposes them to callers through
 * the API interface, together with an unseen-improvement badge count. The constructor subscribes
 * to streaming-preference changes and to Tidal, Qobuz and KKBox change events, records whether
 * each service's storage backend exists, and queues a first Refresh. Refresh bumps the sequence
 * number, sets the loading flag and queues RefreshImprovers. RefreshImprovers runs the four setups
 * together, keeps the improvers that found something, recomputes the badge and fires Changed.
 * Dispose detaches the handlers the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Analytics;
using Eldelin.Broker.Api;
using Eldelin.Broker.Metadata;
using Eldelin.Broker.Music;
using Eldelin.Concurrency;
using Eldelin.Metadata;
using Status = Base.Status;

// Wrapper class that is middle man between softtag improver classes and the UI
namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Stands between improver calculations and callers of the Broker.Api.PlaylistImproverHelper
    /// interface; state fields are changed inside Post callbacks after WriteBarrier and read back
    /// through Read.
    /// </summary>
    public class PlaylistImproverHelper : SharedObject<PlaylistImproverHelper, MediaThread>, Broker.Api.PlaylistImproverHelper, IDisposable
    {
        public PlaylistImproverHelper(State state, Broker.Api.Playlist playlist)
        {
            // The playlist argument is cast to the concrete Playlist, so any other implementation
            // of the API interface throws InvalidCastException here.
            _playlist = (Playlist)playlist;
            Log = new Logger(
                class_name: null,
                "improverdebug",
                "zalsabex.broker.improver_debug",
                new []{
                    "music/improver_helper",
                    $"id={_playlist.PlaylistId}",
                    $"name={_playlist.Name}",
                },
                null,
                null,
                false);
            _state = state;
            // These four subscriptions stay in place until Dispose removes them; until then the
            // state objects keep this helper reachable and its handlers keep refreshing.
            _state.Music.Library.LibraryApi.StreamingPreferenceChanged += ev_OnStreamingPreferenceChanged;
            _state.Tidal.Changed += ev_OnServiceEnabledChangedTidal;
            _state.Qobuz.Changed += ev_OnServiceEnabledChangedQobuz;
            _state.KKBox.Changed += ev_OnServiceEnabledChangedKKBox;
            try
            {
                // A backend counts as existing only when the service has a backend id and Storage
                // still resolves that id; a null id short-circuits before the Guid cast.
                _tidal_backend_exist = _state.Tidal.StorageBackendId != null && _state.Storage.GetStorageBackendById((Guid)_state.Tidal.StorageBackendId) != null;
                _qobuz_backend_exist = _state.Qobuz.StorageBackendId != null && _state.Storage.GetStorageBackendById((Guid)_state.Qobuz.StorageBackendId) != null;
                _kkbox_backend_exist = _state.KKBox.StorageBackendId != null && _state.Storage.GetStorageBackendById((Guid)_state.KKBox.StorageBackendId) != null;
            }
            catch (Exception ex)
            {
                // If a lookup throws, any flag not yet assigned stays false, so a later Changed
                // event may see that backend as newly appearing.
                Log.WriteWarning($"PlaylistImproverHelper: {ex}");
            }
            // The first refresh is queued at construction, so IsLoading reads true until
            // RefreshImprovers finishes.
            Refresh($"new improver helper for playlist id={_playlist.PlaylistId} name={_playlist?.Name}");
        }

        /// <summary>
        /// Preference changes trigger a refresh only while the playlist's improver feature is
        /// active and are otherwise ignored.
        /// </summary>
        private void ev_OnStreamingPreferenceChanged(StreamingServicePreference pref)
        {
            if(_playlist.IsImproverActive )
            {
                Refresh($"streaming preferences changed -> {pref}");
            }
        }

        private void ev_OnServiceEnabledChangedTidal(Broker.Api.Tidal tidal)
        {
            try
            {
                bool tidal_backend_exist = _state.Tidal.StorageBackendId != null && _state.Storage.GetStorageBackendById((Guid)_state.Tidal.StorageBackendId) != null;
                // Refresh fires on two transitions only: the backend appears while logged in, or
                // disappears while not logged in. E.g. previous false, now true and LoggedIn gives
                // a refresh; previous true, now true gives none whatever the login status.
                bool refresh = (!_tidal_backend_exist && tidal_backend_exist && tidal.LoginStatus == LoginStatus.LoggedIn)||
                               (_tidal_backend_exist && !tidal_backend_exist && tidal.LoginStatus != LoginStatus.LoggedIn);
                if (_playlist.IsImproverActive & refresh)
                {
                    Refresh($"tidal service storage backend exist changed {_tidal_backend_exist} -> {tidal_backend_exist}");
                }
                // The stored flag is updated even when no refresh happens, so the next event
                // compares against the latest backend state.
                _tidal_backend_exist = tidal_backend_exist;
            }
            catch (Exception ex)
            {
                Log.WriteWarning($"ev_OnServiceEnabledChangedTidal: {ex}");
            }
        }
        
        /// <summary>
        /// Applies the same transition rule as the Tidal handler to the Qobuz backend and login
        /// status.
        /// </summary>
        private void ev_OnServiceEnabledChangedQobuz(Broker.Api.Qobuz qobuz)
        {
            try
            {
                bool qobuz_backend_exist = _state.Qobuz.StorageBackendId != null && _state.Storage.GetStorageBackendById((Guid)_state.Qobuz.StorageBackendId) != null;
                bool refresh = (!_qobuz_backend_exist && qobuz_backend_exist && qobuz.LoginStatus == LoginStatus.LoggedIn)||
                               (_qobuz_backend_exist && !qobuz_backend_exist && qobuz.LoginStatus != LoginStatus.LoggedIn);
                if (_playlist.IsImproverActive & refresh)
                {
                    Refresh($"qobuz service storage backend exist changed {_qobuz_backend_exist} -> {qobuz_backend_exist}");
                }
                _qobuz_backend_exist = qobuz_backend_exist;
            }
            catch (Exception ex)
            {
                Log.WriteWarning($"ev_OnServiceEnabledChangedQobuz: {ex}");
            }
        }

        /// <summary>
        /// Applies the same transition rule as the Tidal handler to the KKBox backend and login
        /// status.
        /// </summary>
        private void ev_OnServiceEnabledChangedKKBox(Broker.Api.KKBox kkbox)
        {
            try
            {
                bool kkbox_backend_exist = _state.KKBox.StorageBackendId != null && _state.Storage.GetStorageBackendById((Guid)_state.KKBox.StorageBackendId) != null;
                bool refresh = (!_kkbox_backend_exist && kkbox_backend_exist && kkbox.LoginStatus == LoginStatus.LoggedIn)||
                               (_kkbox_backend_exist && !kkbox_backend_exist && kkbox.LoginStatus != LoginStatus.LoggedIn);
                if (_playlist.IsImproverActive & refresh)
                {
                    Refresh($"kkbox service storage backend exist changed {_kkbox_backend_exist} -> {kkbox_backend_exist}");
                }
                _kkbox_backend_exist = kkbox_backend_exist;
            }
            catch (Exception ex)
            {
                Log.WriteWarning($"ev_OnServiceEnabledChangedKKBox: {ex}");
            }
        }

        public void MarkAllImprovementsSeen()
        {
            // Marks each improver that exists as seen, then queues a separate badge reset to zero
            // that runs after this callback.
            Post(() =>
            {
                _matchUnavailable?.MarkAsSeen();
                _upgradeQuality?.MarkAsSeen();
                _removeDuplicates?.MarkAsSeen();
                _matchToLibrary?.MarkAsSeen();
                UpdateNotificationBadgeCount(0);
            });
        }
        
        /// <summary>
        /// Overwrites the badge count without recomputing it from SeenImprovementIds; the next
        /// RefreshImprovers recomputes it.
        /// </summary>
        private void UpdateNotificationBadgeCount(int count)
        {
            Post(() =>
            {
                WriteBarrier();
                _notificationBadgeCount = count;
                OnChanged();
            });
        }

        public int NotificationBadgeCount => Read(() => _notificationBadgeCount);

        public bool IsLoading => Read(() => _isLoading);

        public Broker.Api.PlaylistImprover MatchUnavailable => Read(() => _matchUnavailable);
        public Broker.Api.PlaylistImprover UpgradeQuality => Read(() => _upgradeQuality);
        public Broker.Api.PlaylistImprover RemoveDuplicates => Read(() => _removeDuplicates);
        public Broker.Api.PlaylistImprover MatchToLibrary => Read(() => _matchToLibrary);
        /// <summary>
        /// Incremented by each Refresh, so observers can tell one refresh round from the next.
        /// </summary>
        public int SequenceNumber => Read(() => _seq);

        public void Dispose()
        {
            // Only the first call detaches the handlers; later calls return at once. Improvers
            // held in fields are not disposed here.
            if (_disposed)
                return;
            _disposed = true;
            GC.SuppressFinalize(this);
            _state.Music.Library.LibraryApi.StreamingPreferenceChanged -= ev_OnStreamingPreferenceChanged;
            _state.Tidal.Changed -= ev_OnServiceEnabledChangedTidal;
            _state.Qobuz.Changed -= ev_OnServiceEnabledChangedQobuz;
            _state.KKBox.Changed -= ev_OnServiceEnabledChangedKKBox;
        }

        public static PlaylistImproverHelper GetPlaylistImproverHelper(State state, Broker.Api.Playlist playlist)
        {
            return new PlaylistImproverHelper(state, playlist);
        }

        public void Refresh(string reason)
        {
            Post(() =>
            {
                // A null reason only skips the log line; the refresh still runs. The loading flag
                // and sequence change are published through OnChanged before the improvers are
                // recalculated.
                if(reason != null)
                    Log.WriteInfo($"Refreshing playlist improvers: " + reason);
                WriteBarrier();
                _seq++;
                _isLoading = true;
                OnChanged();
                RefreshImprovers();
            });
        }

        /// <summary>
        /// Collects the improvers that found something into a local list and only then replaces the
        /// four fields, so readers see the previous improvers until the new set is published.
        /// Calling this directly skips the sequence bump and loading flag that Refresh sets.
        /// </summary>
        public void RefreshImprovers()
        {
            Post(async() =>
            {
                if (Log.IsDebugEnabled)
                {
                    // The item trace, including quality calculations per track, is built only when
                    // debug logging is on.
                    Log.WriteDebug($"Original items for playlist={_playlist.Name}) count={_playlist.Items.Count} playable count={_playlist.Items.Count(x => x?.Track?.IsPlayable ?? false)}");

                    var traceString = (from x in _playlist.Items where x?.Track != null
                                                                  select $"[pli={x?.PlaylistItemId}] [title={x.Track.Title}] [isvalid={x.IsValid}] [format={x.Track.Format}] [quality={((ISortableTrack)x.Track).GetQuality(false, false)}] [quality (ignorecontentsource)={((ISortableTrack)x.Track).GetQuality(true, false)}]" ).Join(
                                                             "\n   ");
          
                    Log.WriteDebug($"\n{traceString}");
                }
                
                // Filled from inside the CalculateImprovements callbacks; an improver is added
                // only when its setup found at least one usable item.
                var improvers = new List<PlaylistImprover>();
                
                // Each setup finishes only when its callback runs, so this await lasts until all
                // four improvers have reported.
                await Task.WhenAll(SetupMatchUnavailImprover(), SetupMatchToLibraryImprover(), SetupDuplicateImprover(), SetupUpgradeQualityImprover());  
                
                var improved_playlist_item_ids = new List<long>();
                foreach (var x in improvers)
                {
                    if (x != null)
                    {
                        // For the duplicates improver an improvement is an item with no
                        // replacement (NewItem null); for the others it is an item with one. E.g.
                        // a duplicate removal of item 7 contributes 7, and an upgrade replacing
                        // item 3 contributes 3.
                        var new_ids = (x is RemoveDuplicatesImprover)? x.ImprovedItems.Where(x => x.NewItem == null).Select(x => x.PlaylistItemId).ToList()
                                                                     : x.ImprovedItems.Where(x => x.NewItem != null).Select(x => x.PlaylistItemId).ToList();
                        improved_playlist_item_ids.AddRange(new_ids);
                    }
                }
                // Captured before the overwrite so the analytics check can tell whether the badge
                // went from zero to nonzero.
                var notif_count = _notificationBadgeCount;
                WriteBarrier();
                // notification badge is count of different playlist items across all improvers
                var notif_count_new = improved_playlist_item_ids.Distinct().Where(x => !_playlist.SeenImprovementIds.Contains(x)).Count();
                _notificationBadgeCount = notif_count_new;
                // A type with no entry in improvers yields null, so its property reads null and
                // the next refresh constructs a fresh improver for it.
                _matchUnavailable = improvers.FirstOrDefault(x => x.ImproverType == PlaylistImproverType.MatchUnavailable);
                _matchToLibrary = improvers.FirstOrDefault(x => x.ImproverType == PlaylistImproverType.MatchToLibrary);
                _removeDuplicates = improvers.FirstOrDefault(x => x.ImproverType == PlaylistImproverType.RemoveDuplicates);
                _upgradeQuality = improvers.FirstOrDefault(x => x.ImproverType == PlaylistImproverType.UpgradeQuality);
                _isLoading = false;
                OnChanged();

                // Analytics
                // debounce to only report once when refresh is called multiple times
                var analyticsPlaylistType = LibraryUtils.PlaylistTypeToAnalytics(_playlist.Type);
                // Reports only when the playlist type maps to an analytics type and the badge went
                // from zero to nonzero, so repeated refreshes with a standing nonzero badge send
                // no further events.
                if (analyticsPlaylistType != null && notif_count == 0 && _notificationBadgeCount != 0)
                {
                    JList list = new JList();

                    // One entry per kept improver, holding its type and ImproveCount; the list is
                    // sent as a single-line string.
                    foreach (var improver in improvers)
                    {
                        JDictionary map = new JDictionary()
                        {
                            { "type", improver.ImproverType.ToString() },
                            { "item_count", improver.ImproveCount },
                        };

                        list.Add(map);
                    };

                    Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event()
                    {
                        Type = "core.library.playlist_improver.prompted",
                        Properties =
                        {
                            { "playlist_id", _playlist.PlaylistId },
                            { "playlist_name", _playlist.Name },
                            { "playlist_type", analyticsPlaylistType },
                            { "playlist_improvements_prompted_count", list.ToOneLine() } ,
                        }
                    });
                }
        
                async Task<Result> SetupMatchUnavailImprover()
                {
                    // Reuses the improver kept in the previous round when there is one, otherwise
                    // builds a new one for this playlist.
                    PlaylistImprover improver = _matchUnavailable ?? new MatchUnavailableImprover(_state, _playlist);
                    TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
                    Log.WriteInfo("Getting Match Unavailable Improver");
                    improver.CalculateImprovements(result =>
                    {
                        if (result.IsSuccess)
                        {
                            if (result.Value.Any(x => x.NewItem != null))
                                improvers.Add(improver);
                            else
                            {
                                Log.WriteInfo("No unavailable tracks were matched");
                            }
                        }
                        // Completes with success whether or not the calculation succeeded, so a
                        // failing improver is just left out of the list instead of holding up
                        // Task.WhenAll.
                        tcs.SetResult(Status.Success);
                    });
                    return await tcs.Task;
                }   

                async Task<Result> SetupMatchToLibraryImprover()
                {
                    PlaylistImprover improver =  _matchToLibrary ?? new MatchToLibraryImprover(_state, _playlist);
                    TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
                    Log.WriteInfo("Getting Match To Library Improver");
                    improver.CalculateImprovements(result =>
                    {
                        // Unlike the unavailable-match setup, a failed result here also logs the
                        // no-match message.
                        if (result.IsSuccess && result.Value.Any(x => x.NewItem != null))
                            improvers.Add(improver);
                        else
                        {
                            Log.WriteInfo("No tracks matched to library");
                        }
                        tcs.SetResult(Status.Success);
                    });
                    return await tcs.Task;
                }
            
                async Task<Result> SetupDuplicateImprover()
                {
                    PlaylistImprover improver = _removeDuplicates ?? new RemoveDuplicatesImprover(_state, _playlist);
                    TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
                    Log.WriteInfo("Getting Remove Duplicates Improver");
            
                    improver.CalculateImprovements(result =>
                    {
                        // Kept only when at least one item would be removed, that is, has no
                        // replacement item.
                        if (result.IsSuccess && result.Value.Any(x => x.NewItem == null))
                            improvers.Add(improver);
                        else
                        {
                            Log.WriteInfo("No duplicate tracks found");
                        }
                        tcs.SetResult(Status.Success) ;
                    });
                    return await tcs.Task;
                }
            
                async Task<Result> SetupUpgradeQualityImprover()
                {
                    PlaylistImprover improver = _upgradeQuality ?? new UpgradeQualityImprover(_state, _playlist);
       
                    TaskCompletionSource<Result> tcs = new TaskCompletionSource<Result>();
                    Log.WriteInfo("Getting Upgrade Quality Improver");
                    improver.CalculateImprovements(result =>
                    {
                        // A failed result is dropped without logging; only a success with no
                        // replacements logs the message.
                        if (result.IsSuccess)
                        {
                            if (result.Value.Any(x => x.NewItem != null))
                                improvers.Add(improver);
                            else
                            {
                                Log.WriteInfo("No upgraded quality tracks found");
                            }
                        }

                        tcs.SetResult(Status.Success);
                    });
                    return await tcs.Task;
                }
            });
        }

        protected void OnChanged()
        {
            // Raises Changed with this helper as the argument after each state change in Refresh,
            // RefreshImprovers and UpdateNotificationBadgeCount.
            FireEvent<Action<Broker.Api.PlaylistImproverHelper>>(ChangedEvent, h =>
            {
                h(this);
            });
        }

        /// <summary>
        /// Implemented explicitly, so subscribers must go through the
        /// Broker.Api.PlaylistImproverHelper interface; handlers are stored by the base class under
        /// ChangedEvent.
        /// </summary>
        event Action<Broker.Api.PlaylistImproverHelper> Broker.Api.PlaylistImproverHelper.Changed
        {
            add
            {
                AddHandler(ChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ChangedEvent, value);
            }
        }

        /// <summary>
        /// Static and shared by all instances; it is the key passed to AddHandler, RemoveHandler
        /// and FireEvent.
        /// </summary>
        private static readonly Event<Action<Broker.Api.PlaylistImproverHelper>> ChangedEvent = new Event<Action<Broker.Api.PlaylistImproverHelper>>();

        private bool _disposed;
        private readonly Logger Log;
        protected State _state;
        protected Playlist _playlist;
        /// <summary>
        /// Number of distinct unseen playlist item ids with an offered improvement; set by
        /// RefreshImprovers and reset to zero by MarkAllImprovementsSeen.
        /// </summary>
        protected int _notificationBadgeCount;

        /// <summary>
        /// Each holds the improver kept in the last round, or null when none applied, and is reused
        /// as the starting point of the next round.
        /// </summary>
        protected PlaylistImprover _matchUnavailable;
        protected PlaylistImprover _upgradeQuality;
        protected PlaylistImprover _removeDuplicates;
        protected PlaylistImprover _matchToLibrary;
        protected bool _isLoading;
        protected int _seq;
        /// <summary>
        /// Last known existence of each service's storage backend, compared by the Changed handlers
        /// to detect transitions.
        /// </summary>
        protected bool _tidal_backend_exist;
        protected bool _qobuz_backend_exist;
        protected bool _kkbox_backend_exist;
    }
}
