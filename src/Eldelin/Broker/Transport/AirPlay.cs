/*
 * Tracks AirPlay and RAOP speakers seen through mDNS, keeping them in a dictionary keyed by device
 * id and publishing the visible ones through a shared list. Discovery callbacks are posted to the
 * thread that built the object. There, devices are created or updated, removed on a TTL=0 packet,
 * and regrouped under their group leaders when anything changed. A 10-second periodic timer drops
 * devices that are not connected and have not been seen for 180 seconds. Changes only set a dirty
 * flag and notify the module; the shared list is rebuilt later, when ev_threadexit runs.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Http;
using Zalsabex.Media;
using System.Linq;
using Zalsabex.Audio;
using Zalsabex.Audio.Mdns;
using Eldelin;
using Zalsabex.Audio.AirPlay;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport
{
	public class AirPlay : IDisposable
	{
		internal readonly State _state;
		internal readonly Module _module;
		private bool _isdisposed;

		private const string _raop_device_suffix = "_raop._tcp.local";
		private const string _airplay_device_suffix = "_airplay._tcp.local";

		private MdnsDiscovery _discovery;
		private DACPManager _dacp_manager;
		internal readonly Dictionary<string, AirPlayDevice> _devices;
		private SharedList<AirPlayAudioDevice, TransportThread> _devices_list;
		/// <summary>
		/// Set through Dirty and cleared only by ev_threadexit; it also gates the regrouping pass
		/// at the end of ev_device_seen.
		/// </summary>
		private bool _dirty;

		public AirPlay (State state, Module module, MdnsDiscovery discovery)
		{
			_discovery = discovery;
			_state = state;
			_module = module;
			_devices = new Dictionary<string, AirPlayDevice> ();
			_devices_list = new SharedList<AirPlayAudioDevice, TransportThread>();
		}

		public void Init()
		{
			_discovery.AddToWhitelist(_raop_device_suffix);
			_discovery.AddToWhitelist(_airplay_device_suffix);
			_discovery.DeviceSeen += ev_device_seen;

			_dacp_manager = new DACPManager(_discovery);

			// Runs ev_expire_devices every 10000 ms on the calling thread.
			CallingThread.Current.AddPeriodicTimer(10000, ev_expire_devices);

			_state.NetworkReachability.ReachabilityChanged += ev_networkchanged;
		}

		void ev_networkchanged( NetworkReachability reachability )
		{
			_discovery.Refresh();
		}

		public void Refresh()
		{
			_discovery.Refresh();
		}

		/// <summary>
		/// Rebuilds the published list from the devices whose ShouldBeVisible is true, at most once
		/// per dirty cycle.
		/// </summary>
		internal void ev_threadexit()
		{
			if (_dirty)
			{
				_dirty = false;
				_devices_list.Replace(_devices.Values.Where(x => x.ShouldBeVisible).Select(x => (AirPlayAudioDevice)x));
			}
		}

		/// <summary>
		/// Only the first change in a cycle notifies the module; later calls do nothing until
		/// ev_threadexit clears the flag.
		/// </summary>
		private void Dirty()
		{
			if (_dirty) return;
			_dirty = true;
			_module.Dirty();
		}

		private bool ev_expire_devices()
		{
			if (_isdisposed) return true;

			var now = RealTime.UtcNow;
			// Iterates a snapshot because _RemoveDevice removes entries from _devices.
			foreach (var device in _devices.Values.ToList())
			{
				// For example, a device last seen 200 s ago that is not connected is removed,
				// while a connected device is kept however old LastSeen is.
				if (!device.IsConnected && (now - device.LastSeen).TotalSeconds >= 180)
				{
					Debug.WriteTrace("[airplay] expired device {0} because it isn't connected and hasn't been seen in 180s", new object[] { device });
					_RemoveDevice(device);
				}
			}
			return false;
		}

		private void _RemoveDevice(AirPlayDevice device)
		{
			// A device that is already gone is ignored, so removing it twice does no harm.
			if (!_devices.ContainsKey(device.DeviceData.DeviceId)) return;
			Dirty();
			_module._RemoveAirPlayEndpoint(device);
			_devices.Remove(device.DeviceData.DeviceId);
			AnalyticsHelper.NotifyLost(device);
			device.Dispose();
		}

		/// <summary>
		/// Returns the last group leader in the sequence, or null if there is none.
		/// </summary>
		private AirPlayDevice _GetGroupLeader(IEnumerable<AirPlayDevice> device_group)
		{
			AirPlayDevice result = null;
			foreach (var d in device_group)
			{
				if (d.DeviceData.IsGroupLeader)
					result = d;
			}
			return result;
		}

		public DataList<AirPlayAudioDevice> AllDevices
		{
			get { return _devices_list; }
		}

		private void ev_device_seen(MdnsDiscovery discovery, MdnsDiscoveryData data)
		{
			// Ignores mDNS names that end in neither service suffix.
			if (!data.DeviceId.EndsWith(_raop_device_suffix, StringComparison.Ordinal) && !data.DeviceId.EndsWith(_airplay_device_suffix, StringComparison.Ordinal))
				return;

			// Posting to _cx keeps every access to _devices on the constructing thread.
			_cx.Post(() =>
			{
				if (_isdisposed)
					return;

				AirPlayDevice device;

				var device_data = new AirPlayDeviceData(data);
				var device_id = device_data.DeviceId;

				// was this device expired?
				if (data.TTL == 0)
				{
					if (_devices.TryGetValue(device_id, out device))
					{
						Debug.WriteTrace("[airplay] expired device {0} because we got a TTL=0 mDNS packet", new object[] { device });
						_RemoveDevice(device);
					}
					return;
				}

				// If the properties fail to parse, the whole update is dropped and an existing
				// entry keeps its old data.
				if (!device_data.ParseProperties(data.Properties))
					return;

				if (!_devices.TryGetValue(device_id, out device))
				{
					Dirty();
					device = new AirPlayDevice(this, _discovery, _dacp_manager, device_data);
					device.Enabled += ev_device_enabled;
					device.Disabled += ev_device_disabled;
					AnalyticsHelper.NotifyDiscovered(device);
				}

				// Records visibility before UpdateData so that a change in visibility can be
				// detected below.
				var before_dirty = device.ShouldBeVisible;

				if (device.UpdateData(device_data))
					Dirty();

				// new device or its change in visibility?
				if(_devices.TryAdd(device_id, device) || device.ShouldBeVisible != before_dirty)
				{
					// The endpoint is only added or removed for enabled devices; this runs when
					// the device is new or its visibility flipped.
					if (device.IsEnabled)
					{
						if (device.ShouldBeVisible)
							ev_device_enabled(device);
						else
							ev_device_disabled(device);
					}
				}

				// The first pass maps each GroupId to its leader (a later leader overwrites an
				// earlier one) and clears old followers; the second pass attaches each non-leader
				// whose group has a known leader.
				if (_dirty)
				{
					// recalc grouping
					var group_leaders = new Dictionary<string, AirPlayDevice>();
					foreach (var d in _devices.Values)
					{
						if (d.DeviceData.IsGroupLeader)
							group_leaders[d.DeviceData.GroupId] = d;
						d.ClearFollowers();
					}
					foreach (var d in _devices.Values)
					{
						AirPlayDevice leader;
						if (d.DeviceData.GroupId != null && !d.DeviceData.IsGroupLeader && group_leaders.TryGetValue(d.DeviceData.GroupId, out leader))
						{
							leader.AddFollower(d);
						}
					}
				}

			});
		}


		private void ev_device_enabled(AirPlayDevice device)
		{
			if (_isdisposed)
				return;
			_module._AddAirPlayEndpoint(device);
		}

		private void ev_device_disabled(AirPlayDevice device)
		{
			if (_isdisposed)
				return;
			_module._RemoveAirPlayEndpoint(device);
		}



		/// <summary>
		/// A second call does nothing; discovery callbacks that are already queued return early
		/// because _isdisposed is set.
		/// </summary>
		public void Dispose()
		{
			if (_isdisposed) return;
			_isdisposed = true;

			_state.NetworkReachability.ReachabilityChanged -= ev_networkchanged;
			Debug.WriteTrace("[airplay] disposing");

			foreach (var device in _devices.Values)
			{
				device.Dispose();
			}
			_devices.Clear();

			_discovery.Dispose();
		}

		/// <summary>
		/// Captured at construction, so posted work runs on the thread that created this object.
		/// </summary>
		private readonly CallingThread _cx = CallingThread.Current;
	}
}
