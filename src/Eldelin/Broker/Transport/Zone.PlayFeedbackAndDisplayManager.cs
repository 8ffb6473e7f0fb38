using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Concurrency;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport
{
public sealed partial class Zone : SharedObject<Zone, TransportThread>, Eldelin.Broker.Api.Zone, IDisposable
{
	public enum LL_PlayFeedback : int
	{
        Playing = 0,
        OnToNext = 1,
		StoppedEndOfMediaNatural = 2,
        StoppedEndOfMediaUnnatural = 3,
		StoppedLoggedOut = 4,
		Stopped = 5,
		Paused = 6,
		Unpaused = 7,
        StoppedLostEndpoint = 8,
        ResumeRequired = 9,
    }

    private partial class LL_Media
    {
		public int? LengthSeconds {
			get {
				var track = Media as IPlayableTrack;
				return track == null ? (int?) null : track.LengthSeconds;
			}
		}

		public void OnPlayFeedback(string trackid, Zalsabex.Audio.PlayFeedback pf) {
			var cb = PlayFeedback;
			if (cb != null) cb(trackid, pf);
		}

		public delegate void PlayFeedbackDelegate(string trackid, Zalsabex.Audio.PlayFeedback pf);
		public event PlayFeedbackDelegate PlayFeedback;
    }
}
public class ZoneDisplayManager : SharedObject<ZoneDisplayManager, TransportThread>, IDisposable
{
	private static readonly Logger Log = new Logger(tags: new[] { "transport/zonedisplay" });

	private readonly Module _module;
	private readonly SharedList<Eldelin.Broker.Api.ZoneDisplay, TransportThread> _displays = new SharedList<Eldelin.Broker.Api.ZoneDisplay, TransportThread>();

	// Data seen by clients
	public DataList<Eldelin.Broker.Api.ZoneDisplay> ClientZoneDisplays { get { return _displays; } }

	internal IEnumerable<ZoneDisplay> ZoneDisplays
	{
		get { return _displays.Select(x => (ZoneDisplay)x); }
	}

	public ZoneDisplayManager(Module module)
	{
		_module = module;
	}

	internal bool TryLoadConfig(string unique_id, out JDictionary config)
	{
		return _module.Config.TryLoadZoneDisplayConfig(unique_id, out config);
	}

	internal void SaveConfig(string unique_id, JDictionary config)
	{
		_module.Config.SaveZoneDisplayConfig(unique_id, config);
	}

	internal Zone FindZone(Sooid zone_id)
	{
		return (Zone)_module.Zones.FirstOrDefault(x => x.ZoneId == zone_id);
	}

	internal Endpoint FindEndpoint(Sooid endpoint_id)
	{
		return (Endpoint)_module.Endpoints.FirstOrDefault(x => x.EndpointId == endpoint_id);
	}

	/// <summary>
	/// Extracts the last segment of a unique ID (after ':') which uniquely identifies
	/// the display across backend types (ZoneDisplay vs ZoneDisplayService).
	/// e.g. "Zalsabex.AudioReceiver.ZoneDisplay:ABC123" → "ABC123"
	/// </summary>
	internal static string DeriveDisplayKey(string uniqueId)
	{
		// Only the part after the last colon counts, so "A:B:C" gives "C". An ID with no colon is
		// returned whole, and one ending in a colon gives "".
		var lastColon = uniqueId.LastIndexOf(':');
		return lastColon >= 0 ? uniqueId.Substring(lastColon + 1) : uniqueId;
	}

	/// <summary>
	/// Checks if two display unique IDs refer to the same physical device
	/// by comparing their last colon-delimited segments.
	/// </summary>
	internal static bool IsCrossLinkMatch(string serviceUniqueId, string transportUniqueId)
	{
		// Both IDs are reduced to their key, so "X:ABC123" matches both "ABC123" and "Y:ABC123".
		return DeriveDisplayKey(serviceUniqueId) == DeriveDisplayKey(transportUniqueId);
	}

	internal void Register(IZoneDisplay backend)
	{
		// Cross-link: if a ZoneDisplayService display was already registered
		// for this device, link them so slider drags reach the real transporter
		foreach (ZoneDisplay zd in _displays)
		{
			// Only displays registered with a transporter callback can take a link. When one
			// matches, the service backend is not added as its own entry, and the method returns
			// before the add below.
			if (zd.TransporterChanged != null && IsCrossLinkMatch(backend.UniqueId, zd.Backend.UniqueId))
			{
				Log.WriteInfo("Zone display registered (linked to existing transporter): " + backend);
				zd.LinkedServiceDisplay = backend;
				zd.TransporterChanged(backend);
				return;
			}
		}

		Log.WriteInfo("Zone display registered: " + backend);
		_displays.Add(new ZoneDisplay(this, backend, null));
	}

	internal void Register(IZoneDisplay backend, Action<IZoneDisplay> zoneDisplayServiceRegisteredCallback)
	{
		Log.WriteInfo("Zone display with transporter support registered: " + backend);
		var zd = new ZoneDisplay(this, backend, zoneDisplayServiceRegisteredCallback);
		_displays.Add(zd);

		// Cross-link: if a ZoneDisplayService display was already registered
		// for this device (registered before the transporter), link them now
		ZoneDisplay serviceZd = null;
		foreach (ZoneDisplay existing in _displays)
		{
			// The new entry was added just above, so the loop skips it by reference. Otherwise it
			// could match itself whenever its own ID has no colon.
			if (!ReferenceEquals(existing.Backend, backend)
				&& IsCrossLinkMatch(existing.Backend.UniqueId, backend.UniqueId))
			{
				serviceZd = existing;
				break;
			}
		}

		if (serviceZd != null)
		{
			Log.WriteInfo("Zone display with transporter support linked to existing service display: " + serviceZd.Backend);
			zd.LinkedServiceDisplay = serviceZd.Backend;

			// Connect the service display's UPnP state updates into this display,
			// and remove the duplicate zoneDisplayService entry from local registries
			zoneDisplayServiceRegisteredCallback(serviceZd.Backend);
			// Removing the entry leaves one list entry for the device. LinkedServiceDisplay still
			// points at the service backend, and Unregister uses that link to detach it later.
			_displays.Remove(serviceZd);
			serviceZd.Dispose();
		}
	}

	internal void RegisterZoneDisplayServiceDisplay(IZoneDisplay zoneDisplayServiceDisplay, string display_unique_id)
	{
		Log.WriteInfo("ZoneDisplayService display registered: " + zoneDisplayServiceDisplay.UniqueId);

		foreach (var zd in ZoneDisplays)
		{
			// Here the match is on the full ID, not on the derived key. A display with no
			// transporter callback is skipped, and every matching display is linked.
			if (zd.Backend.UniqueId == display_unique_id && zd.TransporterChanged != null)
			{
				zd.LinkedServiceDisplay = zoneDisplayServiceDisplay;
				zd.TransporterChanged(zoneDisplayServiceDisplay);
			}
		}
	}

	internal void Unregister(IZoneDisplay backend)
	{
		Log.WriteInfo("Zone display unregistered: " + backend);

		foreach (ZoneDisplay zd in _displays)
		{
			// Links pointing at the backend are cleared before its own entries are removed. A
			// linked display is told with null that its service display is gone.
			if (ReferenceEquals(zd.LinkedServiceDisplay, backend) && zd.TransporterChanged != null)
			{
				zd.LinkedServiceDisplay = null;
				zd.TransporterChanged(null);
			}
		}

		_displays.RemoveAll(x =>
		{
			var display = (ZoneDisplay)x;

			// Entries are matched by reference, so an entry for a different backend object with
			// the same UniqueId stays in the list.
			if (!ReferenceEquals(display.Backend, backend))
			{
				return false;
			}

			display.Dispose();

			return true;
		});
	}

	internal void OnThreadExit()
	{
		foreach (ZoneDisplay display in _displays)
		{
			display.OnThreadExit();
		}
	}

	/// <summary>
	/// Snapshot of a zone display's identity, used to seed waiting services on compat load.
	/// </summary>
	internal readonly struct ReseedEntry
	{
		public readonly IZoneDisplay Backend;
		public readonly IZoneDisplay LinkedServiceDisplay;
		public ReseedEntry(IZoneDisplay backend, IZoneDisplay linkedServiceDisplay)
		{
			Backend = backend;
			LinkedServiceDisplay = linkedServiceDisplay;
		}
	}

	internal List<IZoneDisplay> CollectServiceDisplaysForReseed()
	{
		return SelectServiceDisplaysForReseed(ZoneDisplays.Select(zd => new ReseedEntry(zd.Backend, zd.LinkedServiceDisplay)));
	}

	internal static List<IZoneDisplay> SelectServiceDisplaysForReseed(IEnumerable<ReseedEntry> entries)
	{
		var displays = new List<IZoneDisplay>();
		foreach (var entry in entries)
		{
			// A service display can appear both as a backend and as a link target. The Contains
			// checks add each one once, in first-seen order. Contains is a linear scan, so the
			// cost grows with the square of the entry count.
			if (entry.Backend is IServiceZoneDisplay && !displays.Contains(entry.Backend))
			{
				displays.Add(entry.Backend);
			}
			if (entry.LinkedServiceDisplay is IServiceZoneDisplay && !displays.Contains(entry.LinkedServiceDisplay))
			{
				displays.Add(entry.LinkedServiceDisplay);
			}
		}
		return displays;
	}

	public void Dispose()
	{
		// Every entry is disposed before the list is cleared, so nothing in the list can be used
		// after disposal.
		foreach (ZoneDisplay display in _displays)
		{
			display.Dispose();
		}
		_displays.Clear();
	}
}
}
