/*
 * Turns a media selection into playlist items and uses those items to check for duplicates, to
 * insert into a playlist or to create a new playlist. A selection can be media ids, albums,
 * tracks, works, performances, performers or composers. The playback manager resolves the
 * selection into track media asynchronously, and each result is wrapped as a PlaylistItem. Most
 * public entry points queue their work with Post and hand results back through clientcx.Post, so
 * the caller's callback runs in its own context. Duplicate checking and duplicate filtering
 * compare items by a shared stable track id. The file also moves items, forwards playlist improver
 * requests and builds test smart playlists for the most active profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Analytics;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Logging;
using Zalsabex.Media;
using Zalsabex.Platform;
using Zalsabex.Storage;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Eldelin.Broker.Music;
using Status = Base.Status;

namespace Zalsabex.Broker.Music
{
    public partial class PlaylistManagerV2 : SharedObject<PlaylistManagerV2, MediaThread>, Api.Playlists, IPlaylistManager
    {
        /// <summary>
        /// Converts resolved media by taking each TrackMedia's Track and wrapping it in a new
        /// PlaylistItem bound to the library environment, keeping the input order.
        /// </summary>
        private List<PlaylistItem> _GetPlaylistItems(IEnumerable<TrackMedia> mediaitems) => mediaitems.Select(x => x.Track).Select(x => new PlaylistItem(_library.Env, x)).ToList();
        /// <summary>
        /// Each async overload below asks the playback manager to build tracks with Sooid.Empty and
        /// then maps them through the synchronous overload above. A failed result reaches cb_items
        /// as an empty list, so callers carry on with zero items instead of receiving an error
        /// status.
        /// </summary>
        private void _GetPlaylistItems(IList<long> mediaids, Callback<IList<PlaylistItem>> cb_items)
        {
            _state.PlaybackManager.CreateTracks(Sooid.Empty, mediaids.ToList(), (result) =>
            {
                if (result.IsSuccess) cb_items(_GetPlaylistItems(result.Value));
                else cb_items(Array.Empty<PlaylistItem>());
            });
        }
        private void _GetPlaylistItems(IList<AlbumBase> albums, Callback<IList<PlaylistItem>> cb_items)
        {
            _state.PlaybackManager.CreateTracksFromAlbums(Sooid.Empty, albums.ToList(), (result) =>
            {
                if (result.IsSuccess) cb_items(_GetPlaylistItems(result.Value));
                else cb_items(Array.Empty<PlaylistItem>());
            });
        }
        private void _GetPlaylistItems(IList<TrackBase> tracks, Callback<IList<PlaylistItem>> cb_items)
        {
            _state.PlaybackManager.CreateTracksFromTracks(Sooid.Empty, tracks.ToList(), (result) =>
            {
                if (result.IsSuccess) cb_items(_GetPlaylistItems(result.Value));
                else cb_items(Array.Empty<PlaylistItem>());
            });
        }
        private void _GetPlaylistItems(IList<WorkBase> works, Callback<IList<PlaylistItem>> cb_items)
        {
            _state.PlaybackManager.CreateTracksFromWorks(Sooid.Empty, works.ToList(), (result) =>
            {
                if (result.IsSuccess) cb_items(_GetPlaylistItems(result.Value));
                else cb_items(Array.Empty<PlaylistItem>());
            });
        }
        private void _GetPlaylistItems(IList<PerformanceBase> performances, Callback<IList<PlaylistItem>> cb_items)
        {
            _state.PlaybackManager.CreateTracksFromPerformances(Sooid.Empty, performances.ToList(), (result) =>
            {
                if (result.IsSuccess) cb_items(_GetPlaylistItems(result.Value));
                else cb_items(Array.Empty<PlaylistItem>());
            });
        }
        /// <summary>
        /// Performers and composers share one element type, and the flag picks the manager call:
        /// true resolves them as composers and false resolves them as performers.
        /// </summary>
        private void _GetPlaylistItems(IList<PerformerBase> performers, Callback<IList<PlaylistItem>> cb_items, bool treat_performers_as_composers)
        {
            if (treat_performers_as_composers)
            {
                _state.PlaybackManager.CreateTracksFromComposers(Sooid.Empty, performers.ToList(), (result) =>
                {
                    if (result.IsSuccess) cb_items(_GetPlaylistItems(result.Value));
                    else cb_items(Array.Empty<PlaylistItem>());
                });
            }
            else
            {
                _state.PlaybackManager.CreateTracksFromPerformers(Sooid.Empty, performers.ToList(), (result) =>
                {
                    if (result.IsSuccess) cb_items(_GetPlaylistItems(result.Value));
                    else cb_items(Array.Empty<PlaylistItem>());
                });
            }
        }

        /// <summary>
        /// The stable id prefers the track's ZalsabexTrackId, then the item's own TrackId, then the
        /// track's TrackId, so duplicate checks compare the same kind of id across items built in
        /// different ways. It is null only when all three are null, and such items are never
        /// counted or removed as duplicates.
        /// </summary>
        private static long? _GetStableTrackId(TrackLite track, long? itemTrackId) => track?.ZalsabexTrackId ?? itemTrackId ?? track?.TrackId;

        /// <summary>
        /// Gives the same verdict as _FilterDuplicates but only counts, without removing. Example:
        /// the playlist holds id 5 and the selection resolves to ids 5, 7, 7. The first 5 is a
        /// playlist duplicate, the first 7 is new and the second 7 is a source duplicate. The
        /// result is TotalTrackCount 3, DuplicateTrackCount 2 and DuplicateSource Both.
        /// </summary>
        private void _CheckDuplicates(Api.Playlist apiplaylist, List<PlaylistItem> resolved_items, ResultCallback<Api.PlaylistDuplicateCheckResult> cb_result)
        {
            var existing_ids = new HashSet<long>();
            // A null playlist leaves existing_ids empty, so only repeats within the selection can
            // be reported.
            if (apiplaylist is { })
            {
                foreach (var item in ((Playlist)apiplaylist).Items)
                {
                    if (_GetStableTrackId(item.Track, item.TrackId) is { } track_id) existing_ids.Add(track_id);
                }
            }
            // The total counts every resolved item, including items with no stable id, which are
            // never counted as duplicates.
            int total_track_count = resolved_items.Count;
            int duplicate_track_count = 0;
            bool has_existing_playlist_duplicates = false;
            bool has_source_duplicates = false;
            var seen_track_ids = new HashSet<long>();
            foreach (var item in resolved_items)
            {
                if (_GetStableTrackId(item.Track, item.TrackId) is { } track_id)
                {
                    bool is_existing_playlist_duplicate = existing_ids.Contains(track_id);
                    // HashSet.Add returns false when the id was already present, so this both
                    // records the id and detects a repeat in the selection. The same item can
                    // count as a playlist duplicate and a source duplicate, but it adds only one
                    // to the count.
                    bool is_source_duplicate = !seen_track_ids.Add(track_id);
                    if (is_existing_playlist_duplicate || is_source_duplicate)
                    {
                        duplicate_track_count++;
                        has_existing_playlist_duplicates |= is_existing_playlist_duplicate;
                        has_source_duplicates |= is_source_duplicate;
                    }
                }
            }
            var duplicate_source = Api.DuplicateSource.None;
            // Both takes precedence, then Playlist, then Selection. None remains when no duplicate
            // was found.
            if (has_existing_playlist_duplicates && has_source_duplicates) duplicate_source = Api.DuplicateSource.Both;
            else if (has_existing_playlist_duplicates) duplicate_source = Api.DuplicateSource.Playlist;
            else if (has_source_duplicates) duplicate_source = Api.DuplicateSource.Selection;
            cb_result(new Api.PlaylistDuplicateCheckResult { TotalTrackCount = total_track_count, DuplicateTrackCount = duplicate_track_count, DuplicateSource = duplicate_source });
        }

        public void CheckDuplicate(PlaylistDuplicateCheckParameters parameters, ResultCallback<PlaylistDuplicateCheckResult> cb_result)
        {
            Post((clientcx) =>
            {
                // Delivers the duplicate result through clientcx.Post, so cb_result runs in the
                // caller's context and not on the thread that resolved the items.
                Callback<IList<PlaylistItem>> _check_duplicates = (items) => _CheckDuplicates(parameters.Playlist, items.ToList(), (res) => clientcx.Post(() => cb_result(res)));
                // Only the first non-null selection field is used, in the order media ids,
                // performers, composers, performances, playlists. If none is set, cb_result
                // receives InvalidArgument directly inside the posted work, without clientcx.Post.
                if (parameters.MediaIds is { }) _GetPlaylistItems(parameters.MediaIds.ToList(), _check_duplicates);
                else if (parameters.Performers is { }) _GetPlaylistItems(parameters.Performers.ToList(), _check_duplicates, false);
                else if (parameters.Composers is { }) _GetPlaylistItems(parameters.Composers.ToList(), _check_duplicates, true);
                else if (parameters.Performances is { }) _GetPlaylistItems(parameters.Performances.ToList(), _check_duplicates);
                else if (parameters.Playlists is { }) _GetPlaylistItems(parameters.Playlists.ToList(), _check_duplicates);
                else cb_result(Status.InvalidArgument);
            });
        }

        /// <summary>
        /// Keeps only items whose stable id is neither already in the playlist nor earlier in the
        /// selection. Items with no stable id are always kept. With playlist id 5 and selection 5,
        /// 7, 7, only the first 7 remains, and the order of the kept items is unchanged.
        /// </summary>
        private List<PlaylistItem> _FilterDuplicates(Api.Playlist apiplaylist, IList<PlaylistItem> resolved_items)
        {
            // Unlike _CheckDuplicates, this casts without a null check, so the playlist must be
            // the concrete Playlist type and must not be null.
            var p = (Playlist)apiplaylist;
            var existing_ids = new HashSet<long>();
            foreach (var item in p.Items)
            {
                if (_GetStableTrackId(item.Track, item.TrackId) is { } track_id) existing_ids.Add(track_id);
            }
            var seen_ids = new HashSet<long>();
            return resolved_items.Where(item =>
            {
                if (_GetStableTrackId(item.Track, item.TrackId) is not { } track_id) return true;
                if (existing_ids.Contains(track_id)) return false;
                return seen_ids.Add(track_id);
            }).ToList();
        }

        private void _InsertWithParameters(Api.Playlist apiplaylist, PlaylistInsertionParameters parameters, IList<PlaylistItem> resolved_items, ClientContext clientcx, ResultCallback<PlaylistInsertionResult> cb_result)
        {
            // Duplicates are filtered only when ExcludeDuplicates is exactly true. Null parameters
            // or a null flag insert every resolved item.
            var filtered = parameters?.ExcludeDuplicates == true ? _FilterDuplicates(apiplaylist, resolved_items) : (IList<PlaylistItem>)resolved_items;
            // Insertion always appends at the end with no reference item, and the result goes back
            // through the client context.
            _FinishInsert(apiplaylist, filtered, InsertionPoint.End, null, (res) => clientcx.Post(() => cb_result(res)));
        }

        public void InsertMediaUnified(Api.Playlist apiplaylist, PlaylistInsertionParameters parameters, ResultCallback<PlaylistInsertionResult> cb_result)
        {
            // The copy analytics event is sent at once on the calling thread, one event per
            // editorial playlist in the selection, before the insertion is queued. No event is
            // sent when either Playlists or Profile is null.
            if (parameters.Playlists is not null && parameters.Profile is not null)
            {
                foreach (var playlist in parameters.Playlists)
                {
                    if (playlist is ZalsabexEditorialPlaylist)
                    {
                        Zalsabex.Analytics.EventManager.Instance.Report(new[] { new Zalsabex.Analytics.Event()
                        {
                            Type = "core.music.zalsabex_playlist_copied_to_library",
                            Properties =
                                {
                                    { "profile_id", parameters.Profile.ProfileId.GuidData.ToString() },
                                    { "zalsabex_playlist_name", playlist.Name },
                                    { "zalsabex_playlist_id", playlist.PlaylistId.ToString() }
                                }
                        } });
                    }
                }
            }
            Post((clientcx) =>
            {
                Callback<IList<PlaylistItem>> _insert = (items) => _InsertWithParameters(apiplaylist, parameters, items.ToList(), clientcx, cb_result);
                // Uses the same source precedence as CheckDuplicate: media ids, performers,
                // composers, performances, then playlists. If no source is set, the result is
                // InvalidArgument.
                if (parameters.MediaIds != null) _GetPlaylistItems(parameters.MediaIds.ToList(), _insert);
                else if (parameters.Performers != null) _GetPlaylistItems(parameters.Performers.ToList(), _insert, false);
                else if (parameters.Composers != null) _GetPlaylistItems(parameters.Composers.ToList(), _insert, true);
                else if (parameters.Performances != null) _GetPlaylistItems(parameters.Performances.ToList(), _insert);
                else if (parameters.Playlists != null) _GetPlaylistItems(parameters.Playlists.ToList(), _insert);
                else cb_result(Status.InvalidArgument);
            });
        }

        public void GeneratePlaylistImprover(Api.Playlist apiplaylist, ResultCallback cb_result)
        {
            // A read-only playlist, or one that is not the concrete Playlist type, has no improver,
            // so the caller gets InvalidOperation.
            if (apiplaylist is not Playlist playlist || apiplaylist.IsReadOnly)
            {
                cb_result(Status.InvalidOperation);
                return;
            }

            playlist.GeneratePlaylistImprover(cb_result);
        }

        public void ReleasePlaylistImprover(Api.Playlist apiplaylist, ResultCallback cb_result)
        {
            // Release uses the same guard as Generate, so read-only or non-concrete playlists get
            // InvalidOperation without any call into the playlist.
            if (apiplaylist is not Playlist playlist || apiplaylist.IsReadOnly)
            {
                cb_result(Status.InvalidOperation);
                return;
            }

            playlist.ReleasePlaylistImprover(cb_result);
        }

        public void MoveItems(Api.Playlist apiplaylist, IEnumerable<Api.PlaylistItem> items, InsertionPoint insertionpoint, Api.PlaylistItem relative_to_item, ResultCallback cb_done)
        {
            // Smart playlists are rejected on the calling thread before any work is queued, and
            // the callback receives InvalidOperation at once.
            if (apiplaylist.Type == PlaylistType.Smart)
            {
                cb_done(Status.InvalidOperation);
                return;
            }

            Post((clientcx) =>
            {
                var p = (Playlist)apiplaylist;
                // Moving is done by removing the items by playlist item id and then inserting the
                // removed items back at the requested point. This keeps the moved items in the
                // order RemoveItems returns them.
                var ids = items.Select(x => x.PlaylistItemId).ToList();
                p.Items.Where(x => x.TrackId is not null).Select(x => TinySooid.Get(x.TrackId.Value)).ToList();
                var removed_items = p.RemoveItems(_library.Env, ids);
                // A null relative_to_item passes a null reference id, so the insertion point alone
                // decides where the items go.
                p.InsertItems(_library.Env, insertionpoint, relative_to_item?.PlaylistItemId, removed_items);
                // The timestamp is updated after the reorder so that the playlist records the
                // change. The optional cb_done is then invoked with Success through the client
                // context.
                p.SetTimestamp();
                if (cb_done is not null)
                {
                    clientcx.Post(() => cb_done(Status.Success));
                }
            });
        }

        public void CreatePlaylist(Api.Profile profile, string name, string description, bool overwrite_on_duplicate_name, ResultCallback<Api.Playlist> cb_result = null)
        {
            Post((clientcx) =>
            {
                // Creates an empty playlist by passing no items to the shared private
                // CreatePlaylist inside the posted work.
                CreatePlaylist(profile, name, description, Array.Empty<PlaylistItem>(), cb_result, overwrite_on_duplicate_name);
            });
        }

        public void CreatePlaylistFromMediaIds(Api.Profile profile, string name, string description, bool overwrite_on_duplicate_name, IEnumerable<long> mediaids, ResultCallback<Api.Playlist> cb_result)
        {
            Post((clientcx) =>
            {
                // Resolution is asynchronous, so the playlist is created only inside the callback.
                // A failed lookup still creates the playlist, but with no items.
                _GetPlaylistItems(mediaids.ToList(), (resolved_items) =>
                {
                    CreatePlaylist(profile, name, description, resolved_items.ToList(), cb_result, overwrite_on_duplicate_name);
                });
            });
        }

        public void CreatePlaylistFromPlaylist(Api.Profile profile, string name, string description, bool overwrite_on_duplicate_name, Api.Playlist apiplaylist, ResultCallback<Api.Playlist> cb_result)
        {
            Post((clientcx) =>
            {
                var p = (Playlist)apiplaylist;
                // The source playlist's item objects are handed directly to creation. The source
                // must be the concrete Playlist type for the cast to succeed.
                CreatePlaylist(profile, name, description, p.Items, cb_result, overwrite_on_duplicate_name);
            });
        }

        public void CreatePlaylistFromZone(Api.Profile profile, string name, string description, bool overwrite_on_duplicate_name, Api.Zone zone, ResultCallback<Api.Playlist> cb_result)
        {
            Post((clientcx) =>
            {
                Zone z = _state.Transport.GetZone(zone.ZoneId);
                if (z is not null)
                {
                    // The zone's queue items are copied on the transport thread, so the source list
                    // is not read while the zone changes it.
                    z.Queue.GetItems(queueitems =>
                    {
                        // Each queue item can hold several tracks, so they are flattened in queue
                        // order, reduced to their TrackBase and resolved again into playlist
                        // items.
                        _GetPlaylistItems(queueitems.Value.SelectMany(x => x.Tracks).Select(x => x.Track).ToList<TrackBase>(), (resolved_items) =>
                        {
                            CreatePlaylist(profile, name, description, resolved_items.ToList(), cb_result, overwrite_on_duplicate_name);
                        });
                    });
                }
            });
        }

        /// <summary>
        /// Creates a user playlist of the given items on the calling (media) thread. A name that a
        /// playlist of this profile already has gives Status.Duplicate unless
        /// overwrite_on_duplicate_name replaces that playlist; the callback is optional.
        /// </summary>
        private void CreatePlaylist(Api.Profile profile, string name, string description, IEnumerable<PlaylistItem> items, ResultCallback<Api.Playlist> cb_result, bool overwrite_on_duplicate_name)
        {
            // A false result from the name check reports Duplicate through the optional callback,
            // and no playlist is created.
            if (!_HandleNameDuplicate(profile, PlaylistType.Eldelin, name, overwrite_on_duplicate_name))
            {
                cb_result?.Invoke(new Result<Api.Playlist>(Status.Duplicate));
                return;
            }

            // The profile must be the concrete Profile type. The new playlist is always of type
            // Eldelin, and its result is passed back as a success.
            var ret = CreatePlaylist((Profile)profile, PlaylistType.Eldelin, name, description, items);
            cb_result?.Invoke(new Result<Api.Playlist>(ret));
        }

        /// <summary>
        /// Builds smart playlists for the profile with the most recorded plays and then loads each
        /// playlist that was created.
        /// </summary>
        private void CreateTestSmartPlaylists(Library library)
        {
            var plays = library.ProfileDb.LoadPlays();
            var profile_plays = new Dictionary<Guid, int>();
            // Counts plays per profile id. A missing key starts at zero, so the first play of a
            // profile stores 1.
            foreach (var play in plays)
            {
                if ( !profile_plays.TryGetValue(play.ProfileId, out var count))
                {
                    count = 0;
                }

                count++;
                profile_plays[play.ProfileId] = count;
            }

            Guid profile_id = new();
            int max_play_count = 0;
            foreach (var kvp in profile_plays)
            {
                // The strict greater-than keeps the first profile reached when counts tie. With no
                // plays at all, profile_id keeps its default value.
                if (kvp.Value > max_play_count)
                {
                    profile_id = kvp.Key;
                    max_play_count = kvp.Value;
                }
            }

            var profile = (Profile)library.State.Accounts.GetProfile(new Sooid(SooidType.Profile, profile_id));

            var p = new Api.GetGenreParameters()
            {
                IncludeHidden = true,
            };

            var playlist_list = new List<Playlist>();

            if (library.Index.TryGetToplevelGenres(p, out var genres))
            {
                int i = 0;
                // A single counter i decides both the genre mode parity and the creation limits.
                // With three genres, i is 0, 4 and 8 at the start of each outer pass. Each pass
                // adds one for the single-genre playlist and three for the pairs, so every mode
                // here is Or. Single-genre playlists are created while i is at most 10 before the
                // increment, and pair playlists while it is at most 30.
                foreach (var genre in genres.Genres)
                {
                    var criteria = new Api.TrackQueryCriteria()
                    {
                        RequireGenreObjects = new List<Api.GenreLite>{ genre },
                        RequirePlayedInLastNDays = 400,
                    };

                    if ((i % 2) == 0)
                    {
                        criteria.GenresMode = Api.CriteriaMode.Or;
                    }
                    else
                    {
                        criteria.GenresMode = Api.CriteriaMode.And;
                    }

                    if (i++ <= 10)
                    {
                        playlist_list.Add(CreatePlaylist(profile, PlaylistType.Smart, genre.Name, null, null, null, null, null, null, null, null, null, null, false, null, criteria));
                    }

                    // The inner loop also pairs a genre with itself. Its playlists exclude tracks
                    // played in the last 400 days, while the single-genre playlists require tracks
                    // played in that window.
                    foreach (var genre2 in genres.Genres)
                    {
                        var criteria2 = new Api.TrackQueryCriteria()
                        {
                            RequireGenreObjects = new List<Api.GenreLite> { genre, genre2 },
                            ExcludePlayedInLastNDays = 400,
                        };

                        if (i++ <= 30)
                        {
                            playlist_list.Add(CreatePlaylist(profile, PlaylistType.Smart, genre.Name + "-" + genre2.Name, null, null, null, null, null, null, null, null, null, null, false, null, criteria2));
                        }
                    }
                }
            }

            {
                // This playlist is always created, even when the genre lookup fails, and it
                // excludes anything played within the last day.
                var criteria = new Api.TrackQueryCriteria()
                    {
                        ExcludePlayedInLastNDays = 1,
                    };
                playlist_list.Add(CreatePlaylist(profile, PlaylistType.Smart, "excludeplayed", null, null, null, null, null, null, null, null, null, null, false, null, criteria));
            }
                
            foreach (var p2 in playlist_list)
            {
                // The playlists are loaded only after all of them have been created, in the order
                // they were added.
                _Load(p2);
            }
        }
    }
}
