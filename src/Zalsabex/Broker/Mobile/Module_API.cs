/*
 * Serves the mobile API's object endpoints for albums, album tracks, tracks, lyrics, performers,
 * works, folder track lists, content locations and raw media files. Most handlers follow the same
 * path: parse the id string with TinySooidFromApi, answer 404 when TinySooid.Exists rejects it,
 * fetch a lite record from cx.Api.Library, check it with TryGetResult, convert it to a JDictionary
 * with a ...ToApi helper, and send it with RespondJson signed by kp. Some handlers look at the end
 * of the id string ("/tracks", "/lyrics", "/lrc") and pass the trimmed id to a narrower handler.
 * The v2 handlers build BrowseSettings from the request body and pass them to the converters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Base.IO;
using Meltelio;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.Media;
using Zalsabex.ServiceProxies.MelveTro;
using Zalsabex.Storage;
using TinySooid = Zalsabex.Broker.TinySooid;

namespace Zalsabex.Broker.Mobile
{
    using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
    public partial class Module : SharedObject<Module, MobileThread>, Zalsabex.Broker.Api.Mobile
    {
        /// <summary>
        /// Example: albumidstring "abc/tracks" is cut to "abc" and answered by API_album_tracks.
        /// Any other string is treated as a plain album id, and the album summary is returned.
        /// </summary>
        async Task API_object_album_v2(HttpTransaction tx, KeypairResponse kp, JDictionary body, string albumidstring)
        {
            // Settings are built before the suffix check so the track listing uses the same
            // body-derived settings as the album summary.
            var settings = new BrowseSettings(body);

            // Ordinal comparison matches the suffix exactly, whatever the culture; "/Tracks" is
            // not treated as the track route.
            if (albumidstring.EndsWith("/tracks", StringComparison.Ordinal))
            {
                albumidstring = albumidstring.Substring(0, albumidstring.Length - "/tracks".Length);
                await API_album_tracks(tx, kp, albumidstring, settings);
                return;
            }

            var cx = GetContext();
            var albumid = albumidstring.TinySooidFromApi();

            // Ids that TinySooid does not know get a 404 before any library call is made.
            if (!TinySooid.Exists(albumid))
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var resalbum = await cx.Api.Library.GetAlbumLite(albumid);
            AlbumLite album;
            // When TryGetResult returns false, this handler writes no response of its own and just
            // returns.
            if (!TryGetResult(tx, resalbum, out album, $"API_object_album->GetAlbumLite({albumid})"))
                return;

            var resDict = album.AlbumLiteToApi(cx, settings);
            tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
        }

        /// <summary>
        /// Nothing is awaited here, so the returned task completes once CreateAlbum returns. The
        /// response is written only inside the callback passed to CreateAlbum.
        /// </summary>
        async Task API_album_tracks(HttpTransaction tx, KeypairResponse kp, string albumidstring, BrowseSettings settings)
        {
            var cx = GetContext();
            var albumid = albumidstring.TinySooidFromApi();

            if (!TinySooid.Exists(albumid))
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            // settings.IncludeHiddenItems is passed on, so hidden tracks appear in the list only
            // when the body asks for them.
            _state.PlaybackManager.CreateAlbum(
                Sooid.Empty,
                albumid, false, settings.IncludeHiddenItems,
                res =>
                {
                    if (res.IsSuccess)
                    {
                        // Select is lazy, so Any and the later Select each enumerate res.Value
                        // from the start.
                        var trackLites = res.Value.Select(x => x.Track);
                        // An album that yields no tracks is answered with 404, not with an empty
                        // "tracks" list.
                        if (!trackLites.Any())
                        {
                            tx.Response.Respond(HttpStatusCode.NotFound);
                            return;
                        }
                        var resDict = new JDictionary {
                            { "tracks", trackLites.Select(x => x.TrackLiteToApi(cx, settings)).AsJList() }
                        };
                        tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
                    }
                    else
                    {
                        // A failed CreateAlbum result is also answered with 404, so the client
                        // cannot tell it apart from an empty or missing album.
                        tx.Response.Respond(HttpStatusCode.NotFound);
                    }
                });
        }

        /// <summary>
        /// Looks up the track first and then its lyrics. A 404 is sent when either lookup fails
        /// through TryGetResult's own handling, or when the lyrics have no plain text.
        /// </summary>
        async Task API_track_lyrics(HttpTransaction tx, KeypairResponse kp, string trackidstring)
        {
            var cx = GetContext();
            var trackid = trackidstring.TinySooidFromApi();

            if (!TinySooid.Exists(trackid))
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var restrack = await cx.Api.Library.GetTrackLite(trackid);
            TrackLite resTrack;
            if (!TryGetResult(tx, restrack, out resTrack, $"API_object_track->GetTrackLite({trackid})"))
                return;

            // restrack.Value is the same record TryGetResult wrote into resTrack, so the lyrics
            // are fetched for the verified track.
            var resLyrics = await cx.Api.Library.GetLyrics(restrack.Value);
            Lyrics lyrics;
            if (!TryGetResult(tx, resLyrics, out lyrics, $"API_object_track->GetTrackLite({trackid})"))
                return;
            // Lyrics that have only LRC text still get 404 here; that text is served by
            // API_track_lrc.
            if (lyrics.Text == null)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            var resDict = new JDictionary {
                { "text", lyrics.Text },
                { "author", lyrics.Author },
                { "publisher", lyrics.Publisher }
            };

            // The metering event is sent only when the lyrics carry an id, and it is sent before
            // the response is written.
            if (lyrics.LyricsSooid.HasValue)
            {
                EventManager.Instance.Report(new[] {
                    new Zalsabex.Analytics.Event {
                        Type = "metering.lyrics.lyrics_opened",
                        Properties = { { "lyrics_id", lyrics.LyricsSooid.Value.ToString() } }
                    }
                });
            }

            tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
        }

        /// <summary>
        /// Same flow as API_track_lyrics, but it requires LRC text and returns it under "lrcText".
        /// Author and publisher are returned the same way.
        /// </summary>
        async Task API_track_lrc(HttpTransaction tx, KeypairResponse kp, string trackidstring)
        {
            var cx = GetContext();
            var trackid = trackidstring.TinySooidFromApi();

            if (!TinySooid.Exists(trackid))
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var restrack = await cx.Api.Library.GetTrackLite(trackid);
            TrackLite resTrack;
            if (!TryGetResult(tx, restrack, out resTrack, $"API_object_track->GetTrackLite({trackid})"))
                return;

            var resLrc = await cx.Api.Library.GetLyrics(restrack.Value);
            Lyrics lyrics;
            if (!TryGetResult(tx, resLrc, out lyrics, $"API_object_track->GetTrackLite({trackid})"))
                return;
            // Plain lyrics text alone is not enough; a null LRC gives 404.
            if (lyrics.LRC == null)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            var resDict = new JDictionary {
                { "lrcText", lyrics.LRC },
                { "author", lyrics.Author },
                { "publisher", lyrics.Publisher }
            };

            // The same "lyrics_opened" event is reported here, so opening either format is metered
            // the same way.
            if (lyrics.LyricsSooid.HasValue)
            {
                EventManager.Instance.Report(new[] {
                    new Zalsabex.Analytics.Event {
                        Type = "metering.lyrics.lyrics_opened",
                        Properties = { { "lyrics_id", lyrics.LyricsSooid.Value.ToString() } }
                    }
                });
            }

            tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
        }


        /// <summary>
        /// Looks up a batch of tracks by the ids in "trackIds". Unlike the single-item handlers,
        /// the ids are not checked with TinySooid.Exists; the whole batch succeeds or fails as one.
        /// </summary>
        async Task API_object_tracks_post(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            var settings = new BrowseSettings(body);

            // Each list element is cast to string and then parsed; ids keep their request order
            // when passed to GetTrackLites.
            var ids = body.GetList("trackIds").Select(x => ((string)x).TinySooidFromApi()).ToList();
            var cx = GetContext();
            // A failed batch lookup is answered with 404.
            var restracksResult = await cx.Api.Library.GetTrackLites(ids);
            if (!restracksResult.IsSuccess)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            var restracks = restracksResult.Value;
            // The "tracks" array follows whatever order GetTrackLites returns.
            var resTracks = restracks.Select(x => x.TrackLiteToApi(cx, settings)).AsJList();

            tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary {
                {
                    "tracks",
                    resTracks
                }
            });
        }

        /// <summary>
        /// v1 track endpoint. The "/lyrics" and "/lrc" suffixes go to their handlers, which take no
        /// settings. A plain id is converted with TrackLiteToApi(cx) and default settings.
        /// </summary>
        async Task API_object_track(HttpTransaction tx, KeypairResponse kp, string trackidstring)
        {
            if (trackidstring.EndsWith("/lyrics", StringComparison.Ordinal))
            {
                trackidstring = trackidstring.Substring(0, trackidstring.Length - "/lyrics".Length);
                await API_track_lyrics(tx, kp, trackidstring);
                return;
            }
            else if (trackidstring.EndsWith("/lrc", StringComparison.Ordinal))
            {
                trackidstring = trackidstring.Substring(0, trackidstring.Length - "/lrc".Length);
                await API_track_lrc(tx, kp, trackidstring);
                return;
            }
            var cx = GetContext();
            var trackid = trackidstring.TinySooidFromApi();

            if (!TinySooid.Exists(trackid))
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var res = await cx.Api.Library.GetTrackLite(trackid);
            TrackLite track;
            if (!TryGetResult(tx, res, out track, $"API_object_track->GetTrackLite({trackid})"))
                return;

            var resDict = track.TrackLiteToApi(cx);
            tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
        }

        /// <summary>
        /// v2 counterpart of API_object_track. The settings built from the body are used only for
        /// the plain track response, not for the lyrics or LRC routes.
        /// </summary>
        async Task API_object_track_v2(HttpTransaction tx, KeypairResponse kp, JDictionary body, string trackidstring)
        {
            var settings = new BrowseSettings(body);

            if (trackidstring.EndsWith("/lyrics", StringComparison.Ordinal))
            {
                trackidstring = trackidstring.Substring(0, trackidstring.Length - "/lyrics".Length);
                await API_track_lyrics(tx, kp, trackidstring);
                return;
            }
            else if (trackidstring.EndsWith("/lrc", StringComparison.Ordinal))
            {
                trackidstring = trackidstring.Substring(0, trackidstring.Length - "/lrc".Length);
                await API_track_lrc(tx, kp, trackidstring);
                return;
            }
            var cx = GetContext();
            var trackid = trackidstring.TinySooidFromApi();

            if (!TinySooid.Exists(trackid))
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var res = await cx.Api.Library.GetTrackLite(trackid);
            TrackLite track;
            if (!TryGetResult(tx, res, out track, $"API_object_track->GetTrackLite({trackid})"))
                return;

            var resDict = track.TrackLiteToApi(cx, settings);
            tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
        }

        /// <summary>
        /// v1 performer endpoint; the converter gets no BrowseSettings.
        /// </summary>
        async Task API_object_artist(HttpTransaction tx, KeypairResponse kp, string performeridstring)
        {
            var cx = GetContext();
            var performerid = performeridstring.TinySooidFromApi();

            if (!TinySooid.Exists(performerid))
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var resPerformer = await cx.Api.Library.GetPerformerLite(performerid);
            PerformerLite performer;
            if (!TryGetResult(tx, resPerformer, out performer, $"API_object_performer->GetPerformerLite({performerid})"))
                return;

            var resDict = performer.PerformerLiteToApi(cx);
            tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
        }

        /// <summary>
        /// v2 performer endpoint; it differs from v1 only in passing body-derived BrowseSettings to
        /// PerformerLiteToApi.
        /// </summary>
        async Task API_object_artist_v2(HttpTransaction tx, KeypairResponse kp, JDictionary body, string performeridstring)
        {
            var cx = GetContext();
            var settings = new BrowseSettings(body);
            var performerid = performeridstring.TinySooidFromApi();

            if (!TinySooid.Exists(performerid))
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var resPerformer = await cx.Api.Library.GetPerformerLite(performerid);
            PerformerLite performer;
            if (!TryGetResult(tx, resPerformer, out performer, $"API_object_performer->GetPerformerLite({performerid})"))
                return;

            var resDict = performer.PerformerLiteToApi(cx, settings);
            tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
        }

        /// <summary>
        /// v1 work endpoint: looks up the WorkLite and converts it without settings.
        /// </summary>
        async Task API_object_composition(HttpTransaction tx, KeypairResponse kp, string workidstring)
        {
            var cx = GetContext();
            var workid = workidstring.TinySooidFromApi();

            if (!TinySooid.Exists(workid))
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var resWork = await cx.Api.Library.GetWorkLite(workid);
            WorkLite work;
            if (!TryGetResult(tx, resWork, out work, $"API_object_work->GetWorkLite({workid})"))
                return;

            var resDict = work.WorkLiteToApi(cx);
            tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
        }

        /// <summary>
        /// v2 work endpoint, with BrowseSettings from the body passed to WorkLiteToApi.
        /// </summary>
        async Task API_object_composition_v2(HttpTransaction tx, KeypairResponse kp, JDictionary body, string workidstring)
        {
            var settings = new BrowseSettings(body);
            var cx = GetContext();
            var workid = workidstring.TinySooidFromApi();

            if (!TinySooid.Exists(workid))
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var resWork = await cx.Api.Library.GetWorkLite(workid);
            WorkLite work;
            if (!TryGetResult(tx, resWork, out work, $"API_object_work->GetWorkLite({workid})"))
                return;

            var resDict = work.WorkLiteToApi(cx, settings);
            tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
        }

        /// <summary>
        /// Always answers 501, then returns a completed task holding true; the genre argument is
        /// not read.
        /// </summary>
        Task<bool> API_object_genre(HttpTransaction tx, KeypairResponse kp, string genre)
        {
            var cx = GetContext();
            tx.Response.Respond(HttpStatusCode.NotImplemented);
            return Task.FromResult(true);
        }
        /// <summary>
        /// Only a prefix check: "tracks" and anything starting with it, such as "tracksx", reach
        /// API_folder_tracks; every other string gets 404.
        /// </summary>
        async Task API_object_folder_v2(HttpTransaction tx, KeypairResponse kp, JDictionary body, string folderstring)
        {
            if (folderstring.StartsWith("tracks", StringComparison.Ordinal))
            {
                await API_folder_tracks(tx, kp, body);
            }
            else
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
            }
        }

        // Takes the folder's tracks in the query's order, at most limit of them; folders and other
        // files are skipped.
        static void FillFolderTracks(Query<FolderItem> itr, List<TrackLite> tracks, int limit)
        {
            // Every item is a candidate; the stop condition is tested first. Example: limit 2 and
            // items [folder, t1, t2, t3] give [t1, t2]. A limit of 0 or less adds nothing.
            foreach (var item in itr)
            {
                if (tracks.Count >= limit)
                    break;
                if (item is TrackLite track)
                    tracks.Add(track);
            }
        }

        /// <summary>
        /// Lists a folder's tracks. The folder is resolved from "contentLocation", its items are
        /// queried with the text filter, at most limit tracks are taken, and they are shuffled or
        /// sorted. Because the limit is applied before sorting, the sort only reorders the first
        /// limit tracks the query yields.
        /// </summary>
        async Task API_folder_tracks(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            // Unlike the other handlers, this one builds the context from the request body.
            var cx = GetContext(body);
            var settings = new BrowseSettings(body);

            var contentlocation = body.GetObject("contentLocation", MobileApiHelperExtensions.ContentLocationFromApi);
            // Defaults when a key is missing: limit 500, sortBy "name", order "asc", shuffle
            // false, and no text filter.
            var limit = body.GetOptInt("limit") ?? 500;
            var sortby = body.GetOptString("sortBy") ?? "name";
            var order = body.GetOptString("order") ?? "asc";
            var shuffle = body.GetOptBool("shuffle") ?? false;
            var textfilter = body.GetOptString("textFilter");

            Log.WriteInfo($"GetFolder {contentlocation}");
            var resFolder = await cx.Api.Library.GetFolder(contentlocation.LocationId, contentlocation.RelativePath);
            Log.WriteInfo($"\tresult status={resFolder.Status} value={resFolder.Value}");
            if (!resFolder.IsSuccess)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            var folder = resFolder.Value;

            var criteria = new FolderItemQueryCriteria
            {
                Ordering = new FolderItemQueryOrdering(),
                TextFilter = textfilter
            };
            Log.WriteInfo($"FolderItemQuery {folder} {criteria}");
            // The query is scoped to the current profile and uses a default
            // FolderItemQueryOrdering. That ordering decides which tracks fall inside the limit.
            var resItrx = await cx.Api.Library.FolderItemQuery(cx.Profile.ProfileId, folder, criteria);
            Log.WriteInfo($"\tresult status={resItrx.Status} value={resItrx.Value}");
            if (!resItrx.IsSuccess)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var itr = resItrx.Value;
            // The query result is disposed in finally, so it is released even if sorting,
            // conversion or the response throws. The try block starts only after the query has
            // succeeded.
            try
            {
                var tracks = new List<TrackLite>();
                FillFolderTracks(itr, tracks, limit);

                // Shuffle takes priority: when it is true, sortBy and order are ignored.
                if (shuffle)
                {
                    tracks.Shuffle();
                }
                else
                {
                    // The comparer is chosen from sortby with the context and settings; the same
                    // comparer is used for every sortBy value the helper accepts.
                    var comparer = FolderDetails.GetFolderItemComparerBySortBy(cx, settings, sortby);
                    tracks.Sort(comparer);
                    // Only the exact string "desc" reverses the sorted list; "DESC" or any other
                    // value keeps ascending order.
                    if (order == "desc")
                        tracks.Reverse();
                }

                var resDict = new JDictionary {
                    { "tracks", tracks.Select(x => x.TrackLiteToApi(cx, settings)).AsJList() }
                };

                // The debug line lists the returned track titles, one per line, in their final
                // order.
                Log.WriteDebug(
                    $"[folder/tracks] shuffle={shuffle} sortby={sortby} order={order} folder tracks count={tracks.Count} tracks=\n" +
                    tracks.Select(x => x.Title).Join("\n"));
                tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
            }
            finally
            {
                itr.Dispose();
            }
        }

        /// <summary>
        /// Resolves an album to the content location of its folder: first the album, then the
        /// folder holding it, then that folder's ContentLocation. Each failed step is logged and
        /// answered with 404.
        /// </summary>
        async Task API_contentlocation_album(HttpTransaction tx, KeypairResponse kp, string albumidstring)
        {
            var cx = GetContext();
            var albumid = albumidstring.TinySooidFromApi();
            if (!TinySooid.Exists(albumid))
            {
                Log.WriteInfo($"contentlocation album id does not exist={albumid}");
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            var resalbum = await cx.Api.Library.GetAlbumLite(albumid);
            AlbumLite album;
            // When TryGetResult fails, this handler logs the album id and sends its own 404.
            if (!TryGetResult(tx, resalbum, out album, $"API_object_contentlocation->GetAlbumLite({albumid})"))
            {
                Log.WriteInfo($"contentlocation album not found albumid={albumid}");
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            // The folder is looked up from the AlbumLite record that was just fetched.
            var resfolder = await cx.Api.Library.GetFolder(album);
            Folder folder;
            if (!TryGetResult(tx, resfolder, out folder, $"API_object_contentlocation->GetFolder({resalbum.Value})"))
            {
                Log.WriteInfo($"contentlocation album, folder not found albumid={albumid}");
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            var resDict = folder.ContentLocation.ContentLocationToApi();
            tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
        }

        /// <summary>
        /// Track counterpart of API_contentlocation_album: track, then its folder, then the
        /// folder's ContentLocation, with a logged 404 at each failed step.
        /// </summary>
        async Task API_contentlocation_track(HttpTransaction tx, KeypairResponse kp, string trackidstring)
        {
            var cx = GetContext();
            var trackid = trackidstring.TinySooidFromApi();
            if (!TinySooid.Exists(trackid))
            {
                Log.WriteInfo($"contentlocation track id does not exist={trackid}");
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            var restrack = await cx.Api.Library.GetTrackLite(trackid);
            TrackLite track;
            if (!TryGetResult(tx, restrack, out track, $"API_object_contentlocation->GetTrackLite({trackid})"))
            {
                Log.WriteInfo($"contentlocation track not found trackid={trackid}");
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            var resfolder = await cx.Api.Library.GetFolder(track);
            Folder folder;
            // The failure label includes the fetched track record, restrack.Value, rather than the
            // id.
            if (!TryGetResult(tx, resfolder, out folder, $"API_object_contentlocation->GetFolder({restrack.Value})"))
            {
                Log.WriteInfo($"contentlocation track, folder not found trackid={trackid}");
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            var resDict = folder.ContentLocation.ContentLocationToApi();
            tx.Response.RespondJson(HttpStatusCode.OK, kp, resDict);
        }

        // /object/contentlocation/(album|track)/{albumid|trackid}
        async Task API_object_contentlocation(HttpTransaction tx, KeypairResponse kp, string clstring)
        {
            // The text after "album/" or "track/" is passed on whole as the id string. Any other
            // prefix, including a bare "album" without the slash, gets 400.
            if (clstring.StartsWith("album/", StringComparison.Ordinal))
            {
                var albumidstring = clstring.Substring("album/".Length);
                await API_contentlocation_album(tx, kp, albumidstring);
            }
            else if (clstring.StartsWith("track/", StringComparison.Ordinal))
            {
                var trackidstring = clstring.Substring("track/".Length);
                await API_contentlocation_track(tx, kp, trackidstring);
            }
            else
            {
                tx.Response.Respond(HttpStatusCode.BadRequest);
            }
        }

        // object/files/{locationId}/{fileKey}
        async Task API_object_files(HttpTransaction tx, KeypairResponse kp, string filestring)
        {
            // At least two segments are needed; extra segments are ignored. Example: "g/42/x" uses
            // "g" as the location and "42" as the file key.
            var parts = filestring.Split('/');
            if (parts.Length < 2)
            {
                tx.Response.Respond(HttpStatusCode.BadRequest);
                return;
            }
            Log.WriteInfo($"API_object_files locationId=" + parts[0] + " fileKey=" + parts[1]);
            // Guid.Parse throws FormatException for a malformed location, and Convert.ToInt64
            // throws FormatException or OverflowException for a bad key. Neither error is turned
            // into a status code here.
            var locationId = Guid.Parse(parts[0]);
            var fileKey = TinySooid.Get(System.Convert.ToInt64(parts[1]));
            // An unknown storage location id is answered with 404.
            var sb = _state.Storage.GetStorageBackendById(locationId);
            if (sb == null)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            // Only one key is requested, so only the first returned entry is used.
            var res = await sb.GetMediaFiles(new List<Sooid> { fileKey });
            if (!res.IsSuccess)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var file = res.Value.FirstOrDefault();
            if (file == null)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            // The file is opened from its user-visible path; any status other than Success gives
            // 404.
            if (Zalsabex.Media.MediaFile.TryCreate(file.UserVisiblePath, out var fileObj) != Zalsabex.Media.Status.Success)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            // The content type is derived from the same path and set before Respond sends the file
            // body.
            tx.Response.Headers.ContentType = MimeTypes.GetMimeType(file.UserVisiblePath);
            tx.Response.Respond(HttpStatusCode.OK, fileObj);
        }
    }
}
