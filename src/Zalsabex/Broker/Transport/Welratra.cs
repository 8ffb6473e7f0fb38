/*
 * Discovers UPnP media renderers of one brand, keeps them in a dictionary keyed by UDN, mirrors
 * that set into a shared snapshot list, and writes the set's IP addresses to a registry entry.
 * Tracker events are posted to the calling thread captured at construction. On that thread
 * ev_devicefound reads the zone group topology, creates a device, and starts IP searches for group
 * members it does not know yet. Zone updates are debounced and can remove members marked
 * invisible. Adding or removing a device marks the manager dirty, and the snapshot list is rebuilt
 * only in ev_threadexit. UpnpPositionTracker keeps a position offset for reported playback
 * positions and uses a generation counter to drop poll replies that arrive after a Reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Base;
using Zalsabex.Audio.UPnP;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Zalsabex.Storage;
using Eldelin;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Welratra cannot be relied upon to report positions accurately.
    /// To get pleasant seeking we record the last reported position
    /// and the maximum known and calculate an offset whenever the
    /// stream changes.
    ///
    /// A generation token is bumped by Reset(). The poll thread captures
    /// the token with ApplyOffset() before awaiting GetPosition and passes
    /// it back to TryRecord(); if the tracker was reset in between, the
    /// generation will no longer match and the reply is dropped.
    /// </summary>
    public sealed class UpnpPositionTracker
    {
        /// <summary>
        /// Guards all four fields, so the generation check and the writes that follow it in
        /// TryRecord and OnStreamPathChanged happen as one step.
        /// </summary>
        private readonly Lock _lock = new Lock();
        /// <summary>
        /// -1 means nothing has been recorded since the last Reset, and in that case
        /// OnStreamPathChanged leaves the offset alone.
        /// </summary>
        private long _last_report_pos = -1;
        /// <summary>
        /// Highest adjusted position recorded in the current generation; it becomes the new offset
        /// when the stream path changes.
        /// </summary>
        private long _max_report_pos;
        /// <summary>
        /// Added to every reported position in ApplyOffset; it starts at 1 and Reset sets it back
        /// to 1, so a report of 10 becomes 11.
        /// </summary>
        private long _pos_offset = 1;
        /// <summary>
        /// Changed only by Reset; it is compared with the tokens handed out by ApplyOffset.
        /// </summary>
        private int _gen;

        public long LastReportPos
        {
            get { using(_lock.EnterScope()) return _last_report_pos; }
        }

        public long MaxReportPos
        {
            get { using(_lock.EnterScope()) return _max_report_pos; }
        }

        public long PosOffset
        {
            get { using(_lock.EnterScope()) return _pos_offset; }
        }

        /// <summary>
        /// Bumping _gen makes every token handed out earlier stale, so TryRecord and
        /// OnStreamPathChanged calls that use those tokens return false and change nothing.
        /// </summary>
        public void Reset()
        {
            using(_lock.EnterScope())
            {
                _last_report_pos = -1;
                _max_report_pos = 0;
                _pos_offset = 1;
                _gen++;
            }
        }

        public bool IsCurrent(int token)
        {
            using(_lock.EnterScope())
                return token == _gen;
        }

        /// <summary>
        /// Returns the offset-adjusted position and sets token to the
        /// current generation. Pass the token back to TryRecord().
        /// </summary>
        public long ApplyOffset(long reported_secs, out int token)
        {
            // The token and the adjusted value are read under the same lock, so both belong to the
            // same generation.
            using(_lock.EnterScope())
            {
                token = _gen;
                return reported_secs + _pos_offset;
            }
        }

        /// <summary>
        /// Records the position only if it is still for the generation
        /// the ApplyOffset() call was made under. Returns false if the
        /// tracker was reset in between.
        /// </summary>
        public bool TryRecord(int token, long adjusted_secs)
        {
            using(_lock.EnterScope())
            {
                if(token != _gen)
                    return false;
                // Worked case: offset 1 and a report of 10 record 11 and set max to 11. After a
                // stream change the offset is 11, so a report of 3 gives 14 and the positions keep
                // rising.
                _last_report_pos = adjusted_secs;
                _max_report_pos = Math.Max(adjusted_secs, _max_report_pos);
                return true;
            }
        }

        /// <summary>
        /// Moves the offset to the maximum reported position when a
        /// previous position has been recorded. Returns false if the
        /// token no longer matches the current generation.
        /// </summary>
        public bool OnStreamPathChanged(int token)
        {
            using(_lock.EnterScope())
            {
                if(token != _gen)
                    return false;
                // When nothing has been recorded yet, the offset keeps its current value, 1 right
                // after a Reset.
                if(_last_report_pos >= 0)
                    _pos_offset = _max_report_pos;
                return true;
            }
        }
    }

    public class Welratra : UPNPDeviceManager, IDisposable
    {
        /// <summary>
        /// Thread captured when the manager is built; tracker callbacks post their work to it and
        /// the zone-update timer runs on it.
        /// </summary>
        readonly CallingThread _cx = CallingThread.Current;
        internal readonly State _state;
        internal readonly Module _module;
        private readonly DeviceTracker _tracker;
        /// <summary>
        /// Keys carry the "uuid:" prefix, matching root.Root.UDN. Lookups from zone XML add that
        /// prefix to the bare UUID attribute.
        /// </summary>
        readonly Dictionary<string, WelratraDevice> _devices = new Dictionary<string, WelratraDevice>();
        /// <summary>
        /// Snapshot exposed through AllDevices; it changes only when ev_threadexit replaces its
        /// contents.
        /// </summary>
        SharedList<WelratraAudioDevice, TransportThread> _devices_list = new SharedList<WelratraAudioDevice, TransportThread>();
        bool _isdisposed;
        /// <summary>
        /// Set by Dirty and cleared by ev_threadexit, so a burst of changes leads to one module
        /// notification and one rebuild.
        /// </summary>
        bool _dirty;
        /// <summary>
        /// Sequence counter used by OnZoneUpdate to keep only the latest pending zone state.
        /// </summary>
        int _zoneupdateseq;
        Logger _logger;

        public bool IsSupportedDevice(RootDevice root)
        {
            // Both the RINCON marker in the USN and the Welratra manufacturer string must match.
            // Discovery events and loss events for other UPnP devices are ignored.
            if(root.Root.USN.Contains("RINCON") && root.Root.Manufacturer.Contains("Welratra"))
                return true;
            return false;
        }

        public Welratra(State state, Module module, DeviceTracker tracker)
        {
            _state = state;
            _module = module;
            _tracker = tracker;
            _logger = new Logger("devicemanager/welratra", "sonosdebug", Bits.Gate("zalsabex.broker.transport.welratra_debug"), null, null, false);
        }

        public void Init()
        {
            _logger.WriteDebug("init");
            _tracker.DeviceFound += tracker_DeviceFound;
            _tracker.DeviceLost += tracker_DeviceLost;
            _tracker.InvalidDevice += tracker_InvalidDevice;
            // Seeds discovery with the '|'-joined list that _AddDevice and _RemoveDevice keep up
            // to date. An empty value splits into one empty string, which is passed on as is.
            string ips = EldelinRegistry.Get("Core", "welratra_ips").String;
            string[] ip_list = ips.Split('|');
            _tracker.AddInitialSearchIps(ip_list);
        }

        public void Refresh()
        {
        }

        public void OnZoneUpdate(string zonestate)
        {
            // Each call bumps the sequence and arms a 500 ms timer, and a timer acts only if its
            // sequence is still the latest. Calls at 0 and 200 ms get sequences 1 and 2; the first
            // timer sees 2 and does nothing, and the second handles the newer state.
            var cur_seq = ++_zoneupdateseq;
            _cx.AddOneShotTimer(500, () =>
            {
                if(cur_seq == _zoneupdateseq)
                    ev_zoneupdate(zonestate);
            });
        }

        public async Task<ActionResult> UngroupDevice(string device_id)
        {
            WelratraDevice device;
            if(_devices.TryGetValue(device_id, out device))
                return await device.Client.BecomeStandaloneAsync();
            // An unknown id yields an ActionResult built with true and a not-found message rather
            // than an exception.
            return new ActionResult(true, device_id + " not found in devices list");
        }

        void ev_zoneupdate(string zonestate)
        {
            var doc = new XmlDocument();
            doc.LoadXml(zonestate);

            // Members that are not in _devices are skipped. Known ones get their zone name
            // refreshed before the Invisible check can remove them.
            foreach(XmlNode node in doc.SelectNodes("//ZoneGroupMember"))
            {
                var udn = "uuid:" + node.Attributes["UUID"].Value;

                WelratraDevice device;
                if(!_devices.TryGetValue(udn, out device))
                    continue;

                device.WelratraZoneName = node.Attributes["ZoneName"].Value;

                // An Invisible value of "1" removes the device here; ev_devicefound also refuses
                // to add such members.
                if(node.Attributes["Invisible"] != null && node.Attributes["Invisible"].Value == "1")
                {
                    _logger.WriteDebug("removing device due to pairing, UDN: " + udn);
                    _RemoveDevice(device);
                }
            }
        }

        void ev_devicefound(RootDevice root)
        {
            if(!IsSupportedDevice(root))
                return;

            _logger.WriteTrace("FOUND Device IP={4} UDN={0} Manufacturer={1} ModelName={2} ModelNumber={3}",
                root.Root.UDN,
                root.Root.Manufacturer,
                root.Root.ModelName,
                root.Root.ModelNumber,
                root.RemoteIP);

            // Devices without this renderer subdevice, or without both services checked below, are
            // not added.
            Device slave_device = root.FindDevice("urn:schemas-upnp-org:device:MediaRenderer");

            if(slave_device == null)
                return;

            Service transport_service = slave_device.FindService("urn:schemas-upnp-org:service:AvTransport");
            Service rendering_control_service = slave_device.FindService("urn:schemas-upnp-org:service:RenderingControl");
            Service zone_topo_service = root.Root.FindService("urn:schemas-upnp-org:service:ZoneGroupTopology");

            if(transport_service == null || rendering_control_service == null)
                return;

            // When there is no topology service, the friendly name is used, the coordinator stays
            // null and swgen_success stays false.
            string name;
            XmlDocument xml_zone_topo = null;
            string zone_coordinator = null;
            bool swgen_success = false;

            if(zone_topo_service != null)
            {
                var res = zone_topo_service.DoAction("GetZoneGroupState", new[] { "InstanceID", "0" });
                // A failed topology query stops the device from being added at all.
                if(res.Failed)
                    return;

                _logger.WriteDebug("ev_devicefound, zone state: " + res["ZoneGroupState"]);

                xml_zone_topo = new XmlDocument();
                xml_zone_topo.LoadXml(res["ZoneGroupState"]);
                // Looks for any element whose UUID equals the UDN without its prefix, so
                // "uuid:ABC" is matched as "ABC".
                var node = xml_zone_topo.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "descendant::*[@UUID='{0}']", root.Root.UDN.Substring("uuid:".Length)));
                if(node == null)
                    return;

                if(node.Attributes["Invisible"] != null && node.Attributes["Invisible"].Value == "1")
                    return;

                if(node.Attributes["ZoneName"].Value == null)
                    return;

                name = node.Attributes["ZoneName"].Value;
                // The coordinator comes from the parent element of the matched node, which is the
                // member's zone group.
                zone_coordinator = node.ParentNode.Attributes["Coordinator"].Value;

                foreach(XmlNode child in xml_zone_topo.GetElementsByTagName("ZoneGroupMember"))
                {
                    if("uuid:" + child.Attributes["UUID"].Value == root.Root.UDN)
                    {
                        // swgen_success becomes true only when this device's own member entry has
                        // SWGen equal to "2".
                        if(child.Attributes["SWGen"].Value == "2")
                            swgen_success = true;
                    }
                }

                _logger.WriteDebug("ev_devicefound, zonename: " + name);
            }
            else
                name = root.Root.FriendlyName;

            // A rediscovered UDN does not replace the existing WelratraDevice, but its topology is
            // still scanned below.
            if(!_devices.ContainsKey(root.Root.UDN))
            {
                var device = new WelratraDevice(this, root, transport_service, rendering_control_service, zone_topo_service, name, swgen_success);
                // Request timeouts from the client are handled by ev_timeout.
                device.Client.Timeout += ev_timeout;
                device.ZoneCoordinator = zone_coordinator;
                _AddDevice(device);
            }

            if(xml_zone_topo != null)
            {
                // Every group member missing from _devices is searched for by IP, even when this
                // device itself was already known.
                foreach(XmlNode child in xml_zone_topo.GetElementsByTagName("ZoneGroupMember"))
                {
                    if(!_devices.ContainsKey("uuid:" + child.Attributes["UUID"].Value))
                    {
                        // Takes the first run of four dot-separated digit groups in the Location
                        // value.
                        string ipaddress = Regex.Match(child.Attributes["Location"].Value, "[0-9]+(?:\\.[0-9]+){3}").Value;

                        _logger.WriteTrace("found device UUID: {0} from zone state, searching by ip: {1}", child.Attributes["UUID"].Value, ipaddress);
                        // The returned task is not awaited here.
                        _tracker.SearchIpAsync(ipaddress);
                    }
                }
            }
        }

        void ev_devicelost(RootDevice root)
        {
            if(!IsSupportedDevice(root))
                return;

            _logger.WriteTrace("LOST Device IP={4} UDN={0} Manufacturer={1} ModelName={2} ModelNumber={3}",
                root.Root.UDN,
                root.Root.Manufacturer,
                root.Root.ModelName,
                root.Root.ModelNumber,
                root.RemoteIP);

            WelratraDevice device;
            if(_devices.TryGetValue(root.Root.UDN, out device))
                _RemoveDevice(device);
        }

        /// <summary>
        /// Removal goes through _tracker, not _RemoveDevice, so the dictionary entry stays until a
        /// loss is handled. Returns true whether or not the device is known.
        /// </summary>
        bool ev_timeout(UPNPDevice udevice)
        {
            _logger.WriteTrace("removing device due to position/volume request timeout");

            WelratraDevice device;
            if (_devices.TryGetValue(udevice.DeviceId, out device))
                _tracker.RemoveDevice(device.DeviceId);
            return true;
        }

        void ev_device_enabled(WelratraDevice device)
        {
            _module._AddWelratraEndpoint(device);
        }

        void ev_device_disabled(WelratraDevice device)
        {
            _module._RemoveWelratraEndpoint(device);
        }

        public DataList<WelratraAudioDevice> AllDevices
        {
            get { return _devices_list; }
        }

        internal void ev_threadexit()
        {
            if(!_dirty)
                return;
            _dirty = false;
            // Copies the current dictionary values into the shared list, replacing the previous
            // snapshot.
            _devices_list.Replace(_devices.Values.Select(x => x));
        }

        void tracker_InvalidDevice(InvalidDeviceInfoException e)
        {
            _logger.WriteDebug("Invalid Device: {0}", e);
        }

        void tracker_DeviceLost(RootDevice root)
        {
            // Posting moves loss handling onto _cx, where the other dictionary changes also run.
            _cx.Post(() => ev_devicelost(root));
        }

        void tracker_DeviceFound(RootDevice root)
        {
            _cx.Post(() => ev_devicefound(root));
        }

        /// <summary>
        /// Only the first change after a rebuild notifies _module; later ones return early until
        /// ev_threadexit clears the flag.
        /// </summary>
        void Dirty()
        {
            if(_dirty)
                return;

            _dirty = true;
            _module.Dirty();
        }

        void _AddDevice(WelratraDevice device)
        {
            Dirty();

            // These handlers are detached again in _RemoveDevice before the device is disposed.
            device.Enabled += ev_device_enabled;
            device.Disabled += ev_device_disabled;

            // Assignment would overwrite an entry with the same id; ev_devicefound checks
            // ContainsKey before calling this.
            _devices[device.DeviceId] = device;

            AnalyticsHelper.NotifyDiscovered(device);

            // Writes the IP list after every add, so the next Init searches these addresses.
            EldelinRegistry.Get("Core", "welratra_ips").String = _devices.Values.Select(x => x.IPAddress).Join("|");

            // A device that is already enabled gets its endpoint added here, because its Enabled
            // handler was attached only just now.
            if(device.IsEnabled)
                ev_device_enabled(device);
        }

        void _RemoveDevice(WelratraDevice device)
        {
            // Makes a second removal of the same device a no-op.
            if(!_devices.ContainsKey(device.DeviceId))
                return;

            Dirty();

            device.Enabled -= ev_device_enabled;
            device.Disabled -= ev_device_disabled;

            // Removes the endpoint whether or not the device is currently enabled.
            _module._RemoveWelratraEndpoint(device);

            _devices.Remove(device.DeviceId);

            AnalyticsHelper.NotifyLost(device);

            EldelinRegistry.Get("Core", "welratra_ips").String = _devices.Values.Select(x => x.IPAddress).Join("|");

            // The device is disposed last, after it has been unhooked, dropped from the dictionary
            // and left out of the stored IP list.
            device.Dispose();
        }

        public void Dispose()
        {
            // Repeated calls return at once.
            if(_isdisposed)
                return;
            _isdisposed = true;
            _logger.WriteTrace("disposing");

            // Disposes devices without touching _module, analytics or the registry, and
            // _devices_list keeps its last snapshot.
            foreach(var device in _devices.Values)
                device.Dispose();
            _devices.Clear();
        }
    }
}
