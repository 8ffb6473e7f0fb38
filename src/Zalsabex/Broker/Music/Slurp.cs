/*
 * Periodically uploads a user's listening data from the local library and profile database to a
 * remote sync service over HTTP, and also offers a few one-off uploads that other code calls
 * directly. The constructor arms a one-shot timer for Push. Push runs eight upload steps in a
 * fixed order: plays, album ratings, track, album, artist and composition favorites and bans,
 * internet radio channels, then playlists. It then rearms the timer. Each step posts an empty
 * batch to learn the server's update_timestamp, keeps only local records changed after it, and
 * sends them in batches of BatchSize through a local PushBatch that clears the shared items list
 * after each success. The _isdisposed flag set by Dispose is checked at the start of Push and
 * before every record in each upload loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Meltelio;
using Base;
using Zalsabex.Logging;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Audio;
using Playlist = Zalsabex.Broker.Api.Playlist;
using PlaylistItem = Zalsabex.Broker.Api.PlaylistItem;
using ImageFormat = Meltelio.ImageFormat;

namespace Zalsabex.Broker.Music
{
    // This class handles sync with slurp.
    public class Slurp : IDisposable
    {
        /// <summary>
        /// Supplies the account token and user id, the broker id sent with every request, the
        /// service settings read by PushContentFormat and the metadata cache that the favorites and
        /// bans steps fall back to.
        /// </summary>
        private readonly State _state;
        /// <summary>
        /// Source of the records that get uploaded: the profile database, playlists, radio
        /// channels, images, and the lookups that turn stored ids into titles and names.
        /// </summary>
        private readonly Library _library;
        /// <summary>
        /// Largest number of items in one upload request. A step sends a batch as soon as its list
        /// reaches this count, so 600 new plays go out as 250, then 250, then a final 100.
        /// </summary>
        private const int BatchSize = 250;
        /// <summary>
        /// Default service root. The constructor replaces it when a slurpserver value is given on
        /// the command line, and every endpoint URL in the class is built by appending a path to
        /// it.
        /// </summary>
        private readonly string _baseurl = $"https://slurp.example/2";
        /// <summary>
        /// Set by Dispose and never cleared again. Push checks it before starting a pass, and each
        /// upload loop checks it before every record so a running step returns early.
        /// </summary>
        private bool _isdisposed;
        /// <summary>
        /// Sent as the version field in the body of PushContentFormat's request; nothing else in
        /// the class reads or changes it.
        /// </summary>
        static private int _track_format_client_version = 2;
        /// <summary>
        /// Shared by every method for warnings, exceptions and debug progress lines; the
        /// slurp_debug gate is handed to it when it is constructed.
        /// </summary>
        private readonly Logger Log = new("music/slurp", "slurpdebug", Bits.Gate("zalsabex.broker.music.slurp_debug"));
        
        /// <summary>
        /// Takes the state and library that all upload steps read and arms the first run of Push;
        /// nothing is sent until that timer fires.
        /// </summary>
        public Slurp(State state, Library library)
        {
            // A null result from the command line keeps the default root, so the override applies
            // only when slurpserver is present.
            _baseurl = CommandLine.Get("slurpserver") ?? _baseurl;
            _state = state;
            _library = library;

            // Development environments and the alpha branch run the first pass after 30 seconds.
            // Every other build waits 6 hours plus Random.Next(6), for example 9 hours when that
            // call returns 3. Later passes always use the long delay, which Push sets itself.
            if (AppEnvironment.IsDevEnvironment || Eldelin.Debug.Version.Branch == "alpha")
                CallingThread.Current.AddOneShotTimer(TimeSpan.FromSeconds(30), Push);
            else
                CallingThread.Current.AddOneShotTimer(TimeSpan.FromHours(6 + Eldelin.Utils.Random.Next(6)), Push);
        }

        /// <summary>
        /// Timer callback that runs one full sync pass. The steps are awaited one after another, so
        /// a step never starts before the previous one has finished. A step that gets a non-200
        /// reply only logs a warning and returns, so the next step still runs. A thrown exception
        /// skips all remaining steps, is logged here, and does not prevent rescheduling.
        /// </summary>
        private async void Push()
        {
            try
            {
                // Returning here skips the reschedule at the end of the method, and that is what
                // ends the timer cycle after Dispose. A pass that is already running is not
                // stopped by this check.
                if (_isdisposed)
                    return;

                // A fresh source for each pass. Its token is handed to every step and from there
                // to each HTTP call, and nothing in this method cancels it.
                var cts = new CancellationTokenSource();

                // Each step asks the server for its own timestamp, so the order of the steps does
                // not change which records a step selects.
                await PushPlays(cts.Token);
                await PushRatings(cts.Token);
                await PushTrackFavoritesBans(cts.Token);
                await PushAlbumFavoritesBans(cts.Token);
                await PushArtistFavoritesBans(cts.Token);
                await PushCompositionFavoritesBans(cts.Token);
                await PushInternetRadioChannels(cts.Token);
                await PushPlaylists(cts.Token);
            }
            catch (Exception ex)
            {
                // Catching here keeps an exception from any step from escaping this async void
                // method, and lets control reach the reschedule below.
                Log.WriteException("failed", ex);
            }

            // Rearms the timer with 6 hours plus Random.Next(6) whether the pass succeeded, failed
            // or was cut short by Dispose partway through. Only the disposed check at the top of
            // the method skips this.
            CallingThread.Current.AddOneShotTimer(
                    TimeSpan.FromHours(6 + Eldelin.Utils.Random.Next(6)), Push);
        }

        /// <summary>
        /// Uploads plays changed since the server's update_timestamp for the plays endpoint. Each
        /// record from the profile database is matched to a library play to get the track's length
        /// and titles, then queued for the local PushBatch. A non-200 reply to either the timestamp
        /// query or a batch ends the step without an exception.
        /// </summary>
        private async Task PushPlays(CancellationToken ct)
        {
            // Read once and reused in the query string of the timestamp request and of every batch
            // in this step.
            var token = _state.Accounts.Account.Token;
            Log.WriteDebug("syncing plays");

            // Stays null when the server gives no usable update_timestamp, and then this step
            // uploads every eligible play.
            DateTime? last_push_ts = null;

            // find out what we last pushed
            {
                // The timestamp is obtained by posting an empty items list to the same push
                // endpoint and reading update_timestamp from the reply.
                Log.WriteDebug("getting sync update_timestamp");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/plays/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",new JList()},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    // A non-200 reply ends the whole step before any play is sent; Push then
                    // continues with ratings.
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    // All three checks must pass: the key is present, its value is non-null, and
                    // it parses as a date. Otherwise last_push_ts stays null and the step sends
                    // from the beginning. A parsed value is converted to UTC before it is used as
                    // the cutoff.
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null && 
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }
            }

            if (!last_push_ts.HasValue)
                Log.WriteDebug($"syncing from beginning");
            else
                Log.WriteDebug($"syncing changes since {last_push_ts.Value}");

            var items = new JList();
            // The cutoff is copied before the loop because PushBatch overwrites last_push_ts with
            // each batch reply. Filtering against this copy keeps the selection for this run tied
            // to the timestamp read at the start.
            var orig_push_ts = last_push_ts;

            // Loaded in full into a list before the loop; the timestamp test below, not the query,
            // decides which rows are sent.
            var results = _library.ProfileDb.LoadPlays().ToList();
            foreach (Play play in results)
            {
                if (_isdisposed)
                    return;
                if (play.Time == DateTime.MinValue)
                    continue; // don't sync plays that were imported from tidal, since
                              // they don't have linked play instances yet
                if (orig_push_ts.HasValue && play.UpdateTimestamp <= orig_push_ts.Value+TimeSpan.FromMilliseconds(1))
                    continue;

                // Plays the library cannot resolve are skipped without logging. The resolved play
                // supplies the track used for the length and titles.
                if (!_library.TryGetPlay(play, out var play2))
                    continue;

                var track = play2.Track;
                // The cast gives null for tracks that are not library tracks, and track_id is then
                // sent as null.
                var libtrack = track as LibraryTrack;
               
                // is_deleted is either true or null, never false. track_id is filled only when the
                // library track has an EditionId, while library_track_id always comes from the
                // track's own id. Both timestamps use the round-trip "o" format.
                var jplay = new JDictionary()
                {
                    { "profile_id", play.ProfileId.ToString() },
                    { "play_id", play.PlayId },
                    { "play_timestamp", play.Time.ToString("o") },
                    { "update_timestamp", play.UpdateTimestamp.ToString("o") },
                    { "played_seconds", play.Seconds },
                    { "length_seconds", track.LengthSeconds },
                    { "is_deleted", play.Deleted ? true : null},
                    { "is_from_radio", play.IsFromSwim},
                    { "is_from_mix", play.IsFromMix },
                    { "is_from_mobile", play.IsFromMobile },
                    { "track_id",  libtrack?.EditionId != null ? TinySooid.Get(libtrack?.EditionId).ToString() : null },
                    { "library_track_id", TinySooid.Get(track.TrackId).ToString() },
                    { "track_title", track.Title },
                    { "album_title", track.Album!.Title },
                    { "album_artist", track.Album!.PerformedBy },
                };
                items.Add(jplay);

                // A batch is sent the moment the list reaches BatchSize. If that batch fails, the
                // step ends and the rest of the plays are left for a later pass.
                if (items.Count == BatchSize)
                    if (!await PushBatch())
                        return;
            }

            // Sends whatever remains after the loop; with an empty list PushBatch returns true
            // without making a request.
            if (!await PushBatch())
                return;
            Log.WriteDebug("done syncing plays");

            // Posts the current items list and clears it on success, so the enclosing loop can
            // keep filling the same list. Returns false on a non-200 reply so the caller stops;
            // the failed batch stays in the list and is dropped along with the step.
            async Task<bool> PushBatch()
            {
                if (items.Count == 0)
                    return true;

                Log.WriteDebug($"pushing {items.Count} plays");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/plays/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",items},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return false;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    // Same three checks as the initial query: key present, value non-null and
                    // parseable, then converted to UTC.
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }

                // Clearing happens only after a 200 reply; the list is shared with the enclosing
                // loop, which adds the next records to it.
                items.Clear();
                return true;
            }
        }

        /// <summary>
        /// Uploads album ratings to the albumratings endpoint using the same protocol as PushPlays.
        /// Each rating row is matched to a library album by its media id, and rows whose album
        /// cannot be found are skipped.
        /// </summary>
        private async Task PushRatings(CancellationToken ct)
        {
            // One token read serves the timestamp query and every batch of this step.
            var token = _state.Accounts.Account.Token;
            Log.WriteDebug("syncing album ratings");

            DateTime? last_push_ts = null;

            // find out what we last pushed
            {
                // As with plays, an empty items list is posted and the reply is read only for
                // update_timestamp.
                Log.WriteDebug("getting sync update_timestamp");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/albumratings/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",new JList()},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    // A failed timestamp query ends only this step; Push moves on to track
                    // favorites and bans.
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }
            }

            if (!last_push_ts.HasValue)
                Log.WriteDebug($"syncing from beginning");
            else
                Log.WriteDebug($"syncing changes since {last_push_ts.Value}");

            var items = new JList();
            // Fixed copy of the cutoff for the loop, for the same reason as in PushPlays.
            var orig_push_ts = last_push_ts;

            // Every rating row is loaded; the timestamp test below decides which rows are sent.
            var results = _library.ProfileDb.LoadProfileRatingData().ToList();
            foreach (ProfileRatingData play in results)
            {
                if (_isdisposed)
                    return;
                // The cutoff test uses RatingTimestamp, the same value that is sent as
                // update_timestamp, with the same 1 ms margin as plays.
                if (orig_push_ts.HasValue && play.RatingTimestamp <= orig_push_ts.Value + TimeSpan.FromMilliseconds(1))
                    continue;
                // Looked up with both flags false, whereas the favorites steps pass true and also
                // fall back to the metadata cache. A rating whose album is not found is skipped.
                var album = _library.GetAlbumById(play.MediaId, false, false);
                if (album == null)
                    continue;

                // album_id comes from the album's first source id, or is null when the album has
                // none. library_album_id always uses the library's own album id.
                var jplay = new JDictionary()
                                {
                                    {"profile_id", play.ProfileId.ToString()},
                                    {"album_id", album.SourceIds.Count > 0 ? TinySooid.Get(album.SourceIds[0]).ToString() : null},
                                    {"library_album_id", TinySooid.Get(album.AlbumId).ToString()},
                                    {"update_timestamp",      play.RatingTimestamp.ToString("o")},
                                    {"album_title", album.Title},
                                    {"album_artist", album.PerformedBy},
                                    {"rating", play.Rating}
                                };
                items.Add(jplay);

                // A full batch of 250 is sent at once, and a failure ends the step.
                if (items.Count == BatchSize)
                    if (!await PushBatch())
                        return;
            }

            // Flushes the final partial batch, which may be empty.
            if (!await PushBatch())
                return;
            Log.WriteDebug("done syncing albumratings");

            // Same batching helper as in PushPlays, aimed at the albumratings endpoint.
            async Task<bool> PushBatch()
            {
                if (items.Count == 0)
                    return true;

                Log.WriteDebug($"pushing {items.Count} albumratings");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/albumratings/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",items},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return false;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }

                // The list is emptied only after a successful post.
                items.Clear();
                return true;
            }
        }

        /// <summary>
        /// Uploads album favorite and ban state to the albumfavoritesbans endpoint. It reads the
        /// whole favorites and bans table, which the track, artist and composition steps also read
        /// separately, and keeps only rows whose media id is an album id.
        /// </summary>
        private async Task PushAlbumFavoritesBans(CancellationToken ct)
        {
            // Token reused for the timestamp request and each batch.
            var token = _state.Accounts.Account.Token;
            Log.WriteDebug("syncing album favoritesbans");

            DateTime? last_push_ts = null;

            // find out what we last pushed
            {
                Log.WriteDebug("getting sync update_timestamp");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/albumfavoritesbans/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",new JList()},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    // A non-200 reply here skips album favorites and bans for this pass only.
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }
            }

            if (!last_push_ts.HasValue)
                Log.WriteDebug($"syncing from beginning");
            else
                Log.WriteDebug($"syncing changes since {last_push_ts.Value}");

            var items = new JList();
            // Copy of the starting cutoff that the loop filters on.
            var orig_push_ts = last_push_ts;

            // This result holds every kind of media; the IsAlbumId test below narrows it to
            // albums.
            var results = _library.ProfileDb.LoadProfileFavoriteBanData().ToList();
            foreach (ProfileFavoriteBanData play in results)
            {
                if (_isdisposed)
                    return;
                // StateTimestamp is both the cutoff key and the update_timestamp that is sent.
                if (orig_push_ts.HasValue && play.StateTimestamp <= orig_push_ts.Value + TimeSpan.FromMilliseconds(1))
                    continue;

                if (!Zalsabex.Broker.Api.Utils.IsAlbumId(play.MediaId))
                    continue;
                // The lookup uses the library id when the row has one and the media id otherwise.
                AlbumLite album = _library.GetAlbumById(play.LibraryId ?? play.MediaId, true, true);
                // When no library album is found and the library API supports global bans, the
                // cached metadata album is used. A ban on an album outside the library can then
                // still be sent with a title and artist.
                if (album == null && _library.LibraryApi.SupportsGlobalBans)
                    album = _state.Metadata.GetCachedAlbumLite(play.MediaId);
                if (album == null)
                    continue;
                // album_id and library_album_id come from the row's MetadataId and LibraryId, not
                // from the album that was found. is_favorite and is_banned are each true or null,
                // so a row in any other state sends both as null.
                var jplay = new JDictionary()
                                {
                                    {"profile_id", play.ProfileId.ToString()},
                                    {"album_id", TinySooid.Get(play.MetadataId).ToString()},
                                    {"library_album_id", TinySooid.Get(play.LibraryId).ToString()},
                                    {"update_timestamp",      play.StateTimestamp.ToString("o")},
                                    {"album_title", album.Title},
                                    {"album_artist", album.PerformedBy},
                                    {"is_favorite", play.State == ProfileMediaState.Favorite ? true : null},
                                    {"is_banned", play.State == ProfileMediaState.Banned ? true : null}
                                };
                items.Add(jplay);

                // Sends 250 rows at a time; a failure stops the step.
                if (items.Count == BatchSize)
                    if (!await PushBatch())
                        return;
            }

            if (!await PushBatch())
                return;
            Log.WriteDebug("done syncing albumfavoritebans");

            // Batching helper for the albumfavoritesbans endpoint, identical in shape to the one
            // in PushPlays.
            async Task<bool> PushBatch()
            {
                if (items.Count == 0)
                    return true;

                Log.WriteDebug($"pushing {items.Count} albumfavoritesbans");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/albumfavoritesbans/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",items},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return false;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }

                // Cleared after success so the loop can refill the list.
                items.Clear();
                return true;
            }
        }

        /// <summary>
        /// Track counterpart of PushAlbumFavoritesBans for the trackfavoritesbans endpoint. In Push
        /// it runs before the album step.
        /// </summary>
        private async Task PushTrackFavoritesBans(CancellationToken ct)
        {
            var token = _state.Accounts.Account.Token;
            Log.WriteDebug("syncing track favoritesbans");

            DateTime? last_push_ts = null;

            // find out what we last pushed
            {
                Log.WriteDebug("getting sync update_timestamp");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/trackfavoritesbans/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",new JList()},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    // A failed timestamp query ends only the track step.
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }
            }

            if (!last_push_ts.HasValue)
                Log.WriteDebug($"syncing from beginning");
            else
                Log.WriteDebug($"syncing changes since {last_push_ts.Value}");

            var items = new JList();
            var orig_push_ts = last_push_ts;

            // The same full table the album step loaded, read again here.
            var results = _library.ProfileDb.LoadProfileFavoriteBanData().ToList();
            foreach (ProfileFavoriteBanData play in results)
            {
                if (_isdisposed)
                    return;
                if (orig_push_ts.HasValue && play.StateTimestamp <= orig_push_ts.Value + TimeSpan.FromMilliseconds(1))
                    continue;

                // Only rows whose media id is a track id are considered.
                if (!Zalsabex.Broker.Api.Utils.IsTrackId(play.MediaId))
                    continue;
                // Same lookup order as the album step: library id, then media id, then the
                // metadata cache when global bans are supported.
                TrackLite track = _library.GetTrackById(play.LibraryId ?? play.MediaId, true, true);
                if (track == null && _library.LibraryApi.SupportsGlobalBans)
                    track = _state.Metadata.GetCachedTrackLite(play.MediaId);
                if (track == null)
                    continue;
                // Album title and artist are read through the resolved track's Album. The ids come
                // from the row, and the state flags are true or null.
                var jplay = new JDictionary()
                                {
                                    {"profile_id", play.ProfileId.ToString()},
                                    {"track_id", TinySooid.Get(play.MetadataId).ToString()},
                                    {"library_track_id", TinySooid.Get(play.LibraryId).ToString()},
                                    {"update_timestamp",      play.StateTimestamp.ToString("o")},
                                    {"track_title", track.Title},
                                    {"album_title", track.Album.Title},
                                    {"album_artist", track.Album.PerformedBy},
                                    {"is_favorite", play.State == ProfileMediaState.Favorite ? true : null},
                                    {"is_banned", play.State == ProfileMediaState.Banned ? true : null}
                                };
                items.Add(jplay);

                // Batch limit check, as in the other steps.
                if (items.Count == BatchSize)
                    if (!await PushBatch())
                        return;
            }

            if (!await PushBatch())
                return;
            Log.WriteDebug("done syncing trackfavoritebans");

            // Batching helper for the trackfavoritesbans endpoint.
            async Task<bool> PushBatch()
            {
                if (items.Count == 0)
                    return true;

                Log.WriteDebug($"pushing {items.Count} trackfavoritesbans");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/trackfavoritesbans/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",items},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return false;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }

                items.Clear();
                return true;
            }
        }

        /// <summary>
        /// Artist counterpart of the favorites and bans steps for the artistfavoritesbans endpoint.
        /// Besides the ids and state flags, it sends only the artist name.
        /// </summary>
        private async Task PushArtistFavoritesBans(CancellationToken ct)
        {
            var token = _state.Accounts.Account.Token;
            Log.WriteDebug("syncing artist favoritesbans");

            DateTime? last_push_ts = null;

            // find out what we last pushed
            {
                Log.WriteDebug("getting sync update_timestamp");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/artistfavoritesbans/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",new JList()},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    // A non-200 reply here skips artists for this pass; compositions still run.
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }
            }

            if (!last_push_ts.HasValue)
                Log.WriteDebug($"syncing from beginning");
            else
                Log.WriteDebug($"syncing changes since {last_push_ts.Value}");

            var items = new JList();
            var orig_push_ts = last_push_ts;

            // Full favorites and bans table again, narrowed below to performer ids.
            var results = _library.ProfileDb.LoadProfileFavoriteBanData().ToList();
            foreach (ProfileFavoriteBanData play in results)
            {
                if (_isdisposed)
                    return;
                if (orig_push_ts.HasValue && play.StateTimestamp <= orig_push_ts.Value + TimeSpan.FromMilliseconds(1))
                    continue;

                if (!Zalsabex.Broker.Api.Utils.IsPerformerId(play.MediaId))
                    continue;
                // Library id first, then media id; the metadata cache below is tried only when
                // global bans are supported.
                PerformerLite artist = _library.GetPerformerById(play.LibraryId ?? play.MediaId, true, true);
                if (artist == null && _library.LibraryApi.SupportsGlobalBans)
                    artist = _state.Metadata.GetCachedPerformerLite(play.MediaId);
                if (artist == null)
                    continue;
                // artist_id and library_artist_id come from the row, and artist_name from the
                // performer that was found.
                var jplay = new JDictionary()
                                {
                                    {"profile_id", play.ProfileId.ToString()},
                                    {"artist_id", TinySooid.Get(play.MetadataId).ToString()},
                                    {"library_artist_id", TinySooid.Get(play.LibraryId).ToString()},
                                    {"update_timestamp",      play.StateTimestamp.ToString("o")},
                                    {"artist_name", artist.Name},
                                    {"is_favorite", play.State == ProfileMediaState.Favorite ? true : null},
                                    {"is_banned", play.State == ProfileMediaState.Banned ? true : null}
                                };
                items.Add(jplay);

                if (items.Count == BatchSize)
                    if (!await PushBatch())
                        return;
            }

            if (!await PushBatch())
                return;
            Log.WriteDebug("done syncing artistfavoritebans");

            // Batching helper for the artistfavoritesbans endpoint.
            async Task<bool> PushBatch()
            {
                if (items.Count == 0)
                    return true;

                Log.WriteDebug($"pushing {items.Count} artistfavoritesbans");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/artistfavoritesbans/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",items},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return false;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }

                items.Clear();
                return true;
            }
        }

        /// <summary>
        /// Composition counterpart for the compositionfavoritesbans endpoint. It keeps rows whose
        /// media id is a work id and sends the work's title and composers.
        /// </summary>
        private async Task PushCompositionFavoritesBans(CancellationToken ct)
        {
            var token = _state.Accounts.Account.Token;
            Log.WriteDebug("syncing composition favoritesbans");

            DateTime? last_push_ts = null;

            // find out what we last pushed
            {
                Log.WriteDebug("getting sync update_timestamp");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/compositionfavoritesbans/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",new JList()},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    // A failed timestamp query skips compositions; radio channels still run.
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }
            }

            if (!last_push_ts.HasValue)
                Log.WriteDebug($"syncing from beginning");
            else
                Log.WriteDebug($"syncing changes since {last_push_ts.Value}");

            var items = new JList();
            var orig_push_ts = last_push_ts;

            // Full table again, narrowed below by IsWorkId.
            var results = _library.ProfileDb.LoadProfileFavoriteBanData().ToList();
            foreach (ProfileFavoriteBanData play in results)
            {
                if (_isdisposed)
                    return;
                if (orig_push_ts.HasValue && play.StateTimestamp <= orig_push_ts.Value + TimeSpan.FromMilliseconds(1))
                    continue;

                if (!Zalsabex.Broker.Api.Utils.IsWorkId(play.MediaId))
                    continue;
                // Same fallback chain as the other favorites steps, using works and the cached
                // WorkLite.
                WorkLite work = _library.GetWorkById(play.LibraryId ?? play.MediaId, true, true);
                if (work == null && _library.LibraryApi.SupportsGlobalBans)
                    work = _state.Metadata.GetCachedWorkLite(play.MediaId);
                if (work == null)
                    continue;
                // Composer names are joined with " / ", so composers A and B give "A / B", and a
                // work with no composers sends an empty string.
                var jplay = new JDictionary()
                                {
                                    {"profile_id", play.ProfileId.ToString()},
                                    {"composition_id", TinySooid.Get(play.MetadataId).ToString()},
                                    {"library_composition_id", TinySooid.Get(play.LibraryId).ToString()},
                                    {"update_timestamp",      play.StateTimestamp.ToString("o")},
                                    {"composition_title", work.Title},
                                    {"composition_composer", String.Join(" / ", work.Composers.Select(x => x.Name))},
                                    {"is_favorite", play.State == ProfileMediaState.Favorite ? true : null},
                                    {"is_banned", play.State == ProfileMediaState.Banned ? true : null}
                                };
                items.Add(jplay);

                if (items.Count == BatchSize)
                    if (!await PushBatch())
                        return;
            }

            if (!await PushBatch())
                return;
            Log.WriteDebug("done syncing compositionfavoritebans");

            // Batching helper for the compositionfavoritesbans endpoint.
            async Task<bool> PushBatch()
            {
                if (items.Count == 0)
                    return true;

                Log.WriteDebug($"pushing {items.Count} compositionfavoritesbans");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/compositionfavoritesbans/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",items},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return false;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }

                items.Clear();
                return true;
            }
        }

        /// <summary>
        /// Uploads the user's custom internet radio channels, each with its metadata and, when
        /// possible, its image as base64. Records come from the radio library's CustomChannels
        /// rather than the profile database. A channel without a timestamp or without any media URL
        /// is never sent.
        /// </summary>
        private async Task PushInternetRadioChannels(CancellationToken ct)
        {
            var token = _state.Accounts.Account.Token;
            Log.WriteDebug("syncing internet radio channels");

            DateTime? last_push_ts = null;

            // find out what we last pushed
            {
                Log.WriteDebug("getting sync update_timestamp");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/internetradiochannels/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",new JList()},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    // A failed timestamp query skips channels; playlists still run.
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }
            }

            if (!last_push_ts.HasValue)
                Log.WriteDebug($"syncing from beginning");
            else
                Log.WriteDebug($"syncing changes since {last_push_ts.Value}");

            var items = new JList();
            // Fixed cutoff for the loop, as in the other steps.
            var orig_push_ts = last_push_ts;

            // Channels are read straight from CustomChannels.Values, not copied to a list first.
            foreach (var play in _library.State.Radio.Library.CustomChannels.Values)
            {
                if (_isdisposed)
                    return;
                // A channel with no timestamp cannot be compared to the cutoff, so it is skipped.
                if (play.Timestamp == null)
                    continue;
                // Channels with no media URL are left out; media_url below takes the first entry
                // of the same list.
                if (play.GetMediaUrls(null).Count == 0)
                    continue;
                // Same 1 ms margin past the cutoff, applied to the channel's timestamp.
                if (orig_push_ts.HasValue && play.Timestamp.Value <= orig_push_ts.Value + TimeSpan.FromMilliseconds(1))
                    continue;

                // slogan is always null and genres is always an empty list. language is the first
                // language or null when there are none, and import_timestamp is null when the
                // channel has no import date.
                var jplay = new JDictionary()
                {
                    {"name", play.Name.ToString()},
                    {"channel_id", play.ChannelId.ToString()},
                    {"update_timestamp", play.Timestamp.Value.ToString("o")},
                    {"import_timestamp", play.ImportDate == null ? null : play.ImportDate.Value.ToString("o")},
                    {"slogan", null},
                    {"description", play.Description},
                    {"genres", new JList()},
                    {"website", play.Website},
                    {"language", play.Languages.FirstOrDefault()},
                    {"broadcast_location", play.Location},
                    {"frequency", play.Frequency},
                    {"band", play.Band},
                    {"media_url", play.GetMediaUrls(null).First()},
                    {"tunein_id", play.TuneInId},
                };
                // The image is fetched before the channel is added to the batch, one channel at a
                // time. A failed fetch leaves the channel without image fields; the channel is
                // still sent.
                if (play.Image != null)
                {
                    var res = await _library.Images.GetImageData(play.Image.ImageId!.Value);
                    if (res.Status == Status.Success)
                    {
                        var imagebuf = res.Data;
                        // Only the detected format is used to choose the mime type; width, height
                        // and size are ignored.
                        var f = Meltelio.Utils.DetectFormat(imagebuf.Data, out var width, out var height, out var size);
                        // Jpeg, Png, Gif, Bmp and Tiff are sent. Any other detected format matches
                        // no case, and the channel goes out without image or image_mimetype.
                        switch (f)
                        {
                            case ImageFormat.Jpeg:
                                // Encodes only the first Length bytes of the buffer's Data array.
                                jplay["image"] = Convert.ToBase64String(imagebuf.Data, 0, imagebuf.Length);
                                jplay["image_mimetype"] = "image/jpeg";
                                break;
                            case ImageFormat.Png:
                                jplay["image"] = Convert.ToBase64String(imagebuf.Data, 0, imagebuf.Length);
                                jplay["image_mimetype"] = "image/png";
                                break;
                            case ImageFormat.Gif:
                                jplay["image"] = Convert.ToBase64String(imagebuf.Data, 0, imagebuf.Length);
                                jplay["image_mimetype"] = "image/gif";
                                break;
                            case ImageFormat.Bmp:
                                jplay["image"] = Convert.ToBase64String(imagebuf.Data, 0, imagebuf.Length);
                                jplay["image_mimetype"] = "image/bmp";
                                break;
                            case ImageFormat.Tiff:
                                jplay["image"] = Convert.ToBase64String(imagebuf.Data, 0, imagebuf.Length);
                                jplay["image_mimetype"] = "image/tiff";
                                break;
                        }
                    }
                }

                items.Add(jplay);

                // The image bytes make these items larger, but the batch limit is still counted in
                // channels.
                if (items.Count == BatchSize)
                    if (!await PushBatch())
                        return;
            }

            if (!await PushBatch())
                return;
            Log.WriteDebug("done syncing internetradiochannels");

            // Batching helper for the internetradiochannels endpoint.
            async Task<bool> PushBatch()
            {
                if (items.Count == 0)
                    return true;

                Log.WriteDebug($"pushing {items.Count} internetradiochannels");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/internetradiochannels/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",items},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return false;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }

                items.Clear();
                return true;
            }
        }

        /// <summary>
        /// Public one-off upload of the stream format seen for a single track. It sends one item to
        /// the servicetrackformat endpoint with sample rate, bit depth, channel count, MQA original
        /// sample rate, the collection name and the highest sound quality. Being async void it
        /// cannot be awaited, and it does not catch exceptions. It does not check _isdisposed.
        /// </summary>
        public async void PushContentFormat(Sooid track_id, string file_format, StreamFormat format)
        {
            // Returns at once for ids whose Type is not 168, so only such ids are reported.
            if (track_id.Type != 168)
                return;

            var collection = _state.Tidal.CollectionName;
            var account_type = _state.Tidal.HighestSoundQuality;

            // Also returns without sending when the collection name or the highest sound quality
            // is unknown, or when the service state does not allow track format uploads.
            if (account_type is null || collection is null || !_state.Tidal.CanSlurpTrackFormat)
                return;

            var format_infos = new JList();
            // Holds exactly one item. account_type and file_format are lower-cased, so "FLAC" is
            // sent as "flac", and the timestamp is the current UTC time in "o" format.
            format_infos.Add(new JDictionary
            {
                {"track_id", track_id.ToString()},
                {"collection", collection},
                {"account_type", account_type.ToString().ToLowerInvariant()},
                {"file_format", file_format.ToLowerInvariant()},
                {"sample_rate", format.SampleRate},
                {"bits_per_sample", format.BitsPerSample},
                {"channels", format.Channels},
                {"mqa_original_sample_rate", format.MQASampleRate},
                {"timestamp", RealTime.UtcNow.ToString("o")},
            });

            // Nothing cancels this source; its token is only passed to the request.
            var slurp_cts = new CancellationTokenSource();
            var token = _state.Accounts.Account.Token;

            var req = new EasyHttp.Params
            {
                Url = $"{_baseurl}/servicetrackformat/push?token={token}",
                Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"version", _track_format_client_version},
                                        {"items", format_infos},
                                    }),
                Trace = false
            };

            // A non-200 reply is logged. On success the response body is not read.
            using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, slurp_cts.Token))
            {
                if (res.StatusCode != 200)
                {
                    Log.WriteWarning($"Failed to push service track format: {res.StatusCode}\n{await res.GetStringAsync()}");
                    return;
                }
            }
        }

        /// <summary>
        /// Public one-off report of what an internet radio stream is playing. The given ids, the
        /// stream URL and the caller's info dictionary go out as one item with a UTC timestamp.
        /// There is no filtering or deduplication, so each call makes one request, even after
        /// Dispose.
        /// </summary>
        public async void PushInternetRadioNowPlaying(IEnumerable<string> ids, string media_url, JDictionary info)
        {
            var play_infos = new JList();
            // ids is copied into a JList when the item is built.
            play_infos.Add(new JDictionary
            {
                {"ids", new JList(ids)},
                {"media_url", media_url},
                {"info", info},
                {"timestamp", RealTime.UtcNow.ToString("o")},
            });

            // Nothing cancels this source; it exists only to supply a token to the request.
            var slurp_cts = new CancellationTokenSource();
            var token = _state.Accounts.Account.Token;

            var req = new EasyHttp.Params
            {
                Url = $"{_baseurl}/internetradionowplaying/push?token={token}",
                Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items", play_infos},
                                    }),
                Trace = false
            };

            // Failure is only logged; the caller gets no result.
            using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, slurp_cts.Token))
            {
                if (res.StatusCode != 200)
                {
                    Log.WriteWarning($"Failed to push internet radio now playing: {res.StatusCode}\n{await res.GetStringAsync()}");
                    return;
                }
            }
        }

        /// <summary>
        /// Uploads playlists changed since the server's cutoff, each as its title, profile and the
        /// source ids of its tracks. Items come from the playlist's callback API, bridged to await
        /// through a TaskCompletionSource, so playlists are read one at a time. The step sends to
        /// the playlists endpoint and ends the pass.
        /// </summary>
        private async Task PushPlaylists(CancellationToken ct)
        {
            var token = _state.Accounts.Account.Token;
            Log.WriteDebug("syncing playlists");

            DateTime? last_push_ts = null;

            // find out what we last pushed
            {
                Log.WriteDebug("getting sync update_timestamp");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/playlists/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",new JList()},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    if (res.StatusCode != 200)
                    {
                        // A failed timestamp query skips playlists, the last step of the pass.
                        Log.WriteWarning($"Failed to get update_timestamp: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }
            }

            if (!last_push_ts.HasValue)
                Log.WriteDebug($"syncing from beginning");
            else
                Log.WriteDebug($"syncing changes since {last_push_ts.Value}");

            var items = new JList();
            // Fixed cutoff for the loop, as in the other steps.
            var orig_push_ts = last_push_ts;

            foreach (Playlist playlist in _library.PlaylistManager.AllPlaylists)
            {
                if (_isdisposed)
                    return;
                // Empty playlists are never uploaded, even when they have changed.
                if (playlist.TrackCount == 0)
                    continue;

                // Starting value that is either overwritten by the conversion below or never used,
                // because a failed conversion skips the playlist.
                DateTime utc_timestamp = new DateTime(0, DateTimeKind.Utc);
                try
                {
                    // Any exception from the conversion is caught. The playlist is logged with its
                    // raw ticks and skipped, and the step continues.
                    utc_timestamp = Eldelin.Broker.TimestampUtil.ToUtcDateTime(playlist.Timestamp);
                }
                catch
                {
                    Eldelin.Debug.WriteWarning($"[music/slurp] playlist {playlist.Name} has invalid timestamp ticks={playlist.Timestamp}, skipping");
                    continue;
                }

                // Same 1 ms margin, applied to the converted UTC time.
                if (orig_push_ts.HasValue && utc_timestamp <= orig_push_ts.Value + TimeSpan.FromMilliseconds(1))
                    continue;

                // Turns the callback result into an awaitable one. On success it carries the
                // query, and otherwise it carries the failure.
                var tcs = new TaskCompletionSource<Result<Query<Api.PlaylistItem>>>();
                playlist.GetItems(res => {
                    if (res.IsSuccess)
                        tcs.SetResult(new Result<Query<Api.PlaylistItem>>(res.Value));
                    else
                        tcs.SetResult(new Result<Query<Api.PlaylistItem>>(res));
                });
                var items_result = await tcs.Task;
                // A failed item fetch skips only this playlist.
                if (items_result.IsFailure)
                    continue;
                // Tracks whose source id is null are dropped, so the list can be shorter than
                // TrackCount. A playlist whose tracks all lack source ids is still sent, with an
                // empty tracks list.
                var item_ids = new JList(items_result.Value
                    .Select(x => x.Track.GetSourceId())
                    .Where(x => x is not null)
                    .Select(x => x!.ToString()));
                // The query is disposed here, after the ids have been taken from it.
                items_result.Value.Dispose();

                // Unlike the other steps, update_timestamp is added as a DateTime value rather
                // than an "o" string, so its text form is decided by ContentFromJSON. profile_id
                // is null for a playlist without a profile.
                var jplaylist = new JDictionary()
                                {
                                    {"playlist_id", playlist.PlaylistId.ToString()},
                                    {"tracks", item_ids},
                                    {"title",      playlist.Name},
                                    {"profile_id",      playlist.Profile?.ProfileId.GuidData.ToString()},
                                    {"update_timestamp",      utc_timestamp},
                                };
                // service_id is added only when the playlist has a file key that counts as service
                // media; other playlists send no service_id key at all.
                if (playlist.FileKeySooid != null)
                    if (Zalsabex.Broker.Api.Utils.IsServiceMedia(playlist.FileKeySooid.Value))
                        jplaylist.AddValue("service_id", playlist.FileKeySooid.ToString());

                items.Add(jplaylist);

                // Batch limit check, as in the other steps.
                if (items.Count == BatchSize)
                    if (!await PushBatch())
                        return;
            }

            if (!await PushBatch())
                return;
            Log.WriteDebug("done syncing playlists");

            // Batching helper for the playlists endpoint; it differs from the others only in its
            // warning text.
            async Task<bool> PushBatch()
            {
                if (items.Count == 0)
                    return true;

                Log.WriteDebug($"pushing {items.Count} playlists");

                var req = new EasyHttp.Params
                {
                    Url = $"{_baseurl}/playlists/push?token={token}",
                    Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"items",items},
                                    }),
                    Trace = false
                };

                using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct))
                {
                    if (res.StatusCode != 200)
                    {
                        Log.WriteWarning($"Failed to upload playlists: {res.StatusCode}\n{await res.GetStringAsync()}");
                        return false;
                    }

                    var obj = await res.GetJDictionaryAsync();
                    if (obj.ContainsKey("update_timestamp") &&
                        obj["update_timestamp"] != null &&
                        DateTime.TryParse((string)obj["update_timestamp"], out var update_ts))
                        last_push_ts = update_ts.ToUniversalTime();
                }

                items.Clear();
                return true;
            }
        }

        /// <summary>
        /// Posts one profile's taste summary to the tastesummary endpoint. Unlike the other uploads
        /// it can be awaited and cancelled through ct, and it turns Trace on for the request. The
        /// reply status is not examined, so a non-200 reply is not reported, while exceptions from
        /// the request reach the caller.
        /// </summary>
        public async Task UpdateTasteSummary(Sooid profileid, JDictionary tastesummary, CancellationToken ct = default)
        {
            var token = _state.Accounts.Account.Token;

            // profile_id is sent as the profile's Guid text, like playlist profile ids, rather
            // than as the Sooid string.
            var req = new EasyHttp.Params
            {
                Url = $"{_baseurl}/tastesummary/push?token={token}",
                Content = EasyHttp.ContentFromJSON(new JDictionary()
                                {
                                    {"profile_id",profileid.GuidData.ToString()},
                                    {"broker_id",_state.BrokerId.ToString()},
                                    {"user_id",_state.Accounts.Account.UserId},
                                    {"is_dev", AppEnvironment.IsDevEnvironment},
                                    {"taste_summary",tastesummary},
                                }),
                Trace = true
            };

            // The using declaration disposes the response when the method returns.
            using var res = await EasyHttp.QueryAsync(HttpMethod.Post, req, ct);
        }

        /// <summary>
        /// Reports album ids to the reportjunkcontent endpoint and gives the outcome through
        /// cb_result. A 200 reply gives Status.Success; any other status logs a warning and gives
        /// Status.UnexpectedError. Being async void, it returns to its caller before the request
        /// completes, and the callback is not invoked if the request throws.
        /// </summary>
        public async void ReportJunkContent(IList<Sooid> albumids, ResultCallback cb_result)
        {
            var token = _state.Accounts.Account.Token;

            var req = new EasyHttp.Params
            {
                Url = $"{_baseurl}/reportjunkcontent?token={token}",
                Content = EasyHttp.ContentFromJSON(new JDictionary()
                                    {
                                        {"broker_id",_state.BrokerId.ToString()},
                                        {"user_id",_state.Accounts.Account.UserId},
                                        {"is_dev", AppEnvironment.IsDevEnvironment},
                                        {"album_ids",new JList(albumids.Select(x => x.ToString()))},
                                    }),
                Trace = false
            };

            // No cancellation token is passed, so this request cannot be cancelled from here.
            using (var res = await EasyHttp.QueryAsync(HttpMethod.Post, req))
            {
                if (res.StatusCode != 200)
                {
                    Log.WriteWarning($"Failed to report junk content: {res.StatusCode}\n{await res.GetStringAsync()}");
                    cb_result(Status.UnexpectedError);
                    return;
                }
                cb_result(Status.Success);
            }
        }

        /// <summary>
        /// Only sets the flag; no request in flight is cancelled. During a running pass, each
        /// remaining step still sends its timestamp request and then returns at its first record.
        /// Push then rearms the timer once, and the next firing sees the flag and ends the cycle.
        /// The public one-off upload methods do not check the flag.
        /// </summary>
        public void Dispose()
        {
            _isdisposed = true;
        }
    }
}
