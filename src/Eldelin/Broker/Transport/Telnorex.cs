/*
 * Tracks the audio devices that a discovery object reports, keeps them in a dictionary keyed by
 * device id, and publishes them as a shared list. Init creates the discovery object and subscribes
 * to its found and lost events. Each handler posts its work to the calling thread captured when
 * the instance was built, so the dictionary is changed on that thread. Each change marks the
 * instance dirty and notifies the module once; ev_threadexit then rebuilds the shared list in one
 * step. A device's enabled and disabled events add and remove its endpoint on the module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Zalsabex.Audio.Telnorex;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport
{
	public class Telnorex : IDisposable
	{
		internal readonly State _state;
		internal readonly Module _module;
		bool _isdisposed;

		Zalsabex.Audio.Telnorex.Discovery _discovery;

		/// <summary>
		/// Set by Dirty and cleared by ev_threadexit, so a batch of changes rebuilds the shared
		/// list once.
		/// </summary>
		bool _dirty;

		readonly CallingThread _cx = CallingThread.Current;

		readonly Dictionary<string, TelnorexDevice> _devices = new Dictionary<string, TelnorexDevice>();
		SharedList<Api.TelnorexAudioDevice, TransportThread> _devices_list = new SharedList<Api.TelnorexAudioDevice, TransportThread>();

		public Telnorex( State state, Module module )
		{
			_state = state;
			_module = module;
		}

		public void Init() 
		{			
			_discovery = new Zalsabex.Audio.Telnorex.Discovery();
			_discovery.DeviceFound += ev_device_found;
			_discovery.DeviceLost += ev_device_lost;
		}

		internal void ev_threadexit()
		{
			// The list is rebuilt only when something changed since the last rebuild, and each
			// rebuild copies every current dictionary value.
			if( _dirty ) {
				_dirty = false;
				_devices_list.Replace( this._devices.Values.Select( x => (TelnorexAudioDevice)x ) );
			}
		}
		void Dirty() {
			// While the flag is set, further changes return here, so _module.Dirty is called once
			// per batch.
			if( _dirty ) return;
			_dirty = true;
			_module.Dirty();
		}

		void _RemoveDevice( TelnorexDevice device )
		{
			var serial = device.DeviceData.DeviceId;
			// An unknown id returns before Dirty, so a second removal of the same device does
			// nothing.
			if( !_devices.ContainsKey( serial ) ) return;
			Dirty();
			// The endpoint leaves the module before the device is disposed.
			_module._RemoveTelnorexEndpoint( device );
			_devices.Remove( serial );
			AnalyticsHelper.NotifyLost( device );
			device.Dispose();
		}

		public DataList<Api.TelnorexAudioDevice> AllDevices {
			get { return _devices_list; }
		}

		void ev_device_lost( Zalsabex.Audio.Telnorex.Discovery discovery, Zalsabex.Audio.Telnorex.Device devdev )
		{
			_cx.Post( () =>
			{
				Dirty();
				if( _devices.TryGetValue( devdev.Data.DeviceId, out var device ) ) {
					_RemoveDevice( device );
				}
			} );
		}

		void ev_device_found( Zalsabex.Audio.Telnorex.Discovery discovery, Zalsabex.Audio.Telnorex.Device devdev )
		{
			_cx.Post( () =>
			{
				Dirty();
				// A found event for an id that is already held throws inside the posted action.
				if( _devices.ContainsKey( devdev.Data.DeviceId ) ) {
					throw new InvalidOperationException();
				}

				var device = new TelnorexDevice( this, _discovery, devdev );
				device.Enabled += ev_device_enabled;
				device.Disabled += ev_device_disabled;

				_devices[devdev.Data.DeviceId] = device;
				AnalyticsHelper.NotifyDiscovered( device );

				// A device that is already enabled when found gets its endpoint now, through the
				// same handler the Enabled event uses.
				if( device.IsEnabled ) {
					ev_device_enabled( device );
				}
			} );
		}

		void ev_device_enabled( TelnorexDevice device )
		{
			_module._AddTelnorexEndpoint( device );
		}

		void ev_device_disabled( TelnorexDevice device )
		{
			_module._RemoveTelnorexEndpoint( device );
		}

		public void Refresh()
		{
		}

		public void Dispose()
		{
			// The flag makes repeated calls return early; every tracked device is disposed before
			// the discovery object.
			if( _isdisposed ) return;
			_isdisposed = true;

			Debug.WriteTrace( "[telnorex] disposing" );

			foreach( var d in _devices.Values ) { 
				d.Dispose(); 
			}
			_devices.Clear();
			_discovery.Dispose();
		}

	}
}
