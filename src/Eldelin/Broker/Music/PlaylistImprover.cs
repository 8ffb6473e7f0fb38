/*
 * Defines an abstract base for playlist improvers, which find better or playable replacement
 * tracks for playlist items and then apply the chosen replacements. Subclasses gather candidates
 * through GetLibraryCandidates, which looks up local library tracks by recording id, or through
 * GetMetadataCandidates, which translates track ids through the metadata service. Both rank tracks
 * with GetPlayableQuality, which caps a track's own quality at the limit of its streaming service.
 * CommitImprovements later pairs each stored improved item with the replacement the user chose,
 * rewrites the playlist, records the seen ids and reports an analytics event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Search.Utils;
using Zalsabex.ServiceProxies.MetadataService2;
using CalriRio;
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Eldelin.Broker.Metadata;
using Zalsabex.Analytics;
using Eldelin.Concurrency;
using Eldelin.Extensions;
using System.Diagnostics;

namespace Eldelin.Broker.Music
{
    public abstract class PlaylistImprover : SharedObject<PlaylistImprover, MediaThread>, Eldelin.Broker.Api.PlaylistImprover
    {
        protected State _state;
        protected Library _library;

        protected Eldelin.Broker.Api.Playlist _playlist;
        protected readonly Logger Log;
        protected PlaylistImproverType _improverType;

        /// <summary>
        /// Exposed through ImproveCount; read through Read like the other fields.
        /// </summary>
        protected int _improveCount;

        /// <summary>
        /// Stored improvements, keyed by PlaylistItemId. Both CommitImprovements and MarkAsSeen
        /// work from this list.
        /// </summary>
        protected IList<ImprovedItem> _improvedItems;

        /// <summary>
        /// Generation counter for GetMetadataCandidates. Each call increments it, and a running
        /// call that finds the value changed stops with Canceled.
        /// </summary>
        protected int _seq;

        public enum Mode
        {
            MustBeBetter, // is the quality of the candidate higher?
            Any, // is it playable?
        }

        /// <summary>
        /// Delivers its result through the callback rather than a return value.
        /// </summary>
        public abstract void CalculateImprovements(ResultCallback<IList<ImprovedItem>> cb_result);

        protected PlaylistImprover(Eldelin.Broker.Api.Playlist playlist, PlaylistImproverType type)
        {
            // Tags every log line with the improver type and the playlist id and name, so output
            // from several improvers can be told apart.
            Log = new Logger(null, "improverdebug", "zalsabex.broker.improver_debug", new[] { "music/improver", $"{type}", $"id={playlist.PlaylistId}", "name=" + playlist.Name }, null, null, false);
        }

        public PlaylistImproverType ImproverType => Read(self => self._improverType);

        public int ImproveCount => Read(self => self._improveCount);

        /// <summary>
        /// Builds a fresh DataList on each read from a snapshot of _improvedItems.
        /// </summary>
        public DataList<Eldelin.Broker.Api.ImprovedItem> ImprovedItems => Read(self => self._improvedItems.Select<ImprovedItem, Eldelin.Broker.Api.ImprovedItem>(x => x)
                                                                                    .ToDataList());

        public virtual void CommitImprovements(IList<Eldelin.Broker.Api.ImprovedItem> replaced_items, ResultCallback cb_done)
        {
            // The work runs inside Post. The completion callback is posted back through the
            // supplied client context rather than invoked inline.
            Post(clientcx =>
            {
                // The item count is captured before any replacement so that analytics can report
                // the count before and after.
                var changecount = _playlist.ItemCount;
                Log.WriteInfo($"Comitting {replaced_items.Count} improvements to playlist");
                if (Log.IsDebugEnabled)
                {
                    foreach (var replaced in replaced_items)
                        Log.WriteDebug($"   [pliimprover] [oldpli={replaced.OldItem?.PlaylistItemId} oldtitle={replaced.OldItem?.Track?.Title}] -> [newpli={replaced.NewItem?.PlaylistItemId} newtitle={replaced.NewItem?.Track?.Title}]");
                }
                // ToDictionary throws if two chosen replacements share a PlaylistItemId. Items the
                // caller did not pass are absent here and keep their old track below.
                var replaced_dictionary = replaced_items.ToDictionary(x => x.PlaylistItemId, y => y.NewItem);

                var playlist = (Playlist)_playlist;

                var validItemIds = playlist.Items.Select(x => x.PlaylistItemId);
                // Keeps only improvements whose old item is still in the playlist, so items
                // removed since the calculation are ignored.
                var new_items_to_add = _improvedItems.Where(x => validItemIds.Contains(x.OldItem.PlaylistItemId));

                // old_items and new_items come from the same filtered sequence in the same order,
                // so index i of one pairs with index i of the other.
                var old_items = new_items_to_add.Select(x => x.OldItem).ToList();
                var new_items = new_items_to_add.Select(x =>
                {
                    // An unchosen improvement maps to its own old item. For stored items A and B
                    // where only A was chosen, the lists are [A.old, B.old] and [A.new, B.old].
                    return replaced_dictionary.TryGetValue(x.PlaylistItemId, out var new_item) ? new_item : x.OldItem;
                }).ToList();

                _library.PlaylistManager.ReplaceTracksForMobile(playlist, old_items.Select(x => (PlaylistItem)x).ToList(), new_items.Select(x => (PlaylistItem)x).ToList());

                var seenIds = new_items.Select(x => x.PlaylistItemId)
                    .Distinct();
                // Marks every surviving item id as seen, including items left unchanged, so they
                // are not offered again.
                playlist.UpdateSeenImprovementIds(seenIds);

                // The callback fires before the analytics event is built, so the caller is not
                // delayed by reporting.
                if (cb_done != null)
                    clientcx.Post(() => cb_done(Status.Success));

                // report action completed to analytics
                string action = null;
                // Only these four improver types map to an action name. Any other type leaves
                // action null and nothing is reported.
                switch (_improverType)
                {
                    case PlaylistImproverType.Unavailable:
                    {
                        action = "unavailable_match";
                        break;
                    }
                    case PlaylistImproverType.LibraryTracks:
                    {
                        action = "library_match";
                        break;
                    } 
                    case PlaylistImproverType.Duplicates:
                    {
                        action = "duplicates_removed";
                        break;
                    }
                    case PlaylistImproverType.Quality:
                    {
                        action = "upgrade_quality";
                        break;
                    }
                }

                if (action != null)
                {
                    var analyticsEvent = new Zalsabex.Analytics.Event
                    {
                        Type = "core.library.playlist_improver.action_completed",
                        Properties =
                        {
                            { "playlist_id", _playlist.PlaylistId },
                            { "playlist_name", _playlist.Name },
                            { "playlist_type", LibraryUtils.PlaylistTypeToAnalytics(_playlist.Type) },
                            { "playlist_improvements_completed_count", replaced_items.Count },
                            { "action", action },
                        }
                    };
                    // A count without a value is reported as null rather than zero.
                    analyticsEvent.Properties.Add("playlist_item_count_before", changecount.HasValue ? (PropertyValue)changecount.Value : null);
                    var countafter = _playlist.ItemCount;
                    analyticsEvent.Properties.Add("playlist_item_count_after", countafter.HasValue ? (PropertyValue)countafter.Value : null);
                    EventManager.Instance.Report(analyticsEvent);
                }
            });
        }

        public virtual void MarkAsSeen()
        {
            // Unlike CommitImprovements, this runs directly and does not go through Post.
            var playlist = (Playlist)_playlist;
            // Only items that have a replacement are recorded as seen.
            var migratedIds = _improvedItems.Where(x => x.NewItem != null)
                .Select(x => x.PlaylistItemId);
            playlist.UpdateSeenImprovementIds(migratedIds);
        }

        /// <summary>
        /// Returns at most one candidate per original item: the best library track with the same
        /// recording id, provided it passes IsValidLibraryCandidate.
        /// </summary>
        protected IList<TrackCandidate> GetLibraryCandidates(IList<PlaylistItem> originalItems, Mode mode)
        {
            var candidates = new List<TrackCandidate>();
            // Used only for the debug log; it maps each chosen track to whether it was accepted.
            var all_library_tracks = new Dictionary<LibraryTrack, bool>();
            
            foreach(var item in originalItems)
            {
                // Items that are invalid or have no recording id cannot be matched and are
                // skipped.
                if (!item.IsValid || item.Track.RecordingId == null)
                {
                    Log.WriteDebug($"skipping invalid track for library candidate: {item?.Track?.TrackId} [isvalid={item?.IsValid}] [recordingid={item?.Track?.RecordingId}]");
                    continue;
                }

                var library_tracks = _library.GetTracksByRecordingId(item.Track.RecordingId, true).ToList();
                // no library tracks found for this file
                if (library_tracks.Count <= 0)
                {
                    Log.WriteDebug($"no library tracks found for recording id: {item.Track.RecordingId}");
                    continue;
                }

                // determine best library track
                var chosen = library_tracks.Aggregate((t1, t2) => GetPlayableQuality(t1, mode == Mode.MustBeBetter) > GetPlayableQuality(t2, mode == Mode.MustBeBetter) ? t1 : t2);

                // add to all library track dictionary with validity flag set to false
                all_library_tracks[chosen] = false;

                // validate candidate and if valid, add as candidate and update dictionary validity flag
                if( IsValidLibraryCandidate(item.Track, chosen, mode) )
                {
                    candidates.Add(new TrackCandidate
                    {
                        PlaylistItemId = item.PlaylistItemId,
                        Candidate = chosen
                    });
                    all_library_tracks[chosen] = true;
                }
            }

            if (Log.IsDebugEnabled)
            {
                Log.WriteDebug("\nAll library track candidates:\n   " +
                    all_library_tracks.Keys
                       .Select(x => $"[accepted={all_library_tracks[x]}] [trackid={x.TrackId}] [title={x.Title}] [contentsource={x.ContentSource}] [format={((TrackLite)x).Format}] [quality={((ISortableTrack)x).GetQuality(mode == Mode.MustBeBetter, false)}] [playable quality={GetPlayableQuality(x, mode == Mode.MustBeBetter)}]")
                       .Join("\n   "));
            }

            return candidates;
        }

        /// <summary>
        /// In Any mode every track passes. In MustBeBetter mode the new track must be strictly
        /// better: old 3 and new 3 is rejected, old 3 and new 4 is accepted.
        /// </summary>
        protected bool IsValidLibraryCandidate(TrackLite oldtrack, TrackLite newtrack, Mode mode)
        {
            var oldquality = GetPlayableQuality(oldtrack, mode == Mode.MustBeBetter);
            var newquality = GetPlayableQuality(newtrack, mode == Mode.MustBeBetter);
            if (mode == Mode.MustBeBetter)
            {
                if (oldquality >= newquality)
                {
                    return false;
                }
            }
            return true;
        }
    
        protected async Task<Result<IList<TrackCandidate>>> GetMetadataCandidates(Playlist playlist, IList<PlaylistItem> originalItems, Mode mode)
        {
            // idx counts every item, including invalid ones, so the second tuple value is the
            // item's position in originalItems.
            int idx = 0;
            // Each tuple holds the playlist item id, its position, the id to translate, and the
            // original track's playable quality for later comparison.
            var idx_ids_to_translate = new List<(long, int, Sooid, ulong)>();
            foreach (var item in originalItems)
            {
                if (item.IsValid)
                {
                    var itemsooid = item.Track.TryGetZalsabexTrackId() ?? item.Track.TrackId;
                    idx_ids_to_translate.Add( (item.PlaylistItemId, idx, TinySooid.Get(itemsooid), GetPlayableQuality(item.Track, mode == Mode.MustBeBetter)) );
                }
                idx++;
            }
            // Claims a new generation. A later call replaces it and makes this one cancel at its
            // next yield.
            var seq = ++_seq;
            var format = playlist.Type.ToString().ToLowerInvariant();
            // The "eldelin" playlist type uses the recommendation context. Other types use the
            // context named by the lowercased type.
            var servicecx = format == "eldelin" ? _state.Metadata.RecommendationContext : _state.Metadata.GetContextByKeyName(format);
            var meta_candidates = new List<TrackCandidate>();
            var tcs = new TaskCompletionSource<Result<IList<TrackCandidate>>>(); 
            // The callback result is bridged to an awaitable through tcs. Every branch below sets
            // it once: with candidates, with Canceled, or with UnexpectedError.
            _state.Metadata.GetTranslatedTrackObjects(idx_ids_to_translate.Select(x => x.Item3), servicecx, _library.LibraryApi.ContentPreferencesString, TranslateMode.restrictAccess, async translateresult =>
            {
                if (translateresult.IsSuccess)
                {
                    var translated_tracks   = translateresult.Value;
                    var translated_tracks_accepted = new Dictionary<TrackLite, bool>();
                    int result_idx = 0;
                    var sw = new Stopwatch();
                    sw.Start();
                    // Walks requests and results in parallel. result_idx advances only when a
                    // result's requestId matches the request's ticket. For requests A, B and C
                    // with results [A, C], A matches, B is skipped while C waits, then C matches.
                    foreach (var idx_data in idx_ids_to_translate)
                    {
                        var ticket = idx_data.Item3.ToString();
                        if (result_idx < translated_tracks.Count)
                        {
                            var resultticket = translated_tracks[result_idx];
                            var track = servicecx.GetOrCreateTrackLite(resultticket);
                            // Every inspected result is logged as rejected unless it is accepted
                            // below, even when its requestId does not match.
                            translated_tracks_accepted[track] = false;

                            if (resultticket.requestId == ticket)
                            {
                                // In Any mode only IsPlayable is checked. In MustBeBetter mode the
                                // translated quality must strictly exceed the quality recorded for
                                // the original.
                                var isbetter = mode == Mode.MustBeBetter ? GetPlayableQuality(track, mode == Mode.MustBeBetter) > idx_data.Item4 : true;
                                if (track.IsPlayable && isbetter)
                                {
                                    meta_candidates.Add(new TrackCandidate
                                    {
                                        PlaylistItemId = idx_data.Item1,
                                        Candidate = track
                                    });
                                    translated_tracks_accepted[track] = true; // for logging
                                }

                                result_idx += 1;
                            }

                            // After about 15 ms of matching, the loop yields so other work can
                            // run. Cancellation is checked only at these yield points.
                            if (sw.ElapsedMilliseconds > 15)
                            {
                                await Task.Yield();
                                sw.Restart();

                                if (seq != _seq)
                                {
                                    Log.WriteInfo("GetMetadataCandidates: cancelled");
                                    tcs.SetResult(Status.Canceled);
                                    return;
                                }
                            }
                        }
                    }
                    Log.WriteInfo($"Metadata Track Candidates: " +
                        $"ContentPreference={_library.LibraryApi?.ContentPreferencesString} " +
                        $"mode={mode} " +
                        $"MD2 Tracks={translated_tracks.Count} " +
                        $"Tracks={translated_tracks_accepted.Count} " +
                        $"Accepted Tracks={meta_candidates.Count} " +
                        $"Service Max Playable Quality={(translated_tracks_accepted.Count > 0 ? (object)GetServiceMaxQuality(translated_tracks_accepted.Keys.FirstOrDefault(), mode == Mode.MustBeBetter) : "N/A")}");
                    if (Log.IsDebugEnabled)
                    {
                        Log.WriteDebug("\nAll metadata translated track candidates:\n   " +
                            translated_tracks_accepted.Keys
                               .Select(x => $"[accepted={translated_tracks_accepted[x]}] [trackid={x.TrackId}] [track={x.Title}] [contentsource={x.ContentSource}] [format={x.Format}] [quality={((ISortableTrack)x).GetQuality(mode == Mode.MustBeBetter, false)}] [playable quality={GetPlayableQuality(x, mode == Mode.MustBeBetter)}]")
                               .Join("\n   "));
                    }
                    tcs.SetResult(new Result<IList<TrackCandidate>>(meta_candidates));
                }
                else
                {
                    Log.WriteWarning($"failed translate request when checking for upgraded quality tracks. status: {translateresult.Status}");
                    // A translate failure produces no candidates.
                    tcs.SetResult(Status.UnexpectedError);
                }
            });
            return await tcs.Task;
        }

        /// <summary>
        /// Returns the track's quality capped by its service's maximum stream quality. A track of
        /// quality 9 on a service capped at 6 gives 6. A null track gives 0 and so loses every
        /// strict comparison.
        /// </summary>
        protected ulong GetPlayableQuality(TrackLite track, bool ignoreContentSource=false)
        {
            if (track == null)
            {
                Log.WriteDebug("GetPlayableQuality called with null track");
                return 0;
            }
            var maxquality = GetServiceMaxQuality(track, ignoreContentSource);
            return Math.Min(((ISortableTrack)track).GetQuality(ignoreContentSource, false), maxquality);
        }

        protected ulong GetServiceMaxQuality(TrackLite track, bool ignoreContentSource)
        {
            // With no logged-in matching service, the cap is long.MaxValue and the track's own
            // quality is used unchanged.
            var maxquality = (ulong)long.MaxValue;
            // The services are checked in this fixed order. A source flag whose service is not
            // logged in falls through to the next check, and the first logged-in match sets the
            // cap.
            if (track.ContentSource.HasFlag(MediaSource.Tidal) && _state.Tidal.IsLoggedIn)
            {
                maxquality = _state.Tidal.GetMaximumStreamQuality(ignoreContentSource);
            }
            else if (track.ContentSource.HasFlag(MediaSource.Qobuz) && _state.Qobuz.IsLoggedIn)
            {
                maxquality = _state.Qobuz.GetMaximumStreamQuality(ignoreContentSource);
            }
            else if (track.ContentSource.HasFlag(MediaSource.KKBox) && _state.KKBox.IsLoggedIn)
            {
                maxquality = _state.KKBox.GetMaximumStreamQuality(ignoreContentSource);
            }
            return maxquality;
        }

        /// <summary>
        /// Unlike the Aggregate in GetLibraryCandidates, ties keep the first argument. It uses the
        /// default ignoreContentSource of false, so the content source always counts here.
        /// </summary>
        protected TrackCandidate CompareCandidate(TrackCandidate c1, TrackCandidate c2)
        {
            var c1quality = GetPlayableQuality(c1.Candidate);
            var c2quality = GetPlayableQuality(c2.Candidate);

            if (c1quality > c2quality)
            {
                return c1;
            }
            if (c2quality > c1quality)
            {
                return c2;
            }

            return c1;
        }

        /// <summary>
        /// Static, so a single event object is shared by every improver instance. Each handler
        /// receives the instance that fired it.
        /// </summary>
        static Event<Action<Eldelin.Broker.Api.PlaylistImprover>> ChangedEvent = new Event<Action<Eldelin.Broker.Api.PlaylistImprover>>();

        /// <summary>
        /// Explicit interface event that routes subscription through the base class's AddHandler
        /// and RemoveHandler.
        /// </summary>
        event Action<Eldelin.Broker.Api.PlaylistImprover> Eldelin.Broker.Api.PlaylistImprover.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Subclasses call this to notify subscribers that this improver has changed.
        /// </summary>
        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }
    }
}
