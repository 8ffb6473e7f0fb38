/*
 * Runs a RAAT endpoint session over the message connection it inherits from the base client.
 * Initialization loads Lua scripts into the endpoint, signing them first when code-signing keys
 * are configured and caching the signatures in a registry entry. It then sends an "info" request
 * and stores the reported capabilities in the public properties. Every later operation builds a
 * JSON request and passes it to SendRequest, which gives it an id, records a callback in _pending
 * and sends a type-1 message. Type-2 replies arrive through OnMessageRecieved, are parsed by
 * HandleResponse and routed by id to that callback, which runs on the sending thread; a request
 * stays pending until a reply is flagged final.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

using Base;
using Zalsabex.Audio.Raat;
using Zalsabex.Audio;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.JSONExtensions;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Most capability properties below are set only by a successful "info" reply in Initialize, so
    /// they keep their defaults (null or false) until then or after a failed initialization.
    /// </summary>
    public class RaatTransportClient : Zalsabex.Audio.Raat.Client
    {
        public JDictionary OutputInfo { get; private set; }
        public IList<StreamFormat> SupportedFormats { get; private set; }
        /// <summary>
        /// Set from the output info flag "refresh_supported_formats_before_playback".
        /// RefreshSupportedFormatsIfNeeded reads it to decide whether to ask the endpoint again.
        /// </summary>
        public bool RefreshSupportedFormatsBeforePlayback { get; private set; }
        /// <summary>
        /// Raised, via Dispatcher.Post, only when a refresh reply reports the status "Changed".
        /// </summary>
        public event Action<RaatTransportClient> SupportedFormatsChanged;
        /// <summary>
        /// Null when the output info is missing or has no "mqa_capabilities" list. None when the
        /// list names neither "renderer" nor "decoder".
        /// </summary>
        public MQACapabilities? ReportedMQACapabilities { get; private set; }

        public JDictionary PlatformInfo { get; private set; }
        public JDictionary DeviceInfo { get; private set; }

        public bool IsVolumeSupported { get; private set; }
        public JDictionary VolumeInfo { get; private set; }

        public bool IsTransportSupported { get; private set; }
        public bool IsTransportUpdateStatusSupported { get; private set; }
        public bool IsTransportUpdateArtworkSupported { get; private set; }
        public JDictionary TransportInfo { get; private set; }

        public bool IsSourceSelectionSupported { get; private set; }
        public JDictionary SourceSelectionInfo { get; private set; }

        // List of the raat clients wireless network interfaces eg "xx:xx:xx:xx:xx:xx"
        public IList<string> WoLgInterfaces { get; private set; }

        /// <summary>
        /// Assigned only when the info reply carries a "flags" object, so it stays false otherwise.
        /// </summary>
        public bool HasChannelMappingSupport { get; private set; }

        /// <summary>
        /// Stays null when the reply has no "codecs" list. Entries that are not strings are
        /// dropped.
        /// </summary>
        public IList<String> SupportedCodecs { get; private set; }

        /// <summary>
        /// Static, so it is evaluated once for all instances. Either the command-line switch or the
        /// setting turns on WriteDebug output.
        /// </summary>
        private static bool _debug = (CommandLine.Get("raattrace") != null) || (Eldelin.EldelinSettings.Get("raattrace").Bool);

        /// <summary>
        /// Shared by every instance. It is contacted only when some script's signature is missing
        /// from the cache.
        /// </summary>
        private static readonly RaatSignProxy __sign_proxy = new RaatSignProxy(null);
        private readonly string _client_type;

        private readonly string _log_name;
        /// <summary>
        /// Key-pair names used for code signing. An empty list turns signing off completely, and
        /// scripts then run without a signature.
        /// </summary>
        private readonly IList<string> _code_signing_keys;

        /// <summary>
        /// Holds a one-line JSON object that maps "scripthash:keypairname" to a signature string,
        /// for example "ab12…:kp1" → signature.
        /// </summary>
        private readonly Eldelin.EldelinRegistry _reg_sign_cache = Eldelin.EldelinRegistry.Get("Core", "raat_sign_cache_v1");

        /// <summary>
        /// Debug output is written only when tracing is enabled. Trace and warning output below is
        /// always written, and every line is prefixed with the log name.
        /// </summary>
        private void WriteDebug(string s)
        {
            if (_debug || _debug_bit_enabled)
                Log.WriteDebug("[" + _log_name + "] [raatclient] " + s);
        }

        private void WriteDebug(string s, params object[] args)
        {
            if (_debug || _debug_bit_enabled)
                Log.WriteDebug("[" + _log_name + "] [raatclient] " + String.Format(s, args));
        }

        private void WriteTrace(string s)
        {
            Log.WriteTrace("[" + _log_name + "] [raatclient] " + s);
        }

        private void WriteTrace(string s, params object[] args)
        {
            Log.WriteTrace("[" + _log_name + "] [raatclient] " + String.Format(s, args));
        }

        private void WriteWarning(string s)
        {
            Log.WriteWarning("[" + _log_name + "] [raatclient] " + s);
        }

        private void WriteWarning(string s, params object[] args)
        {
            Log.WriteWarning("[" + _log_name + "] [raatclient] " + String.Format(s, args));
        }

        /// <summary>
        /// Decrypts an AES-128 blob with the IV and key held in the two arrays, using the Aes
        /// defaults for cipher mode and padding. It reads the whole decrypted stream into a new
        /// array. LoadScriptFile uses it to open the raat.dat bundle.
        /// </summary>
        public static byte[] Decrypt(byte[] blob)
        {
            byte[] iv =       new byte[16]; // placeholder
            byte[] symetric = new byte[16]; // placeholder

            var aes = Aes.Create();
            aes.KeySize = 128;
            aes.BlockSize = 128;
            aes.IV = iv;
            aes.Key = symetric;

            using (var ms = new MemoryStream(blob))
            using (var aes_stream = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
            {
                using (var memoryInflate = new MemoryStream())
                {
                    Utils.CopyStream(aes_stream, memoryInflate);
                    return memoryInflate.ToArray();
                }
            }
        }

        /// <summary>
        /// One Lua source to run on the endpoint. When Module is non-null the script is loaded as a
        /// module under that name.
        /// </summary>
        private class LuaScript
        {
            public string Path { get; set; }
            public string Script { get; set; }
            public string Module { get; set; }

            private string _sha256;

            /// <summary>
            /// The hash is computed once, on first read, and then cached. It keys signatures and
            /// the sign cache, so Script must not change after SHA256 has been read.
            /// </summary>
            public string SHA256 { get { return _sha256 ?? (_sha256 = Eldelin.Utils.StringSHA256(Script ?? "")); } }
        }

        /// <summary>
        /// Looks for "name.lua" in a fixed order and returns the first match. The "raatpath"
        /// command-line directory comes first, then each resource search path. Within a single
        /// directory, a loose .lua file wins over an entry in raat.dat. Throws if no location has
        /// the file.
        /// </summary>
        LuaScript LoadScriptFile(string name, string module = null)
        {
            var fname = (name + ".lua");

            string rp;
            if ((rp = CommandLine.Get("raatpath")) != null)
            {
                var p = Path.Combine(rp, fname);

                if (File.Exists(p))
                    return new LuaScript { Script = File.ReadAllText(p), Path = p, Module = module };
            }

            foreach (var dir in AppEnvironment.ResourceSearchPaths)
            {
                {
                    var p = Path.Combine(dir, fname);

                    if (File.Exists(p))
                        return new LuaScript { Script = File.ReadAllText(p), Path = p, Module = module };
                }

                {
                    // raat.dat decrypts to back-to-back pairs of strings (entry name, script
                    // text), read until the offset reaches the buffer length exactly. A name must
                    // equal "name.lua" exactly to match.
                    var p = Path.Combine(dir, "raat.dat");

                    if (File.Exists(p))
                    {
                        var d = Decrypt(File.ReadAllBytes(p));
                        var i = 0;

                        while (i != d.Length)
                        {
                            var n = BinaryHelper.ReadString(d, ref i);
                            var data = BinaryHelper.ReadString(d, ref i);

                            if (n == fname)
                                return new LuaScript { Script = data, Path = "raat.dat:" + n, Module = module };
                        }
                    }
                }
            }

            throw new Exception("couldn't find lua script " + name);
        }

        /// <summary>
        /// Loads a plain script: Module stays null, so it runs as a top-level script.
        /// </summary>
        LuaScript Script(string name)
        {
            return LoadScriptFile(name);
        }

        /// <summary>
        /// Loads a script as a module whose module name is the same as its file name without
        /// ".lua".
        /// </summary>
        LuaScript Module(string name)
        {
            return LoadScriptFile(name, module: name);
        }

        /// <summary>
        /// Returns true at once for an empty sequence. When signing keys exist, it first fills
        /// signatures from the cache and calls the sign proxy only if at least one script is still
        /// unsigned. It then runs the scripts in order and stops with false at the first failure.
        /// Callers pass an array, because the sequence is enumerated many times.
        /// </summary>
        async Task<bool> LoadScripts(IEnumerable<LuaScript> scripts)
        {
            if (!scripts.Any())
                return true;

            var signatures = new RaatSignProxy.SignResponse();

            if (_code_signing_keys.Count > 0)
            {
                // First pull signatures from cache
                var cache = new JDictionary();

                if (_reg_sign_cache.Exists)
                {
                    try
                    {
                        cache = JSON.JsonDecode(_reg_sign_cache.String) as JDictionary;
                    }
                    catch (Exception e)
                    {
                        WriteWarning("Error loading raat-sign cache: " + e.Message);
                    }
                }
                // Each script and key-pair pair is looked up. When several keys have cached
                // entries for the same hash, the later key in _code_signing_keys wins, because
                // they share one slot keyed by hash.
                foreach (var script in scripts)
                {
                    foreach (var kp in _code_signing_keys)
                    {
                        var key = script.SHA256 + ":" + kp;

                        var signature = cache.GetOptString(key);
                        if (signature != null)
                        {
                            signatures.Signatures[script.SHA256] = new RaatSignProxy.KeyPairSignature
                            {
                                KeypairName = kp,
                                Signature = signature,
                            };
                        }
                    }
                }

                WriteTrace($"raat-sign: got {scripts.Count(x => signatures.Signatures.ContainsKey(x.SHA256))} / {scripts.Count()} signatures from cache");

                // Only sign if the signatures aren't all cached
                if (!scripts.All(x => signatures.Signatures.ContainsKey(x.SHA256)))
                {
                    // Even if only one signature is missing, every script's hash is sent for
                    // signing, so the reply covers the whole set.
                    var sign_response = await __sign_proxy.Sign(_code_signing_keys, scripts.Select(x => x.SHA256).ToList(), CancellationToken.None);

                    if (!sign_response.IsSuccess)
                    {
                        WriteWarning($"code signing failure: {sign_response}");

                        return false;
                    }

                    // The proxy's reply replaces the signatures collected from the cache above; it
                    // is not merged with them.
                    signatures = sign_response.Value;

                    // Save the fetched signatures for later
                    var old_cache = cache;
                    cache = new JDictionary();  // throw away the old cache.  it's full of stale hashes

                    foreach (var kvp in signatures.Signatures)
                    {
                        cache[kvp.Key + ":" + kvp.Value.KeypairName] = kvp.Value.Signature;
                    }

                    // Old entries are kept only if their key begins with the hash of a script in
                    // this batch. They are copied after the fresh ones, so when both have the same
                    // key, for example "ab12:kp1", the old value is the one stored.
                    foreach (var kv in old_cache)
                    {
                        if (scripts.Any(script => ((string)kv.Key).StartsWith(script.SHA256 + ":", StringComparison.Ordinal)))
                        {
                            cache[kv.Key] = kv.Value;
                        }
                    }

                    _reg_sign_cache.String = cache.ToOneLine();
                }
            }

            foreach (var script in scripts)
            {
                WriteTrace("Loading script {0}{1} [{2} chars]", script.Path, script.Module != null ? " as module " + script.Module : "", script.Script.Length);

                string keypair_name = null;
                string signature = null;

                // A signature is passed only when signing is on and one exists for this hash.
                // Otherwise both key-pair name and signature go as null.
                if (_code_signing_keys.Count > 0 && signatures.Signatures.TryGetValue(script.SHA256, out RaatSignProxy.KeyPairSignature kp))
                {
                    keypair_name = kp.KeypairName;
                    signature = kp.Signature;
                }

                // Only the file-name part of Path is passed to RunScript, not the full directory
                // path.
                var result = await RunScript(script.Script, Path.GetFileName(script.Path), script.Module, keypair_name, signature);

                // A ScriptError logs the script's own error text, while any other failure logs the
                // whole result. Either way the remaining scripts are not run.
                if (result.Status == RaatStatus.ScriptError)
                {
                    WriteWarning("{0} failed: {1}", script.Path, result.ErrorText);
                    return false;
                }
                else if (!result.IsSuccess)
                {
                    WriteWarning("{0} failed: {1}", script.Path, result);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps request ids to wrapped response callbacks. It is read and written only while
        /// SyncRoot is held.
        /// </summary>
        readonly Dictionary<int, JsonResponseCallback> _pending = new Dictionary<int, JsonResponseCallback>();

        /// <summary>
        /// A null code_signing_keys becomes an empty list, which turns signing off.
        /// </summary>
        public RaatTransportClient(IPEndPoint ep, string client_type = null, string log_name = "", IList<string> code_signing_keys = null) : base(ep, log_name)
        {
            _debug_bit = Bits.Get("zalsabex.broker.raat_client_debug");
            _client_type = client_type;
            _log_name = log_name;
            _code_signing_keys = code_signing_keys ?? Array.Empty<string>();
            WoLgInterfaces = new List<string>();
        }

        /// <summary>
        /// Races a 3000 ms timer against script loading, using the shared flag done. Whichever path
        /// sets done first reports cb_done(false) or continues. The other path only logs, so a late
        /// script load never calls cb_done. The timer covers only the loading phase; after that,
        /// the info reply decides the outcome.
        /// </summary>
        protected async override void Initialize(Action<bool> cb_done)
        {
            WriteTrace("Initializing RAAT session");

            var done = false;

            CallingThread.Current.AddOneShotTimer(3000, () =>
            {
                if (done)
                    return;

                done = true;

                if(!IsDisposed)
                    WriteWarning("RAAT Session timed out during initialization");
                
                cb_done(false);
            });

            var sw = Stopwatch.StartNew();

            {
                // The three modules and then the script are loaded one at a time in this order. A
                // failure in any of them aborts the rest.
                var success_b = await LoadScripts(new[] { Module("base"), Module("dkjson"), Module("protocol"), Script("zalsabex_tcp") });

                if (done)
                {
                    if(!IsDisposed)
                        WriteWarning("RAAT Session initialized LATE (took {0}ms)", sw.ElapsedMilliseconds);

                    return;
                }

                done = true;

                if (!success_b)
                {
                    WriteWarning("RAAT Session failed to initialize");
                    cb_done(false);
                    return;
                }
            }

            WriteTrace("RAAT Session initialized in {0}ms", sw.ElapsedMilliseconds);

            var jd = new JDictionary();
            jd["request"] = "info";

            // A "Success" reply fills the capability properties and calls cb_done(true). Any other
            // status calls cb_done(false).
            SendRequest(jd, (r, isf) =>
            {
                if (r.GetString("status") == "Success")
                {
                    DeviceInfo = r.GetObject("info") as JDictionary;
                    PlatformInfo = r.GetObject("platform") as JDictionary;
                    OutputInfo = r.GetObject("output").GetObject("info") as JDictionary;
                    SupportedFormats = ParseStreamFormats(r.GetObject("output").GetString("supported_formats"));
                    // True only when OutputInfo exists and the flag is explicitly true; a missing
                    // flag counts as false.
                    RefreshSupportedFormatsBeforePlayback = OutputInfo != null && OutputInfo.GetOptBool("refresh_supported_formats_before_playback") == true;
                    
                    ReportedMQACapabilities = RaatTransportClient.GetMQACapabilities(OutputInfo);
                    
                    IsTransportSupported = r.GetObject("transport").GetOptBool("is_supported") == true;
                    IsTransportUpdateArtworkSupported = r.GetObject("transport").GetOptBool("is_update_artwork_supported") == true;
                    IsTransportUpdateStatusSupported = r.GetObject("transport").GetOptBool("is_update_status_supported") == true;
                    TransportInfo = r.GetObject("transport").GetObject("info") as JDictionary;

                    IsSourceSelectionSupported = r.GetObject("source_selection").GetOptBool("is_supported") == true;
                    SourceSelectionInfo = r.GetObject("source_selection").GetObject("info") as JDictionary;
                    // Collects wake-up entries of type "wolg" whose id looks like six hex pairs.
                    // Each separator may be ':' or '-', so "00:1a-2B:3c:4d:5e" passes, while
                    // "001a2b3c4d5e" is skipped.
                    var wakeups = SourceSelectionInfo?.GetOptObject("config")?.GetOptList("wakeup");
                    if (wakeups != null)
                    {
                        foreach (var wakeup in wakeups.OfType<JDictionary>())
                        {
                            if (wakeup.GetOptString("type") == "wolg")
                            {
                                var id = wakeup.GetOptString("id");
                                if (!string.IsNullOrEmpty(id) && Regex.IsMatch(id, @"^([0-9A-Fa-f]{2}[:-]){5}([0-9A-Fa-f]{2})$"))
                                {
                                    WriteTrace("Added RAAT WoL magic packet interface: {0} and IsSourceSelectionSupported: {1}", id, IsSourceSelectionSupported);
                                    WoLgInterfaces.Add(id);
                                }
                            }
                        }
                    }

                    IsVolumeSupported = r.GetObject("volume").GetOptBool("is_supported") == true;
                    VolumeInfo = r.GetObject("volume").GetObject("info") as JDictionary;

                    var flags = r.GetOptObject("flags");

                    if (flags != null)
                        HasChannelMappingSupport = flags.GetOptBool("has_write_chmap") == true;

                    var codecs = r.GetOptList("codecs");
                    if (codecs != null)
                        SupportedCodecs = codecs.OfType<String>().ToList();

                    cb_done(true);
                    return;
                }

                cb_done(false);
            });

            // Sent straight after the info request without waiting for its reply. The reply is
            // ignored.
            if (_client_type != null)
            {
                var req = new JDictionary();
                req["request"] = "set_client_type";
                req["client_type"] = _client_type;

                SendRequest(req, (r, isf) =>
                {
                });
            }
        }

        /// <summary>
        /// Sends "force_exit" with a no-op callback; no reply is handled.
        /// </summary>
        public void ForceExit()
        {
            var jd = new JDictionary();
            jd["request"] = "force_exit";

            SendRequest(jd, (r, isf) =>
            {
            });
        }

        /// <summary>
        /// Pre-incremented from 1 under SyncRoot, so the first request id is 2 and each later id is
        /// one higher.
        /// </summary>
        int _ridgen = 1;

        int _GetRequestId()
        {
            lock (SyncRoot)
                return ++_ridgen;
        }

        /// <summary>
        /// Default callback that SendRequest uses when no callback is given.
        /// </summary>
        public void EmptyResponseCallback(object jobj, bool isfinal)
		{
		}

        /// <summary>
        /// Does nothing once disposed. Otherwise it registers the callback and sends a type-1
        /// message: a 4-byte big-endian request id followed by the UTF-8 JSON. For example, id 258
        /// is sent as 00 00 01 02 and then the text. Requests marked "quiet" are not traced.
        /// </summary>
        void SendRequest(object json, JsonResponseCallback callback = null)
        {
            lock (SyncRoot)
            {
                if (IsDisposed)
                    return;

                if(null == callback)
                    callback = EmptyResponseCallback;

                int rid = _GetRequestId();

                var cx = CallingThread.Current;

                // The callback is captured together with the sender's CallingThread, so replies
                // run on that thread and not on the receive path. It is stored before sending so
                // that even a fast reply finds it.
                _pending[rid] = (b, isf) => cx.Post(() => callback(b, isf));

                var bbody = JSON.JsonEncode(json, false, false);

                var bbuf = Encoding.UTF8.GetBytes(bbody);

                if(json.GetOptBool("quiet") != true)
                {
                    WriteTrace("SENT {0}{1}", callback == null ? "" : ("[" + rid + "]"), bbody);
                }
                
                var buf = new byte[4 + bbuf.Length];

                buf[0] = (byte)(rid >> 24);
                buf[1] = (byte)(rid >> 16);
                buf[2] = (byte)(rid >> 8);
                buf[3] = (byte)(rid >> 0);

                Buffer.BlockCopy(bbuf, 0, buf, 4, bbuf.Length);

                SendMessage(1, buf);
            }
        }
        
        /// <summary>
        /// Ids whose final reply has arrived are queued here.
        /// </summary>
        private readonly Queue<int> _freerids = new Queue<int>();

        /// <summary>
        /// Runs under SyncRoot and ignores input once disposed. Bad JSON is logged and the session
        /// is disconnected. A reply with an unknown id is dropped. A known callback runs for every
        /// reply, and its entry is removed only when is_final is set.
        /// </summary>
        void HandleResponse(int rid, bool is_final, byte[] body, int len)
        {
            lock (SyncRoot)
            {
                if (IsDisposed)
                    return;

                string bodystr = null;

                JsonResponseCallback cb;

                object json;

                try
                {
                    bodystr = Encoding.UTF8.GetString(body, 0, len);

                    json = JSON.JsonDecode(bodystr);

                    if(json.GetOptBool("quiet") != true)
                    {
                        WriteTrace("GOT [" + rid + "] " + bodystr);
                    }
                }
                catch (Exception e)
                {
                    WriteWarning("================================================================================");
                    WriteWarning("Error parsing JSON: " + e);
                    // bodystr is still null only if UTF-8 decoding itself threw, so the raw bytes
                    // are logged as a hex dump instead.
                    if (bodystr == null)
                    {
                        bodystr = Eldelin.Utils.ToXxd(body, 0, len);
                    }
                    WriteWarning("================================================================================\n{0}", bodystr);
                    WriteWarning("================================================================================");
                    OnDisconnected("transport client error parsing json");
                    return;
                }

                if (_pending.TryGetValue(rid, out cb))
                {
                    cb(json, is_final);

                    if (is_final)
                    {
                        _pending.Remove(rid);
                        _freerids.Enqueue(rid);
                    }
                }
            }
        }

        /// <summary>
        /// Artwork bytes travel as a separate type-3 message, sent before the "update_artwork"
        /// request. With null data only the request is sent, and a null mimetype is left out of the
        /// request.
        /// </summary>
        public void UpdateArtwork(string mimetype, ByteBuffer data = null)
        {
            if (data != null)
                SendMessage(3, data.ToArray());

            var jd = new JDictionary();
            jd["request"] = "update_artwork";
            if (mimetype != null)
                jd["mimetype"] = mimetype;
            
            SendRequest(jd);
        }

        public void UpdateTransport(JDictionary jd)
        {
            var envelope = new JDictionary();
            envelope["request"] = "update_transport";
            // "quiet" keeps this frequent request out of the trace log. HandleResponse does the
            // same for replies that carry the flag.
            envelope["quiet"] = true;
            envelope["status"] = jd;
            SendRequest(envelope);
        }

        public void SendAppChannelMessage(string channel, JDictionary message)
        {
            var jd = new JDictionary();
            jd["request"] = "app_channel_send_message";
            jd["channel"] = channel;
            jd["message"] = message;
            
            SendRequest(jd);
        }

        /// <summary>
        /// With the flag off, cb_done runs immediately. Otherwise it runs after each reply to
        /// "refresh_supported_formats". Only a "Changed" status replaces SupportedFormats and
        /// raises SupportedFormatsChanged.
        /// </summary>
        public void RefreshSupportedFormatsIfNeeded(Action cb_done)
        {
            if (RefreshSupportedFormatsBeforePlayback)
            {
                var jd = new JDictionary();
                jd["request"] = "refresh_supported_formats";

                SendRequest(jd, (r, isf) =>
                {
                    switch (r.GetString("status"))
                    {
                        case "Changed":
                            SupportedFormats = ParseStreamFormats(r.GetString("supported_formats"));
                            Dispatcher.Post(() => SupportedFormatsChanged?.Invoke(this));
                            break;
                    }
                    cb_done();
                });
            }
            else
            {
                cb_done();
            }
        }

        /// <summary>
        /// The callback runs for every reply to this one request, non-final ones included, so each
        /// message pushed on the channel reaches it.
        /// </summary>
        public void SubscribeAppChannel(Action<string, JDictionary> cb_app_channel_message)
        {
            var jd = new JDictionary();
            jd["request"] = "subscribe_app_channel";

            SendRequest(jd, (r, isf) => cb_app_channel_message(r.GetString("channel"), r.GetObject("message") as JDictionary));
        }

        /// <summary>
        /// Like SubscribeAppChannel, each reply is passed on with its "control" object.
        /// </summary>
        public void SubscribeTransport(Action<JDictionary> cb_transportcontrol)
        {
            var jd = new JDictionary();
            jd["request"] = "subscribe_transport";

            SendRequest(jd, (r, isf) => cb_transportcontrol(r.GetObject("control") as JDictionary));
        }

        /// <summary>
        /// Each reply produces a fresh RaatControls object. Fields whose section is absent keep the
        /// object's defaults, and a volume type string not listed below leaves VolumeType
        /// unchanged.
        /// </summary>
        public void SubscribeControls(string controller_id, Action<RaatControls> cb_controls)
        {
            var jd = new JDictionary();
            jd["request"] = "subscribe_controls";
            jd["controller_id"] = controller_id;

            SendRequest(jd, (r, isf) =>
            {
                var controls = new RaatControls();

                var ctls = r.GetObject("controls");

                /* Volume controls */
                var volume = ctls.GetOptObject("volume");
                if (volume != null)
                {
                    var type = volume.GetString("type");

                    switch (type)
                    {
                        case "number":
                            controls.VolumeType = RaatVolumeType.Number;
                            break;

                        case "hidden_number":
                            controls.VolumeType = RaatVolumeType.HiddenNumber;
                            break;

                        case "db":
                            controls.VolumeType = RaatVolumeType.Db;
                            break;

                        case "incremental":
                            controls.VolumeType = RaatVolumeType.Incremental;
                            break;
                    }

                    // "min", "max", "value" and "mute" are read with the non-optional getters.
                    // "step", "min_db" and "max_db" are optional.
                    controls.MinVolume = volume.GetDouble("min");
                    controls.MaxVolume = volume.GetDouble("max");
                    controls.Volume = volume.GetDouble("value");
                    controls.VolumeStep = volume.GetOptDouble("step");

                    controls.MinVolumeDb = volume.GetOptDouble("min_db");
                    controls.MaxVolumeDb = volume.GetOptDouble("max_db");

                    controls.IsMuted = volume.GetBool("mute");

                    // Does Zalsabex Core need to write the volume back to a persistent store after updating?
                    if (volume.GetOptObject("info").GetOptBool("requires_external_persistence") == true)
                        controls.VolumeRequiresExternalPersistence = true;
                }

                var source = ctls.GetOptObject("source");
                
                if (source != null)
                {
                    // A "source" section alone marks source selection as supported, whatever its
                    // value.
                    controls.SupportsSourceSelection = true;
                    
                    controls.SupportsStandby = source.GetOptBool("is_standby_supported") == true;

                    // For "selected" and "deselected", IsStandby is false when standby is
                    // supported and null otherwise. An unrecognized value leaves both fields at
                    // their defaults.
                    switch (source.GetOptString("value"))
                    {
                        case "selected":
                            controls.IsSourceSelected = true;
                            controls.IsStandby = controls.SupportsStandby ? false : (bool?)null;
                            break;
                        case "deselected":
                            controls.IsSourceSelected = false;
                            controls.IsStandby = controls.SupportsStandby ? false : (bool?)null;
                            break;
                        case "standby":
                            controls.IsSourceSelected = false;
                            controls.IsStandby = true;  // We require Standby be supported to receive this and Lua checks for it
                            break;
                        case "indeterminate":
                            controls.IsSourceSelected = null;
                            controls.IsStandby = null;
                            break;
                    }

                    source.GetOptBool("value");
                }

                cb_controls(controls);
            });
        }

        public void Standby()
        {
            var jd = new JDictionary();
            jd["request"] = "request_standby";

            SendRequest(jd);
        }

        /// <summary>
        /// Any status other than "Success" is reported as UnexpectedError.
        /// </summary>
        public void RequestSource(JDictionary source_info, Action<RaatRequestSourceResponse> cb_response)
        {
            var jd = new JDictionary();
            jd["request"] = "request_source";
            jd["source_info"] = source_info;

            SendRequest(jd, (response, isf) =>
            {
                switch (response.GetString("status"))
                {
                    case "Success":
                        cb_response(RaatRequestSourceResponse.Success);
                        break;
                    default:
                        cb_response(RaatRequestSourceResponse.UnexpectedError);
                        break;
                }
            });
        }

        /// <summary>
        /// The four volume calls all send "update_volume" and differ only in which single field
        /// they set: value, increment, mute or toggle_mute.
        /// </summary>
        public void SetVolume(double volume)
        {
            var jd = new JDictionary();
            jd["request"] = "update_volume";
            jd["value"] = volume;

            SendRequest(jd);
        }

        public void IncrementVolume(double inc)
        {
            var jd = new JDictionary();
            jd["request"] = "update_volume";
            jd["increment"] = inc;

            SendRequest(jd);
        }

        public void SetMute(bool mute)
        {
            var jd = new JDictionary();
            jd["request"] = "update_volume";
            jd["mute"] = mute;

            SendRequest(jd);
        }

        public void ToggleMute()
        {
            var jd = new JDictionary();
            jd["request"] = "update_volume";
            jd["toggle_mute"] = true;

            SendRequest(jd);
        }

        public void EndStream()
        {
            var jd = new JDictionary();
            jd["request"] = "end_stream";

            SendRequest(jd);
        }

        /// <summary>
        /// Each status string maps to the enum value of the same name. Only "Dropout" fills the
        /// second argument, with the reply's "samples"; all other statuses pass 0, and unknown ones
        /// become UnexpectedError.
        /// </summary>
        public void Stream(int stream_id, int first_seq, int nak_port, double buffer_size, double ready_threshold, Action<RaatStreamResponse, int> cb_response)
        {
            var jd = new JDictionary();
            jd["request"] = "stream";
            jd["stream_id"] = stream_id;
            jd["first_seq"] = first_seq;
            jd["nak_port"] = nak_port;
            jd["buffer_size"] = buffer_size;
            jd["ready_threshold"] = ready_threshold;

            SendRequest(jd, (response, isf) =>
            {
                switch (response.GetString("status"))
                {
                    case "Buffering":
                        cb_response(RaatStreamResponse.Buffering, 0);
                        break;
                    case "Ready":
                        cb_response(RaatStreamResponse.Ready, 0);
                        break;
                    case "Playing":
                        cb_response(RaatStreamResponse.Playing, 0);
                        break;
                    case "Stopped":
                        cb_response(RaatStreamResponse.Stopped, 0);
                        break;
                    case "Ended":
                        cb_response(RaatStreamResponse.Ended, 0);
                        break;
                    case "InvalidState":
                        cb_response(RaatStreamResponse.InvalidState, 0);
                        break;
                    case "InvalidArgument":
                        cb_response(RaatStreamResponse.InvalidArgument, 0);
                        break;
                    case "Dropout":
                        cb_response(RaatStreamResponse.Dropout, response.GetInt("samples")); ;
                        break;
                    default:
                        cb_response(RaatStreamResponse.UnexpectedError, 0);
                        break;
                }
            });
        }

        /// <summary>
        /// Comma-separated entries, with empty ones skipped, each shaped "mqa/rate/bits|bits…" and
        /// needing at least three '/' parts. Every bit depth becomes one stereo StreamFormat. The
        /// example string gives 3 + 4 = 7 formats at 48000 Hz.
        /// </summary>
        public static IList<StreamFormat> ParseStreamFormats(string s)
        {
            // eg. s == "2/48000/16|20|24,1/48000/1|16|20|24"
            var ret = new List<StreamFormat>();

            var mqa_options = s.Split(_comma_separators, StringSplitOptions.RemoveEmptyEntries);

            foreach (var mqa_option in mqa_options)
            {
                var x = mqa_option.Split('/');

                var mqa_cap = Utils.ParseInt(x[0]);
                var sample_rate = Utils.ParseInt(x[1]);
                int[] bits = x[2].Split(_pipe_separators).Select(x => Utils.ParseInt(x)).ToArray();

                foreach (var b in bits)
                    ret.Add(new StreamFormat(b, sample_rate, mqa_cap, StreamChannelLayout.Stereo, false));
            }

            return ret;
        }

        /// <summary>
        /// A format with 1 bit per sample is sent as "dsd", anything else as "pcm". The MQA
        /// original rate and the wire codec are included only when present. The callback runs for
        /// every reply, so later statuses such as OutputMessage, Lost and Teardown reach it too.
        /// </summary>
        public void Setup(StreamFormat format, string wireCodec, Action<RaatSetupResponse, int, int, JDictionary> cb_response)
        {
            var jd = new JDictionary();
            var jdf = new JDictionary();

            jdf["sample_type"] = format.BitsPerSample == 1 ? "dsd" : "pcm";
            jdf["sample_rate"] = format.SampleRate;
            jdf["bits_per_sample"] = format.BitsPerSample;
            jdf["channels"] = format.Channels;
            switch (format.Subtype)
            {
                case StreamSubtype.MQA:
                    jdf["sample_subtype"] = "mqa";
                    break;
                case StreamSubtype.MQA_Core:
                    jdf["sample_subtype"] = "mqa_core";
                    break;
                default:
                    jdf["sample_subtype"] = "none";
                    break;
            }
            if (format.MQASampleRate != null)
                jdf["mqa_original_sample_rate"] = format.MQASampleRate.Value;
            jd["request"] = "setup";
            jd["format"] = jdf;

            if (wireCodec != null)
                jd["wire_codec"] = wireCodec;

            SendRequest(jd, (response, isf) =>
            {
                switch (response.GetString("status"))
                {
                    case "OutputMessage":
                        cb_response(RaatSetupResponse.OutputMessage, 0, 0, response.GetObject("message") as JDictionary);
                        break;
                    case "Lost":
                        cb_response(RaatSetupResponse.Lost, 0, 0, response.GetOptObject("reason") as JDictionary);
                        break;
                    case "Teardown":
                        cb_response(RaatSetupResponse.Teardown, 0, 0, null);
                        break;
                    case "Success":
                        // Only "Success" carries ports: the clock port and the TCP audio port.
                        // Every other status passes zeros.
                        cb_response(RaatSetupResponse.Success, response.GetInt("clock_port"), response.GetInt("audio_port_tcp"), null);
                        break;
                    case "NotSupported":
                        cb_response(RaatSetupResponse.NotSupported, 0, 0, null);
                        break;
                    case "InvalidState":
                        cb_response(RaatSetupResponse.InvalidState, 0, 0, null);
                        break;
                    case "InvalidArgument":
                        cb_response(RaatSetupResponse.InvalidArgument, 0, 0, null);
                        break;
                    case "DeviceOpenFailed":
                        cb_response(RaatSetupResponse.DeviceOpenFailed, 0, 0, null);
                        break;
                    case "DeviceInitFailed":
                        cb_response(RaatSetupResponse.DeviceInitFailed, 0, 0, null);
                        break;
                    case "DeviceInUse":
                        cb_response(RaatSetupResponse.DeviceInUse, 0, 0, null);
                        break;
                    default:
                        cb_response(RaatSetupResponse.UnexpectedError, 0, 0, null);
                        break;
                }
            });
        }

        /// <summary>
        /// Marked quiet so that repeated sync traffic stays out of the trace log. Unknown statuses
        /// map to UnexpectedError.
        /// </summary>
        public void Sync(string host, int port, bool new_source, Action<RaatSyncResponse> cb_response)
        {
            var jd = new JDictionary();
            jd["request"] = "sync";
            jd["quiet"] = true;
            jd["host"] = host;
            jd["port"] = port;
            jd["new_source"] = new_source;

            SendRequest(jd, (response, isf) =>
            {
                switch (response.GetString("status"))
                {
                    case "Success":
                        cb_response(RaatSyncResponse.Success);
                        break;
                    case "Timeout":
                        cb_response(RaatSyncResponse.Timeout);
                        break;
                    case "NotSupported":
                        cb_response(RaatSyncResponse.NotSupported);
                        break;
                    case "InvalidState":
                        cb_response(RaatSyncResponse.InvalidState);
                        break;
                    case "InvalidArgument":
                        cb_response(RaatSyncResponse.InvalidArgument);
                        break;
                    default:
                        cb_response(RaatSyncResponse.UnexpectedError);
                        break;
                }
            });
        }

        /// <summary>
        /// "time" and "min_offset" are sent only when given, while "stream_sample" is always sent.
        /// Only "Success" returns a time, read from the reply.
        /// </summary>
        public void Start(long? time, long streamsample, long? min_offset_ns, Action<RaatStartResponse, long?> cb_response)
        {
            var jd = new JDictionary();
            jd["request"] = "start";
            if (time != null)
                jd["time"] = time.Value;
            if (min_offset_ns != null)
                jd["min_offset"] = min_offset_ns.Value;
            jd["stream_sample"] = streamsample;
            SendRequest(jd, (response, isf) =>
            {
                switch (response.GetString("status"))
                {
                    case "Success":
                        cb_response(RaatStartResponse.Success, response.GetLong("time"));
                        break;
                    case "InvalidState":
                        cb_response(RaatStartResponse.InvalidState, null);
                        break;
                    case "InvalidArgument":
                        cb_response(RaatStartResponse.InvalidArgument, null);
                        break;
                    default:
                        cb_response(RaatStartResponse.UnexpectedError, null);
                        break;
                }
            });
        }

        /// <summary>
        /// Stop and Teardown map only Success, InvalidState and InvalidArgument; everything else is
        /// UnexpectedError.
        /// </summary>
        public void Stop(Action<RaatStopResponse> cb_response)
        {
            var jd = new JDictionary();
            jd["request"] = "stop";

            SendRequest(jd, (response, isf) =>
            {
                switch (response.GetString("status"))
                {
                    case "Success":
                        cb_response(RaatStopResponse.Success);
                        break;
                    case "InvalidState":
                        cb_response(RaatStopResponse.InvalidState);
                        break;
                    case "InvalidArgument":
                        cb_response(RaatStopResponse.InvalidArgument);
                        break;
                    default:
                        cb_response(RaatStopResponse.UnexpectedError);
                        break;
                }
            });
        }

        public void Teardown(Action<RaatTeardownResponse> cb_response)
        {
            var jd = new JDictionary();
            jd["request"] = "teardown";

            SendRequest(jd, (response, isf) =>
            {
                switch (response.GetString("status"))
                {
                    case "Success":
                        cb_response(RaatTeardownResponse.Success);
                        break;
                    case "InvalidState":
                        cb_response(RaatTeardownResponse.InvalidState);
                        break;
                    case "InvalidArgument":
                        cb_response(RaatTeardownResponse.InvalidArgument);
                        break;
                    default:
                        cb_response(RaatTeardownResponse.UnexpectedError);
                        break;
                }
            });
        }

        /// <summary>
        /// Message type numbers; REQUEST and ARTWORK match the literals 1 and 3 passed to
        /// SendMessage.
        /// </summary>
        private const uint REQUEST = 1;
        private const uint RESPONSE = 2;
        private const uint ARTWORK = 3;

        /// <summary>
        /// Only RESPONSE messages are handled. Their layout is a 4-byte big-endian id, one flags
        /// byte whose low bit marks the final reply, then the JSON. For example, 00 00 00 02 01 {…}
        /// is a final reply to request 2.
        /// </summary>
        protected override void OnMessageRecieved(uint message_type, byte[] body, int body_length)
        {
            switch (message_type)
            {
                case RESPONSE:
                    {
                        // Anything shorter than the 5-byte header, or claiming more bytes than the
                        // buffer holds, is logged and dropped.
                        if (body == null || body_length < 5 || body_length > body.Length)
                        {
                            WriteWarning("got malformed response message ({0} bytes)", body_length);
                            break;
                        }

                        // Mirrors SendRequest's encoding. A first byte of 0x80 or more yields a
                        // negative id, just as it would when encoding.
                        var rid = (int)((body[0] << 24) + (body[1] << 16) + (body[2] << 8) + body[3]);

                        var len = body_length - 5;

                        var b = new byte[len];

                        // The JSON part is copied into its own array, so HandleResponse never sees
                        // the header bytes.
                        Buffer.BlockCopy(body, 5, b, 0, len);

                        HandleResponse(rid, (body[4] & 0x1) == 0x1, b, len);
                    }
                    break;

                default:
                    WriteWarning("got unknown message type {0}", message_type);
                    break;
            }
        }

        /// <summary>
        /// Separator arrays for ParseStreamFormats, allocated once rather than on every call.
        /// </summary>
        static readonly char[] _comma_separators = new[] { ',' };
        static readonly char[] _pipe_separators = new[] { '|' };

        /// <summary>
        /// Non-string list entries are ignored. Both "renderer" and "decoder" give
        /// CoreDecoderAndRenderer, one of them gives the matching single value, and neither gives
        /// None.
        /// </summary>
        internal static MQACapabilities? GetMQACapabilities(JDictionary output_info)
        {
            if (output_info == null)
                return null;

            var mqa_list = output_info.GetOptList("mqa_capabilities");
            if (mqa_list == null)
                return null;

            var mqa_caps = (from x in mqa_list select x as string).Where(x => x != null).ToList();

            var has_renderer = mqa_caps.Contains("renderer");
            var has_decoder = mqa_caps.Contains("decoder");

            if (has_renderer && has_decoder)
                return MQACapabilities.CoreDecoderAndRenderer;
            else if (has_renderer)
                return MQACapabilities.Renderer;
            else if (has_decoder)
                return MQACapabilities.CoreDecoder;

            return MQACapabilities.None;
        }
    }
}
