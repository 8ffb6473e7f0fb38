using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using QuameRio.WebView.Integrations.DropsPlayer;

namespace Zalsabex.Client
{
	/// <summary>
	/// The Drops player's view of the client's zones: the zones of the broker the client is
	/// connected to, whether each is playing, and whether one of its outputs is a machine's system
	/// output. Follows the root's broker and the broker's zone list.
	/// </summary>
	public class DropsZoneSource : IDropsZoneSource
	{
		readonly RootBase _root;
		readonly List<Zone> _zones = new List<Zone>();
		Broker.Api.Broker _broker;

		public event Action Changed;

		public DropsZoneSource(RootBase root)
		{
			_root = root;
			_root.BrokerChanged += ev_broker_changed;
			ev_broker_changed(null, _root.Broker);
		}

		public Guid LocalMachineId { get { return Eldelin.MachineId.GetMachineId(); } }

		public IEnumerable<DropsZoneReading> Read()
		{
			var broker = _broker;
			if (broker == null)
				yield break;
			var devices = broker.Transport.RaatServers.SelectMany(x => x.Devices).ToList();
			foreach (Zone z in broker.Transport.Zones)
			{
				// The zone's output on a machine: the first of its endpoints that a RAAT server
				// reports as one of its devices.
				RaatServerAudioDevice device = null;
				foreach (Endpoint ep in z.Endpoints)
				{
					device = devices.FirstOrDefault(d => d.Endpoint == ep);
					if (device != null)
						break;
				}
				yield return new DropsZoneReading(z.ZoneId.ToString(), z.Name, z.State == ZoneState.Playing,
					device != null && device.IsSystemOutput, device?.RaatServer.MachineId, z.PrivateToMachineId);
			}
		}

		public void SetPlaying(string zoneId, bool play)
		{
			var zone = _broker?.Transport.Zones.FirstOrDefault(z => z.ZoneId.ToString() == zoneId);
			if (zone == null)
				return;
			if (play)
				zone.Play();
			else
				zone.Pause();
		}

		void ev_broker_changed(Broker.Api.Broker oldbroker, Broker.Api.Broker newbroker)
		{
			if (_broker != null)
				_broker.Transport.Zones.Changed -= ev_zones_changed;
			_broker = newbroker;
			if (_broker != null)
				_broker.Transport.Zones.Changed += ev_zones_changed;
			ev_zones_changed(null);
		}

		void ev_zones_changed(IDataSource datasource)
		{
			foreach (var z in _zones)
				z.Changed -= ev_zone_changed;
			_zones.Clear();
			if (_broker != null)
				_zones.AddRange(_broker.Transport.Zones);
			foreach (var z in _zones)
				z.Changed += ev_zone_changed;
			Changed?.Invoke();
		}

		void ev_zone_changed(Zone z)
		{
			Changed?.Invoke();
		}
	}
}
