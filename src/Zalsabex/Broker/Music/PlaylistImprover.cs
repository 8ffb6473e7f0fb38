/*
 * Computes, publishes and commits playlist improvements, meaning replacement candidates for
 * playlist items found either among the user's library tracks or through the metadata translation
 * service. Derived classes implement CalculateImprovements. The protected helpers let them run
 * async work on the shared object's thread, gather library or metadata candidates, and store
 * results with SetResultsAsync. Results live in three fields: _improvedItems, _improveCount and
 * _exposedImprovedItems. Only SetResultsAsync assigns _improvedItems, so CommitImprovements,
 * MarkAsSeen and CalculatedItemsCount depend on it having completed at least once. Quality
 * comparisons cap each track's quality at the maximum its logged-in streaming service allows.
 */
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using static Zalsabex.Broker.Extensions;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.ServiceProxies.MetadataService2;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Music {
    public abstract class PlaylistImprover : SharedObject<PlaylistImprover, MediaThread>, Api.PlaylistImprover {
        /// <summary>
        /// Static, so a single handler list is shared by every improver instance; each handler
        /// receives the improver that raised the change.
        /// </summary>
        private static Event<Action<Api.PlaylistImprover>> ChangedEvent = new Event<Action<Api.PlaylistImprover>>();

        protected readonly global::Zalsabex.Logging.Logger Log;

        /// <summary>
        /// Gives access to the metadata service and to the Tidal, Qobuz and KKBox login and
        /// stream-quality state used when capping quality.
        /// </summary>
        protected State _state;
        protected Library _library;

        protected Api.Playlist _playlist;
        protected Api.PlaylistImproverType _improverType;
        /// <summary>
        /// Set from the count argument of SetResultsAsync, which need not equal the number of
        /// stored items.
        /// </summary>
        protected int _improveCount;
        /// <summary>
        /// Every stored result, including rows that are not exposed; CommitImprovements and
        /// MarkAsSeen work from this list.
        /// </summary>
        protected IList<ImprovedItem> _improvedItems;
        /// <summary>
        /// Starts as an empty list, so ImprovedItems returns an empty list rather than null before
        /// the first results are set.
        /// </summary>
        private DataList<Api.ImprovedItem> _exposedImprovedItems = new Api.ImprovedItem[0].ToDataList();

        protected PlaylistImprover( Api.Playlist playlist, Api.PlaylistImproverType type ) {
            // Debug output is gated by a bit, and every line is tagged with the improver type and
            // the playlist id and name.
            Log = new Zalsabex.Logging.Logger( null, "improverdebug", Zalsabex.BitsManagement.Bits.Gate( "zalsabex.broker.improver_debug" ), new[] { "music/improver", $"{type}", $"id={playlist.PlaylistId}", "name=" + playlist.Name } );
        }
        /// <summary>
        /// Derived classes report a status together with the computed items through cb_result;
        /// passStats collects timing and counts.
        /// </summary>
        public abstract void CalculateImprovements( Action<Base.Status, IList<ImprovedItem>> cb_result, PlaylistImproverPassStats passStats, CancellationToken ctok );

        /// <summary>
        /// Queues the work on the owning thread with a client context.
        /// PlaylistImproverAsyncWork.Run then runs the returned task and hands any exception to
        /// onError along with that same context.
        /// </summary>
        protected void PostCalculateImprovements(Func<ClientContext, Task> calculate, Action<ClientContext, Exception> onError) {
            Post(clientcx => PlaylistImproverAsyncWork.Run(
                () => calculate(clientcx),
                exception => onError(clientcx, exception)
            ) );
        }

        /// <summary>
        /// Requested cancellation wins even when the exception is something else, so an arbitrary
        /// exception after ctok is cancelled still maps to Canceled; anything else maps to
        /// UnexpectedError.
        /// </summary>
        protected static Base.Status GetFailureStatus(Exception exception, CancellationToken ctok) {
            return ctok.IsCancellationRequested || exception is OperationCanceledException
                ? Base.Status.Canceled
                : Base.Status.UnexpectedError;
        }

        /// <summary>
        /// Cancellation is expected, so it is silently ignored; only other failures produce a
        /// warning.
        /// </summary>
        private protected void LogFailureUnlessCancelled(Exception exception, CancellationToken ctok) {
            if (ctok.IsCancellationRequested || exception is OperationCanceledException)
                return;

            Log.WriteWarning( $"Failed to calculate {_improverType} playlist improvements: {exception}" );
        }

        public Api.PlaylistImproverType ImproverType => Read(self => self._improverType);
        public int ImproveCount => Read(self => self._improveCount);
        public DataList<Api.ImprovedItem> ImprovedItems => Read(self => self._exposedImprovedItems);

        /// <summary>
        /// Counts every stored result, including rows that are not exposed through ImprovedItems.
        /// </summary>
        internal int CalculatedItemsCount => Read(self => self._improvedItems.Count);

        /// <summary>
        /// Copies the items in slices of 256 and keeps a row for exposure when
        /// PlaylistImproverRows.IsExposedRow accepts the improver type name together with whether
        /// the row has a replacement. If the chunked loop reports false, the method returns false
        /// and leaves all stored results untouched.
        /// </summary>
        protected async Task<bool> SetResultsAsync(IList<ImprovedItem> items, int count, PlaylistImproverPassStats stats, CancellationToken ctok) {
            var copiedItems = new List<ImprovedItem>(items.Count);
            var exposedItems = new List<Api.ImprovedItem>();
            var improverType = _improverType.ToString();
            if(await stats.ForEachChunkAsync(
                items.Count,
                i =>
                {
                    var item = items[i];
                    copiedItems.Add(item);
                    if(PlaylistImproverRows.IsExposedRow(improverType, item.NewItem != null))
                        exposedItems.Add(item);
                },
                ctok,
                "result exposure",
                itemsPerSlice: 256) == false)
                return false;

            // The three fields are assigned only after the loop has finished, so readers never see
            // a half-built list.
            WriteBarrier(false);

            _improvedItems = copiedItems;
            _improveCount = count;
            _exposedImprovedItems = exposedItems.ToDataList();
            // Records how many rows ended up exposed in the pass statistics.
            stats.ExposedRows = _exposedImprovedItems.Count;

            return true;
        }

        /// <summary>
        /// Runs on the owning thread. It replaces tracks, marks the resulting ids as seen, posts
        /// cb_done with Success to the client context, and then reports an analytics event.
        /// </summary>
        public virtual void CommitImprovements( IList<Api.ImprovedItem> replaced_items, Base.ResultCallback cb_done ) {
            Post( clientcx => {
                // Captured before the replacement so the analytics event can report the item count
                // both before and after.
                var item_count_before = _playlist.ItemCount;

                Log.WriteInfo( $"Comitting {replaced_items.Count} improvements to playlist" );

                if( Log.IsDebugEnabled ) {
                    foreach ( var ii in replaced_items )
                        Log.WriteDebug( $"   [pliimprover] [oldpli={ii.OldItem?.PlaylistItemId} oldtitle={ii.OldItem?.Track?.Title}] -> [newpli={ii.NewItem?.PlaylistItemId} newtitle={ii.NewItem?.Track?.Title}]" );
                }

                // Keyed by PlaylistItemId; ToDictionary throws if replaced_items contains the same
                // id twice.
                var replaced_dictionary = replaced_items.ToDictionary( x => x.PlaylistItemId, y => y.NewItem );

                var pl = (Playlist)_playlist;
                // Only stored results whose old item is still in the playlist take part, so items
                // removed since calculation are skipped.
                var validItemIds = pl.Items.Select( x => x.PlaylistItemId );
                // This lazy query is enumerated twice. Both lists below come from the same
                // sequence, so index i in the old list pairs with index i in the new list.
                var seen_pl_items = _improvedItems.Where( x => validItemIds.Contains( x.OldItem.PlaylistItemId ) );
                var seen_old_pl_items = seen_pl_items.Select( x => x.OldItem ).ToList();
                // Uses the caller's chosen replacement where one exists and otherwise keeps the
                // old item. For example, if results exist for A and B but only A→A' was chosen,
                // the lists become [A, B] and [A', B].
                var seen_new_pl_items = seen_pl_items.Select( x => {
                    Api.PlaylistItem new_pl_item;
                    return replaced_dictionary.TryGetValue( x.PlaylistItemId, out new_pl_item ) ? new_pl_item : x.OldItem;
                } ).ToList();

         
                // Both lists are cast to the concrete PlaylistItem type before
                // ReplaceTracksForMobile receives them.
                _library.PlaylistManager.ReplaceTracksForMobile( pl, seen_old_pl_items.Select( x => (PlaylistItem)x ).ToList(), seen_new_pl_items.Select( x => (PlaylistItem)x ).ToList() );

                // Ids are made distinct because an old item that was kept and an item repeated
                // across several replacements could otherwise appear more than once.
                var new_pl_items = seen_new_pl_items.Select( x => x.PlaylistItemId ).Distinct();
                pl.UpdateSeenImprovementIds( new_pl_items );

                // cb_done is optional, and when given it is posted back to the caller's client
                // context rather than invoked on this thread.
                if( cb_done != null ) {
                    clientcx.Post( () => cb_done( Base.Status.Success ) );
                }

                // Improver types outside these four cases leave type null, and no analytics event
                // is reported for them.
                var type = default( string );
                switch ( _improverType ) {
                    case Api.PlaylistImproverType.MatchUnavailable: type = "unavailable_match"; break;
                    case Api.PlaylistImproverType.MatchToLibrary: type = "library_match"; break;
                    case Api.PlaylistImproverType.RemoveDuplicates: type = "duplicates_removed"; break;
                    case Api.PlaylistImproverType.UpgradeQuality: type = "upgrade_quality"; break;
                }
                if( type != null ) {
                    EventManager.Instance.Report( new Zalsabex.Analytics.Event {
                        Type = "core.library.playlist_improver.action_completed",
                        Properties = {
                            {"playlist_id", _playlist.PlaylistId},
                            {"playlist_name", _playlist.Name },
                            {"playlist_type", LibraryUtils.PlaylistTypeToAnalytics( _playlist.Type )},
                            {"playlist_improvements_completed_count", replaced_items.Count},
                            {"action", type },
                            {"playlist_item_count_before", item_count_before },
                            {"playlist_item_count_after", _playlist.ItemCount }
                        }
                    } );
                }
            } );
        }

        /// <summary>
        /// Runs on the calling thread rather than through Post, and records only the results that
        /// actually have a replacement item.
        /// </summary>
        public virtual void MarkAsSeen() {
            var pl = (Playlist)_playlist;
            var ids = _improvedItems.Where( x => x.NewItem != null).Select( x => x.PlaylistItemId );
            pl.UpdateSeenImprovementIds( ids );
        }

        /// <summary>
        /// MustBeBetter accepts a candidate only if its playable quality is strictly higher than
        /// the original's. Any accepts the best library track, or any playable translated track.
        /// </summary>
        public enum Mode {
            MustBeBetter, 
            Any
        }
        /// <summary>
        /// Groups the items, looks up the best library track for each recording id, keeps the
        /// accepted ones, and expands them back to one TrackCandidate per original item. It returns
        /// null when any phase is cancelled.
        /// </summary>
        protected async Task<IList<TrackCandidate>> GetLibraryCandidates( 
            IList<PlaylistItem> originalItems, 
            Mode mode,
            PlaylistImproverPassStats stats,
            CancellationToken ctok
            ) {
            // Adds up synchronous time across every phase; the finally block stores it in
            // stats.LibraryMs even on cancellation or an exception.
            var librarySyncMs = 0.0;
            try {
                // Only valid items with a recording id take part. Items sharing the same recording
                // id and playable quality form one group, which gets a single library lookup.
                var groups = await PlaylistCandidateGroups.CreateAsync(
                originalItems,
                item => item.IsValid && item.Track.RecordingId.HasValue,
                item => ( recordingId: item.Track.RecordingId.Value, quality: GetPlayableQuality( item.Track, mode == Mode.MustBeBetter ) ),
                ctok,
                256,
                ms =>
                {
                    stats.ObserveStretch(ms, "library candidate processing");
                    librarySyncMs += ms;
                });
                // A null group set signals cancellation.
                if(groups == null)
                    return null;

                // Used only by the debug dump: it holds each best track that was considered, with
                // a flag saying whether it was accepted.
                var all_library_tracks = new Dictionary<LibraryTrack, bool>();
                var accepted_candidates = new Dictionary<( long recordingId, ulong quality ), LibraryTrack>();
                if(await stats.ForEachChunkAsync(
                    groups.Keys.Count,
                    i =>
                    {
                        var key = groups.Keys[i];
                        var library_tracks = _library.GetTracksByRecordingId(key.recordingId, true).ToList();
                        if(library_tracks.Count <= 0) {
                            if(Log.IsDebugEnabled)
                                Log.WriteDebug( $"no library tracks found for recording id: {key.recordingId}" );
                            return;
                        }

                        // Picks the highest playable quality. On a tie the later track wins,
                        // because t1 is kept only when it is strictly greater.
                        var best_for_id = library_tracks.Aggregate( ( t1, t2 ) => GetPlayableQuality( t1, mode == Mode.MustBeBetter ) > GetPlayableQuality( t2, mode == Mode.MustBeBetter ) ? t1 : t2 );
                        all_library_tracks[best_for_id] = false;
                        // For example, with group quality 3 and a best library track of playable
                        // quality 3, MustBeBetter rejects it while Any accepts it.
                        if( mode == Mode.Any || GetPlayableQuality( best_for_id, mode == Mode.MustBeBetter ) > key.quality) {
                            accepted_candidates.Add( key, best_for_id );
                            all_library_tracks[best_for_id] = true;
                        }
                    },
                    ctok,
                    "library lookup",
                    64,
                    ms => librarySyncMs += ms) == false)
                    return null;

                // Debug rows are flushed in batches of 128, the list's initial capacity. The
                // loop's return value is ignored here, and cancellation is checked right
                // afterwards instead.
                if(Log.IsDebugEnabled) {
                    var libraryTracks = all_library_tracks.Keys.ToList();
                    var rows = new List<string>( 128 );
                    await stats.ForEachChunkAsync(
                        libraryTracks.Count,
                        i =>
                        {
                            var t = libraryTracks[i];
                            rows.Add( $"[accepted={all_library_tracks[t]}] [trackid={t.TrackId}] [title={t.Title}] [contentsource={t.ContentSource}] [format={t.Format}] [quality={t.GetQuality( mode == Mode.MustBeBetter, false )}] [playable quality={GetPlayableQuality( t, mode == Mode.MustBeBetter )}]" );
                            if(rows.Count == rows.Capacity) {
                                Log.WriteDebug( "\nAll library track candidates:\n   " + string.Join( "\n   ", rows ) );
                                rows.Clear();
                            }
                        },
                        ctok,
                        "library candidate debug details",
                        128,
                        ms => librarySyncMs += ms);
                    if(rows.Count > 0)
                        Log.WriteDebug( "\nAll library track candidates:\n   " + string.Join( "\n   ", rows ) );
                }

                if(ctok.IsCancellationRequested)
                    return null;

                // Maps each accepted group key back to every original item index in that group;
                // keys with no accepted track produce no entries.
                var expanded = await groups.ExpandAsync(
                accepted_candidates,
                ctok,
                256,
                ms =>
                {
                    stats.ObserveStretch(ms, "library candidate processing");
                    librarySyncMs += ms;
                });
                if(expanded == null)
                    return null;

                var candidates = new List<TrackCandidate>( expanded.Count );
                if(await stats.ForEachChunkAsync(
                    expanded.Count,
                    i =>
                    {
                        var item = expanded[i];
                        // originalItemIndex indexes into originalItems, which is how each
                        // candidate gets its playlist item id.
                        candidates.Add( new TrackCandidate { PlaylistItemId = originalItems[item.originalItemIndex].PlaylistItemId, Candidate = item.candidate } );
                    },
                    ctok,
                    "library candidate build",
                    observeStretch: ms => librarySyncMs += ms) == false)
                    return null;

                return candidates;
            } finally {
                stats.LibraryMs = librarySyncMs;
            }
        }
        /// <summary>
        /// Groups items by effective track id and playable quality, translates the group ids in one
        /// metadata request, and matches the results to the groups. The callback-based API is
        /// bridged into a Result through a TaskCompletionSource; implicit conversions turn a Status
        /// into a failed Result.
        /// </summary>
        protected async Task<Base.Result<IList<TrackCandidate>>> GetMetadataCandidates( Playlist playlist, IList<PlaylistItem> originalItems,  Mode mode,
            PlaylistImproverPassStats stats,
            CancellationToken ctok) {

            var groups = await PlaylistCandidateGroups.CreateAsync(
            originalItems,
            item => item.IsValid,
            item =>
            {
                // Grouping prefers the Zalsabex track id and falls back to TrackId, so items with
                // the same effective id and the same playable quality share one translate request.
                var trackId = TinySooid.Get(item.Track.TryGetZalsabexTrackId() ?? item.Track.TrackId);
                var playableQuality = GetPlayableQuality(item.Track, mode == Mode.MustBeBetter);
                return (trackId, playableQuality);
            },
            ctok,
            256,
            ms => stats.ObserveStretch(ms, "metadata input grouping"));
            if(groups == null)
                return Base.Status.Canceled;

            // The distinct track id count is recorded only for the quality-upgrade improver.
            if(_improverType == Api.PlaylistImproverType.UpgradeQuality)
                stats.SetDistinctTrackIds( groups.Keys.Count );

            var playlist_lowercase = playlist.Type.ToString().ToLowerInvariant();
            // The playlist type's lowercase name selects the metadata context. "eldelin" uses the
            // recommendation context, and any other name is looked up by key name.
            var servicecx = playlist_lowercase == "eldelin" ? _state.Metadata.RecommendationContext : _state.Metadata.GetContextByKeyName( playlist_lowercase );
            var meta_candidates = new List<TrackCandidate>();
            // Every completion path uses TrySetResult, so only the first outcome counts and any
            // later attempt is ignored.
            var tcs = new TaskCompletionSource<Base.Result<IList<TrackCandidate>>>();
            _state.Metadata.GetTranslatedTrackObjectsForPlaylistImprover( groups.Keys.Select(x => x.trackId), servicecx, _library.LibraryApi.ContentPreferencesString, TranslateMode.Optional, ctok,
                translateresult => {
                    // Any exception thrown by the processing goes to the handler below, which
                    // still completes tcs.
                    PlaylistImproverAsyncWork.Run( async () => {
                        if(translateresult.IsSuccess) {
                            var trackLiteSw = Stopwatch.StartNew();
                            var trackitems = translateresult.Value;
                            var translated_tracks_accepted = new Dictionary<Api.TrackLite, bool>();
                            var j = 0;
                            var chunkSw = new Stopwatch();
                            chunkSw.Start();
                            var translated_tracks = new Dictionary<( Sooid trackId, ulong playableQuality ), Api.TrackLite>();
                            // Matches positionally: j walks the translated results in key order
                            // and moves on only when a result's requestId equals the key's id
                            // string. With keys [a, b, c] and results [a, c], a matches, b is
                            // compared with c and skipped, then c matches.
                            foreach(var ii in groups.Keys) {
                                if(j < trackitems.Count) {
                                    var s = ii.trackId.ToString();
                                    var track = trackitems[j];
                                    var trk = servicecx.GetOrCreateTrackLite( track );
                                    // The track is recorded as not accepted even when its
                                    // requestId does not match the current key; the debug dump
                                    // relies on this.
                                    translated_tracks_accepted[trk] = false;
                                    if(track.requestId == s) {
                                        // With Any the quality test always passes, so only
                                        // IsPlayable decides acceptance.
                                        var true_playable_quality = mode == Mode.MustBeBetter ? GetPlayableQuality( trk, mode == Mode.MustBeBetter ) > ii.playableQuality : true;
                                        if(trk.IsPlayable && true_playable_quality) {
                                            translated_tracks.Add( ii, trk );
                                            translated_tracks_accepted[trk] = true;
                                        }

                                        j++;
                                    }

                                    // After more than 15 ms of work it yields, then checks for
                                    // cancellation and completes with Canceled if it was
                                    // requested.
                                    if(chunkSw.ElapsedMilliseconds > 15) {
                                        stats.ObserveStretch(chunkSw.Elapsed.TotalMilliseconds, "metadata TrackLite loop");
                                        await Task.Yield();
                                        chunkSw.Restart();
                                        if(ctok.IsCancellationRequested) {
                                            Log.WriteInfo( "GetMetadataCandidates: cancelled" );
                                            stats.TrackLiteMs = trackLiteSw.Elapsed.TotalMilliseconds;
                                            stats.ObserveStretch(chunkSw.Elapsed.TotalMilliseconds, "metadata TrackLite loop");
                                            tcs.TrySetResult( Base.Status.Canceled );
                                            return;
                                        }
                                    }
                                }
                            }

                            var expanded = await groups.ExpandAsync(
                                translated_tracks,
                                ctok,
                                256,
                                ms => stats.ObserveStretch(ms, "metadata candidate expansion"));
                            // A null expansion signals cancellation.
                            if(expanded == null) {
                                stats.TrackLiteMs = trackLiteSw.Elapsed.TotalMilliseconds;
                                tcs.TrySetResult( Base.Status.Canceled );
                                return;
                            }

                            if(await stats.ForEachChunkAsync(
                                expanded.Count,
                                i =>
                                {
                                    var item = expanded[i];
                                    meta_candidates.Add( new TrackCandidate { PlaylistItemId = originalItems[item.originalItemIndex].PlaylistItemId, Candidate = item.candidate } );
                                },
                                ctok,
                                "metadata candidate build") == false) {
                                stats.TrackLiteMs = trackLiteSw.Elapsed.TotalMilliseconds;
                                tcs.TrySetResult( Base.Status.Canceled );
                                return;
                            }

                            stats.TrackLiteMs = trackLiteSw.Elapsed.TotalMilliseconds;
                            stats.ObserveStretch(chunkSw.Elapsed.TotalMilliseconds, "metadata TrackLite loop");
                            // The service max quality is taken from the first track recorded,
                            // whether accepted or not, and N/A is printed when there were none.
                            Log.WriteInfo( $"Metadata Track Candidates: ContentPreference={_library.LibraryApi?.ContentPreferencesString} mode={mode} " +
                                $"MD2 Tracks={trackitems.Count} " +
                                $"Tracks={translated_tracks_accepted.Count} " +
                                $"Accepted Tracks={meta_candidates.Count} " +
                                $"Service Max Playable Quality={(translated_tracks_accepted.Count > 0? (object)GetServiceMaxQuality( translated_tracks_accepted.Keys.FirstOrDefault(), mode == Mode.MustBeBetter ) : "N/A")}" );
                            if(Log.IsDebugEnabled) {
                                var translated_tracks_dict = translated_tracks_accepted.Select( x => x.Key ).ToList();
                                var rows = new List<string>( 256 );
                                // Rows are flushed in batches of 256; a cancelled dump completes
                                // the task with Canceled.
                                if(await stats.ForEachChunkAsync(
                                translated_tracks_dict.Count,
                                i =>
                                    {
                                        var track = translated_tracks_dict[i];
                                        rows.Add( $"[accepted={translated_tracks_accepted[track]}] [trackid={track.TrackId}] [track={track.Title}] [contentsource={track.ContentSource}] [format={track.Format}] [quality={track.GetQuality( mode == Mode.MustBeBetter,false )}] [playable quality={GetPlayableQuality( track, mode == Mode.MustBeBetter )}]" );
                                        if(rows.Count == rows.Capacity) {
                                            Log.WriteDebug( "\nAll metadata translated track candidates:\n   " + string.Join( "\n   ", rows ) );
                                            rows.Clear();
                                        }
                                    },
                                    ctok,
                                    "metadata candidate debug details") == false) {
                                    tcs.TrySetResult( Base.Status.Canceled );
                                    return;
                                }

                                if(rows.Count > 0)
                                    Log.WriteDebug( "\nAll metadata translated track candidates:\n   " + string.Join( "\n   ", rows ) );
                            }

                            tcs.TrySetResult( new Base.Result<IList<TrackCandidate>>( meta_candidates ) );
                        } else {
                            // A Canceled translate status is passed through without a warning;
                            // other failure statuses are logged and returned.
                            if(translateresult.Status == Base.Status.Canceled)
                                tcs.TrySetResult( Base.Status.Canceled );
                            else {
                                Log.WriteWarning( $"failed translate request when checking for upgraded quality tracks. status: {translateresult.Status}" );
                                tcs.TrySetResult( translateresult.Status );
                            }
                        }
                    },
                    exception => {
                        // The warning is skipped for OperationCanceledException, and
                        // GetFailureStatus decides whether the result is Canceled or
                        // UnexpectedError.
                        if(!(exception is OperationCanceledException))
                            Log.WriteWarning( $"Failed to process metadata candidates: {exception}" );
                        tcs.TrySetResult( GetFailureStatus( exception, ctok ) );
                    } );
                },
                (network_ms_elapsed, sync_ms_elapsed) => {
                    // Called once per translation batch, adding that batch's network time and
                    // recording its synchronous time.
                    stats.TranslateBatches++;
                    stats.TranslateNetworkSumMs += network_ms_elapsed;
                    stats.ObserveStretch(sync_ms_elapsed, "translation batch owner callback");
                },
                (wall_ms_elapsed, max_in_flight) => {
                    // Called with totals for the whole translation: wall time and the peak number
                    // of requests in flight.
                    stats.TranslateWallMs = wall_ms_elapsed;
                    stats.TranslateMaxInFlight = max_in_flight;
                } );
            return await tcs.Task;
        }
        /// <summary>
        /// Returns the smaller of the track's own quality and its service's cap, so a track of
        /// quality 5 under a service cap of 3 yields 3; a null track yields 0.
        /// </summary>
        protected ulong GetPlayableQuality(Api.TrackLite track, bool ignoreContentSource = false) {
            if (track == null) {
                Log.WriteDebug("GetPlayableQuality called with null track");
                return 0;
            }

            var quality = track.GetQuality( ignoreContentSource );
            quality = Math.Min( quality, GetServiceMaxQuality( track, ignoreContentSource ) );
            return quality;
        }
        /// <summary>
        /// Starts at long.MaxValue, meaning no cap. Services are checked in the order Tidal, Qobuz,
        /// KKBox, and the first one flagged on the track and logged in sets the cap; a
        /// Tidal-and-Qobuz track with Tidal logged out gets Qobuz's cap.
        /// </summary>
        protected ulong GetServiceMaxQuality(Api.TrackLite track, bool ignoreContentSource) {
            var quality = (ulong)long.MaxValue;

            if(track.ContentSource.HasFlag( Api.MediaSource.Tidal ) && _state.Tidal.IsLoggedIn ) {
                quality = _state.Tidal.GetMaximumStreamQuality( ignoreContentSource );
            } else if (track.ContentSource.HasFlag( Api.MediaSource.Qobuz ) && _state.Qobuz.IsLoggedIn) {
                quality = _state.Qobuz.GetMaximumStreamQuality( ignoreContentSource );
            } else if(track.ContentSource.HasFlag( Api.MediaSource.KKBox ) && _state.KKBox.IsLoggedIn) {
                quality = _state.KKBox.GetMaximumStreamQuality( ignoreContentSource );
            }
            
            return quality;
        }
        /// <summary>
        /// Compares qualities with content source taken into account, and returns c1 when both are
        /// equal.
        /// </summary>
        protected TrackCandidate CompareCandidate(TrackCandidate c1, TrackCandidate c2) {
            var q1 = GetPlayableQuality( c1.Candidate );
            var q2 = GetPlayableQuality( c2.Candidate );
            if(q1 > q2)
                return c1;
            if(q2 > q1)
                return c2;
            return c1;
        }

        /// <summary>
        /// Raises the static ChangedEvent with this improver as the argument.
        /// </summary>
        protected void OnChanged() {
            FireEvent( ChangedEvent, h => h( this ) );
        }

        event Action<Api.PlaylistImprover> Api.PlaylistImprover.Changed {
            add => AddHandler( ChangedEvent, value );
            remove => RemoveHandler( ChangedEvent, value );
        }
    }
}
