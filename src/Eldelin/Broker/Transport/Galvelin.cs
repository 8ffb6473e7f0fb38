/*
 * Finds compatible speakers among UPnP devices reported by a tracker, confirms each one by
 * querying its firmware version over TCP, and keeps the accepted ones in a dictionary keyed by
 * UDN. Tracker events are posted onto the thread captured in _cx. The blocking version check runs
 * on a thread-pool worker. Its definite answer is cached per UDN, and a positive answer posts the
 * device setup back through the worker's context. Zone-topology XML sets each device's zone name
 * and coordinator, and debounced zone updates rename members or remove ones marked invisible.
 * Every add or remove marks the manager dirty, rewrites the stored IP list that Init later uses as
 * search seeds, and adds or drops module endpoints; ev_threadexit then republishes the shared
 * device list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Zalsabex.Audio.UPnP;
using Eldelin.Broker.Api;
using Eldelin.Broker.Services;

namespace Eldelin.Broker.Transport
{
    public class Galvelin : UPNPDeviceManager, IDisposable
    {
        /// <summary>
        /// Captured at construction: tracker callbacks are posted here and the zone-update debounce
        /// timer runs here.
        /// </summary>
        private readonly CallingThread _cx = CallingThread.Current;
        /// <summary>
        /// True only when the "keftrace" command-line option is present; it gates WriteDebug output
        /// alone, while the other log levels always write.
        /// </summary>
        private readonly bool _trace = EldelinCommandLine.Get("keftrace") != null;

        internal readonly State _state;
        internal readonly Module _module;
        private readonly DeviceTracker _tracker;

        private          bool          _isdisposed;

        private readonly Dictionary<string, GalvelinDevice> _devices = new Dictionary<string, GalvelinDevice>();
        // wrap a copy of the above dictionary.  when the service queries us
        // we pass a reference to this wrapped copy.  dirty tracks if the
        // wrapped dictionary requires the recreation of the wrapper.
        private SharedList<GalvelinAudioDevice, TransportThread> _devices_list = new SharedList<GalvelinAudioDevice, TransportThread>();
        /// <summary>
        /// Set by Dirty and cleared by ev_threadexit once the shared list has been rebuilt; while
        /// it stays set, further changes do not notify the module again.
        /// </summary>
        private          bool                           _dirty;

        /// <summary>
        /// Locked because the thread-pool worker writes it while ev_devicefound reads it. Only
        /// definite true/false results are stored; a null result (all retries threw) is left out,
        /// so the next discovery of that UDN checks again.
        /// </summary>
        private readonly Dictionary<string, bool> _is_device_supported_cache = new Dictionary<string, bool>();

        /// <summary>
        /// Debounce counter for OnZoneUpdate: only the timer holding the latest value acts.
        /// </summary>
        private int _zoneupdateseq;

        private Logger _logger;

        public Galvelin(State state, Module module, DeviceTracker tracker)
        {
            _state = state;
            _module = module;
            _tracker = tracker;

            _logger = new Logger("devicemanager/galvelin", "kefdebug", "zalsabex.broker.transport.galvelin_debug");
        }

        private const int MaxRetryCount = 5;

        /// <summary>
        /// A metadata-only filter with no network I/O: the USN must contain the fixed prefix, the
        /// manufacturer must match exactly, and the description must be one of the two accepted
        /// models. Both the found path and the lost path use it.
        /// </summary>
        private bool IsPossiblySupportedDevice(RootDevice root)
        {
            if (!root.Root.USN.Contains("5f9ec1b3-"))
                return false;

            if (root.Root.Manufacturer != "GALVELIN")
                return false;

            string model_description = root.Root.Description;

            switch (model_description)
            {
                case "LS50 Wireless":
                case "LSX":
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false for a device that fails the filter or sends a malformed header or an early
        /// end of stream. Returns true or false from the per-model version threshold. Returns null
        /// only when all MaxRetryCount attempts threw. One attempt can block for a 10 s connect, 10
        /// s read/write timeouts and a 1 s pause, so callers run it off the event thread.
        /// </summary>
        public bool? IsSupportedDevice_DoesBlockingIO(RootDevice root)
        {
            if (!IsPossiblySupportedDevice(root))
                return false;

            string model_description = root.Root.Description;

            int retrycnt = MaxRetryCount;

            // The post-decrement test runs the body exactly MaxRetryCount times (5 gives 5
            // attempts). Only exceptions lead to another attempt; every explicit return ends the
            // loop at once.
            while (retrycnt-- > 0)
            {
                try
                {
                    var client = new TcpClient();
                    // A connect that does not finish within 10 s is thrown into the catch below
                    // and counts as one failed attempt.
                    if (!client.ConnectAsync(root.RemoteIP, 50001).Wait(10000))
                        throw new Exception("connection timeout");

                    WriteTrace("connecting to {0}:{1} to confirm version #", root.RemoteIP, 50001);
                    using (var ns = client.GetStream())
                    {
                        ns.ReadTimeout = 10000;
                        ns.WriteTimeout = 10000;

                        var request = new byte[] { (byte)'G', 0x10, 0x80, (byte)'N' };
                        ns.Write(request, 0, 4);

                        var sb = new StringBuilder();
                        int length = 0;
                        // Length starts at 0, so the loop always reads the three header bytes, and
                        // the third byte then extends the bound. Example: a third byte of 0x85
                        // sets length 5, so the loop runs to i = 7 and appends bytes 3 through 7
                        // as five characters.
                        for (int i = 0; i <= length + 2; ++i)
                        {
                            int b = ns.ReadByte();
                            WriteDebug("version check response byte: {0}, {0:X2}, {1}", b, (char)b);

                            // End of stream returns false instead of retrying, and ev_devicefound
                            // caches that false for the UDN.
                            if (b == -1)
                            {
                                WriteWarning("reached end of stream checking LS50W firmware version");
                                return false;
                            }

                            if (i == 0)
                            {
                                if (b != 'R')
                                    return false;

                                continue;
                            }

                            if (i == 1)
                            {
                                if (b != 0x10)
                                    return false;

                                continue;
                            }

                            if (i == 2)
                            {
                                length = b - 0x80;
                                continue;
                            }

                            sb.Append((char)b);
                        }

                        var resp = sb.ToString();
                        // The reply is split on dots, and its second field is parsed as the
                        // version number; for example "a.1200" gives 1200. A reply with no dot or
                        // with a non-numeric field throws, which leads to a retry.
                        var bits = resp.Split('.');
                        var ver = long.Parse(bits[1]);

                        WriteTrace("reported version, string: {0}, number: {1}", resp, ver);

                        switch (model_description)
                        {
                            case "LS50 Wireless":
                                return (ver >= 1141709140L);
                            case "LSX":
                                return (ver >= 2201810190L);
                            default:
                                return false;
                        }
                    }
                }
                catch (Exception exn)
                {
                    WriteWarning("[transport/galvelin] got exception while attempting to check {0} firmware version: {1}", model_description, exn.Message);
                }

                Thread.Sleep(1000);
                WriteTrace("[transport/galvelin] retrying...");
            }

            WriteWarning("[transport/galvelin] failed {0} times, giving up", MaxRetryCount);
            return null;
        }

        /// <summary>
        /// Subscribes to reachability and tracker events and seeds the tracker with the
        /// '|'-separated IPs that _AddDevice and _RemoveDevice persisted for the device set.
        /// </summary>
        public void Init()
        {
            _state.NetworkReachability.ReachabilityChanged += ev_networkchanged;
            WriteDebug("init");
            _tracker.DeviceFound += tracker_DeviceFound;
            _tracker.DeviceLost += tracker_DeviceLost;
            _tracker.InvalidDevice += tracker_InvalidDevice;

            var ipstr = EldelinRegistry.Get("Core", "galvelin_ips").String;
            string[] ips = ipstr.Split('|');
            _tracker.AddInitialSearchIps(ips);
        }

        /// <summary>
        /// Any reachability change starts a fresh search, whatever the new state is.
        /// </summary>
        private void ev_networkchanged(NetworkReachability reachability)
        {
           _tracker.SearchAsync();
        }

        public void Refresh()
        {
        }

        /// <summary>
        /// Debounces bursts of updates. Each call bumps the sequence and schedules a 500 ms timer,
        /// and a timer acts only if no later call has bumped the sequence since. Example: calls at
        /// 0 ms and 200 ms take sequence numbers 1 and 2. The timer at 500 ms sees 2 ≠ 1 and skips,
        /// and the timer at 700 ms applies the second state.
        /// </summary>
        public void OnZoneUpdate(string zonestate)
        {
            int cur_seq = ++_zoneupdateseq;
            _cx.AddOneShotTimer(500, () =>
            {
                if (cur_seq == _zoneupdateseq)
                    ev_zoneupdate(zonestate);
            });
        }

        /// <summary>
        /// Members are matched to dictionary keys by prefixing "uuid:" to their UUID attribute, and
        /// unknown members are ignored. A known member gets its zone name refreshed and is removed
        /// if Invisible is "1".
        /// </summary>
        private void ev_zoneupdate(string zonestate)
        {
            var doc = new XmlDocument();
            doc.LoadXml(zonestate);
            var groupmembers = doc.SelectNodes("//ZoneGroupMember");

            foreach (XmlNode node in groupmembers)
            {
                var udn = "uuid:" + node.Attributes["UUID"].Value;

                GalvelinDevice galvelin;
                if (_devices.TryGetValue(udn, out galvelin))
                {
                    galvelin.GalvelinZoneName = node.Attributes["ZoneName"].Value;

                    if (node.Attributes["Invisible"] != null && (node.Attributes["Invisible"].Value == "1"))
                    {
                        WriteTrace("removing device due to pairing, UDN: {0}", udn);
                        _RemoveDevice(galvelin);
                    }
                }
            }
        }

        /// <summary>
        /// A cached true goes straight to setup on this thread, a cached false drops the device,
        /// and an uncached UDN is checked on a worker.
        /// </summary>
        private void ev_devicefound(RootDevice root)
        {
            WriteDebug("found possible device");

            var udn = root.Root.UDN;
            bool? is_good = null;
            lock (_is_device_supported_cache)
            {
                bool b;
                if (_is_device_supported_cache.TryGetValue(udn, out b))
                {
                    WriteDebug("supported cache hit, udn: {0}, value: {1}", udn, b);
                    is_good = b;
                }
            }

            if (is_good == true)
            {
                ev_supported_device_found(root);
                return;
            }

            // A cached false matches neither branch, so the device is ignored with no further I/O.
            if (is_good == null)
            {
                CallingThread.Current.DoThreadPoolWork(cx =>
                                         {
                                             is_good = IsSupportedDevice_DoesBlockingIO(root);
                                             if (is_good != null)
                                             {
                                                 lock (_is_device_supported_cache)
                                                 {
                                                     _is_device_supported_cache[udn] = is_good.Value;
                                                 }
                                             }
                                             if (is_good == true)
                                                 cx.Post((Action)(() => ev_supported_device_found(root)));
                                         });
            }
        }


        /// <summary>
        /// Accepts the device only if a MediaRenderer subdevice offers both AvTransport and
        /// RenderingControl. With zone topology, it reads the group state, takes the zone name and
        /// the parent group's Coordinator, and gives up if the action fails, the device is absent
        /// or it is invisible. Without zone topology, the friendly name is used and the coordinator
        /// stays null.
        /// </summary>
        private void ev_supported_device_found(RootDevice root)
        {
            WriteTrace("FOUND Device IP={4} UDN={0} Manufacturer={1} ModelName={2} ModelNumber={3}",
                root.Root.UDN, root.Root.Manufacturer, root.Root.ModelName, root.Root.ModelNumber, root.RemoteIP);

            // Check that this is a device we know how to control
            var mediarenderer = root.FindDevice("urn:schemas-upnp-org:device:MediaRenderer");
            if (mediarenderer == null) return;
            var avtransport = mediarenderer.FindService("urn:schemas-upnp-org:service:AvTransport");
            var renderingcontrol = mediarenderer.FindService("urn:schemas-upnp-org:service:RenderingControl");
            var zone_topology = root.Root.FindService("urn:schemas-upnp-org:service:ZoneGroupTopology");
            if (avtransport == null || renderingcontrol == null) return;

            string zonename;
            XmlDocument doc = null;
            string coordinator = null;

            if (zone_topology != null)
            {
                var result = zone_topology.DoAction("GetZoneGroupState", "InstanceID", "0");
                if (result.Failed)
                    return;

                WriteDebug("ev_devicefound, zone state: " + result["ZoneGroupState"]);

                doc = new XmlDocument();
                doc.LoadXml(result["ZoneGroupState"]);

                // Substring(5) strips the "uuid:" prefix, the reverse of the "uuid:" + UUID form
                // used elsewhere.
                var zone = doc.SelectSingleNode(string.Format("descendant::*[@UUID='{0}']", root.Root.UDN.Substring(5)));
                if (zone == null) return;

                if ((zone.Attributes["Invisible"] != null) && (zone.Attributes["Invisible"].Value == "1"))
                    return;

                if (zone.Attributes["ZoneName"].Value == null) return;

                zonename = zone.Attributes["ZoneName"].Value;

                coordinator = zone.ParentNode.Attributes["Coordinator"].Value;
                WriteDebug("ev_devicefound, zonename: " + zonename);
            }
            else
            {
                zonename = root.Root.FriendlyName;
            }

            // A repeated found event for a known UDN creates no second device, but the zone-state
            // scan below still runs.
            if (!_devices.ContainsKey(root.Root.UDN))
            {
                var d = new GalvelinDevice(this, root, avtransport, renderingcontrol, zone_topology, zonename);
                d.Client.Timeout += ev_timeout;
                d.ZoneCoordinator = coordinator;
                _AddDevice(d);
            }

            // For each group member not yet managed, the first dotted-quad address in its Location
            // attribute gets a targeted search, so grouped speakers are found even if they did not
            // answer the general search.
            if (doc != null)
            {
                foreach (XmlNode node in doc.GetElementsByTagName("ZoneGroupMember"))
                {
                    if (!_devices.ContainsKey("uuid:" + node.Attributes["UUID"].Value))
                    {
                        var ip = Regex.Match(node.Attributes["Location"].Value, @"[0-9]+(?:\.[0-9]+){3}").Value;
                        WriteTrace("found device UUID: {0} from zone state, searching by ip: {1}", node.Attributes["UUID"].Value, ip);
                        _tracker.SearchIpAsync(ip);
                    }
                }
            }
        }

        private void ev_devicelost(RootDevice root)
        {
            // Lost events arrive for every UPnP device, so non-GALVELIN ones are ignored before the
            // lookup.
            if (!IsPossiblySupportedDevice(root))
                return;

            WriteTrace("LOST Device IP={4} UDN={0} Manufacturer={1} ModelName={2} ModelNumber={3}",
                root.Root.UDN, root.Root.Manufacturer, root.Root.ModelName, root.Root.ModelNumber, root.RemoteIP);

            GalvelinDevice d;
            if (_devices.TryGetValue(root.Root.UDN, out d))
                _RemoveDevice(d);
        }


        /// <summary>
        /// Looks up the manager's entry by the timed-out device's id and asks the tracker to remove
        /// it, instead of calling _RemoveDevice here.
        /// </summary>
        private bool ev_timeout(UPNPDevice udevice)
        {
            WriteTrace("removing device due to position/volume request timeout, id: {0}", udevice.DeviceId);

            GalvelinDevice galvelin;
            if (_devices.TryGetValue(udevice.DeviceId, out galvelin))
                _tracker.RemoveDevice(galvelin.DeviceId);
            return true;
        }

        private void ev_device_enabled(GalvelinDevice device)
        {
            _module._AddGalvelinEndpoint(device);
        }

        private void ev_device_disabled(GalvelinDevice device)
        {
            _module._RemoveGalvelinEndpoint(device);
        }

        /// <summary>
        /// Returns the shared wrapper, which ev_threadexit refreshes. Until then, readers see the
        /// device set from the last rebuild.
        /// </summary>
        public DataList<GalvelinAudioDevice> AllDevices { get { return _devices_list; } }

        /// <summary>
        /// Rebuilds the shared list once per batch of changes, casting each managed device to
        /// GalvelinAudioDevice.
        /// </summary>
        internal void ev_threadexit()
        {
            if (_dirty)
            {
                _dirty = false;
                _devices_list.Replace(_devices.Values.Select(x => (GalvelinAudioDevice)x));
            }
        }

        private void tracker_InvalidDevice(InvalidDeviceInfoException e)
        {
            WriteDebug("Invalid Device: {0}", e);
        }

        private void tracker_DeviceLost(RootDevice root)
        {
            _cx.Post((Action)(() => ev_devicelost(root)));
        }

        private void tracker_DeviceFound(RootDevice root)
        {
            _cx.Post((Action)(() => ev_devicefound(root)));
        }

        /// <summary>
        /// Only the first change since the last rebuild notifies the module; later ones return
        /// early.
        /// </summary>
        private void Dirty()
        {
            if (_dirty)
                return;

            _dirty = true;
            _module.Dirty();
        }

        /// <summary>
        /// Handlers are attached before the device is stored. The IsEnabled check below also gives
        /// an endpoint to a device that is already enabled when it is added.
        /// </summary>
        private void _AddDevice(GalvelinDevice device)
        {
            Dirty();

            device.Enabled += ev_device_enabled;
            device.Disabled += ev_device_disabled;

            _devices[device.DeviceId] = device;

            // Persists the IPs of all current devices, joined with '|', in the same format Init
            // splits.
            EldelinRegistry.Get("Core", "galvelin_ips").String = _devices.Values.Select(x => x.IPAddress).Join("|");

            if (device.IsEnabled)
                ev_device_enabled(device);

            AnalyticsHelper.NotifyDiscovered(device);
        }

        /// <summary>
        /// The ContainsKey guard makes a repeat call do nothing, for example when a zone update and
        /// a lost event both target the same device. Handlers are detached, and then the endpoint
        /// is removed, before the device is disposed.
        /// </summary>
        private void _RemoveDevice(GalvelinDevice device)
        {
            if (!_devices.ContainsKey(device.DeviceId))
                return;

            Dirty();

            device.Enabled -= ev_device_enabled;
            device.Disabled -= ev_device_disabled;

            _module._RemoveGalvelinEndpoint(device);

            _devices.Remove(device.DeviceId);

            EldelinRegistry.Get("Core", "galvelin_ips").String = _devices.Values.Select(x => x.IPAddress).Join("|");

            device.Dispose();

            AnalyticsHelper.NotifyLost(device);
        }

        /// <summary>
        /// Disposes and clears the devices without calling Dirty, so the shared list is not rebuilt
        /// here.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed)
                return;
            _isdisposed = true;

            WriteTrace("disposing");
            foreach (var device in _devices.Values)
                device.Dispose();
            _devices.Clear();
        }


        /// <summary>
        /// Debug output appears only when _trace is set; every level adds the same
        /// "[devicemanager/galvelin]" prefix.
        /// </summary>
        private void WriteDebug(string s) { if (_trace) Base.Log.WriteDebug("[devicemanager/galvelin] " + s); }
        private void WriteDebug(string s, params object[] args) { if (_trace) Base.Log.WriteDebug("[devicemanager/galvelin] " + String.Format(s, args)); }
        
        private void WriteInfo(string s) { Base.Log.WriteInfo("[devicemanager/galvelin] " + s); }
        private void WriteInfo(string s, params object[] args) { Base.Log.WriteInfo("[devicemanager/galvelin] " + String.Format(s, args)); }

        private void WriteTrace(string s) { Base.Log.WriteTrace("[devicemanager/galvelin] " + s); }
        private void WriteTrace(string s, params object[] args) { Base.Log.WriteTrace("[devicemanager/galvelin] " + String.Format(s, args)); }

        private void WriteWarning(string s) { Base.Log.WriteWarning("[devicemanager/galvelin] " + s); }
        private void WriteWarning(string s, params object[] args) { Base.Log.WriteWarning("[devicemanager/galvelin] " + String.Format(s, args)); }
    }
}
