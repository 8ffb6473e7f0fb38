/*
 * Serves the mobile client's HTTP API. HandleApiRequest hands each request to Post, finds the
 * caller's keypair, and routes on the first path segment or on the whole path. "download" routes
 * answer size estimates and album or playlist info as JSON. "playback" routes open a sealed token
 * in the path to find a track, then stream the file with byte ranges, stream a download through a
 * download manager, or serve a transcode segment. Page routes read the decrypted JSON body, build
 * a page and render it into a multipart sink. Most handlers reach the library through _state and
 * reply through tx.Response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Messages;
using Zalsabex.ServiceProxies.MelveTro;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using MusicDb;
using Eldelin.Broker.Mobile.Messages;
using Eldelin.Concurrency;
using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;
using Zalsabex.JSONExtensions;
using Eldelin.MetadataModel;
#pragma warning disable 1998

namespace Eldelin.Broker.Mobile
{
    public partial class Module : SharedObject<Module, MobileThread>, Eldelin.Broker.Api.Mobile
    {
        /// <summary>
        /// Subscriptions go through AddHandler and RemoveHandler on the ChangedEvent field, not
        /// through a compiler-generated event field.
        /// </summary>
        public event Action<Eldelin.Broker.Api.Mobile> Changed { add { AddHandler(ref ChangedEvent, value); } remove { RemoveHandler(ref ChangedEvent, value); } }

        /// <summary>
        /// The path arrives without its "download/" prefix. The two POST routes are matched by
        /// exact path before any method check. Every other route here must be GET and is matched by
        /// prefix and suffix.
        /// </summary>
        async Task API_download(HttpTransaction tx, KeypairResponse kp, JDictionary body, string path)
        {
            // The quality comes from the query string and is used only by the playlist and album
            // info routes. An Invalid parse falls back to Original.
            var q = tx.Request.QueryData["quality"].ParseQuality();
            if (q == Quality.Invalid) q = Quality.Original;

            // Download many.
            // Note: the path is checked BEFORE the method.
            if (path == "album/all/info")
            {
                // A matching path sent with the wrong method gets 404, not 405, so it looks the
                // same to the client as an unknown path.
                if (tx.Request.Method != HttpMethod.Post)
                {
                    Log.WriteWarning(path+ " => Not a POST request");
                    tx.Response.Respond(HttpStatusCode.NotFound);
                    return;
                }
                await API_download_many_albums_info(tx, kp, body);
                return;
            }
            if (path == "library/estimatedsize")
            {
                if (tx.Request.Method != HttpMethod.Post)
                {
                    Log.WriteWarning(path+ " => Not a POST request");
                    tx.Response.Respond(HttpStatusCode.NotFound);
                    return;
                }
                await API_download_library_estimatedsize(tx, kp, body);
                return;
            }

            // From here, only GET requests are allowed:
            if (tx.Request.Method != HttpMethod.Get)
            {
                // Both POST-only paths have already returned, so the GET check never applies to
                // them.
                Log.WriteWarning(path +" => Not a GET request");
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            // download playlist info
            if (path.StartsWith("playlist/", StringComparison.Ordinal) &&
                 path.EndsWith("/info", StringComparison.Ordinal))
            {
                // Strips "playlist/" and everything from the first "/info" on. For example,
                // "playlist/abc/info" becomes "playlist/abc" and then "abc".
                path = path.Substring(0, path.IndexOf("/info", StringComparison.Ordinal)).Substring("playlist/".Length);
                await API_download_playlist_info(tx, kp, path, q);
                return;
            } 
            // download album info
            if (path.StartsWith("album/", StringComparison.Ordinal) &&
                 path.EndsWith("/info", StringComparison.Ordinal))
            {
                // Same trimming as for playlists: "album/42/info" becomes "album/42" and then
                // "42".
                path = path.Substring(0, path.IndexOf("/info", StringComparison.Ordinal)).Substring("album/".Length);
                await API_download_album_info(tx, kp, path, q);
                return;
            }


            // Only GET paths that match neither info pattern reach this point.
            Log.WriteWarning(path + " => NotFound");
            tx.Response.Respond(HttpStatusCode.NotFound);
        }

        async Task API_download_playlist_info(HttpTransaction tx, KeypairResponse kp, string playlistid, Quality quality)
        {
            // Playlist ids are parsed with SooidFromApi, while album ids use TinySooidFromApi. Any
            // status other than Success is logged and answered with 404.
            var r = await _state.Music.Library.LibraryApi.GetDownloadPlaylistInfo(playlistid.SooidFromApi(), quality);
            if (r.Status != Status.Success)
            {
                Log.WriteInfo($"dw playlist info({playlistid},{quality}) --> error {r.Status}");
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            Log.WriteInfo($"dw playlist info({playlistid},{quality}) --> {r.Value.ToString()}");

            // The info value is serialised by RespondJson together with the caller's keypair.
            tx.Response.RespondJson(HttpStatusCode.OK, kp, r.Value);
        }

        async Task API_download_album_info(HttpTransaction tx, KeypairResponse kp, string albumid, Quality quality)
        {
            // Any non-success status is answered with 404, the same as the playlist route.
            var r = await _state.Music.Library.LibraryApi.GetDownloadAlbumInfo(albumid.TinySooidFromApi(), quality);
            if (r.Status != Status.Success)
            {
                Log.WriteInfo($"dw album info({albumid},{quality}) --> error {r.Status}");
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            Log.WriteInfo($"dw album info({albumid},{quality}) --> {r.Value.ToString()}");

            tx.Response.RespondJson(HttpStatusCode.OK, kp, r.Value);
        }

        /// <summary>
        /// Relabels the four-slot size array from GetDownloadAlbumsQuickInfo by position. Slot 0 is
        /// original, 1 is cd, 2 is lossyHigh and 3 is lossy; the total duration is added alongside.
        /// Both the many-albums route and the library estimate use this helper.
        /// </summary>
        async Task<JDictionary> GetDownloadSizesEstimation(List<long> albumIdList)
        {
            var (sizeByQuality, duration) = await _state.Music.Library.LibraryApi.GetDownloadAlbumsQuickInfo(albumIdList);
            // Compose estimation response
            var result = new JDictionary
                {
                    {"original", sizeByQuality[0]},
                    {"cd", sizeByQuality[1]},
                    {"lossyHigh", sizeByQuality[2]},
                    {"lossy", sizeByQuality[3]},
                    {"duration", duration}
                };
            // The many-albums route returns these totals as they are; the library route divides
            // them by duration.
            return result;
        }

        /// <summary>
        /// Estimates every downloadable album in the library. Each quality's total size is divided
        /// by the total duration. For example, 600,000,000 for original over a duration of 3,000
        /// gives 200,000 per unit of duration.
        /// </summary>
        async Task API_download_library_estimatedsize(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {

            var albumIdList = await _state.Music.Library.LibraryApi.GetDownloadableAlbums();
            // The result holds totals, not bitrates; the division happens below. Values are read
            // back with (long) casts.
            var bitrateBytesPerSecond = await GetDownloadSizesEstimation(albumIdList);
            // Convert all sizes to average bitrates
            double duration = (long)bitrateBytesPerSecond["duration"];
            // Return zero if duration is zero
            double getBitrateOrZero(string quality)
                => duration == 0 ? 0 : (long)bitrateBytesPerSecond[quality] / duration;

            // An empty library, or one whose total duration is zero, gives 0 for every key. Plain
            // double division by zero would give Infinity or NaN instead.
            var result = new JDictionary
            {
                ["original"] = getBitrateOrZero("original"),
                ["cd"] = getBitrateOrZero("cd"),
                ["lossyHigh"] = getBitrateOrZero("lossyHigh"),
                ["lossy"] = getBitrateOrZero("lossy"),
            };

            // The album count and raw duration are logged next to the derived rates, so the
            // division can be checked from the trace.
            Log.WriteTrace($"download_size_estimation: albumCount:{albumIdList.Count} duration:{duration} {result.ToString()}");
            // Respond with kmp on 200.
            tx.Response.RespondJson(HttpStatusCode.OK, kp, result);
        }


        /// <summary>
        /// Reads "albumIds", a list of API-form album ids, and converts each one with
        /// TinySooidFromApi. Duplicates are kept as sent. It answers with raw size totals and
        /// duration, not rates.
        /// </summary>
        async Task API_download_many_albums_info(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            Log.WriteTrace("Got download_many_albums Request body="+body.ToOneLine());
            // If "albumIds" is not a JList, the as-cast gives null and the foreach below throws.
            var albumIds = body["albumIds"] as JList;
            var albumIdList = new List<long>();
            // The foreach casts each element to string, so a non-string element throws
            // InvalidCastException.
            foreach(string albumid in albumIds)
            {
                albumIdList.Add(albumid.TinySooidFromApi());
            }
            var albums_info = await GetDownloadSizesEstimation(albumIdList);
            Log.WriteTrace($"download_many_albums: album count {albumIdList.Count} response {albums_info.ToString()}");
            // An empty id list is still passed to GetDownloadSizesEstimation, and its totals are
            // returned.
            tx.Response.RespondJson(HttpStatusCode.OK, kp, albums_info);// 200.
        }

        /// <summary>
        /// Must run before any playbackinfo or transcode-segment request. API_playback calls
        /// TryGetTranscode on _transcodeManager, which throws while the field is null.
        /// </summary>
        void InitPlayback()
        {
            _transcodeManager = new TranscodeManager(_state);
        }

        /// <summary>
        /// Resolves the track from its API id, then asks the library for playback info. The answer
        /// is written only inside the callback. The quality is passed on as parsed, so Invalid is
        /// not mapped to Original here.
        /// </summary>
        async Task API_playbackinfo(HttpTransaction tx, KeypairResponse kp, string trackidstring)
        {
            var quality = tx.Request.QueryData["quality"].ParseQuality();
            // Uses the context with no profile, not the body-based one the page routes use.
            var cx = GetContext();
            var trackid = trackidstring.TinySooidFromApi();
            Log.WriteTrace($"API_PlaybackInfo({trackid} / {TinySooid.Get(trackid)})");
            var r = await cx.State.Music.Library.LibraryApi.GetPlaybackTrackLiteForZalsabexMobile(trackid);
            if (r.IsSuccess)
            {
                var xx = tx.Request.QueryData;
                TranscodeManager tm = null;
                // A missing mode is not equal to "download", so only an explicit download request
                // passes a null transcode manager.
                if (xx["mode"] != "download")
                    tm = _transcodeManager;
                // This call is not awaited. API_playbackinfo can return before the callback writes
                // the response.
                cx.State.Music.Library.LibraryApi.GetTrackPlaybackInfoForZalsabexMobile(r.Value, quality, tm, result =>
                {
                    if (result.IsSuccess)
                    {
                        Log.WriteTrace("    got playbackinfo: "+result.Value.ToOneLine());
                        tx.Response.RespondJson(HttpStatusCode.OK, kp, result.Value);
                        return;
                    }
                    Log.WriteTrace($"    not got playbackinfo: {r}");
                    tx.Response.Respond(HttpStatusCode.NotFound);
                });
            }
            else
            {
                // An unknown or unresolvable track id is answered with 404, without logging.
                tx.Response.Respond(HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// Path layout is "{keypair guid}/{sealed token}/...". Returns the track id only when the
        /// token opens with that keypair's playback key and carries version 1 and a track; every
        /// other failure, a failed decrypt included, gives null.
        /// </summary>
        async Task<long?> GetPlaybackTrackId(string path)
        {
            // For example, "K/T/seg/3" splits into four parts; only K and T are used here.
            // RemoveEmptyEntries makes "K//T" read the same as "K/T".
            var splits = path.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
            if (splits.Length < 2)
                return null;
            var keypairGuid = splits[0];

            // Only a keypair of the playback type is accepted here. HandleApiRequest asks for a
            // keypair of any type.
            var kp = await GetKeypair(keypairGuid, KeypairTypePlayback);
            if (kp == null)
                return null;

            var crypto_tag_size = ZalsabexPlatform.Crypto_tag_length();

            // A token that does not decode, or is shorter than the tag, gives null before the
            // output buffer is sized. This keeps the buffer length from going negative.
            byte[] data = Utils.ConvertFromBase16(splits[1]);
            if (data == null || data.Length < crypto_tag_size)
                return null;
            byte[] datap = new byte[data.Length - crypto_tag_size];

            byte[] publickey = Utils.ConvertFromBase16(kp.receiveKey.publicKey);
            byte[] secretkey = Utils.ConvertFromBase16(kp.receiveKey.privateKey);
            // The sealed box holds the tag in front of the plaintext, so the output buffer is the
            // input length minus the tag length; a non-zero result means the data did not open
            // with this keypair's receive key, and it gives null.
            var result = ZalsabexPlatform.Crypto_box_seal_open(data, datap, data.Length, publickey, secretkey);

            if (result != 0)
                return null;

            // The opened plaintext is a query string, for example "version=1&track=abc".
            string playbackinfo = System.Text.Encoding.UTF8.GetString(datap);

            var kms = playbackinfo.Split('&');
            int? version = null;
            long? trackid = null;
            foreach (string e in kms)
            {
                // Parts without "=" are skipped. Only the text between the first and second "=" is
                // used as the value, so "a=b=c" gives "b". A key that appears twice keeps its last
                // value.
                var kv = e.Split('=');
                if (kv.Length < 2)
                    continue;
                // This is a little pedantic, as there is no valid case where we
                // would expect to see an unescaped separator inside a key or
                // value, but it seems lazy to not handle this.
                string key = Utils.UrlDecode(kv[0]);
                string value = Utils.UrlDecode(kv[1]);
                switch (key)
                {
                    case "version":
                        version = Utils.ParseInt(value);
                        break;
                    case "track":
                        trackid = value.TinySooidFromApi();
                        break;
                    default:
                        break;
                }
            }

            // The version must be exactly 1. A missing version is null, which counts as not 1, so
            // it also gives null.
            if (version != 1 || !trackid.HasValue)
                return null;

            return trackid;
        }

        /// <summary>
        /// The path arrives without "playback/". "{kp}/{token}" serves the whole track file.
        /// "{kp}/{token}/{transcodeId}/{chunkId}" serves one transcode segment. A single extra part
        /// gets 404, and parts beyond the fourth are ignored.
        /// </summary>
        async Task API_playback(HttpTransaction tx, string path)
        {

            // The token is checked before the tail, so a bad token gives 404 for both forms.
            var trackid = await GetPlaybackTrackId(path);
            var tail = path.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries).Skip(2).ToArray();
            if (!trackid.HasValue)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            // The callback alone writes the response. A status other than success or NotFound
            // is answered with 500.
            if (tail.Length == 0)
            {
                // In download mode the file goes through a download manager; otherwise
                // RespondPlayback streams it directly.
                _state.Music.Library.LibraryApi.GetTrackFilePathForZalsabexMobile(trackid.Value, result =>
                {
                    if (result.IsSuccess)
                    {

                        var xx = tx.Request.QueryData;
                        if (xx["mode"] == "download")
                        {
                            // As in API_download, an Invalid quality becomes Original before a
                            // download manager is chosen.
                            var q = xx["quality"].ParseQuality();
                            if (q == Quality.Invalid) q = Quality.Original;
                            RespondDownload(tx, trackid.Value, result.Value, q);
                        }
                        else
                        {
                            RespondPlayback(tx, result.Value);
                        }

                        return;
                    };
                    if (result.Status == Status.NotFound)
                    {
                        tx.Response.Respond(HttpStatusCode.NotFound);
                    }
                    else
                    {
                        tx.Response.Respond(HttpStatusCode.InternalServerError);
                    }
                });

                // Returns at once; the response is left to the callback.
                return;
            }

            if (tail.Length < 2)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            var transcodeId = tail[0];
            var chunkId = tail[1];
            TranscodeOperation transcodeOp;
            // An unknown transcode id is answered with 404 and a warning.
            if (_transcodeManager.TryGetTranscode(transcodeId, out transcodeOp))
            {
                try
                {
                    // Any exception while waiting for the segment, not only a missing one, is
                    // answered with 500.
                    var path_ = await transcodeOp.GetSegmentPath(chunkId);
                    RespondPlayback(tx, path_);
                }
                catch (Exception e)
                {
                    Log.WriteWarning($"error getting segment path: {e}");
                    tx.Response.Respond(HttpStatusCode.InternalServerError);
                }

            }
            else
            {
                Log.WriteWarning($"transcode {transcodeId} not found. Maybe it expired");
                tx.Response.Respond(HttpStatusCode.NotFound);
            }

            return;
        }


        /// <summary>
        /// Streams a file, honouring a single Range header. The file is opened for read and lets
        /// other handles read, write or delete it at the same time. The stream is handed to Respond
        /// and is not closed here.
        /// </summary>
        void RespondPlayback(HttpTransaction tx, string filePath)
        {
            try
            {
                var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);

                // When no MIME type is known, Content-Type is left unset.
                var mimeType = ETDPDownloadManager.GetMimeFromPath(filePath);
                if(mimeType != null)
                    tx.Response.Headers.SetHeader("Content-Type", mimeType);
                // Accept-Ranges is sent on full responses too, which tells the client it may ask
                // for ranges later.
                tx.Response.Headers.SetHeader("Accept-Ranges", "bytes");

                var range = tx.Request.Headers.Range;

                long start = 0;
                long count;
                HttpStatusCode status;

                var length = stream.Length;
                if (range != null)
                {
                    // An offset at or past the end gets 416. For an empty file this means every
                    // range is refused.
                    if (range.Offset >= length)
                    {
                        tx.Response.Respond(HttpStatusCode.RequestedRangeNotSatisfiable);
                        return;
                    }
                    start = range.Offset;
                    if (!range.Count.HasValue)
                        count = length - range.Offset;
                    else
                        count = range.Count.Value;
                    // For example, with a length of 1000, offset 200 and count 900, the count is
                    // clamped to 800. The reply is 206 with a Content-Range of 200, 800 and 1000.
                    // With no count, the count is also 800.
                    if (range.Offset + count > length)
                        count = length - range.Offset;

                    status = HttpStatusCode.PartialContent;
                    tx.Response.Headers.ContentRange = new HttpContentRange(range.Offset, count, length);
                }
                else
                {
                    count = length;
                    status = HttpStatusCode.OK;
                }
                // The stream is only moved when the range starts after byte 0.
                if (start != 0)
                    stream.Position = start;
                tx.Response.Respond(status, stream, count);

            }
            catch (FileNotFoundException)
            {
                // Only FileNotFoundException maps to 404. A missing directory, a denied access or
                // any other error gives 500.
                tx.Response.Respond(HttpStatusCode.NotFound);
            }
            catch (Exception)
            {
                tx.Response.Respond(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Pulls packets from the download manager each time the response asks for a buffer. An
        /// error signalled before the start is answered with the manager's own status code.
        /// </summary>
        async Task RespondDownload(HttpTransaction tx, ETDPDownloadManager downloadManager)
        {
            try
            {
                if (downloadManager.ErrorSignalled())
                {
                    tx.Response.Respond(downloadManager.GetErrorCode());
                    return;
                }

                // Each filled buffer is handed back with buf.Complete. A null packet, a signalled
                // error or a requested cancel sends an empty, aborting last buffer and cancels the
                // transaction. Otherwise the whole packet is sent.
                tx.Response.BeginResponse(HttpStatusCode.OK, buf =>
                {
                    buf.Buffer = downloadManager.GetPacket();
                    buf.Offset = 0;
                    // DownloadComplete is read after GetPacket, so it reflects the state once this
                    // packet has been taken.
                    buf.IsLastBuffer = downloadManager.DownloadComplete();
                    if (buf.Buffer == null || downloadManager.ErrorSignalled() || downloadManager.CancelRequested())
                    {
                        buf.Count = 0;
                        buf.IsAbort = true;
                        buf.IsLastBuffer = true;
                        tx.Cancel();
                    }
                    else
                    {
                        buf.Count = buf.Buffer.Length;
                    }
                    buf.Complete();
                }, () => { });
            }
            catch(Exception e)
            {
                // Besides answering 500, this path asks the manager to cancel.
                Log.WriteError("RespondDownload exception: "+e.ToString());
                tx.Response.Respond(HttpStatusCode.InternalServerError);
                downloadManager.RequestCancel();
            }
        }

        /// <summary>
        /// Resolves the track and the download quality options, then picks a download manager. With
        /// no extra header it sends the original file. With a header and CD or Invalid quality it
        /// sends FLAC; with a header and any other quality it sends Opus at that quality.
        /// </summary>
        async Task RespondDownload(HttpTransaction tx, long trackId, string filePath, Quality quality)
        {
            try
            {
                // Step 0: Just here for logging.
                Log.WriteTrace($"[Mobile] RespondDownload {trackId}, {quality} --> {filePath}");
                // Step 1: Get track metadata
                var cx = GetContext();
                var trackLiteResult = await cx.State.Music.Library.LibraryApi.GetPlaybackTrackLiteForZalsabexMobile(trackId);
                if (!trackLiteResult.IsSuccess)
                {
                    Log.WriteError("GetPlaybackTrackLiteForZalsabexMobile failed");
                    tx.Response.Respond(HttpStatusCode.InternalServerError);
                    return;
                }
                var trackLite = trackLiteResult.Value;

                // Step 2: get quality options
                var result = await cx.State.Music.Library.LibraryApi.GetDownloadQualityInfoForZalsabexMobile(trackLite, quality);
                if (!result.IsSuccess)
                {
                    Log.WriteError("GetDownloadQualityInfoForZalsabexMobile failed");
                    tx.Response.Respond(HttpStatusCode.InternalServerError);
                    return;
                }

                // Item1 is the downloadable quality. A non-null Item2 is both the header passed to
                // the FLAC and Opus managers and the flag that picks them.
                var downloadableQuality = result.Value.Item1;
                var extraOpusHeader = result.Value.Item2;
                var isOpus = extraOpusHeader != null;

                // No downloadable quality gives 406 NotAcceptable, not 404.
                if (downloadableQuality == null)
                {
                    Log.WriteWarning("download not available");
                    tx.Response.Respond(HttpStatusCode.NotAcceptable);
                    return;
                }

                // Step 3: Construct downloader object and delegate the response
                ETDPDownloadManager downloadManager = null;

                if (!isOpus)
                {
                    // Original
                    downloadManager = new ETDPDownloadOriginal(trackId, filePath, downloadableQuality, tx);
                }
                else if (quality == Quality.CD || quality == Quality.Invalid)
                {
                    // FLAC
                    downloadManager = new ETDPDownloadFlac(trackId, filePath, downloadableQuality, extraOpusHeader, tx);
                }
                else
                {
                    // Opus
                    downloadManager = new ETDPDownloadOpus(trackId, filePath, downloadableQuality, quality, extraOpusHeader, tx);
                }

                // The inner overload catches its own exceptions. This outer catch covers the
                // lookups and the construction of the manager.
                await RespondDownload(tx, downloadManager);
            }
            catch(Exception e)
            {
                Log.WriteError("RespondDownload exception: "+e.ToString());
                tx.Response.Respond(HttpStatusCode.InternalServerError);
            }

        }



        /// <summary>
        /// Builds a context with no profile, as used by playback info and downloads.
        /// </summary>
        Context GetContext()
        {
            return new Context(_state);
        }

        /// <summary>
        /// Writes a default profileId into the caller's body when it is missing, so later reads of
        /// the same body see that value too. A profileId that is not a GUID makes Guid.Parse throw.
        /// </summary>
        Context GetContext(JDictionary body)
        {
            if (!body.ContainsKey("profileId"))
            {
                //we get these with profileId missing from old clients.
                //hardcoding a reasonable profile ID here gives the playlist url fixup functionality that we need to fix their playlists
                body["profileId"] = "acdd808c-1206-410b-9238-92809c3e9e0c"; // guid of "Library" user in _specs/fs110/DefaultAccountState.json
            }
            return new Context(_state, new Sooid(0x3F, Guid.Parse(body.GetString("profileId"))));
        }

        /// <summary>
        /// Returns as soon as the work is handed to Post. The keypair is looked up by the request's
        /// key id with no type filter, and an unknown key gets 401. The "download" and "playback"
        /// routes are matched on the first segment; every other route must match the whole path
        /// exactly.
        /// </summary>
        public void HandleApiRequest(HttpTransaction tx, string path)
        {
            Post((Action)(async () =>
            {
                var kp = await GetKeypair(tx.Request.Security.KeyId, null);
                if (kp == null)
                {
                    tx.Response.Respond(HttpStatusCode.Unauthorized);
                    return;
                }

                // If the path has no '/', IndexOf gives -1, so the substring is the whole path.
                // For example, "download" reaches API_download as "download" and gets 404.
                switch (path.Split('/')[0])
                {
                    case "download":
                        // The body is decrypted before dispatch even for GET download routes. The
                        // playback branch never reads a body; its track comes from the token in
                        // the path.
                        await API_download(tx, kp, await GetDecryptedJson(tx, kp), path.Substring(path.IndexOf('/') + 1));
                        return;
                    case "playback":
                        await API_playback(tx, path.Substring(path.IndexOf('/') + 1));
                        return;
                }

                // Routes other than download and playback need a decrypted JSON body; the
                // comparison below is exact and case-sensitive.
                var body = await GetDecryptedJson(tx, kp);

                switch (path)
                {
                    case "portverify":
                        await API_portverify(tx, body.GetString("guid"));
                        break;
                    case "pages/profiles":
                        await API_profiles(tx, kp);
                        break;
                    case "hello":
                        await API_hello(tx, kp, body);
                        break;
                    case "pages/album":
                        await API_pages_album(tx, kp, body);
                        break;
                    case "pages/show":
                        await API_pages_show(tx, kp, body);
                        break;
                    case "pages/artist":
                        await API_pages_artist(tx, kp, body);
                        break;
                    case "pages/mix":
                        await API_pages_mix(tx, kp, body);
                        break;
                    case "pages/playlist":
                        await API_pages_playlist(tx, kp, body);
                        break;
                    case "pages/folderbrowser":
                        await API_pages_folderbrowser(tx, kp, body);
                        break;
                    case "pages/station":
                        await API_pages_station(tx, kp, body);
                        break;
                    case "pages/searchlanding":
                        await API_pages_searchlanding(tx, kp, body);
                        break;
                    case "pages/instantsearch":
                        await API_pages_instantsearch(tx, kp, body);
                        break;
                    case "pages/search":
                        await API_pages_search(tx, kp, body);
                        break;
                    case "pages/composition":
                        await API_pages_composition(tx, kp, body);
                        break;
                    case "pages/genre":
                        await API_pages_genre(tx, kp, body);
                        break;
                    case "pages/qobuzlanding":
                        await API_pages_qobuzlanding(tx, kp, body);
                        break;
                    case "pages/folderdetails":
                        await API_pages_folderdetails(tx, kp, body);
                        break;
                    case "playbackinfo":
                        await API_playbackinfo(tx, kp, body.GetString("track"));
                        break;
					case "pages/tidallanding":
						await API_pages_tidallanding(tx, kp, body);
	                    break;
					case "pages/tidallanding_genre":
						await API_pages_tidallanding_genre(tx, kp, body);
						break;
					case "pages/tidallanding_mood":
						await API_pages_tidallanding_mood(tx, kp, body);
						break;
					case "pages/tidal/mixes":
						// Both mixes paths share one handler; only the category string passed on
						// differs.
						await API_tidal_mixes(tx, kp, body, "new");
						break;
					case "pages/tidal/mixes_for_you":
						await API_tidal_mixes(tx, kp, body, "for_you");
						break;
					default:
                        // Any unmatched path, after its body has been decrypted, gets 404.
                        Log.WriteTrace("    404 missng");
                        tx.Response.Respond(HttpStatusCode.NotFound);
                        break;
                }
            }));
        }

        /// <summary>
        /// Looks up from_guid in _verification_lookup. The matching guid is sent as a plain
        /// response, not through RespondJson with the keypair.
        /// </summary>
        async Task API_portverify(HttpTransaction tx, string from_guid)
        {
            Log.WriteTrace("Got PortVerify Request from_guid="+from_guid);
            string to_guid;
            if (!_verification_lookup.TryGetValue(from_guid, out to_guid))
            {
                Log.WriteTrace("    Could not find to_guid for from_guid: "+from_guid);
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            Log.WriteTrace("    Returning guid for verification: "+to_guid);
            tx.Response.Respond(HttpStatusCode.OK, to_guid);
        }

        /// <summary>
        /// Lists every profile of the account with its GUID as a string, its name and an image URL.
        /// </summary>
        async Task API_profiles(HttpTransaction tx, KeypairResponse kp)
        {
            var profiles = new JList();
            foreach (var account_profile in _state.Accounts.Account.Profiles)
            {
                profiles.Add(new JDictionary
                    {
                        {"profileId", account_profile.ProfileId.GuidData.ToString()},
                        {"name", account_profile.Name},
                        {"imageUrl", ((sodaproxy.converters.Profile)(object)account_profile).ImageUrl }
                    });
            }
            var result = new JDictionary
            {
                {"profiles", profiles},
            };
            tx.Response.RespondJson(HttpStatusCode.OK, kp, result);
        }

        /// <summary>
        /// Accepts only a coreId that equals the configured unique id as a string, compared
        /// exactly. A missing or different id gets 401, and a match gets an empty JSON object.
        /// </summary>
        async Task API_hello(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            Log.WriteTrace("Got Hello Request body="+body.ToOneLine());
            string requestedCoreId = body.GetString("coreId");
            if (requestedCoreId != _state.Config.UniqueId.ToString())
            {
                Log.WriteTrace("    Rejecting hello because of mismatched core id");
                tx.Response.Respond(HttpStatusCode.Unauthorized);
                return;
            }
            tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary());
        }

        /// <summary>
        /// Each page handler builds its page from GetContext(body), an id from the body and
        /// optional browse settings. It then returns the task of rendering into
        /// MultipartRelatedSink. Album, show, artist and composition ids use TinySooidFromApi; mix,
        /// playlist and station ids use SooidFromApi.
        /// </summary>
        Task API_pages_album(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            return AlbumPage.Build(GetContext(body), body.GetString("albumId").TinySooidFromApi(), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_show(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            // The show page reads its id from the "albumId" key, the same key as the album page.
            return ShowPage.Build(GetContext(body), body.GetString("albumId").TinySooidFromApi(), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_artist(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            return ArtistPage.Build(GetContext(body), body.GetString("artistId").TinySooidFromApi(), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_mix(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            return MixPage.Build(GetContext(body), body.GetString("mixId").SooidFromApi(), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_playlist(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            return PlaylistPage.Build(GetContext(body), body.GetString("playlistId").SooidFromApi(), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_folderbrowser(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            // The folder browser takes no id, only the context and browse settings.
            return FolderBrowser.Build(GetContext(body), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_folderdetails(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            // The location comes from the "contentLocation" object, and "textFilter" is optional.
            return FolderDetails.Build(GetContext(body), body.GetObject("contentLocation").ContentLocationFromApi(), body.GetOptString("textFilter"), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_station(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            // The station page is built without browse settings.
            return StationPage.Build(GetContext(body), body.GetString("stationId").SooidFromApi()).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_search(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            // The query string "q" is passed through unchanged.
            return SearchPage.Build(GetContext(body), body.GetString("q"), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_searchlanding(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            return SearchLandingPage.Build(GetContext(body), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_instantsearch(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            // Instant search also passes the optional "cancelKey" through.
            return InstantSearchPage.Build(GetContext(body), body.GetString("q"), body.GetOptString("cancelKey"), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_composition(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            return CompositionPage.Build(GetContext(body), body.GetString("compositionId").TinySooidFromApi(), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        Task API_pages_genre(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            // The genre is passed as a raw string, not converted to an id.
            return GenrePage.Build(GetContext(body), body.GetString("genre"), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
        }

        /// <summary>
        /// Cleans the optional "filterGenreIds" list before building the landing page. Null and
        /// blank items are dropped and the rest are trimmed, so [" 12 ", "", null, "7"] gives
        /// ["12", "7"].
        /// </summary>
        Task API_pages_qobuzlanding(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            var context = GetContext(body);
            var settings = BrowseSettings.TryGetBrowseSettings(body);

            var filterGenreIds = new List<string>();
            try
            {
                // Any exception while reading the list is swallowed. Items already added are kept,
                // and the page is still built.
                var list = body?.GetOptList("filterGenreIds");
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        if (item == null) continue;
                        var s = item.ToString();
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            filterGenreIds.Add(s.Trim());
                        }
                    }
                }
            }
            catch
            {
                // Older clients won't send this field; fail gracefully.
            }

            return QobuzLandingPage.Build(context, settings, filterGenreIds).Render(MultipartRelatedSink(kp, tx));
        }

			Task API_pages_tidallanding(HttpTransaction tx, KeypairResponse kp, JDictionary body)
			{
				// The landing page takes only the context and browse settings.
				return TidalLandingPage.Build(GetContext(body), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
			}

			Task API_pages_tidallanding_genre(HttpTransaction tx, KeypairResponse kp, JDictionary body)
			{
				// "genrePath" is required, while "genreName" is optional.
				return TidalLandingPage.BuildGenre(
					GetContext(body),
					body.GetString("genrePath"),
					body.GetOptString("genreName"),
					BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
			}

			Task API_pages_tidallanding_mood(HttpTransaction tx, KeypairResponse kp, JDictionary body)
			{
				// Same shape as the genre variant, with "moodPath" required and "moodName"
				// optional.
				return TidalLandingPage.BuildMood(GetContext(body), body.GetString("moodPath"), body.GetOptString("moodName"), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
			}

			/// <summary>
			/// Returns the Tidal mixes of the given category as JSON.
			/// </summary>
			async Task API_tidal_mixes(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
			{
				// Unlike the page routes, this one answers with JSON. A null result from
				// FetchMixesAsync is answered with 503 ServiceUnavailable.
				var result = await TidalLandingPage.FetchMixesAsync(GetContext(body), category, BrowseSettings.TryGetBrowseSettings(body));
				if (result == null)
				{
					tx.Response.Respond(HttpStatusCode.ServiceUnavailable);
					return;
				}
				tx.Response.RespondJson(HttpStatusCode.OK, kp, result);
			}
	}
}
