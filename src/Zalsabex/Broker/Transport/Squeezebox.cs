/*
 * Decides from the settings whether to host a Squeezebox server or to run a short-lived discovery
 * sniffer, and keeps a dictionary of connected devices keyed by MAC address. Settings changes and
 * client connect or disconnect events change that dictionary and mark the object dirty. The next
 * ev_threadexit call then copies the dictionary into the shared device list that AllDevices
 * exposes. Init must run first, because it builds the server info and applies the current setting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

using Zalsabex.Broker.Api;


namespace Zalsabex.Broker.Transport
{
	public class Squeezebox
	: IDisposable
	{
		internal readonly State _state;
		internal readonly Module _module;

		bool _isdisposed;
		/// <summary>
		/// Set by Dirty and cleared by ev_threadexit, so several changes in one pass rebuild the
		/// shared list only once.
		/// </summary>
		bool _dirty;

		SqueezeboxDiscoverySniffer _sniffer;
		SqueezeboxServer _server;
		SqueezeboxServerInfo _serverinfo;
		/// <summary>
		/// Reset to 0 when a sniffer starts, so only the first discovery event flips the
		/// network-activity setting; set to 1 while the server runs.
		/// </summary>
		int _sniffer_activity = 0;

		/// <summary>
		/// Holds at most one device per MAC address; ev_client_connected rejects a second
		/// connection from the same address.
		/// </summary>
		readonly Dictionary<string, SqueezeboxDevice> _devices = new Dictionary<string, SqueezeboxDevice>();
		SharedList<SqueezeboxAudioDevice, TransportThread> _devices_list = new SharedList<SqueezeboxAudioDevice, TransportThread>();

		public Squeezebox(State state, Module module)
		{
			_state = state;
			_module = module;
		}

		private void Dirty()
		{
			_dirty = true;
			_module.Dirty();
		}

		internal void ev_threadexit()
		{
			if (_dirty)
			{
				_dirty = false;
				// Each stored device is cast to SqueezeboxAudioDevice to build the replacement
				// contents.
				_devices_list.Replace(_devices.Values.Select(x => (SqueezeboxAudioDevice)x));
			}
		}

		public void Init()
		{
			_state.Settings.Changed += new Action<Api.Settings>(ev_settings_changed);
			_serverinfo = new SqueezeboxServerInfo
			{
				Uuid = _state.BrokerId.ToString(),
				Version = Eldelin.Debug.Version.ToString(),
				Name = _state.Settings.MachineName,
				State = _state
			};

			_UpdateSqueezeboxSetting();
		}

		/// <summary>
		/// Acts only on a change of state: it starts the server when needed and missing, and tears
		/// it down when present and no longer needed; the other two cases only mark the object
		/// dirty.
		/// </summary>
		private void _UpdateSqueezeboxSetting()
		{
			var needs_host = _state.Settings.EnableSqueezebox && _state.Config.SqueezeboxSupported;
			var has_host = _server != null;

			Dirty();

			if (needs_host && !has_host)
			{
				Eldelin.Debug.WriteInfo("[transport] enabling squeezebox server");
				try
				{
					if (_sniffer != null)
					{
						// The server takes over from the sniffer, so any running sniffer is
						// disposed first.
						_sniffer.Dispose();
						_sniffer = null;
					}

					_server = new SqueezeboxServer(_serverinfo);
					_server.HandleClient += new Action<SqueezeboxServer, SqueezeboxClient>(ev_client_connected);

					_sniffer_activity = 1;
					_state.Settings.SetNetworkHasSqueezeboxActivity(true);

					_server.Start();
				}
				catch (Exception ex)
				{
					Base.Log.WriteException("enabling squeezebox", ex);
					if (_server != null)
					{
						_server.Dispose();
						_server = null;
					}
				}
			}

			if (has_host && !needs_host)
			{
				Eldelin.Debug.WriteInfo("[transport] disabling squeezebox server");

				// Loops over a copy of the values, so the loop does not rely on the dictionary
				// staying unchanged while devices are disposed.
				foreach (var device in _devices.Values.ToList())
				{
					device.Dispose();
				}

				_devices.Clear();

				_server.Dispose();
				_server = null;
			}
		}

		public void StartSniffer()
		{
			Base.Log.WriteInfo("Client requested that we start sniffing for squeezebox traffic");

			if (_server != null)
			{
				// don't need a sniffer
				return;
			}

			if (_sniffer != null)
			{
				_sniffer.Dispose();
				_sniffer = null;
			}

			_state.Settings.SetNetworkHasSqueezeboxActivity(false);
			_sniffer_activity = 0;

			try
			{
				// The local copy is captured by the timer below, so the timer only disposes this
				// sniffer and not one started by a later call.
				var sniffer = _sniffer = new SqueezeboxDiscoverySniffer();
				_sniffer.DiscoveryActivity += () =>
				{
					// Interlocked.Increment makes only the transition from 0 to 1 report activity,
					// even if events arrive concurrently.
					if (Interlocked.Increment(ref _sniffer_activity) == 1)
					{
						_state.Settings.SetNetworkHasSqueezeboxActivity(true);
					}
				};
				_sniffer.Start();

				CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(5), () =>
				{
					if (_sniffer == sniffer)
					{
						Base.Log.WriteInfo("disposing sniffer after 5 minutes");
						_sniffer.Dispose();
						_sniffer = null;
					}
				}, null);
			}
			catch (SocketException sx)
			{
				// A busy port is taken as a sign that another Squeezebox server is already on the
				// network, so activity is reported as true.
				if (sx.SocketErrorCode == SocketError.AddressAlreadyInUse)
				{
					Base.Log.WriteWarning("[squeezebox/sniffer] got EADDRINUSE while setting up sniffer. Assuming that this is LMS on same machine");
					_state.Settings.SetNetworkHasSqueezeboxActivity(true);
				}
				else
				{
					Base.Log.WriteWarning("[squeezebox/sniffer] error setting up sniffer: " + sx);
				}
				_sniffer = null;
			}
			catch (Exception ex)
			{
				Base.Log.WriteWarning("[squeezebox/sniffer] error setting up sniffer: " + ex);
				_sniffer = null;
			}
		}

		private void ev_client_connected(SqueezeboxServer server, SqueezeboxClient client)
		{
			// A repeat MAC keeps the existing device and closes the new connection.
			if (_devices.ContainsKey(client.DeviceData.MacAddress))
			{
				Base.Log.WriteWarning("multiple connections from {0}. Closing", client);
				client.Dispose();
				return;
			}

			Dirty();

			var device = new SqueezeboxDevice(this, client);
			Base.Log.WriteInfo("[squeezebox] device {0} added", device);

			client.StateChanged += new Action<SqueezeboxClient, SqueezeboxClientState>((_, state) =>
			{
				// On disconnect the device is disposed and removed by its MAC, and the shared list
				// is marked for rebuild.
				if (state == SqueezeboxClientState.Disconnected)
				{
					Base.Log.WriteInfo("[squeezebox] device {0} removed", device);
					Dirty();
					AnalyticsHelper.NotifyLost(device);
					device.Dispose();

					_devices.Remove(client.DeviceData.MacAddress);
				}
			});

			_devices.Add(device.MacAddress, device);

			AnalyticsHelper.NotifyDiscovered(device);
		}

		private void ev_settings_changed(Api.Settings settings)
		{
			// Refreshes the advertised name before re-checking whether a server is needed.
			_serverinfo.Name = settings.MachineName;
			_UpdateSqueezeboxSetting();
		}

		public DataList<SqueezeboxAudioDevice> AllDevices
		{
			get { return _devices_list; }
		}

		public void Dispose()
		{
			// A second call does nothing.
			if (_isdisposed)
			{
				return;
			}

			_isdisposed = true;

			if (_server != null)
			{
				_server.Dispose();
				_server = null;
			}

			if (_sniffer != null)
			{
				_sniffer.Dispose();
				_sniffer = null;
			}

			_state.Settings.Changed -= new Action<Api.Settings>(ev_settings_changed);

			foreach (var device in _devices.Values)
			{
				device.Dispose();
			}
		}
	}
}
