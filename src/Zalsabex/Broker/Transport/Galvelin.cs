/*
 * Discovers, tracks and drops one maker's networked speakers that show up through UPnP discovery.
 * Tracker callbacks are posted to the thread that built the instance. Each candidate is screened
 * by USN, manufacturer and model, then by a blocking firmware query over TCP on a pool thread, and
 * the answer is cached per UDN. Accepted devices take their zone name from ZoneGroupTopology, are
 * kept by UDN and registered with the module while enabled, and their IPs are saved to the
 * registry so that Init can seed the next search. Every change sets a dirty flag, and the public
 * list is rebuilt in ev_threadexit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Base;
using Eldelin;
using Zalsabex.Audio.UPnP;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using Action = System.Action;

namespace Zalsabex.Broker.Transport
{
  public class Galvelin : UPNPDeviceManager, IDisposable
  {
    internal readonly State _state;
    internal readonly Module _module;

    /// <summary>
    /// Captured at construction; tracker events and debounced zone updates are posted here, so
    /// _devices is only touched on this thread.
    /// </summary>
    readonly CallingThread _cx = CallingThread.Current;
    private readonly DeviceTracker _tracker;
    private bool _isdisposed;
    /// <summary>
    /// Set by Dirty and cleared by ev_threadexit, so the module is notified once per batch of
    /// changes rather than once per add or remove.
    /// </summary>
    private bool _dirty;

    /// <summary>
    /// Only gates the WriteDebug overloads; info, trace and warning output is always written.
    /// </summary>
    private readonly bool _trace = CommandLine.Get("keftrace") != null;
    /// <summary>
    /// Keyed by UDN including its "uuid:" prefix, which is why zone XML UUIDs get that prefix added
    /// before lookup.
    /// </summary>
    private readonly Dictionary<string, GalvelinDevice> _devices = new Dictionary<string, GalvelinDevice>();
    private SharedList<GalvelinAudioDevice, TransportThread> _devices_list = new SharedList<GalvelinAudioDevice, TransportThread>();

    /// <summary>
    /// Bumped on each zone update so that only the most recent pending timer does any work.
    /// </summary>
    private int _zoneupdateseq;

    Logger _logger;

    public Galvelin(State state, Module module, DeviceTracker tracker)
    {
      _state = state;
      _module = module;
      _tracker = tracker;

      _logger = new Logger("devicemanager/galvelin", "kefdebug", Bits.Gate("zalsabex.broker.transport.galvelin_debug"));
    }

    /// <summary>
    /// Cheap check that needs no network access: a USN fragment, the exact manufacturer string and
    /// one of two model descriptions must all match.
    /// </summary>
    private bool IsPossiblySupportedDevice(RootDevice root)
    {
      if(!root.Root.USN.Contains("5f9ec1b3-"))
      {
        return false;
      }
      if(root.Root.Manufacturer != "GALVELIN")
      {
        return false;
      }
      switch(root.Root.Description)
      {
        case "LS50 Wireless":
        case "LSX":
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Returns true or false once the device has answered, and null only after every retry failed;
    /// callers cache true and false but not null, so a later discovery tries again.
    /// </summary>
    public bool? IsSupportedDevice_DoesBlockingIO(RootDevice root)
    {
      if(!IsPossiblySupportedDevice(root))
      {
        return false;
      }
      string model = root.Root.Description;
      // Up to five attempts with a one-second pause between them; the connect and each read or
      // write time out after ten seconds.
      int retry_count = MaxRetryCount;
      while(retry_count-- > 0)
      {
        try
        {
          TcpClient conn = new TcpClient();
          if(!conn.ConnectAsync(root.RemoteIP, 50001).Wait(10000))
          {
            throw new Exception("connection timeout");
          }
          WriteTrace("connecting to {0}:{1} to confirm version #", root.RemoteIP, 50001);
          using(NetworkStream stream = conn.GetStream())
          {
            stream.ReadTimeout = 10000;
            stream.WriteTimeout = 10000;
            // Fixed four-byte request; the reply is validated byte by byte below.
            byte[] buffer = new byte[] { 0x47, 0x10, 0x80, 0x4E };
            stream.Write(buffer, 0, 4);
            StringBuilder version_string = new StringBuilder();
            int count = 0;
            // The bound grows once the third byte is read: the first two bytes must equal fixed
            // values, the third minus 0x80 is the length, and that many characters follow.
            // Example: a third byte of 0x85 gives a count of 5, so i runs from 3 to 7 and reads
            // five characters.
            for(int i = 0; i <= count + 2; i++)
            {
              int response = stream.ReadByte();
              WriteDebug("version check response byte: {0}, {0:X2}, {1}", response, (char)response);
              // A closed stream or a wrong header byte returns false straight away, without a
              // retry, so that answer is cached as unsupported.
              if(response == -1)
              {
                WriteWarning("reached end of stream checking LS50W firmware version");
                return false;
              }
              if(i == 0)
              {
                if(response != 0x52)
                {
                  return false;
                }
                continue;
              }
              if(i == 1)
              {
                if(response != 0x10)
                {
                  return false;
                }
                continue;
              }
              if(i == 2)
              {
                count = response - 0x80;
                continue;
              }
              version_string.Append((char)response);
            }
            // The second dot-separated field is parsed as the version number. A short string or a
            // field that is not a number throws, and the catch treats that as a retryable failure.
            string[] versions = version_string.ToString().Split('.');
            long version_number = long.Parse(versions[1], CultureInfo.InvariantCulture);
            WriteTrace("reported version, string: {0}, number: {1}", version_string.ToString(), version_number);
            // Each model has its own minimum value; any other description is rejected.
            switch(model)
            {
              case "LS50 Wireless":
                return version_number >= 1141709140L;
              case "LSX":
                return version_number >= 2201810190L;
              default:
                return false;
            }
          }
        }
        catch(Exception ex)
        {
          WriteWarning("[transport/galvelin] got exception while attempting to check {0} firmware version: {1}", model, ex.Message);
        }
        // Reached only after an exception; a successful read returns from inside the loop.
        Thread.Sleep(1000);
        WriteTrace("[transport/galvelin] retrying...");
      }
      WriteWarning("[transport/galvelin] failed {0} times, giving up", MaxRetryCount);
      return null;
    }

    private const int MaxRetryCount = 5;

    /// <summary>
    /// Keyed by UDN and locked because pool threads write to it while the owning thread reads it.
    /// </summary>
    private readonly Dictionary<string, bool> _is_device_supported_cache = new Dictionary<string, bool>();

    /// <summary>
    /// Subscribes to the network and tracker events. The registry value holds the '|'-joined IPs
    /// written by _AddDevice and _RemoveDevice, so devices known from earlier are searched first.
    /// </summary>
    public void Init()
    {
      _state.NetworkReachability.ReachabilityChanged += ev_networkchanged;
      WriteDebug("init");
      _tracker.DeviceFound += tracker_DeviceFound;
      _tracker.DeviceLost += tracker_DeviceLost;
      _tracker.InvalidDevice += tracker_InvalidDevice;

      string[] ips = EldelinRegistry.Get("Core", "galvelin_ips").String.Split('|');
      _tracker.AddInitialSearchIps(ips);
    }

    void ev_networkchanged(NetworkReachability reachability)
    {
      _tracker.SearchAsync();
    }

    public void Refresh()
    {

    }

    /// <summary>
    /// Debounces zone updates by 500 ms. Example: updates at 0, 100 and 200 ms take sequence
    /// numbers 1, 2 and 3; all three timers fire, but only the third still matches _zoneupdateseq,
    /// so ev_zoneupdate runs once with the newest state.
    /// </summary>
    public void OnZoneUpdate(string zonestate)
    {
      int cur_seq = ++_zoneupdateseq;
      _cx.AddOneShotTimer(500, new Action(() => { if (cur_seq == _zoneupdateseq) { ev_zoneupdate(zonestate); } }));
    }

    /// <summary>
    /// Refreshes the zone name of every known member named in the XML and drops members flagged
    /// Invisible="1".
    /// </summary>
    void ev_zoneupdate(string zonestate)
    {
      XmlDocument zsd = new XmlDocument();
      zsd.LoadXml(zonestate);
      foreach (XmlNode node in zsd.SelectNodes("//ZoneGroupMember"))
      {
        string udn = "uuid:" + node.Attributes["UUID"].Value;
        GalvelinDevice galvelin_device;
        if (_devices.TryGetValue(udn, out galvelin_device))
        {
          galvelin_device.GalvelinZoneName = node.Attributes["ZoneName"].Value;

          // if device is invisible then we don't have control over it
          if (node.Attributes["Invisible"] != null && node.Attributes["Invisible"].Value == "1")
          {
            WriteTrace("removing device due to pairing, UDN: {0}", udn);
            _RemoveDevice(galvelin_device);
          }
        }
      }
    }

    /// <summary>
    /// Runs on the owning thread. A cached true continues at once, a cached false ends here, and an
    /// unknown device is probed on a pool thread.
    /// </summary>
    void ev_devicefound(RootDevice root)
    {
      WriteDebug("found possible device");

      string cache_key = root.Root.UDN;
      bool? is_good = null;

      lock(_is_device_supported_cache)
      {
        bool cache_value;
        if(_is_device_supported_cache.TryGetValue(cache_key, out cache_value))
        {
          WriteDebug("supported cache hit, udn: {0}, value: {1}", cache_key, cache_value);
          is_good = cache_value;
        }
      }

      if(is_good == true)
      {
        ev_supported_device_found(root);
      }
      else if(is_good == null)
      {
        // The blocking probe runs off the owning thread, and the result is posted back through cx
        // so that device setup stays on the owning thread.
        CallingThread.Current.DoThreadPoolWork(cx =>
        {
          is_good = IsSupportedDevice_DoesBlockingIO(root);
          if(is_good != null)
          {
            lock(_is_device_supported_cache)
            {
              _is_device_supported_cache[cache_key] = is_good.Value;
            }
          }
          if(is_good == true)
          {
            cx.Post(() => ev_supported_device_found(root));
          }
        });
      }
    }

    /// <summary>
    /// Needs a MediaRenderer sub-device with both AvTransport and RenderingControl, or the device
    /// is ignored. With ZoneGroupTopology it also reads the zone state to get the zone name and
    /// coordinator, and queues searches for zone peers it does not yet know.
    /// </summary>
    private void ev_supported_device_found(RootDevice root)
    {
      WriteTrace("FOUND Device IP={4} UDN={0} Manufacturer={1} ModelName={2} ModelNumber={3}",
        root.Root.UDN, root.Root.Manufacturer, root.Root.ModelName, root.Root.ModelNumber, root.RemoteIP);

      Device mdevice = root.FindDevice("urn:schemas-upnp-org:device:MediaRenderer");
      if (mdevice == null)
        return;

      Service avservice = mdevice.FindService("urn:schemas-upnp-org:service:AvTransport");
      Service rservice = mdevice.FindService("urn:schemas-upnp-org:service:RenderingControl");
      Service zoneservice = root.Root.FindService("urn:schemas-upnp-org:service:ZoneGroupTopology");

      if (avservice == null || rservice == null)
        return;

      string zonename;
      XmlDocument zszd = null;
      string parent_udn = null;
      if (zoneservice != null)
      {
        ActionResult result = zoneservice.DoAction("GetZoneGroupState", new string[] { "InstanceID", "0" });
        // A failed action, a missing entry, an invisible member or a null zone name returns
        // without adding the device.
        if (result.Failed)
          return;

        WriteDebug("ev_devicefound, zone state: " + result["ZoneGroupState"]);

        zszd = new XmlDocument();
        zszd.LoadXml(result["ZoneGroupState"]);

        // Substring(5) strips the "uuid:" prefix from the UDN so that it matches the bare UUID
        // attribute in the zone XML.
        XmlNode zsd = zszd.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "descendant::*[@UUID='{0}']", root.Root.UDN.Substring(5)));
        if (zsd == null)
          return;

        if (zsd.Attributes["Invisible"] != null && zsd.Attributes["Invisible"].Value == "1")
          return;

        if (zsd.Attributes["ZoneName"].Value == null)
          return;

        zonename = zsd.Attributes["ZoneName"].Value;
        // The member's parent element is its group, whose Coordinator attribute is stored on the
        // device.
        parent_udn = zsd.ParentNode.Attributes["Coordinator"].Value;
        WriteDebug("ev_devicefound, zonename: " + zonename);
      }
      else
      {
        // Without the zone service there is no coordinator, and the friendly name stands in as the
        // zone name.
        zonename = root.Root.FriendlyName;
      }

      // A duplicate discovery adds nothing, but it still scans the zone state below.
      if (!_devices.ContainsKey(root.Root.UDN))
      {
        GalvelinDevice device = new GalvelinDevice(this, root, avservice, rservice, zoneservice, zonename);
        device.Client.Timeout += ev_timeout;
        device.ZoneCoordinator = parent_udn;
        _AddDevice(device);
      }

      if (zszd != null)
      {
        foreach (XmlNode node in zszd.GetElementsByTagName("ZoneGroupMember"))
        {
          if (!_devices.ContainsKey("uuid:" + node.Attributes["UUID"].Value))
          {
            // Takes the first dotted-quad IPv4 address out of the member's Location URL and asks
            // the tracker to probe it, which can lead back to ev_devicefound for that peer.
            string ip_address = Regex.Match(node.Attributes["Location"].Value, "[0-9]+(?:\\.[0-9]+){3}").Value;
            WriteTrace("found device UUID: {0} from zone state, searching by ip: {1}", node.Attributes["UUID"].Value, ip_address);
            _tracker.SearchIpAsync(ip_address);
          }
        }
      }
    }

    /// <summary>
    /// Repeats only the cheap screen before looking up and removing the device by UDN.
    /// </summary>
    void ev_devicelost(RootDevice root)
    {
      if(!IsPossiblySupportedDevice(root))
      {
        return;
      }
      WriteTrace("LOST Device IP={4} UDN={0} Manufacturer={1} ModelName={2} ModelNumber={3}",
        root.Root.UDN, root.Root.Manufacturer, root.Root.ModelName, root.Root.ModelNumber, root.RemoteIP);

      GalvelinDevice device;
      if (_devices.TryGetValue(root.Root.UDN, out device))
      {
        _RemoveDevice(device);
      }
    }

    /// <summary>
    /// A position or volume timeout only asks the tracker to drop the device; this method does not
    /// touch _devices itself.
    /// </summary>
    bool ev_timeout(UPNPDevice udevice)
    {
      WriteTrace("removing device due to position/volume request timeout, id: {0}", udevice.DeviceId);
      GalvelinDevice device;
      if (_devices.TryGetValue(udevice.DeviceId, out device))
        _tracker.RemoveDevice(device.DeviceId);
      return true;
    }

    void ev_device_enabled(GalvelinDevice device)
    {
      _module._AddGalvelinEndpoint(device);
    }

    void ev_device_disabled(GalvelinDevice device)
    {
      _module._RemoveGalvelinEndpoint(device);
    }

    /// <summary>
    /// The shared list is rebuilt from _devices only in ev_threadexit, so readers see changes after
    /// that runs.
    /// </summary>
    public DataList<GalvelinAudioDevice> AllDevices
    {
      get { return _devices_list; }
    }

    /// <summary>
    /// Called when the owning thread's work ends; while dirty, it replaces the whole list with a
    /// snapshot of the current devices.
    /// </summary>
    internal void ev_threadexit()
    {
      if (_dirty)
      {
        _dirty = false;
        _devices_list.Replace(from x in _devices.Values select (GalvelinAudioDevice)x);
      }
    }

    private void tracker_InvalidDevice(InvalidDeviceInfoException e)
    {
      WriteDebug("Invalid Device: {0}", e);
    }

    void tracker_DeviceLost(RootDevice root)
    {
      _cx.Post(() => ev_devicelost(root));
    }

    void tracker_DeviceFound(RootDevice root)
    {
      _cx.Post(() => ev_devicefound(root));
    }

    /// <summary>
    /// Notifies the module only on the clean-to-dirty transition.
    /// </summary>
    private void Dirty()
    {
      if (_dirty)
        return;
      _dirty = true;
      _module.Dirty();
    }

    /// <summary>
    /// Subscribes before storing, then registers the endpoint at once if the device is already
    /// enabled, because no Enabled event would otherwise arrive.
    /// </summary>
    void _AddDevice(GalvelinDevice device)
    {
      Dirty();

      device.Enabled += ev_device_enabled;
      device.Disabled += ev_device_disabled;
      _devices[device.DeviceId] = device;

      // Rewrites the saved IP list from every tracked device, the same way _RemoveDevice does
      // after a removal.
      EldelinRegistry.Get("Core", "galvelin_ips").String = _devices.Values.Select(x => x.IPAddress).Join("|");

      if (device.IsEnabled)
        ev_device_enabled(device);

      AnalyticsHelper.NotifyDiscovered(device);
    }

    /// <summary>
    /// Does nothing for an unknown device, so a removal from both the zone update and the lost
    /// event is harmless. The order is to unsubscribe, remove the endpoint, forget the device, save
    /// the IPs, then dispose it.
    /// </summary>
    void _RemoveDevice(GalvelinDevice device)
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
    /// Runs once. It disposes and forgets every device but does not touch the module endpoints or
    /// the saved IP list.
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
    /// Messages are prefixed with the component tag; the params overloads format with the invariant
    /// culture.
    /// </summary>
    private void WriteDebug(string s)
    {
      if (_trace)
        Log.WriteDebug("[devicemanager/galvelin] " + s);
    }

    private void WriteDebug(string s, params object[] args)
    {
      if (_trace)
        Log.WriteDebug("[devicemanager/galvelin] " + string.Format(CultureInfo.InvariantCulture, s, args));
    }

    private void WriteInfo(string s)
    {
      Log.WriteInfo("[devicemanager/galvelin] " + s);
    }

    private void WriteInfo(string s, params object[] args)
    {
      Log.WriteInfo("[devicemanager/galvelin] " + string.Format(CultureInfo.InvariantCulture, s, args));
    }

    private void WriteTrace(string s)
    {
      Log.WriteTrace("[devicemanager/galvelin] " + s);
    }

    private void WriteTrace(string s, params object[] args)
    {
      Log.WriteTrace("[devicemanager/galvelin] " + string.Format(CultureInfo.InvariantCulture, s, args));
    }

    private void WriteWarning(string s)
    {
      Log.WriteWarning("[devicemanager/galvelin] " + s);
    }

    private void WriteWarning(string s, params object[] args)
    {
      Log.WriteWarning("[devicemanager/galvelin] " + string.Format(CultureInfo.InvariantCulture, s, args));
    }
  }
}
