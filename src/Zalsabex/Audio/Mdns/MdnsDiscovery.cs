/*
 * Finds devices of whitelisted mDNS service types and reports each change through DeviceSeen. It
 * multicasts PTR queries in short bursts at startup, every 30 seconds and on Refresh, and parses
 * every packet the multicast receiver delivers. A records fill a host address cache, SRV and TXT
 * records create or update device records keyed by a collapsed ID, and missing pieces trigger
 * paced follow-up queries. Every sighting passes a gate that holds incomplete records and delays
 * TTL=0 goodbyes, which a one-second timer releases. DACP queries seen on the wire raise their own
 * event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Zalsabex.Logging;
using Eldelin;
using Zalsabex.BitsManagement;

namespace Zalsabex.Audio.Mdns
{
    public class MdnsDiscovery : IDisposable
    {
        /// <summary>
        /// Raised for each sighting the gate dispatches and for each goodbye whose grace window
        /// lapses. Handlers run synchronously on the thread that parsed the packet or fired the
        /// timer.
        /// </summary>
        public event Action<MdnsDiscovery, MdnsDiscoveryData> DeviceSeen;
        /// <summary>
        /// Arguments are the receiving socket, the queried name, the sender and the query's
        /// transaction ID.
        /// </summary>
        public event Action<Socket, string, IPEndPoint, int> DACPQuery;

        /// <summary>
        /// Timer callbacks read this without taking _lock, so it is volatile; only Dispose sets it.
        /// </summary>
        private volatile bool _isdisposed = false;

        /// <summary>
        /// Guards _devices, the address cache update in _CacheHostname and the query ID counter.
        /// </summary>
        private readonly object _lock = new object();
        private readonly IPEndPoint _mdns_endpoint = new IPEndPoint(IPAddress.Parse(MDNS_IP), MDNS_PORT);

        public IPEndPoint MdnsEndPoint {
            get {
                return _mdns_endpoint;
            }
        }

        // A sighting with no change is not a new sighting. The gate dispatches each change once,
        // parks a TTL=0 goodbye for a grace window, and cancels it when a re-announcement proves
        // the device still up.
        private readonly MdnsSightingGate _sightings = new MdnsSightingGate(
            new MdnsGoodbyeGrace<MdnsDiscoveryData>(
                1000,
                () => Environment.TickCount64));
        /// <summary>
        /// Keyed by collapsed device ID. This class never removes entries, and every later record
        /// for an ID updates the same instance.
        /// </summary>
        private readonly Dictionary<string,MdnsDiscoveryData> _devices = new Dictionary<string, MdnsDiscoveryData>();
        private readonly MdnsHostAddressCache _addresses = new MdnsHostAddressCache();

        // Per-name pacing of our own follow-up queries and of repeated log lines.
        private readonly MdnsQueryPacer _txtQueryPacer = new MdnsQueryPacer(10000, () => Environment.TickCount64, 3600000, 25, 10000);
        private readonly MdnsQueryPacer _addressQueryPacer = new MdnsQueryPacer(10000, () => Environment.TickCount64, 3600000, 25, 10000);
        private readonly MdnsQueryPacer _reportPacer = new MdnsQueryPacer(10000, () => Environment.TickCount64, 3600000, 25, 10000);
        private Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mdns/discovery", "mdnsdebug", BitsManagement.Bits.Gate("zalsabex.broker.transport.mdns_debug"));
        // Use AddToWhitelist() so the lock guards the set.
        private readonly HashSet<string> _device_id_whitelist = new HashSet<string>();
        private object _whitelist_lock = new object();
        /// <summary>
        /// Seeded randomly in the constructor and incremented under _lock, so each query takes the
        /// next value.
        /// </summary>
        private int _mdns_query_id;
        private const string MDNS_IP = "224.0.0.251";
        private const int MDNS_PORT = 5353;
        private MulticastSocketReceiver _mdns_recv_sock;

        public MdnsDiscovery()
        {
            _mdns_query_id = Eldelin.Utils.Random.Next(65536);
          try
          {
            _mdns_recv_sock = new MulticastSocketReceiver(new IPEndPoint(IPAddress.Parse(MDNS_IP), MDNS_PORT), 0x4000);
            // The handler is attached before Bind, so any packet that arrives after binding is
            // already handled.
            _mdns_recv_sock.Data += ev_mdns_process;
            _mdns_recv_sock.Bind();

            // Discovery only happens when we poll for it here.
            // 0ms - Initial query
            // 200ms - We immediately get a reply, and query again
            // 700ms - Our third packet generally covers the tail end of the response
            CallingThread.Current.AddOneShotTimer(100,()=> ThreadPool.QueueUserWorkItem(o => {
                // The burst runs on a pool thread so its Thread.Sleep pauses never block the
                // thread that owns the timers. An exception cancels only the rest of that burst.
                try {
                    _PerformMDNSQuery();
                    Thread.Sleep(200);
                    _PerformMDNSQuery();
                    Thread.Sleep(500);
                    _PerformMDNSQuery();
                } catch(Exception e) {
                    Log.WriteException ("exception while performing mdns query: {0}",e);
                }
            }));

            // Once a second, release goodbyes whose grace window has elapsed.
            CallingThread.Current.AddPeriodicTimer (1000, () =>
            {
                if (_isdisposed) return true;
                try {
                    // Each pass releases whatever goodbyes the gate reports as due, so a goodbye
                    // goes out within about one timer period after its grace window ends.
                    _DrainDueGoodbyes ();
                } catch (Exception e) {
                    Log.WriteException ("exception draining mdns goodbyes: {0}", e);
                }
                return false;
            });

            // Refresh our discovery information on a timer
            CallingThread.Current.AddPeriodicTimer (30000, () =>
            {
                if (_isdisposed) return true;
                // Queued like the startup burst, which keeps the 700 ms of sleeps off the timer
                // thread.
                ThreadPool.QueueUserWorkItem(o => {
                    try {
                        _PerformMDNSQuery();
                        Thread.Sleep(200);
                        _PerformMDNSQuery();
                        Thread.Sleep(500);
                        _PerformMDNSQuery();
                    } catch(Exception e) {
                        Log.WriteException ("exception while performing mdns query: {0}",e);
                    }
                });
                return false;
            });
          }
          catch(Exception e)
          {
              // If any setup step throws, the timers after it are never registered, so no periodic
              // queries or goodbye draining happen; the object is still constructed.
              Log.WriteWarning ("[mdns/discovery] failed to set discovery sockets: " + e);
          }
        }


        /// <summary>
        /// Each ID serves two roles: a name queried with PTR in every burst, and a suffix that
        /// record names are matched against. A newly added type is first queried by the next burst.
        /// </summary>
        public void AddToWhitelist(string id) {
            lock (_whitelist_lock) {
                _device_id_whitelist.Add(id);
            }
        }

        /// <summary>
        /// Sends queries at 0, 500 and 2000 ms and returns at once, because the later two run on
        /// timers. Failures here are swallowed without a log, unlike the timer bursts.
        /// </summary>
        public void Refresh()
        {
            // Immediate.
            try { _PerformMDNSQuery(); }
            catch { }

            // 500ms: a first re-query.
            CallingThread.Current.AddOneShotTimer(500, () => {
                try { _PerformMDNSQuery(); }
                catch { }
            });

            // 2000ms: a later re-query for replies lost on the first rounds.
            CallingThread.Current.AddOneShotTimer(2000, () => {
                try { _PerformMDNSQuery(); }
                catch { }
            });
        }

        /// <summary>
        /// Sends a single round with no retry; exceptions other than send failures reach the
        /// caller.
        /// </summary>
        public void ForceDiscovery()
        {
            _PerformMDNSQuery();
        }
        
        private void _PerformMDNSQuery()
        {
            List<string> all;
            lock (_whitelist_lock) {
                // The snapshot is taken under the lock and iterated outside it, so sends never
                // hold _whitelist_lock and AddToWhitelist cannot change the set mid-loop.
                all = _device_id_whitelist.ToList();
            }
            foreach (var device_type in all) {
                _PerformMDNSQueryForName(device_type);
            }
        }

        /// <summary>
        /// DNS resource record type codes, used both to write a question's type and to read each
        /// received record's type.
        /// </summary>
        enum QueryType : short {
            A = 0x1,
            PTR = 0x0c,
            HINFO = 0x0d,
            TXT = 0x10,
            AAAA = 0x1c,
            SRV = 0x21,
            OPT = 0x29,
            NSEC = 0x2f,
            ANY = 0xff,
        }

        /// <summary>
        /// Builds a 12-byte header (transaction ID, flags 0 for a standard query, one question, no
        /// records), then the question: the encoded name, qtype and class 1 (IN).
        /// </summary>
        private void _PerformMDNSQueryForName(string name, QueryType qtype = QueryType.PTR )
        {
            using (var ms = new MemoryStream ())
            {
                int query_id;
                lock (_lock) {
                    // Taken under _lock because pool-thread bursts and timer callbacks can build
                    // queries at the same time.
                    query_id = ++_mdns_query_id;
                }

                ms.WriteDNSShort ((short)query_id);
                // Flags.
                ms.WriteDNSShort (0x0000);
                // Questions
                ms.WriteDNSShort (0x0001);
                // Answers.
                ms.WriteDNSShort (0x0000);
                // NS
                ms.WriteDNSShort (0x0000);
                // Additional Resources.
                ms.WriteDNSShort (0x0000);

                // Question
                ms.WriteDNSName (name);
                ms.WriteDNSShort ((short) qtype);
                // Internet.
                ms.WriteDNSShort (0x0001);

                var buf = ms.ToArray ();

                try {
                    _mdns_recv_sock.Send (buf);
                } catch (Exception e) {
                    // A failed send is only logged at debug level, and the rest of the burst
                    // continues.
                    Log.WriteDebug ("[mdns/discovery] UDP BeginSendTo({0}) failed: {1}", _mdns_endpoint, e);
                }
            }
        }

        private MdnsDiscoveryData _GetOrCreateData (string deviceid)
        {
            // Collapses "(N)"-suffixed copies of a device's name onto the one record, but only
            // when the collapsed name is already known as a device (see CollapseIfKnown for why).
            lock (_lock) {
                // GetOrAdd does no locking itself, and _CacheHostname iterates _devices under this
                // same lock.
                return MdnsDeviceIdCollapse.GetOrAdd (_devices, deviceid, id => new MdnsDiscoveryData (id));
            }
        }

        private Tuple<IPAddress,IPAddress> _GetAddress (string hostname)
        {
            // The SRV handler treats a null result as "no cached address" for the target.
            return _addresses.TryGet (hostname);
        }

        private bool _CheckWhitelist(string deviceid)
        {
            lock (_whitelist_lock) {
                // Ordinal suffix match: "Kitchen._googlecast._tcp.local" passes when
                // "_googlecast._tcp.local" is whitelisted.
                return _device_id_whitelist.Any (x => deviceid.EndsWith (x, StringComparison.Ordinal));
            }
        }

        private void _CacheHostname(string hostname, IPAddress addr, IPAddress responder, HashSet<MdnsDiscoveryData> updatedSet)
        {
            if (!IPAddresses.TryGetLocalInterfaceAddress (responder, out _)) {
                if (Log.IsDebugEnabled) Log.WriteWarning ($"[mdns] ignoring address for hostname {hostname} => {addr} (via {responder}) because it or its responder is not on our networks");
                return;
            }

            // the mutation goes through the lock, so a reader holding it sees the whole update
            lock (_lock) {
                _addresses.Set(hostname, addr, responder);
                // Every device on that host gets the new address and responder and joins
                // updatedSet, so it is published at the end of the packet even without an SRV in
                // it.
                foreach (var device in MdnsHostAddressCache.OnHost(_devices.Values, hostname)) {
                    Log.WriteDebug ("[mdns]     updating device data");
                    device.Address = addr;
                    device.ResponderAddress = responder;
                    updatedSet.Add (device);
                }
            }
            return;
        }

        private void _MdnsBeginRecv(Socket sock, byte[] buf)
        {
            lock (_lock)
            {
                if (_isdisposed)
                    return;

                EndPoint ep = new IPEndPoint(0, 0);
                sock.BeginReceiveFrom(buf, 0, buf.Length, SocketFlags.None, ref ep, ar =>
                {
                    lock (_lock)
                    {
                        if (_isdisposed)
                            return;

                        try
                        {
                            int bytes_recd = 0;
                            EndPoint end = new IPEndPoint(0, 0);
                            bytes_recd = sock.EndReceiveFrom(ar, ref end);
                            var data = buf;

                            if (bytes_recd != 0) {
                                ev_mdns_process(sock, (IPEndPoint) end, data, bytes_recd);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteWarning("exception in mDNS receive: " + e.Message);
                        }
                        finally
                        {
                            _MdnsBeginRecv(sock, buf);
                        }
                    }
                }, this);
            }
        }

        /// <summary>
        /// Parses one received packet in order: the header, the questions, then all answer,
        /// authority and additional records. Truncated data surfaces as exceptions, and any
        /// exception drops the rest of the packet. Sightings already dispatched from TXT records
        /// stand, but the devices gathered in updatedSet are not published.
        /// </summary>
        private void ev_mdns_process(Socket sock, IPEndPoint ep, byte[] b, int bytes)
        {
            if (Log.IsDebugEnabled) {
                Log.WriteTrace(
                    "GOT MDNS ({0} bytes) ----------------------------------------------------------------------------\n"
                    + "{1}" +
                    "\n-------------------------------------------------------------------------------------", 
                    bytes,
                    Eldelin.Utils.ToXxd (b, 0, bytes));
                                
            }
            try {
                // Parse as much mDNS as we need to handle announcements.
                var pos = 0;
                // Header fields in wire order; each read moves pos by two, so the question section
                // starts at byte 12.
                var tid = b.ReadDNSShort(ref pos);
                var flags = b.ReadDNSShort(ref pos);
                var questions = b.ReadDNSShort(ref pos);
                var answers = b.ReadDNSShort(ref pos);
                var ns_records = b.ReadDNSShort(ref pos);
                var additional_records = b.ReadDNSShort(ref pos);

                // Questions are read even in responses, because the records start only after them.
                for (var i = 0; i < questions; ++i) {

                    var name = b.ReadDNSName(ref pos);
                    /* var q_type = */ b.ReadDNSShort(ref pos);
                    /* var q_class = */ b.ReadDNSShort(ref pos);

                    // A clear 0x8000 flag bit marks a query; in a response the question is read
                    // and ignored.
                    if ((flags & 0x8000) == 0) {
                        // A query.
                        if (Log.IsDebugEnabled) {
                            Log.WriteInfo(
                            "----------------[ mDNS QUERY FOR {0} FLAGS=0x{1} QDCOUNT={2} ANCOUNT={3} NSCOUNT={4} ARCOUNT={5} ]------------------------------",
                            name,
                            flags.ToString ("x"),
                            questions,
                            answers,
                            ns_records,
                            additional_records);
                        }
                        // Contains matches instance names under _dacp._tcp.local as well as the
                        // type itself.
                        if (name.Contains("_dacp._tcp.local") && answers == 0) // query, not response
                        {
                            OnDACPQuery(sock, name, ep, tid);
                        }
                        // This only moves to the next question; a query's records are still parsed
                        // below.
                        continue;
                    }
                }

                var updatedSet = new HashSet<MdnsDiscoveryData>();
                // TTLs announced in this packet, in receive order. TryResolve below picks
                // the largest one announced for each device.
                var ttls = new MdnsPacketTtls();
                // Devices whose TXT arrived in this packet after a _raop._tcp PTR.
                var raopTxtReceived = new HashSet<string>();
                var hasRaopName = false;
                // Parse the answers and additional records
                for (var i = 0; i < answers + ns_records + additional_records; ++i) {
                    // Answer, authority and additional records share one format, so one loop
                    // parses them alike.
                    var name = b.ReadDNSName(ref pos);
                    var record_type = (QueryType)b.ReadDNSShort(ref pos);
                    var record_class = b.ReadDNSShort(ref pos);
                    var ttl = b.ReadDNSLong(ref pos);
                    var data_len = b.ReadDNSShort(ref pos);
                    // The record's end is fixed before RDATA is read, and pos is reset to it after
                    // the switch. Unhandled types, records that fail the whitelist and partly read
                    // RDATA all leave the parser at the next record.
                    var offsetAfter = pos + data_len;

                    if (Log.IsDebugEnabled) Log.WriteInfo("GOT RESOURCE RECORD type={0} name={1} ttl={2} len={3}", record_type, name, ttl, data_len);

                    switch (record_type) {
                    case QueryType.A: {
                        if (Log.IsDebugEnabled) Log.WriteInfo ("GOT A FOR {0} with TTL {1}", name, ttl);
                        // A record's RDATA is four bytes. It is cached against the record's owner
                        // name, with the packet's source as responder.
                        var nm = new IPAddress(b.ReadDNSBytes(4, ref pos));
                        _CacheHostname(name, nm, ep.Address, updatedSet);
                        if (Log.IsDebugEnabled) Log.WriteInfo ("    NAME     = {0}", name);
                        if (Log.IsDebugEnabled) Log.WriteInfo ("    IPv4     = {0}", nm.ToString());
                        if (Log.IsDebugEnabled) Log.WriteInfo ("    ADDR     = {0}", ep.Address.ToString());
                    } break;
                    case QueryType.PTR: {
                        // Only the fact that this packet carries a _raop._tcp PTR is kept, and the
                        // PTR's RDATA is skipped. The flag affects only TXT records that come
                        // after the PTR in the packet.
                        if (name == "_raop._tcp.local") hasRaopName = true;
                    } break;
                    case QueryType.TXT: {
                        // Non-whitelisted TXT records are skipped entirely and create no device.
                        if (_CheckWhitelist(name)) {
                            var data = _GetOrCreateData (name);
                            ttls.Observe(data.DeviceId, ttl);
                            data.LastSeen = DateTime.UtcNow;
                            // This record's TTL, which may be replaced at the end of the packet if
                            // the device is also in updatedSet.
                            data.TTL = ttl;
                            data.ExpirationUtc = DateTime.UtcNow + TimeSpan.FromSeconds(ttl);
                            if (Log.IsDebugEnabled) Log.WriteInfo ("GOT TXT FOR {0} with TTL {1}", data.DeviceId, ttl);
                            var txt = b.ReadDNSBytes (data_len, ref pos);
                            // The TXT sighting goes to the gate at once, before the packet's other
                            // records are parsed. A TXT alone does not add the device to
                            // updatedSet.
                            _UpdateFromTXT(data, txt);
                            if (hasRaopName) raopTxtReceived.Add(data.DeviceId);
                            if (Log.IsDebugEnabled) Log.WriteInfo ("    DATA    =\n{0}", Eldelin.Utils.ToXxd (txt, 0, data_len));
                        }
                    } break;
                    case QueryType.SRV: {
                        if (_CheckWhitelist(name)) {
                            // Priority and weight are read only to move pos to the port.
                            b.ReadDNSShort(ref pos); // priority
                            b.ReadDNSShort(ref pos); // weight
                            var port = b.ReadDNSShort(ref pos); // port
                            // The target may use a compression pointer, which ReadDNSName resolves
                            // against the whole packet.
                            var target = b.ReadDNSName(ref pos);

                            var data = _GetOrCreateData (name);
                            ttls.Observe(data.DeviceId, ttl);
                            data.LastSeen = DateTime.UtcNow;

                            var resolved = _GetAddress(target);
                            // Apply gets the target, port, TTL and any cached address pair for the
                            // target; its result gates the A query below.
                            var addressChanged = MdnsSrvAddressUpdate.Apply(
                                data, target, port, ttl, resolved?.Item1, resolved?.Item2);

                            data.GotSRV = true;
                            data.ExpirationUtc = DateTime.UtcNow + TimeSpan.FromSeconds(ttl);

                            // Each report kind uses its own key prefix on the shared _reportPacer,
                            // so a device's goodbye, deferral and drop logs are paced
                            // independently.
                            if (ttl == 0 && _reportPacer.ShouldQuery("goodbye-srv:" + data.DeviceId))
                                Log.WriteInfo("[mdns/discovery] goodbye SRV for {0} carried port {1} (target {2})",
                                    data.DeviceId, port, target);

                            // An SRV whose target has no known address: a name-scoped query
                            // elicits the A record for it.
                            if (addressChanged && ttl > 0 && _addressQueryPacer.ShouldQuery(target)) {
                                Log.WriteDebug("[mdns/discovery] no address for SRV target {0} ({1}); querying A",
                                    target, data.DeviceId);
                                _PerformMDNSQueryForName(target, QueryType.A);
                            }
                            // Every whitelisted SRV joins updatedSet, with or without an address;
                            // the gate decides whether it is dispatched.
                            updatedSet.Add (data);

                            if (Log.IsDebugEnabled) Log.WriteInfo ("GOT SRV FOR {0} with TTL {1}", data.DeviceId, ttl);
                            if (Log.IsDebugEnabled) Log.WriteInfo ("    PORT     = {0}", port);
                            if (Log.IsDebugEnabled) Log.WriteInfo ("    NAME     = {0}", target);
                        }
                    } break;
                    }
                    pos = offsetAfter;
                }

                // Publish any device we know something about, even with address info missing
                // for now.
                foreach (var x in updatedSet) {
                    if (ttls.TryResolve(x.DeviceId, out var deviceTtl)) x.TTL = deviceTtl;
                    // Applies only when this packet had the _raop._tcp PTR and the device's TXT
                    // did not follow it. Unlike the TXT query below, these queries go out without
                    // a pacer.
                    if (hasRaopName && x.DeviceId.Contains("_raop._tcp.local") && !raopTxtReceived.Contains(x.DeviceId)) {
                        // The RAOP announcement came without its TXT: ask for it, and for the
                        // matching AirPlay service's TXT and SRV.
                        _PerformMDNSQueryForName(
                            x.DeviceId,
                            QueryType.TXT);

                        var nonAirplay = x.DeviceId.Replace("_raop._tcp.local", "_airplay._tcp.local");
                        nonAirplay = nonAirplay.Substring(nonAirplay.IndexOf('@') + 1);
                        _PerformMDNSQueryForName(nonAirplay, QueryType.TXT);
                        _PerformMDNSQueryForName(nonAirplay, QueryType.SRV);
                    }
                    // An SRV that arrives without the device's TXT record: ask for the TXT,
                    // paced per device. The device is published now and the reply merges in
                    // when it comes.
                    if (!x.GotTXT
                        && x.TTL > 0
                        && !x.DeviceId.Contains("_raop._tcp.local")
                        && _txtQueryPacer.ShouldQuery(x.DeviceId)) {
                        // The TTL check keeps goodbyes from prompting a query, and RAOP devices
                        // are left to the block above.
                        Log.WriteDebug(
                            "[mdns/discovery] SRV without TXT for {0}; querying TXT",
                            x.DeviceId);
                        _PerformMDNSQueryForName (x.DeviceId, QueryType.TXT);
                    }

                    // Each device is published at most once per packet here, since updatedSet
                    // holds the shared instance once. A device that also had a TXT in this packet
                    // reaches the gate twice.
                    OnDeviceSeen(x);
                }


            } catch (Exception e) {
                Log.WriteDebug ("[mdns/discovery] couldn't parse mDNS packet. Ignoring {0}", e);
            }
        }

        /// <summary>
        /// Properties is reassigned to whatever the parser returns, not merged, and GotTXT is set
        /// before the sighting goes to the gate.
        /// </summary>
        private void _UpdateFromTXT(MdnsDiscoveryData data, byte[] txt)
        {
            data.Properties = MdnsTxtParser.Parse(txt);
            data.GotTXT = true;
            OnDeviceSeen (data);
        }

        private void OnDeviceSeen(MdnsDiscoveryData data)
        {
            // The gate returns, through mutated, the instance to report, and only Dispatch reaches
            // DeviceSeen now. A Deferred goodbye comes out later through _DrainDueGoodbyes.
            switch (_sightings.Admit(data, out var mutated)) {
            case SightingOutcome.Incomplete:
                return;

            case SightingOutcome.Deferred:
                if (_reportPacer.ShouldQuery("goodbye:" + mutated.DeviceId))
                    Log.WriteInfo("[mdns/discovery] deferring TTL=0 goodbye for " + mutated.DeviceId);
                return;

            case SightingOutcome.Undispatchable:
                if (_reportPacer.ShouldQuery("drop:" + mutated.DeviceId))
                    Log.WriteInfo(
                        "[mdns/discovery] dropping sighting of {0}: SRV target {1} has no resolved address",
                        mutated.DeviceId, mutated.Name);
                return;

            case SightingOutcome.Dispatch:
                _DispatchDeviceSeen (mutated);
                return;
            }
        }

        private void _DispatchDeviceSeen(MdnsDiscoveryData data) {
            Log.WriteDebug ("[mdns/discovery] Device seen: " + data);
            // Invoked synchronously, so a handler's exception propagates to the packet parser's
            // catch or a timer's catch.
            DeviceSeen?.Invoke (this, data);
        }

        private void _DrainDueGoodbyes() {
            // Due goodbyes are dispatched directly, without passing Admit again.
            foreach (var data in _sightings.TakeDueGoodbyes()) {
                Log.WriteDebug("[mdns/discovery] goodbye grace elapsed, removing " + data.DeviceId);
                _DispatchDeviceSeen(data);
            }
        }

        private void OnDACPQuery(Socket sock, string name, IPEndPoint ep, int query_id)
        {
            Log.WriteDebug ($"[mdns/discovery] DACP Query, name: {name}, IPEndpoint: {ep}, ID: {query_id}");
            DACPQuery?.Invoke (sock, name, ep, query_id);
        }

        /// <summary>
        /// The flag is set under _lock, so the body runs only once. The timers keep firing but do
        /// no work once they see the flag.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_isdisposed)
                    return;
                _isdisposed = true;
                _mdns_recv_sock?.Dispose ();
            }
        }
        
    }
}
