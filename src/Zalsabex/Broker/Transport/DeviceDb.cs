/*
 * Holds a vendor and product catalogue and a matching script in memory, loads them from a signed
 * zip, and serves device icons out of that zip. LoadDeviceDb is the only install path. Init runs
 * it on the cached or bundled zip. The periodic refresh downloads to a temp file, loads it,
 * publishes it as the cache and reloads from there. _EnsureLoaded falls back when no zip handle is
 * installed. An install swaps the manifest, script engine, vendor and product maps, zip handle and
 * autodetect cache together, then notifies product listeners and dirties every endpoint. Lookups
 * and autodetect check that they run on the transport thread, while the icon handler reads the zip
 * under _lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Eldelin;
using Zalsabex.Broker.Audio;
using Jint;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Owns the vendor/product device database: the manifest (names, images, matching rules, RAAT info)
    /// plus the autodetect script that maps a device's USB id / descriptive name / driver id / network
    /// vendor-and-model to a product.
    ///
    /// - device icons are served over <c>broker:///devicedb/&lt;imagename&gt;</c>.
    /// - distribution is a signed manifest plus a zip of icons, fetched over https and refreshed every 4
    ///   hours (3 minutes with <c>--devicedbloadfailchance</c>). The signatures are verified before install;
    ///   the refresh keeps the working copy when a download doesn't install.
    /// - icon requests can return 404 when an icon is missing from the zip.
    /// - there are two db suffixes, <c>prod</c> and <c>dev</c> (<c>--devdevicedb</c> / the
    ///   <c>zalsabex.broker.use_dev_devicedb</c> bit, <c>--localhostdevicedb</c> for local testing).
    /// </summary>
    public class DeviceDb : SharedObject<DeviceDb, TransportThread>, Zalsabex.Broker.Api.DeviceDb
    {
        // The manifest signing key (PEM, SubjectPublicKeyInfo). Every downloaded manifest + autodetect
        // script must carry a signature that verifies against this key before it is installed; the refresh
        // keeps the working copy when a download doesn't install.
        const string SignaturePublicKey =
            "-----BEGIN PUBLIC KEY-----\n" +
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAt6Ds4cf4i7G61AFaSK3V\n" +
            "s02XyQVRWI1C5mDpjGh+XAZBWUL5TuV0R9teIZ/qXpmQU1wShZscuI+MV5bL35m6\n" +
            "Dp2ph6v5bcso60Ia/OiqCF8YxOPbewjrRkcqubieqrbYQ5oPza3ckjE6LnpNl9vm\n" +
            "W/rNjSlcdUlPqwPPrikE7Fo+Vg1xonfYVusuuCUfIAu5atP5qrdOu3Wn9PaNhxq6\n" +
            "MB88DT5NVdX/Xws2yj2l1vMyw/JWJuv4fMzh6y6AHlOhW6O7n8xiErXYsUVZwzFO\n" +
            "tiJsnlG/5JqszFg+75j1dSl6OAPCpZAZA7Tz6XESZXD5rTNH0PA0xeGtPBe4aOPP\n" +
            "vQIDAQAB\n" +
            "-----END PUBLIC KEY-----";

        /// <summary>
        /// A new build is refused when its usable product count falls below half of the previous
        /// build's count; see IsProductCountAcceptable.
        /// </summary>
        internal const double MinRetainedProductFraction = 0.5;
        /// <summary>
        /// 8388608 bytes is 8 MiB (8 × 1024 × 1024), the largest decompressed icon the web handler
        /// will serve.
        /// </summary>
        const int MaxIconBytes = 8388608;
        /// <summary>
        /// Caps each warning dedup set, so a stream of distinct bad names cannot grow a set or the
        /// log without bound.
        /// </summary>
        const int MaxWarnedDistinctKeys = 512;

        private static readonly Logger Log = new Logger("devicedb");

        /// <summary>
        /// Source of the cache directory, the transport thread used by the thread checks, and the
        /// endpoint list dirtied after each install.
        /// </summary>
        private readonly Module _module;
        // Set once, at Dispose; loading checks it before reinstalling a zip handle Dispose already closed.
        private volatile bool _isdisposed;
        /// <summary>
        /// Guards the zip handle and the install swap, which are shared by the icon handler, the
        /// refresh and Dispose.
        /// </summary>
        private readonly object _lock = new object();

        // Swapped together under _lock when a build is installed.
        private Base.JDictionary _manifest;
        /// <summary>
        /// Keyed by product id, built only from records whose vendor resolved; replaced whole on
        /// install, never edited in place.
        /// </summary>
        private Dictionary<string, Product> _products = new Dictionary<string, Product> ();
        /// <summary>
        /// Keyed by vendor id; Product construction looks vendors up here while a build is being
        /// assembled.
        /// </summary>
        private Dictionary<string, Vendor> _vendors = new Dictionary<string, Vendor> ();
        /// <summary>
        /// The Jint engine that has already run the build's autodetect script and its init call;
        /// null until the first install.
        /// </summary>
        private Engine _engine;

        /// <summary>The <c>timestamp</c> of the manifest currently loaded; <c>null</c> before the first load.</summary>
        string _manifest_timestamp;

        /// <summary>Product ids of the last successfully loaded manifest; <c>null</c> before the first load.</summary>
        HashSet<string> _last_product_ids;

        // Zip handle over the current build, swapped under _lock.
        ZipFile _zipfile;
        // Memoized autodetect results; replaced on every build install.
        Dictionary<DeviceAutodetectData, Tuple<Product, IList<Product>>> _autodetect_cache =
            new Dictionary<DeviceAutodetectData, Tuple<Product, IList<Product>>> ();
        // Dedup sets for the missing-image / missing-product warnings.
        readonly HashSet<string> _warned_missing_images = new HashSet<string> ();
        /// <summary>
        /// Cleared on every install, so a product missing from one build is warned about again if
        /// it is also missing from the next.
        /// </summary>
        readonly HashSet<string> _warned_missing_products = new HashSet<string> ();
        /// <summary>
        /// Ids the script named that are not in _products; capped at MaxWarnedDistinctKeys like the
        /// image set.
        /// </summary>
        readonly HashSet<string> _warned_unresolved_autodetect = new HashSet<string> ();

        /// <summary>
        /// Set while a refresh is running, so a timer tick that arrives during a download does not
        /// start a second overlapping one; reset in a finally block.
        /// </summary>
        private bool _refresh_inflight;

        /// <summary>
        /// Raised once for every product of each newly installed build, through OnProductChanged.
        /// </summary>
        public event Action<Zalsabex.Broker.Api.DeviceDb, Zalsabex.Broker.Api.Product> ProductChanged;

        /// <summary>
        /// Also picks the file names for the cache and bundled copies, so switching between dev and
        /// prod never reads the other db's cache.
        /// </summary>
        string Suffix { get {
            if (CommandLine.Get("devdevicedb") != null || Bits.Get("zalsabex.broker.use_dev_devicedb").GetBool(false))
                return "dev";
            return "prod";
        } }
        /// <summary>
        /// Read again for each refresh, so the command-line switches are consulted on every
        /// request.
        /// </summary>
        string Url { get {
            if (CommandLine.Get("localhostdevicedb") != null)
                return "http://localhost/1/devicedb-" + Suffix + ".zip";
            // With this switch, each read has a 50% chance (NextDouble below 0.5) of returning an
            // unrelated address instead of the device db.
            if (CommandLine.Get("devicedbloadfailchance") != null && new Random().NextDouble() < 0.5)
                return "http://google.com";
            // Built from Suffix, so it yields either the prod or the dev zip.
            return "https://devicedb.vendor.example/1/devicedb-" + Suffix + ".zip";
        } }
        
        /// <summary>Where the working copy of the device db is cached between runs; the refresh writes here.</summary>
        string CacheLocation { get { return Path.Combine(_module._state.Config.CacheLocation, "devicedb-" + Suffix + ".zip"); } }
        /// <summary>The copy that ships with the application; used before the first download and when a refresh fails.</summary>
        string BuiltInLocation { get { return AppEnvironment.PathForResource("devicedb-" + Suffix + ".zip", false); } }

        /// <summary>
        /// Only schedules refreshes; no db is loaded until Init runs.
        /// </summary>
        public DeviceDb(Module module)
        {
            Log.WriteTrace("initializing");
            _module = module;
            // With devicedbloadfailchance the period drops from 4 hours to 3 minutes, so load
            // failures show up quickly.
            TimeSpan reload_frequency = TimeSpan.FromHours(4);
            if(CommandLine.Get("devicedbloadfailchance") != null)
                reload_frequency = TimeSpan.FromMinutes(3);
            // After Dispose, the callback skips the refresh and returns true instead of false.
            CallingThread.Current.AddPeriodicTimer(reload_frequency, delegate {
                if(_isdisposed)
                    return true;
                RefreshDeviceDb (); return false;}, null);
        }

        /// <summary>
        /// Startup load: the cached working copy if it loads, else the bundled copy, else nothing (and the
        /// refresh that this kicks off will bring the cache).
        /// </summary>
        public void Init()
        {
            // RefreshDeviceDb is async void, so this call returns at the refresh's first
            // incomplete await. The local copies below then load while the download is still
            // pending.
            RefreshDeviceDb ();
            string builtin_location = BuiltInLocation;
            // builtin_exists is checked before LoadDeviceDb is tried on the bundled path; the
            // cache path is checked with File.Exists inline.
            bool builtin_exists = builtin_location != null && File.Exists (builtin_location);
            if (builtin_location != null) { Log.WriteTrace ("builtin device db found at " + builtin_location); } else { Log.WriteTrace ("builtin device db not found at " + builtin_location); }
            // Taken because LoadDeviceDb replaces the zip handle that the icon handler reads under
            // the same lock.
            lock (_lock) {
            // A cache file that exists but fails verification or parsing falls through to the
            // bundled copy.
            if (File.Exists (CacheLocation) && LoadDeviceDb (CacheLocation)) {
                Log.WriteTrace ("valid cached device db found at " + CacheLocation);
                return;
            }
            else if (builtin_exists && LoadDeviceDb (builtin_location) ) {
                Log.WriteTrace ("loaded builtin device db");
                return;
            }
            else {
                // Until a build is installed, icon requests get 404, GetVendors and GetProducts
                // return empty lists, and TryGetProduct returns false without warning.
                Log.WriteWarning("no device db loaded at startup, waiting for the refresh: icons and identification are unavailable until it lands");
            }
            }
        }

        /// <summary>
        /// Serves one icon. The request path must begin with /devicedb/ (10 characters), and the
        /// rest is the zip entry name, so /devicedb/amp.png looks up entry amp.png.
        /// </summary>
        internal void HandleWebRequest(HttpTransaction tx)
        {
            lock(_lock)
            {
            // Read under _lock so the handle cannot be closed or swapped by an install or Dispose
            // mid-read.
            string imagename = tx.Request.Path.Substring("/devicedb/".Length);
            if(_zipfile == null)
            {
                if(_ShouldWarnMissingImage(imagename))
                    Log.WriteWarning("icon request for " + imagename + " but no device db is loaded");
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            byte[] byteArray = null;
            int imageLength = 0;
            string etag = null;
            Exception zipError = null;
            bool isMissingEntry = false;
            try
            {
                ZipEntry ze = _zipfile.GetEntry(imagename);
                if (ze == null)
                {
                    isMissingEntry = true;
                }
                else
                {
                    // The declared size gives an early rejection; an entry whose size is unknown
                    // or understated is still stopped by _CopyBounded.
                    if (ze.Size > MaxIconBytes)
                    {
                        throw new InvalidOperationException($"icon entry declares {ze.Size} bytes, over the {MaxIconBytes} limit");
                    }
                    using (Stream zipStream = _zipfile.GetInputStream (ze))
                    using (ByteBufferStream ms = new ByteBufferStream ())
                    {
                        _CopyBounded(zipStream, ms, MaxIconBytes);
                        imageLength = ms.Buffer.Length;
                        // The ETag is the lowercase hex SHA-1 of the decompressed bytes, so
                        // identical icons across builds keep the same ETag.
                        etag = Convert.ToHexStringLower (SHA1.HashData (ms.Buffer.AsSpan()));
                        // A HEAD request gets the same Content-Length and ETag as a GET, but no
                        // body bytes are copied.
                        if (tx.Request.Method != HttpMethod.Head)
                        {
                            byteArray = ms.Buffer.ToArray ();   // copy before the stream and ByteBufferStream are released
                        }
                    }
                }
            }
            catch (Exception e) { zipError = e; }

            // A missing entry and a read failure both answer 404. Only the log text differs, and
            // it is limited by the missing-image dedup set.
            if(isMissingEntry || zipError != null)
            {
                if(_ShouldWarnMissingImage(imagename))
                {
                    if(zipError != null)
                        Log.WriteWarning($"icon {imagename} could not be read from the device db: {zipError}");
                    else
                        Log.WriteWarning("icon " + imagename + " is missing from the device db zip "
                            + "(manifest/zip mismatch), manifest timestamp " + _manifest_timestamp);
                }
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }

            tx.Response.Headers.SetHeader ("Content-Length", imageLength.ToString ());
            tx.Response.Headers.SetHeader ("ETag", etag);
            // A null byteArray at this point means a HEAD request: headers only, status 200.
            if(byteArray == null)
            {
                tx.Response.Respond(HttpStatusCode.OK);
                return;
            }
            tx.Response.Respond(HttpStatusCode.OK, byteArray);
            }
        }

        // kick off a refresh if one isn't already in flight
        async void RefreshDeviceDb() {
            // Overlap guard; the timer and Init may both call in.
            if (_refresh_inflight) {
                Log.WriteTrace("refresh already in flight, skipping");
                return;
            }
            _refresh_inflight = true;
            // Any exception from the download or install is logged here; the installed build stays
            // as it was unless LoadDeviceDb already committed.
            try { await _RefreshDeviceDbImp(); } catch (Exception e) {
                Log.WriteWarning($"refresh failed: {e}");
            } finally { _refresh_inflight = false; }
        }

        async Task _RefreshDeviceDbImp() {
            string cachelocation = CacheLocation;
            // The download lands beside the cache file and is published over it only after it has
            // loaded successfully.
            string tmplocation = cachelocation + ".tmp";
            var prms = new Base.EasyHttp.Params() { Url = Url };
            string etaglocation = cachelocation + ".etag";
            string etag;
            // A stored ETag turns the request into a conditional GET, so an unchanged db costs a
            // 304 and no download.
            if(new FileInfo(etaglocation).Exists)
            {
                etag = File.ReadAllText (etaglocation);
                prms.Headers = new Dictionary<string, string> ();
                prms.Headers ["If-None-Match"] = etag;
                Log.WriteTrace ("refreshing, etag=" + etag);
            }
            else
            {
                Log.WriteTrace ("refreshing, no etag");
            }
            var hres = await Base.EasyHttp.QueryAsync(System.Net.Http.HttpMethod.Get, prms, System.Threading.CancellationToken.None, null);
            using(hres)
            {
            // 304 leaves the cache, the ETag file and the loaded build untouched.
            if (hres.StatusCode == 304)
            {
                Log.WriteTrace ("Not Modified. Nothing to do");
                return;
            }
            else if (hres.StatusCode != 200)
            {
                var status = hres.StatusCode;
                // Any other non-200 status is logged with its body, and nothing is written to
                // disk.
                var body = await hres.GetStringAsync ();
                Log.WriteWarning ("While refreshing, status: {0}, body: {1}", status, body);
                return;
            }

            try
            {
                // The body is streamed to disk on a worker thread; any older temp file is deleted
                // first.
                await Task.Run (() => {
                    if (File.Exists(tmplocation))
                    {
                        File.Delete(tmplocation);
                    }

                    using (FileStream fs = new FileStream (tmplocation, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        Base.Utils.CopyStream (hres.GetStream (), fs);
                    }
                });
            } catch (Exception e) {
                Log.WriteWarning("exception during refresh: " + e.Message);
                return;
            }
            lock (_lock) {
                // Loading the temp file first means a bad download never overwrites the cache
                // file.
                if (!LoadDeviceDb(tmplocation))
                {
                    Log.WriteWarning("refreshed device db failed to load, keeping the working copy");
                    // When the previous build is still installed, its handle is non-null and this
                    // returns at once; it only reloads when no handle is present.
                    _EnsureLoaded();
                    try { File.Delete(tmplocation); } catch (Exception e2) { Log.WriteTrace("could not delete " + tmplocation + ": " + e2.Message); }
                    return;
                }
                try
                {
                    // the loaded build's zip handle still points at the temp file; close it before the
                    // file is published, _EnsureLoaded below reopens the published copy
                    if (_zipfile != null) { _zipfile.Close(); _zipfile = null; }
                    // Publishing before writing the ETag keeps the .etag file describing the cache
                    // that is actually on disk.
                    Base.IO.AtomicFile.Publish(tmplocation, cachelocation);
                    string newetag = hres.Headers.Get("Etag");
                    // When the response has no Etag header, the previous .etag file is left in
                    // place.
                    if(newetag != null)
                        File.WriteAllText(etaglocation, newetag);
                    Log.WriteTrace("installed refreshed device db, etag=" + (newetag ?? "<none>"));
                } catch (Exception e) {
                    Log.WriteWarning("failed to install refreshed device db: " + e.Message);
                }
                // Reopens the just-published cache through LoadDeviceDb. Since _last_product_ids
                // now holds the same ids, the count check passes and the delta is empty.
                _EnsureLoaded();
            }
            }
        }
        
        // Reinstalls a zip handle when none is installed, from the cache file or, failing that, the
        // builtin copy. Callers hold _lock.
        void _EnsureLoaded()
        {
            // After Dispose nothing is reopened, so a refresh that finishes late cannot leak a new
            // handle.
            if (_isdisposed)
                return;
            // A non-null handle means a build is installed, so there is nothing to do.
            if (_zipfile != null)
                return;
            if (File.Exists(CacheLocation))
            {
                if(LoadDeviceDb(CacheLocation)) return;
                Log.WriteWarning("cached device db is unusable, falling back to the builtin copy");
            }
            else
            {
                Log.WriteTrace("no cached device db yet, using the builtin copy");
            }
            string builtin = BuiltInLocation;
            // Reached when the cache is missing or unusable; when the bundled copy also fails, no
            // build is installed.
            if (builtin != null && LoadDeviceDb(builtin)) return;
            Log.WriteError("no usable device db loaded: device icons and identification will be missing");
        }

        /// <summary>
        /// Caps how many skipped record ids are listed in the summary warnings of LoadDeviceDb.
        /// </summary>
        const int MaxDiagnosticEquatableIds = 20;

        /// <summary>
        /// Example: with previous = 200, the threshold is 200 × 0.5 = 100. A load of 99 is refused
        /// and a load of 100 is accepted. Zero products is always refused, and a missing or zero
        /// previous count accepts any positive count.
        /// </summary>
        internal static bool IsProductCountAcceptable (int loaded, int? previous, out string reason)
        {
            reason = null;
            if (loaded == 0) {
                reason = "it contains no usable products";
                return false;
            }
            if (!previous.HasValue || previous.Value == 0)
                return true;
            if (loaded < previous.Value * MinRetainedProductFraction) {
                reason = $"only {loaded} of the previously loaded {previous.Value} products survived, "
                    + "which looks like a broken publish rather than a product cull";
                return false;
            }
            return true;
        }

        // Returns empty lists when previous is null (first load).
        internal static void ComputeProductDelta (ISet<string> previous,
                                                  ISet<string> current,
                                                  out List<string> added, out List<string> removed)
        {
            if (previous == null) {
                added = new List<string> ();
                removed = new List<string> ();
                return;
            }
            // Except yields distinct set differences; for previous {a,b} and current {b,c}, added
            // is [c] and removed is [a].
            added = current.Except (previous).ToList ();
            removed = previous.Except (current).ToList ();
        }

        /// <summary>
        /// previous_products is the map from before the swap, so removed ids can still be shown
        /// with their friendly names. It runs after commit and then records the new ids as the
        /// baseline for the next delta and count check.
        /// </summary>
        void _LogProductDelta (IEnumerable<string> product_ids,
                               IReadOnlyDictionary<string, Product> previous_products)
        {
            var next_ids = new HashSet<string> (product_ids);
            ComputeProductDelta (_last_product_ids, next_ids, out List<string> added, out List<string> removed);
            if (removed.Count > 0) {
                // The log lists at most 50 removed ids, then at most 50 added ids; the counts
                // still give the full totals.
                IEnumerable<string> sample = removed.Take (50)
                    .Select (id => previous_products.TryGetValue (id, out Product removed_product) ? id + " (" + removed_product.FriendlyName + ")" : id);
                Log.WriteWarning ($"{removed.Count} product(s) no longer in the device db, "
                    + $"devices configured for them lose their icon: {string.Join (", ", sample)}");
            }
            if (added.Count > 0) {
                Log.WriteInfo ($"{added.Count} product(s) new in the device db: {string.Join (",", added.Take (50))}");
            }
            _last_product_ids = next_ids;
        }

        /// <summary>
        /// An image from the device db, as a <c>broker:///devicedb/&lt;filename&gt;</c> URL that the
        /// web-request handler above serves.
        /// </summary>
        internal Zalsabex.Broker.Api.Image GetImage(string imagefilename)
        {
            // Only builds the URL; whether the file exists is found out when HandleWebRequest
            // serves it.
            return ImageCollection.GetApiImageFromUrl ("broker:///devicedb/" + imagefilename);
        }

        /// <summary>Lookup by <c>product_id</c>; returns <c>false</c> when the product is unknown.</summary>
        public bool TryGetProduct (string product_id, out Product product)
        {
            // Reads _products without _lock, which relies on every install also running on the
            // transport thread.
            _module._state.TransportThread.Check();
            product = null;
            // A null or empty id returns false without a warning.
            if (String.IsNullOrEmpty (product_id))
                return false;
            if (_products.TryGetValue (product_id, out product))
                return true;
            // The warning is given only once a manifest is loaded, and once per id for each build.
            if (_manifest != null && _warned_missing_products.Add (product_id))
            {
                Log.WriteWarning("product " + product_id + " is not in the loaded device db ("
                    + _products.Count + " products, manifest timestamp " + _manifest_timestamp
                    + "): a device configured for it will show no icon");
            }
            return false;
        }

        /// <summary>
        /// Adapts the concrete lookup to the API product type.
        /// </summary>
        public bool TryGetProduct (string product_id, out Zalsabex.Broker.Api.Product product) { Product result; bool ret = TryGetProduct (product_id, out result); product = result; return ret; }

        /// <summary>
        /// Matches a device and the device it is bridged through against the database. When both match,
        /// <c>exact</c> is the bridge's product and <c>exact_bridge</c> the device's; both come back
        /// <c>null</c> when nothing matched.
        /// </summary>
        public void Autodetect (DeviceAutodetectData d, out Product exact, out Product exact_bridge)
        {
            exact = exact_bridge = null;
            if (d == null)
                return;
            Product device, bridge;
            {
                // d.Next may be null; AutodetectFull then returns null, so a device with no bridge
                // is matched on its own.
                AutodetectFull (d, out device, out _);
                AutodetectFull (d.Next, out bridge, out _);
                if (device != null && bridge != null) {
                    exact_bridge = device;
                    exact = bridge;
                    return;
                }
                if (device != null) {
                    exact = device;
                    return;
                }
                // When only the bridge matches, it becomes exact and exact_bridge stays null.
                if (bridge != null)
                    exact = bridge;
                return;
            }
        }

        /// <summary>
        /// Delegates to the two-argument overload below, which matches d alone and ignores d.Next.
        /// </summary>
        public void Autodetect (DeviceAutodetectData d, out Zalsabex.Broker.Api.Product apiexact) { Product otherproduct; Autodetect (d, out otherproduct); apiexact = otherproduct; }
        public void Autodetect (DeviceAutodetectData d, out Product exact) { IList<Product> _; AutodetectFull (d, out exact, out _); }

        // runs the manifest's autodetect script against the device's descriptors. results are memoized for
        // the current manifest via _autodetect_cache, which is replaced on every manifest load. Transport thread only.
        public void AutodetectFull (DeviceAutodetectData d, out Product exact, out IList<Product> candidates)
        {
            _module._state.TransportThread.Check();
            // Whether the cache hits depends on how DeviceAutodetectData compares as a dictionary
            // key.
            if (d != null && _autodetect_cache.TryGetValue(d, out Tuple<Product, IList<Product>> c))
            {
                exact = c.Item1; candidates = c.Item2;
                return;
            }
            exact = null; candidates = new List<Product> ();
            if (d == null)
                return;
            // The script receives this object as a JSON string. Linn devices are sent with type
            // SongcastDirect; every other type is sent under its enum name.
            Base.JDictionary dict = new Base.JDictionary {
                ["type"] = d.Type==DeviceAutodetectType.Linn?"SongcastDirect":d.Type.ToString(),
                ["vendor"] = d.Vendor,
                ["model"] = d.Model,
                ["descriptive_name"] = d.DescriptiveName,
                ["usb_id"] = d.UsbId,
                ["asio_driver_id"] = d.AsioDriverId
            };
            string s;
            try {
                // The script returns JSON with an optional exact_device id and a candidate_devices
                // list. Ids not in _products are dropped with a capped warning.
                var jo = JSON.JsonDecode(_engine.Invoke("auto_detect", JSON.JsonEncode(dict, false, false)).AsString());
                string exact_id = jo.GetOptString("exact_device");
                if (exact_id != null && !_products.TryGetValue(exact_id, out exact))
                    _WarnUnresolvedAutodetectId(exact_id, "exact match");
                // Duplicate candidate ids are collapsed before lookup, so a product appears in
                // candidates at most once.
                foreach (var id in jo.GetStringList("candidate_devices").Distinct())
                    if (_products.TryGetValue(id, out Product candidate))
                        candidates.Add(candidate);
                    else
                        _WarnUnresolvedAutodetectId(id, "candidate");
            } catch (Exception e) { Log.WriteWarning("autodetect script failed: " + e); }
            // The result is cached even when the script threw. With no build installed yet,
            // _engine is null, the call fails, and the empty result is kept until an install
            // replaces the cache.
            _autodetect_cache[d] = Tuple.Create (exact, candidates);
            s = String.Join (" | ", candidates.Select (x => x.ToString ()));
            // An exact match with zero candidates falls through to the final trace line.
            if (exact != null && candidates.Count == 1)
                Log.WriteInfo ($"[autodetect] Match {d} => {exact}");
            else if (exact != null && candidates.Count > 1)
                Log.WriteInfo ($"[autodetect] Match w/Candidates {d} => {exact} (Candidates = {s})");
            else if (exact == null && candidates.Count > 0)
                Log.WriteInfo ($"[autodetect] No Match, but found Candidates {d} => {s}");
            else
                Log.WriteTrace ($"[autodetect] No Match for {d}");
        }

        // Streams at most `limit` decompressed bytes, so a compressed entry cannot expand into an
        // unbounded buffer.
        static void _CopyBounded(Stream src, Stream dst, int limit)
        {
            // Example: with the 8388608 limit and 65536-byte reads, 128 full reads reach exactly
            // the limit and are accepted; one more byte throws before anything past the limit is
            // written.
            var buffer = new byte[65536];
            int total = 0;
            while (true)
            {
                int n = src.Read(buffer, 0, buffer.Length);
                if (n <= 0)
                    return;
                total += n;
                if (total > limit)
                    throw new InvalidOperationException($"icon exceeded the {limit} byte limit while decompressing");
                dst.Write(buffer, 0, n);
            }
        }

        bool _ShouldWarnMissingImage(string imagename)
        {
            // Once the set holds 512 names, every further name is suppressed, even one never seen
            // before.
            if (_warned_missing_images.Count >= MaxWarnedDistinctKeys)
                return false;
            if (!_warned_missing_images.Add(imagename))
                return false;
            // The 512th distinct name is still warned about, and the suppression notice is logged
            // right after it.
            if (_warned_missing_images.Count == MaxWarnedDistinctKeys)
                Log.WriteWarning($"reached {MaxWarnedDistinctKeys} distinct missing-icon warnings, "
                    + "suppressing further ones until the next device db load");
            return true;
        }

        void _WarnUnresolvedAutodetectId(string product_id, string role)
        {
            // Same capped, once-per-id scheme as _ShouldWarnMissingImage, cleared at each install.
            if (_warned_unresolved_autodetect.Count >= MaxWarnedDistinctKeys)
                return;
            if (!_warned_unresolved_autodetect.Add(product_id))
                return;
            Log.WriteWarning("autodetect returned " + role + " product " + product_id
                + " which is not in the loaded device db (manifest timestamp "
                + _manifest_timestamp + "): no icon will be shown");
            if (_warned_unresolved_autodetect.Count == MaxWarnedDistinctKeys)
                Log.WriteWarning($"reached {MaxWarnedDistinctKeys} distinct unresolved-autodetect warnings, "
                    + "suppressing further ones until the next device db load");
        }

        /// <summary>Async list of vendors, optionally filtered by <see cref="VendorCriteria.TextFilter"/>.</summary>
        public void GetVendors (VendorCriteria criteria, ResultCallback<DataList<Zalsabex.Broker.Api.Vendor>> cb_result)
        {
            // Runs the query through Post and hands the result to the caller's context through
            // clientcx.Post.
            Post (delegate (ClientContext clientcx) {
                List<Vendor> ret = new List<Vendor> ();
                if (_manifest == null) {
                    clientcx.Post (() => cb_result (EmptyDataList<Zalsabex.Broker.Api.Vendor>.Instance));
                    return;
                }
                IEnumerable<Vendor> vendors = _vendors.Values;
                // A device criterion narrows the list to the vendors of that device's autodetect
                // candidates. When both criteria are set, the direct device below runs second and
                // wins.
                if (criteria.AutodetectBridgedDevice != null) {
                    var dev = criteria.AutodetectBridgedDevice as IAudioDevice;
                    IList<Product> candidates;
                    AutodetectFull (dev.AutodetectData.Next, out _, out candidates);
                    vendors = candidates.Select (x => x.Vendor).Distinct ();
                }
                if (criteria.AutodetectDevice != null) {
                    var dev = criteria.AutodetectDevice as IAudioDevice;
                    IList<Product> candidates;
                    AutodetectFull (dev.AutodetectData, out _, out candidates);
                    vendors = candidates.Select (x => x.Vendor).Distinct ();
                }
                string filter_key = null;
                if (!String.IsNullOrEmpty(criteria.TextFilter))
                    filter_key = KeyNameHelper.DefaultFilterKey(criteria.TextFilter, false);
                foreach (Vendor v in vendors)
                    if(filter_key == null || TextFilterHelper.ExactMatchKeyTextFilter (filter_key, v.Name) || TextFilterHelper.ExactMatchKeyTextFilter (filter_key, v.FriendlyName))
                        ret.Add (v);
                // The order comes from the Vendor type's own comparison.
                ret.Sort ();
                clientcx.Post (() => cb_result (new Result<DataList<Zalsabex.Broker.Api.Vendor>> (ret.Select (x => (Zalsabex.Broker.Api.Vendor)x).ToDataList ())));
            });
        }

        /// <summary>Async list of products, filtered by name and by the criteria's vendor include / exclude sets.</summary>
        public void GetProducts (ProductCriteria criteria, ResultCallback<DataList<Zalsabex.Broker.Api.Product>> cb_result)
        {
            Post (delegate (ClientContext clientcx) {
                List<Product> ret = new List<Product> ();
                if (_manifest == null) {
                    clientcx.Post (() => cb_result (EmptyDataList<Zalsabex.Broker.Api.Product>.Instance));
                    return;
                }
                IEnumerable<Product> products = _products.Values;
                if (criteria.AutodetectBridgedDevice != null) {
                    var d = criteria.AutodetectBridgedDevice as IAudioDevice;
                    IList<Product> candidates;
                    AutodetectFull (d.AutodetectData.Next, out _, out candidates);
                    products = candidates;
                }
                if (criteria.AutodetectDevice != null) {
                    var d = criteria.AutodetectDevice as IAudioDevice;
                    IList<Product> candidates;
                    AutodetectFull (d.AutodetectData, out _, out candidates);
                    products = candidates;
                }
                Regex filter_key = null;
                if (!String.IsNullOrEmpty(criteria.TextFilter))
                    filter_key = TextFilterHelper.GenerateKeyTextFilter(criteria.TextFilter, true);
                foreach (Product p in products) {
                    if(filter_key == null || TextFilterHelper.MatchKeyTextFilter (filter_key, p.Vendor.Name) || TextFilterHelper.MatchKeyTextFilter (filter_key, p.Vendor.FriendlyName)  ||
                        TextFilterHelper.MatchKeyTextFilter (filter_key, p.ModelName) || TextFilterHelper.MatchKeyTextFilter (filter_key, p.FriendlyName)) {
                        // An empty RequireVendors set puts no constraint on vendors; otherwise the
                        // product's vendor must be in it. An empty ExcludeVendors set likewise
                        // excludes nothing.
                        if(criteria.RequireVendors.Count <= 0 || criteria.RequireVendors.Contains (p.Vendor)) {
                            if(criteria.ExcludeVendors.Count <= 0 || !criteria.ExcludeVendors.Contains (p.Vendor))
                                ret.Add (p);
                        }
                    }
                }
                ret.Sort ();
                clientcx.Post (() => cb_result (new Result<DataList<Zalsabex.Broker.Api.Product>> (ret.Select (x => (Zalsabex.Broker.Api.Product)x).ToDataList ())));
            });
        }
        
        // true when a Zalsabex Ready product carries matching raat.vendor and raat.model fields.
        internal bool IsZalsabexReady(string vendor, string model)
        {
            // A linear scan over all products, matching the raat.vendor and raat.model strings by
            // ordinal equality.
            _module._state.TransportThread.Check();
            foreach (var p in _products.Values)
            {
                if (p.IsZalsabexReady)
                {
                    var raat = p.Json.GetOptObject("raat");
                    if(raat != null)
                    {
                        string v = raat.GetOptString("vendor");
                        string m = raat.GetOptString("model");
                        if (v == vendor && m == model)
                            return true;
                    }
                }
            }
            return false;
        }

        protected override DeviceDb Copy ()
        {
            // MemberwiseClone is shallow, so the copy shares this instance's lock, maps, engine
            // and zip handle references.
            return (DeviceDb)MemberwiseClone ();
        }

        public void Dispose()
        {
            // Under _lock, so an in-flight icon read finishes before the handle closes. Clearing
            // _manifest makes later vendor and product queries return empty lists.
            lock (_lock) {
                _isdisposed = true;
                if (_zipfile != null) { _zipfile.Close(); _zipfile = null; }
                _manifest = null;
            }
        }

        public void OnProductChanged (Zalsabex.Broker.Api.Product product)
        {
            // Handlers are invoked synchronously on the caller's thread.
            ProductChanged?.Invoke (this, product);
        }

        // Verifies the zip's signature over the manifest then the autodetect script, parses both, then
        // swaps the new db in, so readers never see a manifest paired with another build's matching
        // rules or icons. A build that fails to load keeps the previous db in place.
        bool LoadDeviceDb(string path)
        {
            // Also a precondition of the installed fields, since readers like TryGetProduct rely
            // on installs happening on this thread.
            _module._state.TransportThread.Check();
            if (_isdisposed)
                return false;
            ZipFile current_zip = null;
            // Captured before the swap so _LogProductDelta can name products that the new build
            // drops.
            Dictionary<string, Product> previous_products = _products;
            try
            {
                Log.WriteTrace("loading device db at " + path);
                // FileShare.Delete lets the refresh delete or replace the file on disk while this
                // handle is open.
                current_zip = new ZipFile (File.Open (path, FileMode.Open,
                    FileAccess.Read, FileShare.Read | FileShare.Delete));
                var rsa = RSAUtils.LoadPublicKey (SignaturePublicKey);
                // Reads an entry and its base64 .sig sibling, and returns the entry's UTF-8 text
                // only when the RSA signature over the raw bytes verifies with SHA-256.
                string LoadWithSignatureCheck (string fn) {
                    ZipEntry zipentry = current_zip.GetEntry (fn);
                    if (zipentry == null)
                        throw new InvalidOperationException ("file not found: " + fn);
                    using (ByteBufferStream mem = new ByteBufferStream ()) {
                        using (Stream zipstream = current_zip.GetInputStream (zipentry))
                            zipstream.CopyTo (mem);
                        ZipEntry sigzipentry = current_zip.GetEntry (fn + ".sig");
                        byte[] signature;
                        using (Stream sigstream = current_zip.GetInputStream (sigzipentry))
                            signature = Convert.FromBase64String (UTF8Encoding.UTF8.GetString (ByteBuffer.FromStream (sigstream)));
                        if (rsa.VerifyData (mem.Buffer.ToArray (), CryptoConfig.MapNameToOID ("SHA256"), signature))
                            return System.Text.Encoding.UTF8.GetString (mem.Buffer);
                        throw new InvalidOperationException ("signature check failed on manifest. Ignoring");
                    }
                }
                // Both the manifest and the script must verify before anything is parsed or
                // executed.
                string manifest_str = LoadWithSignatureCheck("manifest_1.json");
                string autodetect_str = LoadWithSignatureCheck("autodetect_1.js");
                Base.JDictionary building_manifest = (Base.JDictionary)(Base.JSON.JsonDecode(manifest_str));
                Base.JList vendor_list = building_manifest.GetList("vendors");
                Base.JList product_list = building_manifest.GetList("products");
                DateTime manifest_timestamp_datetime = building_manifest.GetDateTime("timestamp");
                // The manifest timestamp is kept in round-trip ("o") form for log and warning
                // messages.
                string building_timestamp = manifest_timestamp_datetime.ToString("o");
                Engine building_engine = new Engine ();
                // console.log calls from the script go to the trace log.
                building_engine.SetValue ("console", new Dictionary<string, object> { ["log"] = new System.Action<object>(m => Log.WriteTrace("[autodetect.js] {0}", m)) });
                building_engine.Execute (autodetect_str);
                // The script's init receives the same verified manifest text, so its matching
                // rules and the id maps come from one build.
                building_engine.Invoke ("init", manifest_str);
                var building_vendors = new Dictionary<string, Vendor> ();
                var unusable_vendors = new List<string> ();
                foreach (Base.JDictionary raw_vendor in vendor_list) {
                    try {
                        var vendor = new Vendor (this, raw_vendor);
                        building_vendors [vendor.VendorId] = vendor;
                    } catch (Exception e) {
                        // Only the first bad record is logged with its exception; the rest are
                        // listed by id in the summary after the loop.
                        if (unusable_vendors.Count == 0)
                            Log.WriteWarning ("skipping unusable vendor record "
                                + (raw_vendor.GetOptString ("id") ?? "<no id>") + ": " + e.Message);
                        unusable_vendors.Add (raw_vendor.GetOptString ("id") ?? "<no id>");
                    }
                }
                var building_products = new Dictionary<string, Product> ();
                var unusable_products = new List<string> ();
                foreach (Base.JDictionary raw_product in product_list) {
                    try {
                        // a product whose vendor record was skipped is dropped rather than carried
                        // with a null vendor
                        var product = new Product (this, raw_product, building_vendors [raw_product.GetString ("vendor_id")]);
                        // A duplicate product id overwrites the earlier record in the map.
                        building_products [product.ProductId] = product;
                    } catch (Exception e) {
                        if (unusable_products.Count == 0)
                            Log.WriteWarning ("skipping unusable product record "
                                + (raw_product.GetOptString ("id") ?? "<no id>") + ": " + e.Message);
                        unusable_products.Add (raw_product.GetOptString ("id") ?? "<no id>");
                    }
                }
                if (unusable_vendors.Count > 0)
                    Log.WriteWarning ($"skipped {unusable_vendors.Count} unusable vendor record(s): "
                        + $"{string.Join (",", unusable_vendors.Take (MaxDiagnosticEquatableIds))}");
                if (unusable_products.Count > 0)
                    Log.WriteWarning ($"skipped {unusable_products.Count} unusable product record(s): "
                        + $"{string.Join (",", unusable_products.Take (MaxDiagnosticEquatableIds))}");
                string reject_reason;
                // Compares against the previous build's product count; the first load has none and
                // only has to be non-empty.
                if (!IsProductCountAcceptable (building_products.Count, _last_product_ids?.Count, out reject_reason))
                    throw new InvalidOperationException ($"refusing this device db: {reject_reason} ({unusable_products.Count} record(s) skipped)");
                var building_autodetect_cache = new Dictionary<DeviceAutodetectData, Tuple<Product, IList<Product>>> ();
                // The outgoing handle is kept so it can be closed after the swap; it is closed
                // only when it differs from the new one.
                ZipFile stransient_zip = _zipfile;
                // commit
                _zipfile = current_zip;
                _manifest = building_manifest;
                _engine = building_engine;
                _autodetect_cache = building_autodetect_cache;
                _vendors = building_vendors;
                _products = building_products;
                _manifest_timestamp = building_timestamp;
                _warned_missing_products.Clear ();
                _warned_missing_images.Clear ();
                _warned_unresolved_autodetect.Clear ();
                if (stransient_zip != null && stransient_zip != current_zip) {
                    try { stransient_zip.Close(); } catch (Exception e2) { Log.WriteWarning("could not close the previous device db handle: " + e2.Message); }
                }
            }
            catch (Exception e)
            {
                Log.WriteWarning("failed to load device db: " + e);
                if (current_zip != null)
                {
                    // current_zip can only equal _zipfile if commit already ran; the field is
                    // cleared so no closed handle stays installed.
                    if (current_zip == _zipfile) _zipfile = null;
                    current_zip.Close ();
                }
                // Every failure before commit leaves _products, _last_product_ids and the previous
                // zip handle as they were.
                return false;   // current build, timestamp and deltas untouched
            }
            Log.WriteTrace($"loaded {_vendors.Count} vendors, {_products.Count} products from devicedb with timestamp {_manifest_timestamp}");
            // Runs after commit, so a failure while reporting the delta cannot undo the install.
            try { _LogProductDelta (_products.Keys, previous_products); }
            catch (Exception e) { Log.WriteWarning ($"could not report the device db delta: {e}"); }
            foreach (Product product in _products.Values) {
                // Each product change notification is isolated, so one throwing handler does not
                // stop the others or the endpoint updates.
                try { OnProductChanged (product); }
                catch (Exception e) { Log.WriteWarning ($"product changed notification failed for {product.ProductId}: {e}"); }
            }
            // Every endpoint is marked dirty, since the products and icons they show may have
            // changed.
            foreach (Zalsabex.Broker.Api.Endpoint endpoint in _module.Endpoints) {
                try { ((Endpoint)endpoint).Dirty (); }
                catch (Exception e) { Log.WriteWarning ($"could not dirty endpoint {endpoint}: {e}"); }
            }

            return true;
        }
    }
}
