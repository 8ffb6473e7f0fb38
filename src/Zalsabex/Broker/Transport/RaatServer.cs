/*
 * Tracks one discovered RAAT server: it registers the server in the device map, connects to the
 * discovered address and port with an RnetJsonClient, and on connect subscribes to device
 * enumeration so devices are mirrored into a private dictionary and a shared list. Connection
 * state events drive device clearing, retries with growing delays after failures, and a fresh
 * reconnect after a disconnect. Callers construct the object, then call Init to start connecting,
 * and Dispose to close the client, drop devices and remove the device map entry. Device commands
 * are sent as JSON requests whose reply status is passed back through a result callback.
 */
namespace Zalsabex.Broker.Transport {

using System;
using System.Net;
using System.Linq;
using System.Collections.Generic;

using Zalsabex.JSONExtensions;

using Zalsabex.Concurrency;
using Base;
using JSON = Base.JSON;

public class RaatServer: SharedObject <RaatServer, TransportThread>, Zalsabex.Broker.Api.RaatServer, IDisposable {
    /// <summary>
    /// First retry delay in milliseconds; each later retry waits 1.5 times longer.
    /// </summary>
    const int FirstConnectDelay = 500;
    /// <summary>
    /// Compared after incrementing _connectiter, so connecting gives up after five failed attempts.
    /// </summary>
    const int MaxConnectIter = 6;
    const int ReconnectDelay = 500;

    readonly Zalsabex.Broker.Transport.Module _module;
    RaatServerDiscoveryData _data;
    bool _isdisposed;
    Eldelin.RnetJsonClient _client;
    /// <summary>
    /// Current wait before the next retry; reset by _Connect(init: true) and grown after each
    /// failure.
    /// </summary>
    int _connectdelay;
    /// <summary>
    /// Attempt counter starting at 1; reset on Init and after each disconnect.
    /// </summary>
    int _connectiter;
    /// <summary>
    /// Keyed by the device_id from the server's JSON; holds the same devices as
    /// _client_raatserverdevices.
    /// </summary>
    Dictionary <string, RaatServerAudioDevice> _devices = new Dictionary <string, RaatServerAudioDevice> ();

    /// <summary>
    /// Shared copy of the device list exposed through Devices; kept in step with _devices on every
    /// add, remove and clear.
    /// </summary>
    readonly SharedList <Zalsabex.Broker.Api.RaatServerAudioDevice, TransportThread> _client_raatserverdevices = new SharedList <Zalsabex.Broker.Api.RaatServerAudioDevice, TransportThread> ();

    //
    // CTOR
    //
    public RaatServer(Zalsabex.Broker.Transport.Module module, RaatServerDiscoveryData data) {
        _data = data;
        _module = module;

        Log.WriteInfo ("[raatserver] GOT SERVER {0}::{1} @ {2}:{3} {4} PROTOVER={5} RAATVER={6} {7}", data.MachineId, data.UniqueId, data.Address, data.Port, data.MachineName, data.ProtocolVersion, data.RaatVersion, (data.IsDev ? "(DEV)" : ""));

        var devicemap = Zalsabex.DeviceMap.Instance;

        // The device map entry is keyed by type "raatserver" and UniqueId; Dispose removes it with
        // the matching "raatserver/" + UniqueId path.
        var info = new Zalsabex.DeviceMap.Device {Type = "raatserver", Id = UniqueId};
        info.Information = new Base.JDictionary (
            "machine_name", _data.MachineName,
            "os_version", _data.OSVersion,
            "vendor", _data.Vendor,
            "model", _data.Model,
            "machine_id", _data.MachineId,
            "raat_version", _data.RaatVersion,
            "ips", new Base.JList {_data.Address.ToString() }
        );

        devicemap.ChangeNeighborhood (null, null, null, info, null);
    }

    internal IEnumerable <RaatServerAudioDevice> InternalDevices { get {
        return _devices.Values;
    }}

    public string MachineName { get {
        return _data.MachineName;
    }}

    public bool IsDev { get {
        return _data.IsDev;
    }}

    public string UniqueId { get {
        return _data.UniqueId;
    }}

    public int ProtocolVersion { get {
        return _data.ProtocolVersion;
    }}

    public string RaatVersion { get {
        return _data.RaatVersion;
    }}

    public RaatServerDiscoveryData DiscoveryData { get {
        return _data;
    }}

    void ev_statechanged (Eldelin.RnetJsonClient client, Eldelin.RnetJsonClient.State state) {
        // Events after Dispose are ignored so a closing client cannot revive devices or schedule
        // reconnects.
        if (_isdisposed)
            return;
        // _Connect replaces _client on every attempt, so events from an older, disposed client are
        // dropped here.
        if (_client != client)
            return;

        switch (state) {
        case Eldelin.RnetJsonClient.State.Connected:
            Log.WriteTrace ("[raatserver] [{0}] connected", _data.Summary);
            // Devices are cleared before enumerating so the new subscription rebuilds the list
            // from scratch.
            ClearDevices ();

            EnumerateDevices ();

            OnConnected ();
            break;
        case Eldelin.RnetJsonClient.State.ConnectionFailed:
            ClearDevices ();

            // Worked sequence from Init: attempt 1 fails, iter becomes 2 and the retry waits
            // 500ms; later failures wait 750, 1125 and 1687ms; the fifth failure makes iter 6 and
            // gives up.
            if (++_connectiter == MaxConnectIter) {
                Log.WriteTrace ("[raatserver] [{0}] client connection failed. Giving up", _data.Summary);
                OnConnectionFailed ();
            }
            else {
                Log.WriteTrace ("[raatserver] [{0}] client connection failed. Retrying in {1}ms", _data.Summary, _connectdelay);

                // The timer captures this client; if a newer client has been created or the server
                // disposed by the time it fires, the retry is skipped.
                CallingThread.Current.AddOneShotTimer (_connectdelay, () => {
                    if (_isdisposed)
                        return;
                    if (_client != client)
                        return;

                    // The delay grows only when the retry actually runs, after the wait that used
                    // the old value; the cast truncates, so 1125 becomes 1687.
                    _connectdelay = (int) (_connectdelay * 1.5);
                    _Connect ();
                });
            }
            break;
        case Eldelin.RnetJsonClient.State.Disconnected:
            // The finally block schedules the reconnect even if clearing devices or a Disconnected
            // handler throws.
            try {
                ClearDevices ();

                Log.WriteTrace ("[raatserver] [{0}] lost client connection. Retrying(0)", _data.Summary);
                OnDisconnected ();
            }
            finally {
                CallingThread.Current.AddOneShotTimer (ReconnectDelay, () => {
                    if (_isdisposed)
                        return;
                    if (_client != client)
                        return;

                    // Passing true resets the attempt counter and delay, so a lost connection gets
                    // a full new series of attempts.
                    _Connect (true);
                });
            }
            break;
        }
        }

    public Zalsabex.Broker.Api.DataList <Zalsabex.Broker.Api.RaatServerAudioDevice> Devices { get {
        return _client_raatserverdevices;
    }}

    void OnConnected () {
        if (Connected != null)
            Connected (this);
    }

    void OnDisconnected () {
        if (Disconnected != null)
            Disconnected (this);
    }

    void OnConnectionFailed () {
        if (ConnectionFailed != null)
            ConnectionFailed (this);
    }

    public void Update (RaatServerDiscoveryData data) {
        // Data from internet discovery never replaces data that did not come from it; every other
        // update is accepted.
        if (!_data.IsInternetDiscovery && data.IsInternetDiscovery)
            return;

        WriteBarrier (false);

        _data = data;
        OnChanged ();
    }

    protected override RaatServer Copy () {
        // MemberwiseClone copies fields shallowly, so the copy shares the device dictionary, the
        // shared list and the client with this instance.
        return (RaatServer) MemberwiseClone ();
    }

    public RaatServerDiscoveryData Data { get {
        return _data;
    }}

    void EnumerateDevices () {
        var request = new Base.JDictionary ();
        request ["request"] = "enumerate_devices";
        // The same callback handles the initial "Success" list and the single-device DeviceAdded,
        // DeviceRemoved and DeviceChanged statuses; any other status is ignored.
        request ["subscription_id"] = "0";

        _client.SendRequest (request, (response, isf) => {
            var status = response.GetString ("status");
            switch (status) {
            case "Success":
                foreach (var jdevice in response.GetList ("devices")) {
                    OnDeviceChangedOrAdded (jdevice);
                }
                break;
            case "DeviceAdded":
                OnDeviceChangedOrAdded (response.GetObject ("device"));
                break;
            case "DeviceRemoved":
                OnDeviceRemoved (response.GetObject ("device"));
                break;
            case "DeviceChanged":
                OnDeviceChangedOrAdded (response.GetObject ("device"));
                break;
            }
        }, false);
    }

    string Zalsabex.Broker.Api.RaatServer.IPAddress { get {
        return _data.Address.ToString ();
    }}

    string Zalsabex.Broker.Api.RaatServer.MachineName { get {
        return _data.MachineName;
    }}

    string Zalsabex.Broker.Api.RaatServer.OSVersion { get {
        return _data.OSVersion;
    }}

    string Zalsabex.Broker.Api.RaatServer.Vendor { get {
        return _data.Vendor;
    }}

    string Zalsabex.Broker.Api.RaatServer.Model { get {
        return _data.Model;
    }}

    Guid Zalsabex.Broker.Api.RaatServer.MachineId { get {
        return _data.MachineId;
    }}

    int Zalsabex.Broker.Api.RaatServer.ConfigVersion { get {
        return _data.ConfigVersion;
    }}

    string Zalsabex.Broker.Api.RaatServer.RaatVersion { get {
        return _data.RaatVersion;
    }}

    //
    // Commands
    //
    public void Refresh (Base.ResultCallback cb_result) {
        // The request is built and sent inside Post, and the result is posted back to the caller's
        // context clientcx rather than run in the reply callback.
        Post ((clientcx) => {
            var request = new Base.JDictionary ();
            request ["request"] = "refresh";

            _client.SendRequest (request, (response, isf) => {
                var status = response.GetString ("status");
                clientcx.Post (() => cb_result (new Base.Status (status)));
            }, false);
        });
    }

    public void RetryDevice (RaatServerAudioDevice device, Base.ResultCallback cb_result) {
        var request = new Base.JDictionary ();
        request ["request"] ="retry_device";
        // Devices are addressed on the server by LocalUniqueId, not by the device_id key used in
        // _devices.
        request ["device_id"] = device.LocalUniqueId;

        _client.SendRequest (request, (response, isf) => {
            var status = response.GetString ("status");
            cb_result (new Base.Status (status));
        }, false);
    }

    public void DisableDevice (string sub_id, Base.ResultCallback cb_result) {
        var request = new Base.JDictionary ();
        request ["request"] ="disable_device";
        request ["subscription_id"] = sub_id;

        _client.SendRequest (request, (response, isf) => {
            var status = response.GetString ("status");
            cb_result (new Base.Status (status));
        }, false);
    }

    public void EnableDevice (RaatServerAudioDevice device, string sub_id, Base.ResultCallback cb_result) {
        var request = new Base.JDictionary ();
        request ["request"] = "enable_device";
        request ["device_id"] = device.LocalUniqueId;
        request ["subscription_id"] = sub_id;

        _client.SendRequest (request, (response, isf) => {
            var status = response.GetString ("status");
            cb_result (new Base.Status (status));
        }, false);
    }

    public void SetDeviceConfig (RaatServerAudioDevice device, string config, Base.ResultCallback cb_result) {
        var request = new Base.JDictionary ();
        request ["request"] = "set_device_config";
        request ["device_id"] = device.LocalUniqueId;

        // A non-null config string is decoded to a JSON value before sending; null is sent as an
        // explicit null config.
        if (config != null) {
            request ["config"] = JSON.JsonDecode (config);
        } else {
            request ["config"] = null;
        }

        _client.SendRequest (request, (response, isf) => {
            var status = response.GetString ("status");
            cb_result (new Base.Status (status));
        }, false);
    }

    public void GetDeviceConfigInfo (RaatServerAudioDevice device, Base.JDictionary options, Base.ResultCallback <Zalsabex.Broker.Api.RaatServerAudioDeviceConfigInfo> cb_result) {
        var request = new Base.JDictionary ();
        request ["request"] = "get_device_config";
        request ["device_id"] = device.LocalUniqueId;
        if (options != null) {
            request ["options"] = options;
        }

        _client.SendRequest (request, (response, isf) => {
            var status = response.GetString ("status");
            // On success the three optional objects are re-encoded to JSON strings, with each
            // absent object left null; any other status is returned as a Base.Status.
            if (status == "Success") {
                var config = response.GetOptObject ("config");
                var configinfo = response.GetOptObject ("config_info");
                var deviceinfo = response.GetOptObject ("device_info");

                var info = new Zalsabex.Broker.Api.RaatServerAudioDeviceConfigInfo();
                info.DeviceInfo = ((deviceinfo == null) ? null : JSON.JsonEncode (deviceinfo));
                info.Config = ((config == null) ? null : JSON.JsonEncode (config));
                info.ConfigInfo = ((configinfo == null) ? null : JSON.JsonEncode (configinfo));
                cb_result (info);
            }
            else {
                cb_result (new Base.Status (status));
            }
        }, false);
    }

    void OnDeviceRemoved (object jdevice) {
        WriteBarrier (false);

        var device_id = jdevice.GetString ("device_id");

        RaatServerAudioDevice adev;
        // A removal for an unknown device_id does nothing.
        if (_devices.TryGetValue (device_id, out adev)) {
            // The device is disposed and dropped from both collections before secondary-driver
            // flags are recomputed for the devices that remain.
            adev.Dispose ();
            _devices.Remove (device_id);
            _client_raatserverdevices.Remove (adev);
            AnalyticsHelper.NotifyLost (adev);
            _ComputeIsSecondaryDriver ();
        }
    }

    void OnDeviceChangedOrAdded (object jdevice) {
        var device_id = jdevice.GetString ("device_id");

        RaatServerAudioDevice adev;
        // A known device_id updates the existing object in place, keeping its identity in both
        // collections.
        if (_devices.TryGetValue (device_id, out adev)) {
            adev.Update (jdevice, true);
        }
        else {
            adev = new RaatServerAudioDevice (_module, this, jdevice);
            _devices [device_id] = adev;
            _client_raatserverdevices.Add (adev);
            // The new device is already in _devices here, so recomputing includes it as a peer for
            // secondary-driver checks.
            _ComputeIsSecondaryDriver ();
            AnalyticsHelper.NotifyDiscovered (adev);
        }
    }

    void ClearDevices () {
        // _devices is emptied only after the loop, so the dictionary is not modified while being
        // enumerated.
        foreach (var adev in _devices.Values) {
            adev.Dispose ();
            _client_raatserverdevices.Remove (adev);
            _ComputeIsSecondaryDriver ();
            AnalyticsHelper.NotifyLost (adev);
        }

        _devices.Clear ();
    }

    public event Action <RaatServer> Connected;
    public event Action <RaatServer> Disconnected;
    public event Action <RaatServer> ConnectionFailed;

    public void Dispose () {
        // A second call does nothing.
        if (_isdisposed) {
        }
        else {
            _isdisposed = true;
            // The client is disposed first; any later state event is then ignored through
            // _isdisposed.
            if (_client != null)
                _client.Dispose ();
            foreach (var adev in _devices.Values) {
                adev.Dispose ();
                _client_raatserverdevices.Remove (adev);
                _ComputeIsSecondaryDriver ();
            }
            _devices.Clear ();

            Zalsabex.DeviceMap.Instance.ChangeNeighborhood (null, null, null, null, "raatserver/" + UniqueId);
        }
    }

    // Draconian rules:
    // - An ASIO device whose products don't prefer ASIO is a secondary driver if there's a peer non-ASIO device with a product in common
    // - A non-ASIO device with product that prefers ASIO is a secondary driver if there's a peer ASIO device with a product in common
    void _ComputeIsSecondaryDriver () {
        // Example: two devices share product P; if P does not prefer ASIO, the "asio" device is
        // marked secondary and the other is not; if P prefers ASIO, the non-"asio" device is
        // marked secondary. A device never counts as its own peer because each rule requires the
        // peer's Type to differ.
        foreach (var dev in _devices.Values) {
            // A device prefers ASIO when any of its related products has usb.prefer_asio set to
            // true.
            var prefers_asio = dev.RelatedProducts.Any (x => x.Json.GetOptObject ("usb").GetOptBool ("prefer_asio") == true);
            var is_asio = (dev.Type == "asio");

            var secondary = false;
            if (prefers_asio && !is_asio && _devices.Values.Any (x => kav(x,dev) && x.Type == "asio")) {
                secondary = true;
            }
            if (!prefers_asio && is_asio && _devices.Values.Any (x => kav (x, dev) && x.Type != "asio")) {
                secondary = true;
            }
            // Every device gets its flag set on each pass, so a flag set earlier is cleared once
            // its peer is gone.
            dev.SetIsSecondaryDriver (secondary);
        }
    }

    internal static bool kav (RaatServerAudioDevice a, RaatServerAudioDevice b) {
        // The product ids of b go into a set, and the result is true when a shares at least one
        // ProductId with b; a device with no related products matches none.
        var b_related = b.RelatedProducts.Select (x => x.ProductId).ToSet ();
        return a.RelatedProducts.Any (x => b_related.Contains (x.ProductId));
    }

    public void Init () {
        _Connect (init: true);
    }

    void _Connect (bool init = false) {
        // Only the initial call and the reconnect after a disconnect reset the counters; retries
        // keep the current values.
        if (init) {
            _connectiter = 1;
            _connectdelay = FirstConnectDelay;
        }
        // The old client is disposed before its replacement is created, and ev_statechanged drops
        // any later event it raises because it no longer equals _client.
        if (_client != null)
            _client.Dispose ();
        Log.WriteTrace ("[raatserver] [{0}] connecting (attempt {1})", _data.Summary, _connectiter);
        _client = new Eldelin.RnetJsonClient (new IPEndPoint (_data.Address, _data.Port));
        // The handler is attached before Connect so the first state change is not missed.
        _client.StateChanged += ev_statechanged;
        _client.Connect (10000);
    }

    protected void OnChanged () {
        FireEvent (ChangedEvent, h => h ((Zalsabex.Broker.Api.RaatServer) this));
    }

    /// <summary>
    /// Handlers are kept in the static ChangedEvent and raised through OnChanged after Update
    /// replaces the discovery data.
    /// </summary>
    public new event Action <Zalsabex.Broker.Api.RaatServer> Changed { add { AddHandler (ChangedEvent, value); } remove { RemoveHandler (ChangedEvent, value); }}

    static Event <Action <Zalsabex.Broker.Api.RaatServer>> ChangedEvent = new Event <Action <Zalsabex.Broker.Api.RaatServer>> ();
}

}
