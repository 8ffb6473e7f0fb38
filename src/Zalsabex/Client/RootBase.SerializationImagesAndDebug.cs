/*
 * Exposes client-side operations as status-and-value callbacks, string conversions, image jobs,
 * API listener settings and debug hooks. Library lookups are forwarded to the broker. Ids, arrays
 * and maps are turned into strings and back. Image work runs on pool threads and reports back
 * through the CallingThread captured at call time. Where a timeout is also set, a caller_notified
 * flag shared by the timer and the worker lets only the first outcome reach the callback. The API
 * listener's enable flag, port, LAN mode and token are kept in Settings. Changing one while the
 * API runs stops it and rebinds through StartApiOnPort, which records failures in
 * _lastQuillBindError for the UI.
 */
using Base;
using Zendazo.Runtime;

using Zalsabex.FileSystem;
using Zalsabex.Broker.Api;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Path = System.IO.Path;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex;
using Meltelio;
using Zalsabex.Client;
using Image = Zalsabex.Broker.Api.Image;

using Eldelin;
using QuameRio;
using Zendazo.Api;
using Zalsabex.BitsManagement;
using Zalsabex.BitsManagement.Editor;
using QuameRio.WebView.BitsEditor;
using QuameRio.WebView.Integrations.DropsPlayer;

namespace Zalsabex.Client
{
    public abstract partial class RootBase
    {
        /// <summary>
        /// Reports the status together with the Work on success, or the status with null on
        /// failure. The result is not marshalled here, so cb runs wherever GetWork invokes its own
        /// callback.
        /// </summary>
        public void method_get_work(long id, Action<string, Work> cb)
        {
            Broker.Library.GetWork(id, (res) =>
            {
                if (res.IsSuccess)
                {
                    cb(res.Status, res.Value);
                    return;
                }

                cb(res.Status, null);
            });
        }

        /// <summary>
        /// These three factories only wrap the id in a link object bound to the current Broker; no
        /// lookup happens until the link is used.
        /// </summary>
        public PlaylistBase method_make_playlistbase(Sooid id)
        {
            return new PlaylistLink(Broker, id);
        }

        public MixBase method_make_mixbase(Sooid id)
        {
            return new MixLink(Broker, id);
        }

        public TagBase method_make_tagbase(Sooid id)
        {
            return new TagLink(Broker, id);
        }

        /// <summary>
        /// Same success/failure shape as method_get_work: the status is always passed, and the
        /// value only when IsSuccess.
        /// </summary>
        public void method_get_playlist(PlaylistBase pl, Action<string, Playlist> cb)
        {
            Broker.Library.Playlists.GetPlaylist(pl, (res) =>
            {
                if (res.IsSuccess)
                {
                    cb(res.Status, res.Value);
                    return;
                }
                
                cb(res.Status, null);
            });
        }

        public string method_serialize_guid(Guid s)
        {
            return s.ToString();
        }

        /// <summary>
        /// Pairs with method_deserialize_sooid, which rebuilds the value from this string through
        /// the Sooid(string) constructor.
        /// </summary>
        public string method_serialize_sooid(Sooid s)
        {
            return s.ToString();
        }

        /// <summary>
        /// Echoes the bad input to the console and rethrows with the original stack (bare throw).
        /// Unlike the array and map readers, callers still see the exception here.
        /// </summary>
        public Sooid method_deserialize_sooid(string s)
        {
            try
            {
                return new Sooid(s);
            }
            catch
            {
                Console.WriteLine("deserializing <<<{0}>>>", s);
                throw;
            }
        }

        /// <summary>
        /// Each call returns a new random GUID string, so bookmark ids are not derived from any
        /// content.
        /// </summary>
        public string method_get_bookmark_id()
        {
            return Guid.NewGuid().ToString();
        }

        public string constmethod_serialize_array(ZendazoList s)
        {
            return BrooJSON.Convert(s).ToOneLine();
        }

        /// <summary>
        /// Null or empty input returns null without logging. Malformed JSON, or a top-level value
        /// that is not a JList (the cast throws), is logged and also returns null, so callers
        /// cannot tell bad input from no input.
        /// </summary>
        public ZendazoList constmethod_deserialize_array(string s)
        {
            try
            {
                if (String.IsNullOrEmpty(s))
                    return null;

                return BrooJSON.Convert((JList)JSON.JsonDecode(s));
            }
            catch (Exception e)
            {
                Log.WriteError("failed to load array '{0}': {1}", s, e.ToString());
                return null;
            }
        }

        /// <summary>
        /// A null map serializes to null, and constmethod_deserialize_map maps null back to null,
        /// so a missing map survives a round trip.
        /// </summary>
        public string constmethod_serialize_map(ZendazoMap s)
        {
            if (s == null)
                return null;

            return BrooJSON.Convert(s).ToOneLine();
        }

        /// <summary>
        /// Mirrors constmethod_deserialize_array, but the decoded value must be a JDictionary;
        /// anything else is logged and yields null.
        /// </summary>
        public ZendazoMap constmethod_deserialize_map(string s)
        {
            try
            {
                if (String.IsNullOrEmpty(s))
                    return null;

                return BrooJSON.Convert((JDictionary)JSON.JsonDecode(s));
            }
            catch (Exception e)
            {
                Log.WriteError("failed to load map '{0}': {1}", s, e.ToString());
                return null;
            }
        }

        public void method_get_discover_data(Profile profile, int birthyear, int maxretcount,
            Action<string, DiscoverResult> cb)
        {
            // With no broker or no profile, cb is called synchronously with "NotConnected" before
            // any request is built.
            if (_broker == null || profile == null)
            {
                cb("NotConnected", null);
                return;
            }

            var args = new GetDiscoverDataParameters()
            {
                ProfileId = profile.ProfileId,
                BirthYear = birthyear,
                MaxCount = maxretcount
            };

            _broker.Library.GetDiscoverData(args, (result) =>
            {
                // The status is always passed through; the result value only when the call
                // succeeded.
                cb(result.Status, result.IsSuccess ? result.Value : null);
            });
        }

        /// <summary>
        /// Clipboard.SetText throws for a null or empty string, when the clipboard is held by
        /// another process, or off an STA thread. All of these are logged and reported as false
        /// rather than thrown.
        /// </summary>
        public bool method_set_os_clipboard(string s)
        {
            try
            {
                Clipboard.SetText(s);
                return true;
            }
            catch (Exception e)
            {
                Debug.WriteError("Setting clipboard failed: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Clipboard.GetText returns an empty string, not null, when the clipboard holds no text.
        /// </summary>
        public string method_get_os_clipboard()
        {
            return Clipboard.GetText();
        }
        
        /// <summary>
        /// Post, Send and PostDelayed all forward to _cx; PostDelayed runs p once after delayms
        /// milliseconds through a one-shot timer.
        /// </summary>
        public void Post(Action p)
        {
            _cx.Post(p);
        }
        
        public void Send(Action p)
        {
            _cx.Send(p);
        }
        
        public void PostDelayed(int delayms, Action p)
        {
            _cx.AddOneShotTimer(delayms, p);
        }

        /// <summary>
        /// The setters are public and the getters private, so only this class can read or invoke
        /// these handlers.
        /// </summary>
        public Action property_wake_handler { private get; set;}

        public Action property_app_init_callback { private get; set; }
        public Action property_app_preinit_callback { private get; set; }

        /// <summary>
        /// Computed on every read from MachineId; nothing is cached here.
        /// </summary>
        public string property_machine_id { get { return MachineId.GetMachineId().ToString(); } }
        
        public static RootBase Instance { get { return __instance; } }

        /// <summary>
        /// The comparison is exact and case-sensitive: ".xml" becomes ".xls", while ".XML" or any
        /// other extension is returned unchanged.
        /// </summary>
        public string fix_excel_extension(string e)
        {
            if (e == ".xml")
                return ".xls";
            return e;
        }

        /// <summary>
        /// A null image gets cb(null, null) synchronously. Otherwise the load and an optional
        /// timeout race, and caller_notified lets only the first of them reach cb. The timer and
        /// the load completion are both scheduled through cx, so the flag is only touched from that
        /// context. The DynamicImage is released right after cb returns, so cb must be done with it
        /// by then.
        /// </summary>
        public void method_image_check(ImageSpec image, long timeout_ms, Action<ImageSpec, DynamicImage> cb)
        {
            if (image == null)
            {
                cb(image, null);
                return;
            }
            // deliver original caller/thread ID or CallerError occurs when the callback runs on the meltelio thread...
            var cx = CallingThread.Current;

            // internal timeout
            bool caller_notified = false;
            // A timeout_ms of zero or less means no timer: the caller waits for the load however
            // long it takes.
            if (timeout_ms > 0)
            {
                cx.AddOneShotTimer(timeout_ms, () =>
                {
                    if (caller_notified)
                        return;
                    caller_notified = true;
                    cb(image, null);
                } );
            }

            // loadResult or its Image may be null; cb then receives null, and nothing is released.
            this._engine.DynamicImageLoader.LoadImmediate(image, (loadResult) =>
            {
                // CRITICAL: Always release DynamicImage in the same thread that created it (cx.Post)
                // Never release on the worker thread where the image was loaded
                cx.Post(() =>
                {
                    try
                    {
                        // If the timeout already answered, cb is skipped, but the finally still
                        // releases the late image so it is not kept alive.
                        if (!caller_notified)
                        {
                            caller_notified = true;
                            cb(image, loadResult?.Image);
                        }
                    }
                    finally
                    {
                        // Release in the same thread where it was created
                        if (loadResult?.Image != null)
                        {
                            this._engine.DynamicImageLoader.ReleaseImmediate(loadResult?.Image);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Decodes the input's bytes on a pool thread, prepares the bitmap and applies the blur
        /// described by action. Every outcome is delivered to cb through cx, the caller's context.
        /// A null input gets cb(null) synchronously.
        /// </summary>
        public void method_image_process(ImageSpec input, string action, Action<ImageSpec> cb)
        {
            if (input == null)
            {
                cb(null);
                return;
            }

            // deliver original caller/thread ID or CallerError occurs when the callback runs on the meltelio thread...
            var cx = CallingThread.Current;

            ThreadPool.QueueUserWorkItem((a) =>
            {
                Bitmap bmp = null;

                try
                {
                    // An empty buffer (null pointer or non-positive length) leaves bmp null; the
                    // image is decoded with the 512 by 512 arguments.
                    input.GetImageData((dataPtr, dataLength) =>
                    {
                        if (dataPtr == IntPtr.Zero || dataLength <= 0)
                            return;

                        unsafe
                        {
                            bmp = Bitmap.__FromData(
                                    (byte*)dataPtr.ToPointer(),
                                    dataLength,
                                    512,
                                    512);
                        }
                    });

                    // When nothing could be decoded, null is posted and the method returns early,
                    // skipping the delivery block below.
                    if (bmp == null)
                    {
                        cx.Post(() =>
                        {
                            cb(null); // deliver a null image back to the original callser...
                        });

                        return;
                    }

                    ImageBlurSteps.Prepare(bmp);

                    int blur = 0, radius = 0;
                    // If action does not parse, the error is logged but the bitmap is still
                    // delivered, prepared but neither blurred nor passed through ForUpload.
                    if (ImageBlur.TryParse(action, out blur, out radius))
                    {
                        ImageBlurSteps.Blur(bmp, blur, radius);
                        ImageBlurSteps.ForUpload(bmp);
                    }
                    else
                    {
                        Log.WriteCritical("method_image_process called with invalid action: " + action);
                    }
                }
                catch (Exception e)
                {
                    // An exception after decoding leaves bmp non-null, so the partially processed
                    // bitmap is still delivered below; only a failure before decoding yields null.
                    Log.WriteWarning("image_process({0}, {1}) resulted in {2}", input, action, e.ToString());
                }

                if (bmp == null)
                {
                    cx.Post(() =>
                    {
                        cb(null);
                    });
                }
                else
                {
                    // Deliver prepared bitmap to callback
                    cx.Post(() =>
                    {
                        try
                        {
                            cb(new BitmapImageSpec(bmp)
                            {
                                OriginalWidth = input.OriginalWidth,
                                OriginalHeight = input.OriginalHeight,
                                OriginalFeatures = input.OriginalFeatures,
                            });
                        }
                        finally
                        {
                            bmp.Dispose();
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Estimates lightness along the image's left edge. A null input gets -1 synchronously;
        /// timeout, empty data or any failure also yields -1. As in method_image_check,
        /// caller_notified lets only the first of the timer and the result reach cb.
        /// </summary>
        public void method_get_image_left_edge_lightness(ImageSpec input, long timeout_ms, Action<ImageSpec, int> cb)
        {
            if (input == null)
            {
                cb(input, -1);
                return;
            }

            // deliver original caller/thread ID or CallerError occurs when the callback runs on the meltelio thread...
            var cx = CallingThread.Current;

            // internal timeout
            bool caller_notified = false;
            if (timeout_ms > 0)
            {
                cx.AddOneShotTimer(timeout_ms, () =>
                {
                    if (caller_notified)
                        return;
                    caller_notified = true;
                    cb(input, -1);
                } );
            }

            ThreadPool.QueueUserWorkItem((a) =>
            {
                Bitmap bmp = null;
                int score = -1;

                try
                {
                    input.GetImageData((dataPtr, dataLength) =>
                    {
                        if (dataPtr == IntPtr.Zero || dataLength <= 0)
                            return;

                        unsafe
                        {
                            // The image is decoded with the 128 by 128 arguments. If the buffer is
                            // empty, bmp stays null and the early return below still runs the
                            // finally, posting -1.
                            bmp = Bitmap.__FromData(
                                    (byte*)dataPtr.ToPointer(),
                                    dataLength,
                                    128,
                                    128);
                        }
                    });

                    if (bmp == null)
                    {
                        return;
                    }

                    int sample = 50;
                    // skip is a byte offset of whole rows. For Height 128: 128/50 = 2, so every
                    // second row is sampled (rows 0, 2, …, 98). For Height 40: 40/50 = 0 is raised
                    // to 1, and the end check stops the loop after 40 samples.
                    int skip = Math.Max(1, bmp.Height / sample) * bmp.Stride;

                    var pts = new List<double[]>();

                    unsafe
                    {
                        var ptr = bmp.Buffer.Data;
                        var end = bmp.Buffer.Data + bmp.Height * bmp.Stride;
                        int y = 0;
                        while (y < sample && (long)ptr < (long)end)
                        {
                            // Only the first pixel of each sampled row is read. The weights sum to
                            // 255, so a pixel with all three bytes at 255 gives 65025 >> 8 = 254.
                            int lightness = ((54 * ptr[0]) + (182 * ptr[1]) + (19 * ptr[2])) >> 8;
                            pts.Add(new double[] { lightness });
                            ptr += skip;
                            y++;
                        }

                        // include edge pixel, we always need this for DBSCAN to calc better matches
                        ptr = bmp.Buffer.Data + ((bmp.Height - 1) * bmp.Stride);
                        int edgelightness = ((54 * ptr[0]) + (182 * ptr[1]) + (19 * ptr[2])) >> 8;
                        pts.Add(new double[] { edgelightness });

                        // The samples are clustered with the arguments 7 and 2. If no cluster
                        // results, First() below throws and is caught, and score stays -1.
                        var dbscan = new Clustering.DBSCAN(pts, 7, 2);
                        var results = dbscan.run();

                        Log.WriteDebug("[broo/lightness] -----------------------------------");
                        Log.WriteDebug("[broo/lightness] found {0} clusters", results.Count);
                        Log.WriteDebug(String.Join("\n", results.Select((y) => "CLUSTER(" + y.id + "): " + String.Join(" ", y.Points.Select((x) => String.Join(",", x))))));

                        var largest = results.OrderByDescending((x) => x.Points.Count).First();
                        // The largest cluster's mean is truncated to int and then scaled by
                        // EDITBATCHTRACKCOUNT / 256 in integer steps. An average of 128.6 becomes
                        // 128, then 128 * EDITBATCHTRACKCOUNT >> 8.
                        score = (int)largest.Points.Select((x) => x[0]).Average();

                        score *= EDITBATCHTRACKCOUNT;
                        score >>= 8;

                        Log.WriteDebug("[broo/lightness] -----------------------------------");
                        Log.WriteDebug("[broo/lightness] dim is {0}x{1}", bmp.Width, bmp.Height);
                        Log.WriteDebug("[broo/lightness] stride is {0} bytes", bmp.Stride);
                        Log.WriteDebug("[broo/lightness] skip is {0} lines", skip / bmp.Stride);
                        Log.WriteDebug("[broo/lightness] sampling {0} points", sample + 1);
                        Log.WriteDebug("[broo/lightness] top cluster: {0} {1}", largest, String.Join(" ", largest.Points.Select((x) => String.Join(",", x))));
                        Log.WriteDebug("[broo/lightness] lightness is {0}%", score);
                        Log.WriteDebug("[broo/lightness] -----------------------------------");
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteWarning(e.ToString());
                }
                finally
                {
                    // Runs on every path, including the early return and exceptions, so the bitmap
                    // is always disposed and exactly one result is posted; the flag decides
                    // whether cb still sees it.
                    bmp?.Dispose();

                    // Deliver score to callback
                    cx.Post(() =>
                    {
                        if (!caller_notified)
                        {
                            caller_notified = true;
                            cb(input, score);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Rewires only when the presence of a core URL differs from the presence of a transport:
        /// it connects when one appears and disconnects when it goes away. A URL that changes while
        /// both sides stay non-null is not rewired here.
        /// </summary>
        void ev_bits_editor_settings_changed(Broker.Api.Settings settings)
        {
            // only connect/disconnect in contact with the connected core
            if ((_BitsApplianceUrl(settings) != null) != (_bits_appliance_transport != null))
                _WireBitsEditorAppliance();
        }

        // the connected core's column-protocol base URL, or null when this app is collocated/offline
        // or the editor is switched off. This app dials OUT to that core — any machine it is on.
        string _BitsApplianceUrl(Broker.Api.Settings settings)
        {
            // No URL when there is no broker, when the current broker is the local one, when
            // settings are missing, or when the editor is disabled.
            if (_broker == null || _broker == LocalBroker || settings == null || !settings.BitsEditorEnabled)
                return null;
            // The remote entry is matched by broker reference; a missing entry or an empty BaseUrl
            // both yield null.
            var remote = LocalBroker.DistributedBroker.AllRemoteBrokers.FirstOrDefault(x => x.Broker == _broker);
            return string.IsNullOrEmpty(remote?.BaseUrl) ? null : remote.BaseUrl;
        }

        // Point the locally-hosted editor's line where the connected core is. The line
        // reconnects in the background, so the editor recovers on its own once it answers.
        void _WireBitsEditorAppliance()
        {
            // The old source and transport are detached and disposed before anything new is built,
            // with the source first because it was created on top of the transport. Dispose errors
            // are swallowed so teardown always completes.
            var oldTransport = _bits_appliance_transport;
            var oldSource = BitsEditorHost.Appliance as IDisposable;
            _bits_appliance_transport = null;
            BitsEditorHost.Appliance = null;
            try { oldSource?.Dispose(); } catch { }
            try { oldTransport?.Dispose(); } catch { }

            try
            {
                // Reads the current broker's settings, not the ones passed to
                // ev_bits_editor_settings_changed, so this also works when called directly.
                string url = _BitsApplianceUrl(_broker?.Settings);
                if (url == null)
                    { Base.Log.WriteDebug("[bits] no core column"); return; }

                _bits_appliance_transport = new MooBitsTransport(url);
                var source = new RemoteBitsEditorSource(_bits_appliance_transport);
                source.Start();
                // The source is published to the host only after Start succeeds, so the host never
                // holds a source that failed to start.
                BitsEditorHost.Appliance = source;
            }
            catch (Exception e)
            {
                Base.Log.WriteWarning("[bits] could not wire the core's column: {0}", e.Message);
            }
        }

        public void method_update_bits()
        {
            // Fire-and-forget: the update runs without being awaited, and this method returns at
            // once.
            Zalsabex.BitsManagement.Bits.Update().Forget();
        }

        public void method_set_drops_license_tracking(bool on)
        {
            // Stored as "True" when on and as an empty string when off; turning tracking off also
            // clears what the log recorded.
            Settings.Set("drops_license_tracking", on ? "True" : "");
            DropsLicenseLog.Enabled = on;
            if (!on)
                DropsLicenseLog.Clear();
            Log.WriteInfo("[Drops][licensing] recording {0}", on ? "ON" : "off");
        }

        public bool property_drops_license_tracking => DropsLicenseLog.Enabled;

        public bool property_api_running => _engine.IsApiRunning();

        public int property_api_port => _engine.GetApiPort();

        public bool property_api_lan_enabled => _engine.IsApiLanEnabled();

        public string property_quill_api_lan_status => _engine.GetApiLanStatus();

        public string property_quill_api_lan_endpoints => string.Join(", ", _engine.GetApiLanEndpoints());

        public bool property_quill_api_lan_allowed
        {
            // Only the exact value "1" counts as allowed; the setter removes the key rather than
            // storing "0".
            get => Settings.Get("quill_api_lan_allowed") == "1";
            set
            {
                if (value)
                    Settings.Set("quill_api_lan_allowed", "1");
                else
                    Settings.Remove("quill_api_lan_allowed");
                NotifyChanged(this);

                // LAN mode change requires an API restart for the listener binding
                // to take effect (LocalOnly ↔ Anyone are are fixed at listener
                // construction). If the API isn't already running we don't start
                // it — this only changes the next-enable mode. If it IS running,
                // restart on the current port so the new bind mode applies.
                if (_engine.IsApiRunning())
                {
                    // The port and runtime config are captured before stopping, so the restart
                    // reuses the same port, master token and token-origin flag. If the rebind
                    // fails the API is shut down, but quill_api_enabled is left as it is.
                    int currentPort = _engine.GetApiPort();
                    ApiRuntimeConfig runtimeConfig = _engine.GetApiRuntimeConfig();
                    Log.WriteInfo("[client/quill-api] LAN access {0} — restarting API on :{1}",
                        value ? "enabled" : "disabled", currentPort);
                    _engine.StopApiForRebind();
                    if (!this.StartApiOnPort(currentPort, runtimeConfig?.MasterToken, runtimeConfig?.TokenWasSupplied))
                        _engine.ApiShutdown();
                }
            }
        }

        int ResolveQuillApiPort()
        {
            // An unset, non-numeric or out-of-range value falls back to the default. "8080" gives
            // 8080, while "0", "70000" or "abc" give DEFAULT_QUILL_API_PORT.
            string raw = Settings.Get("quill_api_port");
            if (!string.IsNullOrEmpty(raw)
                && int.TryParse(raw, out int parsed)
                && parsed > 0 && parsed < 65536)
            {
                return parsed;
            }
            return DEFAULT_QUILL_API_PORT;
        }

        public int property_quill_api_port
        {
            get => this.ResolveQuillApiPort();
            set
            {
                // An invalid port is not saved; only the error string is set and the UI notified.
                if (value <= 0 || value >= 65536)
                {
                    _lastQuillBindError = $"Invalid port {value} — must be 1..65535";
                    NotifyChanged(this);
                    return;
                }

                // Use the BASE constant explicitly rather than ResolveQuillApiPort
                // so the comparison stays meaningful even if the stored value got
                // corrupted (e.g. an earlier default change left a stale custom).
                if (value == DEFAULT_QUILL_API_PORT)
                    Settings.Remove("quill_api_port");
                else
                    Settings.Set("quill_api_port", value.ToString());
                NotifyChanged(this);

                // If the API is already running on the old port, restart on the
                // new port.
                if (this._engine.IsApiRunning() && _engine.GetApiPort() != value)
                {
                    Log.WriteInfo("[client/quill-api] port changed — restarting API on :{0}", value);
                    ApiRuntimeConfig runtimeConfig = _engine.GetApiRuntimeConfig();
                    _engine.StopApiForRebind();
                    // Rebind to the new port with the current token. If the
                    // bind fails (port busy on restart), tear the API down so
                    // the UI shows it as offline and the user can try again.
                    if (!this.StartApiOnPort(value, runtimeConfig?.MasterToken, runtimeConfig?.TokenWasSupplied))
                        _engine.ApiShutdown();
                }
            }
        }

        /// <summary>
        /// Most recent bind error string from a failed StartApiOnPort attempt.
        /// Surfaced in the UI so the user can see WHY clicking checkbox didn't
        /// start the API — most often a port collision with another listener.
        /// Empty string when there's no recent error.
        /// </summary>
        public string property_quill_api_bind_error
        {
            get
            {
                // Precedence: this class's own bind error first, then the engine's last error,
                // then an empty string.
                if (!string.IsNullOrEmpty(_lastQuillBindError))
                    return _lastQuillBindError;

                string engineError = _engine.GetLastApiError();
                if (!string.IsNullOrEmpty(engineError))
                    return engineError;

                return "";
            }
        }

        /// <summary>
        /// StartApiOnPort: Try to start the API listener on `port`, pre-flighted
        /// by an IsApiPortAvailable probe. Records any failure into _lastQuillBindError
        /// so the UI can show it (otherwise the checkbox just bounces invisibly).
        /// Returns true on successful bind, false otherwise (port busy,
        /// permission denied, etc.).
        /// </summary>
        bool StartApiOnPort(int port, string effectiveToken = null, bool? tokenWasSupplied = null)
        {
            // Probes the port first, so a busy port is reported with a specific message before
            // InitApi is attempted.
            if (!this._engine.IsApiPortAvailable(port))
            {
                _lastQuillBindError = $"Port {port} is already in use by another process. " +
                                      "Pick a different port or close the other process.";
                Log.WriteWarning("[client/quill-api] {0}", _lastQuillBindError);
                NotifyChanged(this);
                return false;
            }

            // An explicit token wins over the stored one, even an empty string, because ?? only
            // replaces null. When tokenWasSupplied is absent, the token counts as user-supplied
            // exactly when it is non-empty.
            string token = effectiveToken ?? Settings.Get("quill_api_token");
            bool isUserToken = tokenWasSupplied ?? !string.IsNullOrEmpty(token);
            Log.WriteInfo("[client/quill-api] starting API on :{0} (token: {1})",
                port, isUserToken ? "user supplied" : "auto-generated GUID");
            _engine.InitApi(port, token, false, isUserToken);

            if (!this._engine.IsApiRunning())
            {
                // Only a null engine error is replaced by the fallback message; an empty engine
                // error is stored as it is.
                _lastQuillBindError = _engine.GetLastApiError()
                                      ?? $"InitApi failed for port {port} without a clear reason";
                Log.WriteWarning("[client/quill-api] {0}", _lastQuillBindError);
                NotifyChanged(this);
                return false;
            }

            // Re-install host-side API hooks (e.g. PlaybackEvent for API-origin
            // play actions). Hook state lives on the engine's request handler,
            // which gets replaced on every Init — so each successful start/
            // restart re-installs the listener and re-points it at the host's
            // Broker.Playback.PlayStateChanged. No-op on legacy host builds
            // that haven't injected an installer.
            ApiHooksInstaller?.Invoke();

            // Success clears any earlier bind error, so property_quill_api_bind_error falls
            // through to the engine's error or an empty string.
            _lastQuillBindError = "";
            NotifyChanged(this);
            return true;
        }

        public bool property_quill_api_enabled
        {
            get => Settings.Get("quill_api_enabled") == "1";
            set
            {
                // The running state is read once, before any change, and both branches decide
                // based on it.
                bool running = _engine.IsApiRunning();
                if (value)
                {
                    if (!running)
                    {
                        int port = this.ResolveQuillApiPort();
                        // "1" is persisted only after a successful bind, so a failed start leaves
                        // the setting unset.
                        if (this.StartApiOnPort(port))
                            Settings.Set("quill_api_enabled", "1");
                        // On bind failure StartApiOnPort already populated
                        // _lastQuillBindError so the UI can show the reason;
                        // leave quill_api_enabled at "0" so the checkbox snaps back.
                    }
                    else
                    {
                        Settings.Set("quill_api_enabled", "1");
                        Log.WriteInfo("[client/quill-api] enable click but API already running on :{0} — no-op",
                            _engine.GetApiPort());
                    }
                }
                else
                {
                    // Disabling always removes the flag, shuts the API down whether or not it was
                    // running, and clears the bind error.
                    Settings.Remove("quill_api_enabled");
                    if (running)
                        Log.WriteInfo("[client/quill-api] disabling — stopping API on :{0}",
                            _engine.GetApiPort());
                    else
                        Log.WriteInfo("[client/quill-api] disable click but API was not running");
                    _engine.ApiShutdown();
                    _lastQuillBindError = "";
                }
                NotifyChanged(this);
            }
        }

        /// <summary>
        /// Master auth token used by remote API clients in the X-Auth-Token
        /// header. Empty (stored as missing key) means "auto-generate a fresh
        /// GUID at every start". A non-empty value is persisted and used as-is.
        /// Changing the stored value while the API is running triggers a
        /// stop+restart so the new token applies immediately.
        /// </summary>
        public string property_quill_api_token
        {
            // A missing setting reads as an empty string, never null.
            get => Settings.Get("quill_api_token") ?? "";
            set
            {
                if (string.IsNullOrEmpty(value))
                    Settings.Remove("quill_api_token");
                else
                    Settings.Set("quill_api_token", value);
                NotifyChanged(this);

                // Restart the API to pick up the new token. InitApi's
                // masterToken is captured at server construction — there is
                // no runtime setter on the request handler.
                if (this._engine.IsApiRunning())
                {
                    int port = _engine.GetApiPort();
                    Log.WriteInfo("[client/quill-api] token changed — restarting API on :{0}", port);
                    _engine.StopApiForRebind();
                    // The new value is passed directly, so an empty token is given to
                    // StartApiOnPort as "" with tokenWasSupplied false, and the stored setting is
                    // not consulted.
                    if (!this.StartApiOnPort(port, value, !string.IsNullOrEmpty(value)))
                        _engine.ApiShutdown();
                }
            }
        }

        /// <summary>
        /// DEBUG: Throw a managed exception on the calling thread after a short
        /// delay, to verify crash reporting.
        /// </summary>
        public void method_debug_managed_crash()
        {
            // The throw is posted back to the captured calling context after 200 ms, so the
            // exception surfaces there rather than on the pool thread.
            var cx = CallingThread.Current;

            ThreadPool.QueueUserWorkItem((a) =>
            {
                Thread.Sleep(200);

                cx.Post(() =>
                {
                    throw new Exception("MANAGED CRASH TRIGGERED BY USER");
                });
            });
        }

        /// <summary>
        /// Same delayed hop as the managed crash, but the posted action calls the native crash
        /// routine on the caller's context.
        /// </summary>
        public void method_debug_native_crash()
        {
            var cx = CallingThread.Current;

            ThreadPool.QueueUserWorkItem((a) =>
            {
                Thread.Sleep(200);

                cx.Post(() =>
                {
                    global::Sqlite.Canary.NativeCrash.Crash();
                });
            });
        }

        /// <summary>
        /// Allocates n blocks of 1 MiB. Each block is written byte by byte so its memory is
        /// actually used, and each is kept in _leaks so it is never collected. n of zero or less
        /// allocates nothing.
        /// </summary>
        public void method_debug_alloc_managed_memory(int n)
        {
            int i = 0;
            while (i++ < n)
            {
                var bytes = new byte[1048576];
                int j = 0;
                while (j < bytes.Length)
                {
                    bytes[j++] = (byte)'f';
                }
                _leaks.Add(bytes);
            }
        }

        /// <summary>
        /// Each iteration asks Base.Utils for a 1 MiB native allocation that is not freed here.
        /// </summary>
        public void method_debug_alloc_unmanaged_memory(int n)
        {
            int i = 0;
            while (i++ < n)
            {
                global::Base.Utils.NativeAllocAndLeak(1048576);
            }
        }

        /// <summary>
        /// Writes n warnings numbered n-1 down to 0, each carrying 1000 'A' characters.
        /// </summary>
        public void method_debug_log_1000(int n)
        {
            while (--n >= 0)
            {
                Log.WriteWarning(n + ": " + new string('A', 1000));
            }
        }

        public void method_debug_writecriticals(int n)
        {
            while (--n >= 0)
            {
                Log.WriteCritical(n + ": WRITING CRITICAL TRIGGERD BY USER");
            }
        }

        public void method_debug_writeexceptions(int n)
        {
            while (--n >= 0)
            {
                // Exception tied to log record
                Log.WriteException(n + ": WRITING EXCEPTION TRIGGERD BY USER", new Exception("USER TRIGGERED EXCEPTION"));
            }
        }

        public string constmethod_strip_blank_lines(string s)
        {
            if (s == null)
                return s;

            // CRLF is normalized first, then a single non-overlapping pass collapses each "\n\n"
            // pair. "a\n\n\nb" becomes "a\n\nb", so longer runs of blank lines only shrink rather
            // than disappear, and a lone "\r" is untouched.
            return s.Replace("\r\n", "\n").Replace("\n\n", "\n");
        }

        public string constmethod_shrink_whitespace(string s)
        {
            if (s == null)
                return s;

            // One pass of each replacement: line breaks become spaces, and each pair of spaces
            // becomes one. Four spaces therefore end up as two; tabs are untouched.
            return s.Replace("\r\n", " ").Replace("\n", " ").Replace("  ", " ");
        }

        public void method_load_profile_photo_file_spec(string path, Action<ImageSpec> cb)
        {
            var cx = CallingThread.Current;
            // Decoding and scaling run on a pool thread. Any failure, such as a missing or
            // unreadable file, posts cb(null) to the caller's context.
            System.Threading.ThreadPool.QueueUserWorkItem(a => 
            {
                try
                {
                    // Load with 256x256 limit: supports display at 256x256 and 128x128 (2x for retina)
                    using (var bmp = Meltelio.Bitmap.FromFile(path, 256, 256))
                    {
                        // The bitmap is scaled to fill a 256 by 256 box before the spec is built
                        // from it.
                        bmp.ScaleFillBox(256, 256, true);
                        var result = new BitmapImageSpec(bmp);

                        cx.Post(() => cb(result));
                    }
                }
                catch
                {
                    cx.Post(() => cb(null));
                    return;
                }
            });
        }

        /// <summary>
        /// 16 * 1024 * 1024 = 16,777,216 bytes.
        /// </summary>
        public int property_max_cover_bytes => 16*1024*1024;

        public void method_load_image(object location, Action<Image, string> cb)
        {
            var cx = CallingThread.Current;

            // A null location is answered through cx.Post, so cb still runs asynchronously on the
            // caller's context, with "ImageFailed".
            if (location == null)
            {
                Debug.WriteWarning("can not load null image location");
                cx.Post(() => cb(null, "ImageFailed"));
                return;
            }

            // Any type other than FileSystemEntry or string throws synchronously to the caller,
            // and cb is never called.
            if (!(location is FileSystemEntry) && !(location is string))
            {
                throw new Exception("invalid location object type passed into load_image() from broo: " + location.GetType().ToString());
            }

            Task.Run(async () =>
            {
                try
                {
                    Log.WriteDebug("Postprocessor: downloading cover {0}", location);

                    byte[] bytes;

                    if (location is FileSystemEntry)
                    {
                        // A file-browser entry is read through the file system of the broker
                        // that holds it.
                        var fspath = GetFSPath(location);
                        // The provider is leased through Use for the whole read, and the file is
                        // copied into memory before the lease ends. A NotFound status becomes
                        // FileNotFoundException, so it is reported as "ImageNotFound" below.
                        using (var fs = fspath.Item1.Use("RootBase.load_image"))
                        using (var ms = new MemoryStream())
                        {
                            var got = await fs.GetFile(fspath.Item2, fspath.Item3, ms, CancellationToken.None);
                            if (got.Status == Status.NotFound)
                                throw new FileNotFoundException(got.ToString());
                            if (!got.IsSuccess)
                                throw new IOException(got.ToString());
                            bytes = ms.ToArray();
                        }
                    }
                    else
                    {
                        // A plain string is read from the local disk. A missing file throws
                        // FileNotFoundException ("ImageNotFound"), while a missing directory
                        // throws DirectoryNotFoundException, which falls to "ImageFailed".
                        bytes = File.ReadAllBytes((string)location);
                    }

                    // The image is only measured (from its header); the callback receives the
                    // original bytes.
                    var format = Meltelio.Utils.DetectFormat(bytes, out var x, out var y, out _);
                    // Width, height and format come from DetectFormat; the callback receives the
                    // original bytes inside the image object.
                    Image im = new FakeBrokerImage(x, y, bytes, format);

                    cx.Post(() => cb(im, null));
                }
                catch (FileNotFoundException)
                {
                    System.Diagnostics.Trace.WriteLine("load_image: FileNotFoundException, image loading from " + location + " did not succeed.");
                    cx.Post(() => cb(null, "ImageNotFound"));
                    return;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("load_image: FAILED, image loading from " + location + " did not succeed.");
                    Log.WriteWarning("load_image({0}) failed", location);
                    Log.WriteWarning("load_image({0}): {1}", location, e);
                    cx.Post(() => cb(null, "ImageFailed"));
                    return;
                }
            });
        }

        public bool ServerMode
        {
            get { return _servermode; }
            set
            {
                // The event fires only on an actual change, so assigning the current value again
                // raises nothing.
                if (value != _servermode)
                {
                    _servermode = value;
                    ServerModeChanged?.Invoke();
                }
            }
        }

        public event Action ServerModeChanged;

        /// <summary>
        /// Returns a provider, a directory and a file name for a file-browser entry, or null for
        /// anything else. Entries on the local broker use the path attached to the entry itself.
        /// Other entries get a new remote provider per call, built from the drive's VolumeId.
        /// </summary>
        public Tuple<IFileSystemProvider, IFileSystemDir, string> GetFSPath(object location)
        {
            var entry = location as FileSystemEntry;
            if (entry == null)
                return null;

            if (entry.Drive.BrokerId == LocalBroker.BrokerId)
                return ((IHackAttachedFSEntry)entry).GetAttachedFSPath();

            IFileSystemProvider provider = new RemoteBrokerFileSystemProvider(this, entry.Drive.VolumeId);
            // A display path ending in a slash or backslash is treated as a directory: the whole
            // path becomes the directory and the name is null.
            if (entry.DisplayPath.EndsWith('/') || entry.DisplayPath.EndsWith('\\'))
            {
                using (var fs = provider.Use("RootBase.GetFSPath"))
                {
                    return Tuple.Create(provider, fs.GetDir(entry.DisplayPath), (string)null);
                }
            }

            string name = Path.GetFileName(entry.DisplayPath);
            using (var fs = provider.Use("RootBase.GetFSPath"))
            {
                // The name is cut off the end and the remaining separators in _slashes are
                // trimmed. "/Music/Covers/front.jpg" gives the directory "/Music/Covers" and the
                // name "front.jpg". The lease taken here is released before returning, so callers
                // take their own, as method_load_image does.
                return Tuple.Create(provider, fs.GetDir(entry.DisplayPath.Substring(0, entry.DisplayPath.Length - name.Length).TrimEnd(_slashes)), name);
            }
        }
    }
}
