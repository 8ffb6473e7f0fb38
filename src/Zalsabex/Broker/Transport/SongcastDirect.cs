/*
 * Discovers OpenHome Product v2 devices on one chosen local subnet through an OpenHome.Net control
 * point, and wraps each device as an endpoint that mirrors its standby, source, volume and mute
 * state. SongcastDirect picks the subnet (the saved setting if that subnet still exists, otherwise
 * the first in sorted order) and starts the control point stack once; later changes only switch
 * the library's current subnet. Discovery callbacks post to the thread that built the object, keep
 * initialized devices in a dictionary keyed by UDN and mark the set dirty, and ev_threadexit then
 * publishes a snapshot to the shared list. SongcastDirectEndpointIntegration subscribes to the
 * Product and Volume services, copies their properties into cached fields on its calling thread,
 * saves volume and mute to the module config and raises Changed. Commands are sent as asynchronous
 * actions; failures are logged, and results go back to the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Audio;
using PribeNia;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using Zalsabex.Media;
using Zalsabex.FileSystem;
using OpenHome.Net.ControlPoint;
using OpenHome.Net.ControlPoint.Proxies;
using OpenHome.Net.Core;
using Library = OpenHome.Net.Core.Library;
using Status = Base.Status;

namespace Zalsabex.Broker.Transport
{
    public sealed class SongcastDirectEndpointIntegration : EndpointIntegration, IDisposable
    {
        /// <summary>
        /// Captures the thread that constructs the integration; proxy callbacks arrive on
        /// OpenHome.Net threads and post here before touching the cached fields.
        /// </summary>
        private readonly CallingThread _cx = CallingThread.Current;
        private readonly SongcastDirectDevice _device;
        private readonly Module _module;
        private readonly object _lock = new object();
        private bool _isdisposed;
        private CpProxyAvOpenhomeOrgProduct2 _product;
        private CpProxyAvOpenhomeOrgVolume1 _volume;
        /// <summary>
        /// Stays false until the first Volume event has been processed, so until then the volume
        /// getters report zero or false and the volume commands do nothing.
        /// </summary>
        private bool _supports_volume;
        private bool _ismuted;
        private int _volume_value;
        private int _volume_max;
        private int _volume_limit;
        private bool _is_standby;
        /// <summary>
        /// Compared with the device's MasterSourceIndex in SourceStatus to decide whether this
        /// endpoint's source is selected.
        /// </summary>
        private uint _current_sourceindex;

        public event EndpointIntegration_TransportSeekDelegate TransportSeek;
        public event EndpointIntegration_TransportControlDelegate TransportControl;
        public event EndpointIntegration_ChangedDelegate Changed;
        public event EndpointIntegration_UnlinkDelegate Unlink;

        private Logger Log { get { return _device.Log; } }

        /// <summary>
        /// The callbacks are registered before Subscribe, so the initial property event is also
        /// handled. Product is always subscribed; Volume only when the device reports volume
        /// support, which leaves _volume null otherwise.
        /// </summary>
        public SongcastDirectEndpointIntegration(State state, Module module, SongcastDirectDevice device)
        {
            _device = device;
            _module = module;

            _product = new CpProxyAvOpenhomeOrgProduct2(_device.CpDevice);
            _product.SetPropertyInitialEvent(_UpdateProductProps);
            _product.SetPropertyChanged(_UpdateProductProps);
            _product.Subscribe();

            if (_device.IsVolumeSupported)
            {
                _volume = new CpProxyAvOpenhomeOrgVolume1(_device.CpDevice);
                _volume.SetPropertyInitialEvent(_UpdateVolumeProps);
                _volume.SetPropertyChanged(_UpdateVolumeProps);
                _volume.Subscribe();
            }
        }

        /// <summary>
        /// Reads all four Volume properties inside the posted delegate. The helpers may each raise
        /// Changed, and the final OnChanged always does, so one event can produce up to three
        /// Changed notifications.
        /// </summary>
        void _UpdateVolumeProps()
        {
            if (!_device.IsVolumeSupported) return;

            _cx.Post(delegate
            {
                // Dispose may run between the proxy event and this delegate; returning here keeps
                // a disposed proxy from being read.
                if (_isdisposed) return;

                _supports_volume = true;
                _UpdateInternalIsMuted(_volume.PropertyMute());
                _UpdateInternalVolume((int)_volume.PropertyVolume());
                _volume_limit = (int)_volume.PropertyVolumeLimit();
                _volume_max = (int)_volume.PropertyVolumeMax();

                OnChanged();
            });
        }

        /// <summary>
        /// Unlike the volume handler this raises no Changed event; it only refreshes the cached
        /// standby flag and source index.
        /// </summary>
        void _UpdateProductProps()
        {
            _cx.Post(delegate
            {
                if (_isdisposed) return;

                _is_standby = _product.PropertyStandby();
                _current_sourceindex = _product.PropertySourceIndex();
            });
        }

        internal SongcastDirectDevice Device { get { return _device; } }

        /// <summary>
        /// Equal values are ignored, so a repeated report of 40 neither writes the config nor
        /// raises Changed. SetVolume also calls this, so the cache is updated before the device
        /// confirms.
        /// </summary>
        void _UpdateInternalVolume(int volume)
        {
            if (_volume_value == volume)
                return;

            _volume_value = volume;
            _module.Config.SaveEndpointVolume(_device.EndpointId, _volume_value);
            OnChanged();
        }

        void _UpdateInternalIsMuted(bool ismuted)
        {
            if (ismuted == _ismuted)
                return;

            _ismuted = ismuted;
            _module.Config.SaveEndpointIsMuted(_device.EndpointId, _ismuted);
            OnChanged();
        }

        /// <summary>
        /// DisableVolumeInternal wins over everything else; before the first volume event the
        /// control is reported as temporarily unavailable.
        /// </summary>
        public VolumeControlType VolumeControlType
        {
            get
            {
                if (_device.DisableVolumeInternal)
                    return VolumeControlType.None;
                else if (!_supports_volume)
                    return VolumeControlType.TemporarilyUnavailable;
                else
                    return VolumeControlType.Other;
            }
        }

        public int MinVolume { get { return 0; } }

        /// <summary>
        /// The usable maximum is the smaller of the device maximum and its limit: max 100 with
        /// limit 80 gives 80, and SetVolume clamps to that.
        /// </summary>
        public int MaxVolume
        {
            get
            {
                if (!_supports_volume) return 0;
                return Math.Min(_volume_max, _volume_limit);
            }
        }

        public int Volume
        {
            get
            {
                if (!_supports_volume) return 0;
                return _volume_value;
            }
        }
        public bool IsMuted
        {
            get
            {
                if (!_supports_volume) return false;
                return _ismuted;
            }
        }

        /// <summary>
        /// Standby is checked first. Without a master source index the status cannot be decided;
        /// with index 3 and master 3 it is Selected, and with index 1 it is Deselected.
        /// </summary>
        public SourceControlStatus SourceStatus
        {
            get
            {
                if (_is_standby)
                    return SourceControlStatus.Standby;

                if (_device.MasterSourceIndex == null)
                    return SourceControlStatus.Indeterminate;

                return (_current_sourceindex == _device.MasterSourceIndex.Value) ? SourceControlStatus.Selected : SourceControlStatus.Deselected;
            }
        }
        public bool SupportsStandby { get { return true; } }
        public bool IsStandby { get { return _is_standby; } }
        public bool SupportsSourceSelection { get { return true; } }
        public string DescriptiveName { get { return _device.DescriptiveName; } }
        public string Manufacturer { get { return _device.Vendor; } }
        public string Model { get { return _device.Model; } }
        public string AutoName { get { return _device.RoomName; } }

        public Guid? PrivateToMachineId { get { return null; } }
        public AudioDeviceBranding BridgeBranding { get { return null; } }
        public AudioDeviceBranding Branding { get { return AudioDeviceMunge.GetBranding(AudioDeviceMungeType.SongcastDirect, "SongcastDirect", _device.Model, DescriptiveName, null); } }

        /// <summary>
        /// When the cached flag already matches, cb_done runs synchronously. Otherwise cb_done is
        /// posted to _cx once the action completes, even if it failed (the error is only logged).
        /// The cached _is_standby is not changed here; it follows the next Product event.
        /// </summary>
        private void _SetStandby(bool standby, System.Action cb_done = null)
        {
            cb_done = cb_done ?? delegate { };

            if (_is_standby == standby)
            {
                cb_done();
                return;
            }

            _product.BeginSetStandby(standby, delegate(IntPtr ar)
            {
                try
                {
                    _product.EndSetStandby(ar);
                }
                catch (Exception e)
                {
                    Log.WriteWarning("while setting standby: " + e);
                }

                _cx.Post(delegate
                {
                    cb_done();
                });
            });
        }
        public void Standby()
        {
            if (_isdisposed) return;

            _SetStandby(true);
        }
        public void ToggleStandby()
        {
            if (_isdisposed) return;

            _SetStandby(!_is_standby);
        }

        /// <summary>
        /// cx is the caller's thread, which may differ from _cx, so cb_result is delivered where
        /// SelectSource was called. If the integration is disposed, the method returns without
        /// calling cb_result.
        /// </summary>
        public void SelectSource(Base.ResultCallback cb_result)
        {
            CallingThread cx = CallingThread.Current;

            if (_isdisposed)
                return;

			// songcast will fail if this is done while in standby
            _SetStandby(false, delegate
            {
            // The standby callback can run after Dispose; this also returns without calling
            // cb_result.
            if (_isdisposed)
                return;

            if (_device.MasterSourceIndex == null)
            {
                // With no master source index there is nothing to select, so this reports success
                // without sending a source change.
                cb_result(Status.Success);
                return;
            }

            // The source change is sent only after the standby call has completed.
            _product.BeginSetSourceIndex((uint)_device.MasterSourceIndex.Value, delegate (IntPtr ar) 
            {
                try
                {
                    _product.EndSetSourceIndex(ar);
                    cx.Post(delegate
                    {
                        cb_result(Status.Success);
                    });
                }
                catch (Exception e)
                {
                    Log.WriteWarning("while setting source index: " + e);
                    cx.Post(delegate
                    {
                        cb_result(Status.UnexpectedError);
                    });
                }
            });
            });
        }

		/// <summary>
		/// Zone status is ignored by this endpoint.
		/// </summary>
		public void UpdateStatus(ZoneStatus status)
        {
		}

        /// <summary>
        /// Clamps the request into the range MinVolume to MaxVolume, then updates and saves the
        /// cached value before sending it. With a maximum of 80, a request of 95 sends 80. A device
        /// failure is only logged, and the next Volume event overwrites the cache with the device's
        /// own value.
        /// </summary>
        public void SetVolume(int volume)
        {
            if (_isdisposed) return;

            if (!_supports_volume) return;

            if (volume > MaxVolume)
                volume = MaxVolume;

            if (volume < MinVolume)
                volume = MinVolume;

            _UpdateInternalVolume(volume);
            _volume.BeginSetVolume((uint)_volume_value, delegate(IntPtr ar)
            {
                try
                {
                    _volume.EndSetVolume(ar);
                }
                catch (Exception e)
                {
                    Log.WriteWarning("while setting volume: " + e);
                }
            });
        }

        /// <summary>
        /// Goes through SetVolume, so the result is clamped: 78 plus 5 with a maximum of 80 gives
        /// 80, and a negative step that would go below 0 gives 0.
        /// </summary>
        public void IncrementVolume(int inc)
        {
            if (_isdisposed) return;

            if (!_supports_volume) return;

            SetVolume(_volume_value + inc);
        }

        /// <summary>
        /// Same optimistic pattern as SetVolume: the cached flag is saved and Changed is raised
        /// before the device answers.
        /// </summary>
        public void SetMute(bool mute)
        {
            if (_isdisposed) return;

            if (!_supports_volume) return;

            _UpdateInternalIsMuted(mute);
            _volume.BeginSetMute(_ismuted, delegate(IntPtr ar)
            {
                try
                {
                    _volume.EndSetMute(ar);
                }
                catch (Exception e)
                {
                    Log.WriteWarning("while setting mute: " + e);
                }
            });
        }

        public void ToggleMute()
        {
            if (_isdisposed) return;

            if (!_supports_volume) return;

            SetMute(!_ismuted);
        }

        void OnTransportSeek(int seconds, SeekMode mode)
        {
            if (TransportSeek != null)
                TransportSeek(this, seconds, mode);
        }

        void OnTransportControl(string control)
        {
            if (TransportControl != null)
                TransportControl(this, control);
        }

        void OnChanged()
        {
            if (Changed != null)
                Changed(this);
        }
        internal void OnUnlink()
        {
            if (Unlink != null)
                Unlink(this);
        }
        /// <summary>
        /// The lock makes repeated or concurrent calls dispose only once. The flag is set before
        /// the proxies are released, so posted delegates that run later return early.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_isdisposed) return;

                Log.WriteTrace("dispose epintegration");
                _isdisposed = true;

                _product.Unsubscribe();
                _product.Dispose();

                if (_volume != null)
                {
                    _volume.Unsubscribe();
                    _volume.Dispose();
                }
            }
        }
    }
    public class SongcastDirect : IDisposable
    {
        internal readonly State _state;
        internal readonly Module _module;
        private bool _isdisposed;
        /// <summary>
        /// Set whenever the device set changes; ev_threadexit clears it and rebuilds the published
        /// list.
        /// </summary>
        private bool _dirty;

        internal Logger Log = new Logger("songcastdirect", "scddebug", Bits.Gate(new string[] { "zalsabex.broker.transport.songcast_direct_debug" }), null, null, false);

        private readonly CallingThread _cx = CallingThread.Current;

        /// <summary>
        /// Keyed by UDN; holds only devices whose Initialize reported success.
        /// </summary>
        private readonly Dictionary<string, SongcastDirectDevice> _devices = new Dictionary<string, SongcastDirectDevice>();
        /// <summary>
        /// The snapshot returned by AllDevices; it is refreshed from _devices only in
        /// ev_threadexit.
        /// </summary>
        private SharedList<SongcastDirectAudioDevice, TransportThread> _devices_list = new SharedList<SongcastDirectAudioDevice,TransportThread>();

        private ICpDeviceList _devicelist;
        private Library _library;
        private ControlPointStack _stack;
        private string _ipaddress;
        private string _subnet;
        /// <summary>
        /// Maps the dotted subnet text to the raw subnet value. Sorted keys make the fallback
        /// choice in ReInit deterministic.
        /// </summary>
        private SortedDictionary<string, uint> _subnets = new SortedDictionary<string, uint>();
        /// <summary>
        /// Persists the chosen subnet; its presence also stops NotifyLikelyOpenhomeIP from changing
        /// the subnet.
        /// </summary>
        private Eldelin.EldelinSettings _setting_subnet;

        public SongcastDirect(State state, Module module)
        {
            _state = state;
            _module = module;

            _setting_subnet = new Eldelin.EldelinSettings("ohnet_subnet");

            // The library is created once; ReInit starts or retargets the control point on it.
            _library = Library.Create(new InitParams());

            ReInit();

            // just-in-case failsafe to refresh every 5 minutes
            CallingThread.Current.AddPeriodicTimer(300000, delegate
            {
                // Skips the refresh after Dispose, or when ReInit never found a usable subnet and
                // so never created the device list.
                if (_isdisposed || _devicelist == null) return true;

                _devicelist.Refresh();
                return false;
            });
        }

        /// <summary>
        /// Marks both this object and its module so the change is picked up later.
        /// </summary>
        private void Dirty()
        {
            _dirty = true;
            _module.Dirty();
        }
        /// <summary>
        /// Several adds or removes between calls collapse into one Replace of the shared list.
        /// </summary>
        internal void ev_threadexit()
        {
            if (_dirty)
            {
                _dirty = false;
                _devices_list.Replace(from x in _devices.Values select (SongcastDirectAudioDevice)x);
            }
        }

        internal IList<SongcastDirectDevice> AllDevicesInternal { get { return _devices.Values.ToList(); } }

        public DataList<string> Subnets { get { return _subnets.Keys.ToDataList(); } }
        public string Subnet { get { return _subnet; } }

        /// <summary>
        /// Runs only while no subnet is saved, and picks the first adapter whose subnet equals the
        /// address masked by the adapter's mask. After a match, SetSubnet saves the setting, so
        /// later calls return immediately.
        /// </summary>
        internal void NotifyLikelyOpenhomeIP(IPAddress ipaddr)
        {
            if (_setting_subnet.Exists) return;

            Func<uint, string> addr2string = delegate(uint l)
            {
                return 
                    (l & 0xFF).ToString() + "." +
                    ((l >> 8) & 0xFF).ToString() + "." +
                    ((l >> 16) & 0xFF).ToString() + "." +
                    ((l >> 24) & 0xFF).ToString();
            };

            Log.WriteTrace("NotifyLikelyOpenhomeIP " + ipaddr);

            using (var subnets = new SubnetList())
            {
                for (int index = 0; index < subnets.Size(); index++)
                {
                    NetworkAdapter n = subnets.SubnetAt((uint)index);
                    uint snet = n.Subnet();
                    uint mask = n.Mask();
                    uint _ipaddr = BitConverter.ToUInt32(ipaddr.GetAddressBytes(), 0);
                    Log.WriteTrace("    trying snet {0}", addr2string(snet));
                    Log.WriteTrace("           mask {0}", addr2string(mask));
                    Log.WriteTrace("           addr {0}", addr2string(_ipaddr));
                    if ((_ipaddr & mask) == snet)
                    {
                        string newsubnet = addr2string(snet);
                        Log.WriteTrace("    got a match--setting OpenHome subnet from " + _subnet + " to " + newsubnet);
                        SetSubnet(newsubnet);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// ReInit runs only when the value actually changes; the new value is also saved as the
        /// setting.
        /// </summary>
        public void SetSubnet(string value)
        {
            if (value != _subnet)
            {
                _subnet = value;
                _setting_subnet.String = value;
                ReInit();
            }
        }
        
        /// <summary>
        /// Rebuilds the subnet map from the adapters present now. If the saved subnet is gone, it
        /// falls back to the first sorted entry. With no adapters it returns before touching the
        /// stack or the device list.
        /// </summary>
        private void ReInit()
        {
            _subnets.Clear();
            using (SubnetList subnets = new SubnetList())
            {
                Dictionary<uint, NetworkAdapter> subnet2adapter = new Dictionary<uint, NetworkAdapter>();
                for (int i = 0; i < subnets.Size(); i++)
                {
                    NetworkAdapter n = subnets.SubnetAt((uint)i);
                    uint snet = n.Subnet();
                    string snetStr = ((snet & 0xFF).ToString() + "."
                    + ((snet >> 8) & 0xFF).ToString() + "."
                    + ((snet >> 16) & 0xFF).ToString() + "."
                    + ((snet >> 24) & 0xFF).ToString()); ;
                    _subnets[snetStr] = snet;
                    subnet2adapter[snet] = n;
                }

                // Zero means no subnet has been chosen yet.
                uint use_snet = 0;
                if (_setting_subnet.Exists)
                {
                    string s = _setting_subnet.String;
                    if (_subnets.TryGetValue(s, out use_snet))
                        _subnet = s;
                }
                if (use_snet == 0 && _subnets.Count > 0)
                {
                    KeyValuePair<string, uint> firstSubnet = _subnets.First();
                    use_snet = firstSubnet.Value;
                    _subnet = firstSubnet.Key;
                }

                Log.WriteTrace("using subnet " + String.Format("{0:x} {1}", use_snet, _subnet));

                if (use_snet == 0)
                    return;

                // Keeps the local address of the chosen adapter in the same dotted form, exposed
                // as LocalIPAddress.
                uint uip = subnet2adapter[use_snet].Address();
                _ipaddress = (uip & 0xFF).ToString() + "." + ((uip >> 8) & 0xFF).ToString() + "." + ((uip >> 16) & 0xFF).ToString() + "." + ((uip >> 24) & 0xFF).ToString();

                // The first successful call starts the stack and creates a list filtered to the
                // Product service version 2 with the add and remove handlers. Later calls keep
                // that list and only switch the library's current subnet.
                if (_stack == null)
                {
                    _stack = _library.StartCp(use_snet);
                    var factory = new CpUpnpDeviceListFactory(_stack);
                    _devicelist = factory.CreateListServiceType("av.openhome.org", "Product", 2, ev_device_added, ev_device_removed);
                }
                else
                {
                    _library.SetCurrentSubnet(subnet2adapter[use_snet]);
                }
            }

            // Forces a new search so devices on the newly chosen subnet are discovered.
            _devicelist.Refresh();
        }

        public void Init()
        {
            ReInit();
        }

        public void Refresh()
        {
            _devicelist.Refresh();
        }

        internal string LocalIPAddress { get { return _ipaddress; } }

        public DataList<SongcastDirectAudioDevice> AllDevices { get { return _devices_list; } }

        /// <summary>
        /// Runs on a control point thread and posts to _cx. A UDN that is already stored is
        /// ignored. The device is stored and announced only after Initialize succeeds; a
        /// NotSupported result and other failures are just logged.
        /// </summary>
        private void ev_device_added(CpDeviceList list, ICpDevice device)
        {
            _cx.Post(delegate
            {
                if (_isdisposed) return;
                if (_devices.ContainsKey(device.Udn())) return;

                var ohdevice = new SongcastDirectDevice(this, device);
                ohdevice.Initialize(delegate(Result result)
                {
                    if (result.IsSuccess)
                    {
                        Dirty();
                        Log.WriteDebug("---------------------------------------------------------------------");
                        Log.WriteDebug("SongcastDirect Receiver added " + device + " " + device.Udn() + " in " + Eldelin.Utils.ThreadInfo);
                        Log.WriteDebug("---------------------------------------------------------------------");
                        _devices[device.Udn()] = ohdevice;
                        AnalyticsHelper.NotifyDiscovered(ohdevice);
                    }
                    else if (result.Status == Status.NotSupported)
                    {
                        Eldelin.Debug.WriteWarning("[songcast] OpenHome device does not support songcast direct, udn: {0}", device.Udn());
                    }
                    else
                    {
                        Eldelin.Debug.WriteWarning("[songcast] failed to get product info from songcast device: " + result);
                    }
                });
            });
        }

        /// <summary>
        /// Dirty is set even for a UDN that was never stored, for example one whose Initialize
        /// failed. A known device is removed and then disposed.
        /// </summary>
        private void ev_device_removed(CpDeviceList list, ICpDevice device)
        {
            _cx.Post(delegate
            {
                if (_isdisposed) return;

                Log.WriteDebug("---------------------------------------------------------------------");
                Log.WriteDebug("SongcastDirect Receiver removed " + device + " " + device.Udn());
                Log.WriteDebug("---------------------------------------------------------------------");
                Dirty();

                SongcastDirectDevice scd;
                if (_devices.TryGetValue(device.Udn(), out scd))
                {
                    _devices.Remove(device.Udn());
                    AnalyticsHelper.NotifyLost(scd);
                    scd.Dispose();
                }
            });
        }

        /// <summary>
        /// Sets the flag first so discovery delegates that are already posted return early. Then it
        /// disposes every device, the device list and the library.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed) return;
            _isdisposed = true;

            foreach (var device in _devices.Values)
                device.Dispose();

            if (_devicelist != null)
            {
                _devicelist.Dispose();
                _devicelist = null;
            }

            if (_library != null)
            {
                _library.Dispose();
                _library = null;
            }
        }
    }
}
