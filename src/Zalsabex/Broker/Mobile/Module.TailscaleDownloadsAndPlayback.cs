/*
 * Runs the mobile module's network presence tracking and several of its HTTP API endpoints, all
 * confined to the Mobile thread. A UPnP event from the default gateway can report a new external
 * address. Tailscale presence comes from polls gated by three shared fields
 * (_tailscale_poll_inflight, _tailscale_poll_requeue, _tailscale_requeue_immediate). Each reading
 * is debounced before _TransitionTailscaleStatus updates _tailscalestatus and raises Changed. The
 * API handlers serve download size and info, playback info, encrypted playback paths (whole files
 * by byte range, or transcode segments), streamed downloads through ETDP download managers, port
 * verification, profiles, hello and page rendering. InitPlayback must run first, because the
 * playback handlers dereference _transcodeManager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Base;
using MusicDb;
using Meltelio;
using Messaging;
using Zalsabex;
using CalriRio;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.ServiceProxies.MelveTro;
using Zalsabex.Metadata;
using System;
using Zalsabex.Storage;
using Zalsabex;

using Eldelin;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    /// <summary>
    /// Manages the mobile API. Runs on <see cref="MobileThread"/>.
    /// </summary>
    public partial class Module : SharedObject<Module, MobileThread>, Api.Mobile
    {
        /// <summary>
        /// Acts on a UPnP WAN connection change only when the reporting device is a gateway of the
        /// interface used for outbound IPv4. Any ExternalIPAddress value in the event is then
        /// passed to ev_external_ip_changed.
        /// </summary>
        async void ev_upnp_update(
            System.Net.IPAddress ip,
            List<KeyValuePair<string,string>> keyvals)
        {
            ConnectivityLog.WriteDebug("upnp wanconnectiondevice subscription change event triggered");

            (var status, var local, var gateway) = await GetLocalAddressForExternalConnection(AddressFamily.InterNetwork);

            // Without a local address there is no interface whose gateways could be checked, so
            // the event is dropped rather than trusted.
            if (status != Base.Status.Success)
            {
                ConnectivityLog.WriteDebug("upnp wanconnectiondevice subscription change event ignored because we got failing status: {0} trying to get a local address while attempting to find the default gateway address", status);
                return;
            }

            // Gateways come from the interface that owns the local address picked for external
            // traffic, not from every adapter on the machine.
            var gatewayIps = NetworkAdapterHelper.GetGatewayAddresses(
                GetNetworkInterfaceForLocalAddress(local));

            // An event from any device that is not one of those gateways is ignored, so another
            // host on the network cannot change the recorded external address.
            if (!gatewayIps.Any(x => x.Equals(ip)))
            {
                ConnectivityLog.WriteDebug("upnp wanconnectiondevice subscription change event ignored because device ip {0} does not match apparent gateway ips {1}",
                    ip,
                    String.Join(", ", gatewayIps.Select(x => x.ToString())));
                return;
            }

            // Every pair is logged, but only ExternalIPAddress acts. If the key appears more than
            // once, each value is forwarded in order.
            foreach (var pair in keyvals)
            {
                ConnectivityLog.WriteDebug("    key: {0}, val: {1}", pair.Key, pair.Value);

                if (pair.Key == "ExternalIPAddress")
                    ev_external_ip_changed(pair.Value);
            }
        }

        /// <summary>
        /// Invokes every handler registered through Changed, passing this module as Api.Mobile.
        /// _TransitionTailscaleStatus calls it when the status really changes.
        /// </summary>
        public void OnChanged()
        {
            FireEvent(ChangedEvent, h => h((Api.Mobile)this));
        }

        /// <summary>
        /// Handlers are stored under ChangedEvent through AddHandler and RemoveHandler, which is
        /// the same key that OnChanged fires.
        /// </summary>
        public event Action<Api.Mobile> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        // Presence refresh: a bounded 'tailscale status --json' exec.
        // The walk is single-flight; the reading is applied on the
        // Mobile thread.
        async Task PollTailscaleOnce(bool immediate = false)
        {
            // OnPollRequested decides from the current flags whether a poll starts now. When one
            // is already running, it records a requeue, and the immediate flag, instead.
            var start = TailscaleHealth.OnPollRequested(
                _tailscale_poll_inflight,
                _tailscale_poll_requeue,
                _tailscale_requeue_immediate,
                immediate);
            // The flags are written back before the first await, so a second request arriving in
            // the meantime sees the poll as in flight.
            _tailscale_poll_inflight = start.Inflight;
            _tailscale_poll_requeue = start.Requeue;
            _tailscale_requeue_immediate = start.RequeueImmediate;
            // A request that does not start a poll is not lost: it is kept as the requeue flag for
            // FinishPoll.
            if (!start.Start)
                return;

            try
            {
                // The read runs on the thread pool, so the code after this await may not be on the
                // Mobile thread. That is why both follow-ups go through Post.
                var reading = await Zalsabex.Broker.Mobile.Module.ReadTailscaleStatusAsync();

                // Confined state: delivery marshals back onto the Mobile thread.
                Post(() => ApplyTailscaleReading(reading));
            }
            finally
            {
                // Runs in finally so the in-flight flag is cleared even when the read throws.
                // Otherwise one failure would block every later poll.
                Post(() => FinishPoll(start));
            }
        }

        /// <summary>
        /// Returns Unknown for a missing binary, a process that did not start, a timeout or any
        /// exception. Otherwise ClassifyExec decides the status from stdout and whether the state
        /// store holds a profile.
        /// </summary>
        static Task<TailscaleStatus> ReadTailscaleStatusAsync()
        {
            return Task.Run(async () =>
            {
                try
                {
                    // A missing binary yields Unknown rather than Down, and no process is
                    // launched.
                    if (!File.Exists(TailscaleBinaryPath))
                        return TailscaleStatus.Unknown;

                    // Stays false unless the state file exists, is read and StateStoreHasProfile
                    // accepts its content.
                    bool hasprofile = false;
                    try
                    {
                        if (File.Exists(TailscaleStatePath))
                        {
                            var storecontent = File.ReadAllText(TailscaleStatePath);
                            hasprofile = TailscaleHealth.StateStoreHasProfile(storecontent);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Store liveness is a best-effort conjunct: an unreadable
                        // state store counts as having none, which is the safe direction.
                        Base.Log.WriteDebug(
                            "tailscale state store unreadable: " + ex.Message);
                    }

                    // --peers=false keeps the output small.
                    var psi = new ProcessStartInfo
                    {
                        FileName = TailscaleBinaryPath,
                        Arguments = "status --json --peers=false",
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };

                    // Process.Start can return null when no new process was started, which is
                    // reported as Unknown.
                    using (var process = Process.Start(psi))
                    {
                        if (process == null)
                            return TailscaleStatus.Unknown;

                        // Start both drains BEFORE waiting: a child
                        // that fills either pipe's buffer would
                        // otherwise block on write.
                        var stdoutTask = process.StandardOutput.ReadToEndAsync();
                        var stderrTask = process.StandardError.ReadToEndAsync();
                        // Marks both read tasks as observed, so a faulted drain that is never
                        // awaited does not surface as an unobserved task exception.
                        ObserveFault(stdoutTask);
                        ObserveFault(stderrTask);

                        // Set only by the cancellation path below, so a normal exit leaves it
                        // false.
                        var timedOut = false;
                        // The token source cancels WaitForExitAsync after TailscaleExecTimeoutMs
                        // milliseconds.
                        using (var cts = new CancellationTokenSource(
                            TailscaleExecTimeoutMs))
                        {
                            try
                            {
                                await process.WaitForExitAsync(cts.Token);
                            }
                            catch (OperationCanceledException)
                            {
                                // Kill(true) also ends the child's own descendants. It is wrapped
                                // because the process may exit between the timeout and the kill.
                                timedOut = true;
                                // Kill a stuck child so an unwaited
                                // status process does not accumulate
                                // across polls.
                                try { process.Kill(true); }
                                catch { /* already exited */ }
                            }
                        }
                        // After a timeout, stdout is not awaited and the exit code is not logged.
                        // The poll reports Unknown.
                        if (timedOut)
                        {
                            return TailscaleStatus.Unknown;
                        }

                        string stdout = null;
                        // A failed read leaves stdout null, and ClassifyExec receives it as it is.
                        try { stdout = await stdoutTask; } catch { }

                        // hasprofile comes from the state store read above, or stays false when
                        // that read failed.
                        var result = TailscaleHealth.ClassifyExec(false, stdout, hasprofile);

                        // No JSON: log the exit status and a tail of
                        // stderr so the failure is traceable, not silent.
                        if (result == TailscaleStatus.Down)
                        {
                            // stderr is awaited only on the Down path. On other paths its task is
                            // left to ObserveFault.
                            string stderr = null;
                            try { stderr = await stderrTask; } catch { }

                            // Stays -1 in the warning when ExitCode cannot be read.
                            int exitCode = -1;
                            try { exitCode = process.ExitCode; }
                            catch { /* accessor unavailable: report unknown */ }
                            Base.Log.WriteWarning(
                                "tailscale status produced no JSON, reporting Down: exit={0} stderr={1}",
                                exitCode,
                                Truncate(stderr, 400) ?? "(empty)");
                        }
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure not handled above, including one from Process.Start, ends the
                    // probe as Unknown.
                    Base.Log.WriteDebug(
                        "tailscale status probe failed: " + ex.Message);
                    return TailscaleStatus.Unknown;
                }
            });
        }

        // Bound a tail. Long stderr would otherwise
        // flood the log.
        static string Truncate(string s, int max)
        {
            // Null or empty input returns null, so the caller's ?? "(empty)" applies.
            // Whitespace-only input trims to an empty string and is returned as that.
            if (string.IsNullOrEmpty(s)) return null;
            s = s.Trim();
            // For example, a 500-character stderr after trimming becomes its first 400 characters
            // plus "...", 403 characters in all.
            if (s.Length > max) return s.Substring(0, max) + "...";
            return s;
        }

        // Apply one probe result on the Mobile thread: the reading is
        // debounced, then _TransitionTailscaleStatus gets the only say
        // about whether anything changed.
        void ApplyTailscaleReading(TailscaleStatus reading, bool immediate = false)
        {
            // Debounce combines this reading with the stored unhealthy streak. A Surface without a
            // value means no status should be reported yet.
            var result = TailscaleHealth.Debounce(
                reading,
                _tailscale_unhealthy_streak,
                immediate);
            // The streak is stored on every reading, including readings that report nothing, so
            // consecutive unhealthy readings accumulate.
            _tailscale_unhealthy_streak = result.Streak;
            if (result.Surface.HasValue)
                _TransitionTailscaleStatus(result.Surface.Value);
        }

        // A poll has ended: a request that came in while it ran starts the next one now.
        void FinishPoll(TailscaleHealth.PollGate start)
        {
            // OnPollCompleted computes the flags after a poll. If a request arrived while it ran,
            // Start is set and StartImmediate carries that request's immediate flag.
            var done = TailscaleHealth.OnPollCompleted(
                _tailscale_poll_requeue,
                _tailscale_requeue_immediate);
            _tailscale_poll_inflight = done.Inflight;
            _tailscale_poll_requeue = done.Requeue;
            _tailscale_requeue_immediate = done.RequeueImmediate;
            // Starts the next poll on the Mobile thread. It in turn passes through
            // OnPollRequested, so it stays single-flight.
            if (done.Start)
                _ = PollTailscaleOnce(done.StartImmediate);
        }

        /// <summary>
        /// Asks for an immediate poll. If one is running, the request becomes a requeue marked
        /// immediate and runs when that poll finishes.
        /// </summary>
        void RequestTailscaleStatusRefresh()
        {
            _ = PollTailscaleOnce(true);
        }

        /// <summary>
        /// The continuation runs only for a faulted task, because the options exclude completion
        /// and cancellation. Reading Exception marks the fault as observed.
        /// </summary>
        static void ObserveFault(Task t)
        {
            t.ContinueWith(x => { var e = x.Exception; },
                CancellationToken.None,
                TaskContinuationOptions.NotOnRanToCompletion
                    | TaskContinuationOptions.NotOnCanceled
                    | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Only a real change stores the value and raises Changed. Repeating the same status is
        /// silent.
        /// </summary>
        void _TransitionTailscaleStatus(TailscaleStatus newstatus)
        {
            if (newstatus != _tailscalestatus)
            {
                // The barrier comes before the new status is stored and before handlers run.
                WriteBarrier();
                _tailscalestatus = newstatus;
                OnChanged();
                Log.WriteDebug("tailscale status -> {0}", newstatus);
            }
        }

        /// <summary>
        /// Must run before any playback request, because API_playbackinfo and API_playback read
        /// _transcodeManager.
        /// </summary>
        void InitPlayback()
        {
            _transcodeManager = new TranscodeManager(_state);
        }

        #region API code
        /// <summary>
        /// Routes download requests by path. album/all/info and library/estimatedsize must be POST,
        /// while playlist/{id}/info and album/{id}/info must be GET. A wrong method answers 404,
        /// not 405.
        /// </summary>
        async Task API_download(HttpTransaction tx, KeypairResponse kp, JDictionary body, string path)
        {
            Quality quality = tx.Request.QueryData["quality"].ParseQuality();
            // Quality 0 (absent or unparsed) becomes Original. Only the GET info routes use it.
            if (quality == 0) quality = Quality.Original;

            if ( path == "album/all/info" )
            {
                if (tx.Request.Method != HttpMethod.Post)
                {
                    Log.WriteWarning(path + " => Not a POST request");
                    tx.Response.Respond(HttpStatusCode.NotFound);
                    return;
                }

                await API_download_many_albums_info(tx, kp, body);
            }
            else if (path == "library/estimatedsize")
            {
                if (tx.Request.Method != HttpMethod.Post)
                {
                    Log.WriteWarning(path + " => Not a POST request");
                    tx.Response.Respond(HttpStatusCode.NotFound);
                    return;
                }

                await API_download_library_estimatedsize(tx, kp, body);
            }
            else
            {
                if (tx.Request.Method != HttpMethod.Get)
                {
                    Log.WriteWarning(path + " => Not a GET request");
                    tx.Response.Respond(HttpStatusCode.NotFound);
                    return;
                }

                // Example: "playlist/abc/info" is cut at the first "/info" (index 12) to
                // "playlist/abc". Skipping "playlist/" (9 characters) then leaves the id "abc".
                if (path.StartsWith("playlist/", StringComparison.Ordinal) && path.EndsWith("/info", StringComparison.Ordinal) )
                {
                    path = path.Substring(0, path.IndexOf("/info", StringComparison.Ordinal));
                    path = path.Substring("playlist/".Length);

                    await API_download_playlist_info(tx, kp, path, quality);
                }
                else if ( path.StartsWith("album/", StringComparison.Ordinal) && path.EndsWith("/info", StringComparison.Ordinal) )
                {
                    // The same trimming as for playlists, with the 6-character "album/" prefix
                    // removed.
                    path = path.Substring(0, path.IndexOf("/info", StringComparison.Ordinal));
                    path = path.Substring("album/".Length);

                    await API_download_album_info(tx, kp, path, quality);
                }
                else
                {
                    // Any other path, including a GET to an exact POST route, is answered with
                    // 404.
                    Log.WriteWarning(path + " => NotFound");
                    tx.Response.Respond(HttpStatusCode.NotFound);
                }
            }
        }
        async Task API_download_playlist_info(HttpTransaction tx, KeypairResponse kp, string playlistid, Quality quality)
        {
            // Playlist ids are converted with SooidFromApi, while album ids below use
            // TinySooidFromApi.
            var resp = await _state.Music.Library.LibraryApi.GetDownloadPlaylistInfo(playlistid.SooidFromApi(), quality);

            // Any non-success status from the library is reported to the phone as 404.
            if ( resp.Status != Base.Status.Success)
            {
                Log.WriteInfo($"dw playlist info({playlistid},{quality}) --> error {resp.Status}");
                tx.Response.Respond(HttpStatusCode.NotFound);
            }
            else
            {
                Log.WriteInfo($"dw playlist info({playlistid},{quality}) --> {resp.Value.ToString()}");
                tx.Response.RespondJson(HttpStatusCode.OK, kp, resp.Value);
            }
        }
        async Task API_download_album_info(HttpTransaction tx, KeypairResponse kp, string albumid, Quality quality)
        {
            var resp = await _state.Music.Library.LibraryApi.GetDownloadAlbumInfo(albumid.TinySooidFromApi(), quality);

            if (resp.Status != Base.Status.Success)
            {
                Log.WriteInfo($"dw album info({albumid},{quality}) --> error {resp.Status}");
                tx.Response.Respond(HttpStatusCode.NotFound);
            }
            else
            {
                Log.WriteInfo($"dw album info({albumid},{quality}) --> {resp.Value.ToString()}");
                tx.Response.RespondJson(HttpStatusCode.OK, kp, resp.Value);
            }
        }
        /// <summary>
        /// Shared by both size endpoints. Indexes 0 to 3 of byts map to original, cd, lossyHigh and
        /// lossy, and the total duration is added alongside.
        /// </summary>
        async Task<JDictionary> GetDownloadSizesEstimation(List<long> albumIdList)
        {
            var (byts, duration) = await _state.Music.Library.LibraryApi.GetDownloadAlbumsQuickInfo(albumIdList);
            var result = new JDictionary
            {
                ["original"] = byts[0],
                ["cd"] = byts[1],
                ["lossyHigh"] = byts[2],
                ["lossy"] = byts[3],
                ["duration"] = duration
            };
            return result;
        }
        async Task API_download_library_estimatedsize(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            // The request body is not read: the estimate always covers every downloadable album.
            var albumIdList = await _state.Music.Library.LibraryApi.GetDownloadableAlbums();
            var sizesEstimation = await GetDownloadSizesEstimation(albumIdList);

            // Read as a long and stored as a double, so the divisions below are floating point.
            double duration = (long)sizesEstimation["duration"];

            // Each value is bytes per unit of duration. For example, 600000000 bytes over a
            // duration of 3000 gives 200000.0. A zero duration, as for an empty library, gives 0.0
            // instead of dividing by zero.
            var result = new JDictionary
            {
                ["original"] = duration == 0 ? 0.0 : (long)sizesEstimation["original"] / duration,
                ["cd"] = duration == 0 ? 0.0 : (long)sizesEstimation["cd"] / duration,
                ["lossyHigh"] = duration == 0 ? 0.0 : (long)sizesEstimation["lossyHigh"] / duration,
                ["lossy"] = duration == 0 ? 0.0 : (long)sizesEstimation["lossy"] / duration
            };

            Log.WriteTrace($"download_size_estimation: albumCount:{albumIdList.Count} duration:{duration} {result.ToString()}");

            tx.Response.RespondJson(HttpStatusCode.OK, kp, result);
        }
        async Task API_download_many_albums_info(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            Log.WriteTrace("Got download_many_albums Request body=" + body.ToOneLine());
            
            // albumIds must be a list of album id strings. The foreach casts each element to
            // string.
            var albums = body["albumIds"] as JList;

            var albumIdList = new List<long>();
            foreach (string albumid in albums)
            {
                albumIdList.Add(albumid.TinySooidFromApi());
            }

            // Unlike the estimatedsize endpoint, this returns raw byte totals and duration rather
            // than rates.
            var sizesEstimation = await GetDownloadSizesEstimation(albumIdList);

            Log.WriteTrace($"download_many_albums: album count {albumIdList.Count} response {sizesEstimation.ToString()}");
            tx.Response.RespondJson(HttpStatusCode.OK, kp, sizesEstimation);
        }

        /// <summary>
        /// Unlike API_download, a quality of 0 is passed on as it is here. The response is written
        /// from the callback given to GetTrackPlaybackInfoForZalsabexMobile.
        /// </summary>
        async Task API_playbackinfo(HttpTransaction tx, KeypairResponse kp, string trackidstring)
        {
            Quality quality = tx.Request.QueryData["quality"].ParseQuality();

            var cx = GetContext();

            var trackid = trackidstring.TinySooidFromApi();

            Log.WriteTrace($"API_PlaybackInfo({trackid} / {TinySooid.Get(trackid)})");

            var result = await cx.State.Music.Library.LibraryApi.GetPlaybackTrackLiteForZalsabexMobile(trackid);

            if (result.IsSuccess)
            {
                var queryData = tx.Request.QueryData;

                TranscodeManager transcodeManager = null;
                // Only a request whose mode is not "download" receives the transcode manager.
                // Download requests get null.
                if (queryData["mode"] != "download")
                {
                    // Don't offered transcoded files if the phone is asking to download, as the it's not supported
                    transcodeManager = _transcodeManager;
                }

                // The success or failure response is written inside this callback, not after the
                // call returns.
                cx.State.Music.Library.LibraryApi.GetTrackPlaybackInfoForZalsabexMobile(result.Value, quality, transcodeManager, result2 =>
                {
                    if (result2.IsSuccess)
                    {
                        Log.WriteTrace("    got playbackinfo: " + result2.Value?.ToOneLine());
                        tx.Response.RespondJson(HttpStatusCode.OK, kp, result2.Value);
                    }
                    else
                    {
                        Log.WriteTrace($"    not got playbackinfo: {result}");
                        tx.Response.Respond(HttpStatusCode.NotFound);
                    }
                });
            }
            else
            {
                // A failed track lookup answers 404 without asking for playback info.
                tx.Response.Respond(HttpStatusCode.NotFound);
            }
        }

        /// <summary>
        /// The path holds the playback public key in hex, then a hex ciphertext, then optional
        /// segments. Returns null for a short path, bad hex, a short ciphertext, a wrong version or
        /// a missing track. It throws when decryption fails.
        /// </summary>
        async Task<long?> GetPlaybackTrackId(String path)
        {
            string[] splits = path.Split(_playbackpathseparators, StringSplitOptions.RemoveEmptyEntries);

            if (splits.Length < 2)
                return null;

            var pubKeyHex = splits[0];

            // The keypair is looked up by the hex public key from the path, as a playback keypair.
            var kp = await GetKeypair(pubKeyHex, KeypairTypePlayback);

            // A negative value from this platform call rejects the request below.
            int publicKeyLength = ZalsabexPlatform.Invoke(993, 0);


            //First decrypt the message
            byte[] encryptedMessage = Eldelin.Utils.ConvertFromBase16(splits[1]);
            // A ciphertext shorter than publicKeyLength would make the plaintext buffer size
            // negative, so it returns null first.
            if (encryptedMessage == null || publicKeyLength < 0 || encryptedMessage.Length < publicKeyLength)
                return null;

            // For example, an 80-byte ciphertext with publicKeyLength 32 gives a 48-byte plaintext
            // buffer.
            byte[] decryptedBytearray = new byte[encryptedMessage.Length - publicKeyLength];

            byte[] publicKeyBytearray = Eldelin.Utils.ConvertFromBase16(kp.receiveKey.publicKey);
            byte[] privateKeyByteArray = Eldelin.Utils.ConvertFromBase16(kp.receiveKey.privateKey);


            // A nonzero result is treated as a failed decrypt. The exception propagates out of
            // API_playback.
            int returnDecrypt = ZalsabexPlatform.Invoke(128321, 0, encryptedMessage, decryptedBytearray, encryptedMessage.Length, publicKeyBytearray, privateKeyByteArray);

            if (returnDecrypt != 0)
            {
                //abort
                throw new Exception($"decrypt failed: {returnDecrypt}");
            }

            // The plaintext is parsed as a query string of key=value pairs. Later duplicates
            // overwrite earlier ones.
            string decryptedString = Encoding.UTF8.GetString(decryptedBytearray);
            string[] getParamsToString = decryptedString.Split('&');
            int? version = null;
            long? trackid = null;

            foreach (string getparamstring in getParamsToString)
            {
                // This is how we parse each part of the string
                string[] getParamToString = getparamstring.Split(new char[] { '=' });
                // Pairs without '=' are skipped. With extra '=' signs only the text between the
                // first two is kept, so "a=b=c" yields "b".
                if (getParamToString.Length < 2)
                    continue;

                // Get the key and value and decode it.
                string key = UrlEncoding.Decode(getParamToString[0]);
                string value = UrlEncoding.Decode(getParamToString[1]);

                switch (key)
                {
                    case "version":
                        version = Base.Utils.ParseInt(value);
                        break;
                    case "track":
                        trackid = value.TinySooidFromApi();
                        break;
                }
            }

            // For example, "version=1&track=X" returns X's id, while "version=2&track=X" or a
            // missing track returns null.
            if (version != 1 || !trackid.HasValue)
                return null;

            return trackid;
        }

        /// <summary>
        /// Serves a decrypted track id either as a whole file (no extra segments) or as one
        /// transcode segment (transcode id, then segment id).
        /// </summary>
        async Task API_playback(HttpTransaction tx, string path)
        {
            var trackid = await GetPlaybackTrackId(path);
            // These are the segments after the key and ciphertext. Any beyond the first two are
            // ignored.
            var args = path.Split(_playbackpathseparators, StringSplitOptions.RemoveEmptyEntries).Skip(2).ToArray();

            if (!trackid.HasValue)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            if (args.Length == 0)
            {
                _state.Music.Library.LibraryApi.GetTrackFilePathForZalsabexMobile(trackid.Value, result =>
                {
                    if (result.IsSuccess)
                    {
                        var queryData = tx.Request.QueryData;
                        // mode=download streams through a download manager at the requested
                        // quality, with 0 meaning Original. Any other mode serves the file with
                        // range support.
                        if (queryData["mode"] == "download")
                        {
                            Quality quality = queryData["quality"].ParseQuality();
                            if (quality == 0)
                                quality = Quality.Original;

                            RespondDownload(tx, trackid.Value, result.Value, quality);
                        }
                        else
                        {
                            RespondPlayback(tx, result.Value);
                        }
                    }
                    else
                    {
                        tx.Response.Respond(HttpStatusCode.NotFound);
                    }
                });
            }
            else
            {
                // A single extra segment cannot name both a transcode and a segment, so it is
                // answered with 404.
                if (args.Length < 2)
                {
                    tx.Response.Respond(HttpStatusCode.NotFound);
                    return;
                }

                var transcodeId = args[0];
                var segmentId = args[1];

                if (_transcodeManager.TryGetTranscode(transcodeId, out var transcode))
                {
                    try
                    {
                        // Segment lookup failures become 500, while an unknown transcode id
                        // becomes 404.
                        var fileName = await transcode.GetSegmentPath(segmentId);
                        RespondPlayback(tx, fileName);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning($"error getting segment path: {ex}");
                        tx.Response.Respond(HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    // We should not end here, but something went wrong.
                    Log.WriteWarning("transcode " + transcodeId + " not found. Maybe it expired");
                    tx.Response.Respond(HttpStatusCode.NotFound);
                }
            }
        }

        /// <summary>
        /// Opens with ReadWrite and Delete sharing so other handles can keep writing or deleting
        /// the file while it streams. A missing file gives 404 and any other error gives 500.
        /// </summary>
        void RespondPlayback(HttpTransaction tx, string filePath)
        {
            try
            {
                var stream = File.Open(filePath,
                    FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                // When no MIME type is found, no Content-Type header is sent.
                var mime = ETDPDownloadManager.GetMimeFromPath(filePath);

                if (mime != null)
                    tx.Response.Headers.SetHeader("Content-Type", mime);

                tx.Response.Headers.SetHeader("Accept-Ranges", "bytes");

                long totalSize = stream.Length;
                // A null result is served as a full 200 response covering the whole file.
                var range = HttpRange.Requested(tx.Request.Headers, totalSize, null, null);
                long count;
                long offset = 0;
                HttpStatusCode status;

                if (range is not null)
                {
                    // A null resolution means the requested range does not fit the file. The reply
                    // is 416 with an unsatisfied Content-Range, and the stream is disposed because
                    // Respond never receives it.
                    HttpContentRange range2 = range.Resolve(totalSize);

                    if (range2 is null)
                    {
                        tx.Response.Headers.ContentRange = HttpContentRange.Unsatisfied(totalSize);
                        stream.Dispose();
                        tx.Response.Respond(HttpStatusCode.RequestedRangeNotSatisfiable);
                        return;
                    }

                    // Resolve supplies the start and length of the requested part, which are then
                    // sent as the Content-Range header with 206.
                    offset = range2.Offset;
                    count = range2.Count;
                    status = HttpStatusCode.PartialContent;
                    tx.Response.Headers.ContentRange = range2;
                }
                else
                {
                    count = totalSize;
                    status = HttpStatusCode.OK;
                }

                // Only ranged responses move the stream. A full response reads from position 0.
                if (offset != 0)
                {
                    stream.Position = offset;
                }

                // Respond sends count bytes from the current stream position.
                tx.Response.Respond(status, stream, count);
            }
            catch (FileNotFoundException)
            {
                tx.Response.Respond(HttpStatusCode.NotFound);
            }
            catch (Exception)
            {
                tx.Response.Respond(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Streams a download manager's output by pull. Each buffer callback takes the next packet,
        /// and an error already signalled before the start is sent as the manager's own status
        /// code.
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

                tx.Response.BeginResponse(
                    HttpStatusCode.OK,
                    buf =>
                    {
                        // IsLastBuffer is taken from DownloadComplete when the packet is fetched.
                        // The abort check below can still force it true.
                        buf.Buffer = downloadManager.GetPacket();
                        buf.Offset = 0;
                        buf.IsLastBuffer = downloadManager.DownloadComplete();

                        // A missing packet, a signalled error or a cancel request aborts the
                        // response with an empty buffer and cancels the transaction.
                        if (buf.Buffer == null
                            || downloadManager.ErrorSignalled()
                            || downloadManager.CancelRequested())
                        {
                            buf.Count = 0;
                            buf.IsAbort = true;
                            buf.IsLastBuffer = true;
                            tx.Cancel();
                        }
                        else
                        {
                            // Otherwise the whole packet is sent from offset 0.
                            buf.Count = buf.Buffer.Length;
                        }

                        // Complete hands the filled buffer back to the response writer. It is
                        // called on both paths.
                        buf.Complete();
                    },
                    () => { });
            }
            catch (Exception ex)
            {
                // On an exception while starting the response, it answers 500 and asks the manager
                // to cancel so it stops producing packets.
                Log.WriteError("RespondDownload exception: " + ex.ToString());
                tx.Response.Respond(HttpStatusCode.InternalServerError);
                downloadManager.RequestCancel();
            }
        }

        /// <summary>
        /// Chooses a download manager from the quality info. A null streamFormat sends the original
        /// file, CD or 0 transcodes to FLAC, and any other quality transcodes to Opus.
        /// </summary>
        async Task RespondDownload(HttpTransaction tx, long trackId, string filePath, Quality quality)
        {
            try
            {
                Log.WriteTrace($"[Mobile] RespondDownload {trackId}, {quality} --> {filePath}");
                var cx = GetContext();

                // The track is looked up again by id because the quality lookup needs the lite
                // track record, not the file path.
                var track = await cx.State.Music.Library.LibraryApi.GetPlaybackTrackLiteForZalsabexMobile(trackId);

                if (!track.IsSuccess)
                {
                    Log.WriteError("GetPlaybackTrackLiteForZalsabexMobile failed");
                    tx.Response.Respond(HttpStatusCode.InternalServerError);
                    return;
                }

                var streamInfo = await cx.State.Music.Library.LibraryApi.GetDownloadQualityInfoForZalsabexMobile(track.Value, quality);
                if (!streamInfo.IsSuccess)
                {
                    Log.WriteError("GetDownloadQualityInfoForZalsabexMobile failed");
                    tx.Response.Respond(HttpStatusCode.InternalServerError);
                    return;
                }

                var streamSourceInfo = streamInfo.Value.Item1;
                var streamFormat = streamInfo.Value.Item2;

                // A null source means this quality cannot be downloaded, which is answered with
                // 406.
                if (streamSourceInfo == null)
                {
                    Log.WriteWarning("download not available");
                    tx.Response.Respond(HttpStatusCode.NotAcceptable);
                    return;
                }

                bool transcode = streamFormat != null;
                ETDPDownloadManager downloadManager = null;

                if (!transcode)
                {
                    downloadManager = new ETDPDownloadOriginal(trackId, filePath, streamSourceInfo, tx);
                }
                else if (quality == Quality.CD || quality == 0)
                {
                    downloadManager = new ETDPDownloadFlac(trackId, filePath, streamSourceInfo, streamFormat, tx);
                }
                else
                {
                    downloadManager = new ETDPDownloadOpus(trackId, filePath, streamSourceInfo, quality, streamFormat, tx);
                }

                await RespondDownload(tx, downloadManager);
            }
            catch (Exception ex)
            {
                Log.WriteError("RespondDownload exception: " + ex.ToString());
                tx.Response.Respond(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Builds a context from the shared state with no profile.
        /// </summary>
        Context GetContext()
        {
            return new Context(_state);
        }

        /// <summary>
        /// Adds a fixed profile GUID to the caller's body when profileId is absent, so the body is
        /// changed in place. Guid.Parse throws for a malformed profileId.
        /// </summary>
        Context GetContext(JDictionary body)
        {
            if (!body.ContainsKey("profileId"))
            {
                body["profileId"] = "acdd808c-1206-410b-9238-92809c3e9e0c";
            }

            Sooid profileId = new Sooid(SooidType.Profile, Guid.Parse(body.GetString("profileId")));

            return new Context(_state, profileId);
        }

        /// <summary>
        /// Queues the request onto the Mobile thread and returns at once. The response is written
        /// later by HandleRequest.
        /// </summary>
        public void HandleApiRequest(HttpTransaction tx, string path)
        {
            Post(() => HandleRequest(tx, path));
        }

        /// <summary>
        /// Answers a port check by mapping from_guid to a stored guid from _verification_lookup.
        /// The guid is sent as a plain body, not through the keypair JSON path, and an unknown guid
        /// answers 404.
        /// </summary>
        async Task API_portverify(HttpTransaction tx, string from_guid)
        {
            Log.WriteTrace("Got PortVerify Request from_guid=" + from_guid);

            string to_guid;

            if (!_verification_lookup.TryGetValue(from_guid, out to_guid))
            {
                Log.WriteTrace("    Could not find to_guid for from_guid: " + from_guid);
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            Log.WriteTrace("    Returning guid for verification: " + to_guid);
            tx.Response.Respond(HttpStatusCode.OK, to_guid);
        }

        /// <summary>
        /// Lists the account's profiles with id, name and image URL. Each profile is cast to
        /// Broker.Profile to read ImageUrl.
        /// </summary>
        async Task API_profiles(HttpTransaction tx, KeypairResponse kp )
        {
            var profiles = new JList();

            foreach (var i in _state.Accounts.Account.Profiles)
            {
                profiles.Add(new JDictionary {
                    { "profileId", i.ProfileId.GuidData.ToString() },
                    { "name", i.Name },
                    { "imageUrl", ((Zalsabex.Broker.Profile)i).ImageUrl }
                });
            }

            var jdict1 = new JDictionary { { "profiles", profiles } };

            tx.Response.RespondJson(HttpStatusCode.OK, kp, jdict1);
        }

        async Task API_hello(HttpTransaction tx, KeypairResponse kp,JDictionary body)
        {
            Log.WriteTrace("Got Hello Request body=" + body.ToOneLine());

            // A coreId that differs from this core's UniqueId string is rejected with 401.
            if (body.GetString("coreId") != _state.Config.UniqueId.ToString())
            {
                Log.WriteTrace("    Rejecting hello because of mismatched core id");
                tx.Response.Respond(HttpStatusCode.Unauthorized);
                return;
            }

            // Success is an empty JSON object encrypted for the caller's keypair.
            tx.Response.RespondJson(HttpStatusCode.OK, kp, new JDictionary());
        }

        /// <summary>
        /// Builds the album page for the body's profile and albumId with any browse settings. It is
        /// rendered into a multipart/related response bound to kp and tx.
        /// </summary>
        Task<PageStatus> API_pages_album(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            return AlbumPage.Build(GetContext(body), body.GetString("albumId").TinySooidFromApi(), BrowseSettings.TryGetBrowseSettings(body)).Render(this.MultipartRelatedSink(kp, tx));
        }

        /// <summary>
        /// Show pages are also keyed by the body's albumId field.
        /// </summary>
        Task<PageStatus> API_pages_show(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            return ShowPage.Build(GetContext(body), body.GetString("albumId").TinySooidFromApi(), BrowseSettings.TryGetBrowseSettings(body)).Render(this.MultipartRelatedSink(kp, tx));
        }

        Task<PageStatus> API_pages_artist(HttpTransaction tx, KeypairResponse kp, JDictionary body)
        {
            // Artist pages read artistId instead of albumId and render the same way.
            return ArtistPage.Build(GetContext(body), body.GetString("artistId").TinySooidFromApi(), BrowseSettings.TryGetBrowseSettings(body)).Render(this.MultipartRelatedSink(kp, tx));
        }
        #endregion
    }
}
