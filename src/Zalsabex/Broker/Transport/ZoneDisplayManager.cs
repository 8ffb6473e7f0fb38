/*
 * Keeps a shared list of ZoneDisplay wrappers, one for each registered backend unless a backend is
 * folded into another entry. Plain backends and backends with transporter support register through
 * separate overloads. The two kinds are cross-linked when the plain backend's unique ID, taken
 * after its last colon, equals the transporter backend's full unique ID. The transporter wrapper
 * then holds the plain backend as LinkedServiceDisplay and is told through its callback.
 * Unregister clears such links before it disposes wrappers, and config, zone and endpoint lookups
 * are virtual and pass through to the module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using JDictionary = Base.JDictionary;
using JList = Base.JList;
using BaseIServiceZoneDisplay = Zalsabex.Broker.Transport.IServiceZoneDisplay;
using ZoneDisplayImpl = Zalsabex.Broker.Transport.ZoneDisplay;
using ApiZoneDisplay = Zalsabex.Broker.Api.ZoneDisplay;
using TransportModule = Zalsabex.Broker.Transport.Module;
using Zalsabex.Concurrency;
using Zalsabex.Logging;

using BaseIZoneDisplay = Zalsabex.Broker.Transport.IZoneDisplay;

namespace Zalsabex.Broker.Transport
{
    public class ZoneDisplayManager : SharedObject<ZoneDisplayManager, TransportThread>, IDisposable
    {
        private static Logger Log = new Logger(null, null, null, new[] { "transport/zonedisplay" }, null, false);

        readonly Module _module;
        /// <summary>
        /// Holds ZoneDisplay wrappers typed as the API ZoneDisplay, and every enumeration casts
        /// them back, so only ZoneDisplayImpl instances may be added.
        /// </summary>
        readonly SharedList<ApiZoneDisplay,TransportThread> _displays = new();

        public ZoneDisplayManager(Module module)
        {
            _module = module;
        }

        public Api.DataList<ApiZoneDisplay> ClientZoneDisplays => _displays;
        internal IEnumerable<ZoneDisplayImpl> ZoneDisplays => _displays.Select(x => (ZoneDisplayImpl)x);

        internal virtual bool TryLoadConfig(string unique_id, out JDictionary config) => _module.Config.TryLoadZoneDisplayConfig(unique_id, out config);
        internal virtual void SaveConfig(string unique_id, JDictionary config) => _module.Config.SaveZoneDisplayConfig(unique_id, config);
        /// <summary>
        /// Returns the first zone with a matching id, or null if none matches.
        /// </summary>
        internal virtual Zone? FindZone(Sooid zone_id) => (Zone?)_module.Zones.FirstOrDefault(x => x.ZoneId == zone_id);
        internal virtual Endpoint? FindEndpoint(Sooid endpoint_id) => (Endpoint?)_module.Endpoints.FirstOrDefault(x => x.EndpointId == endpoint_id);
        internal virtual ZoneDisplayImpl.LocalEndpoint? FindLocalEndpoint(Sooid endpoint_id)
        {
            Endpoint? ep = FindEndpoint(endpoint_id);
            // The zone id is null and the endpoint count is 0 when the endpoint has no zone.
            if (ep != null)
                return new ZoneDisplayImpl.LocalEndpoint(ep.EndpointId, ep.Zone?.ZoneId, ep.Zone?.Endpoints.Count ?? 0);
            return null;
        }

        // Extracts the display key (everything after the last ':') from a unique ID.
        internal static string DeriveDisplayKey(string uniqueId)
        {
            // Worked example: "svc:disp1" gives "disp1", and a string with no colon comes back
            // unchanged.
            int idx = uniqueId.LastIndexOf(':');
            return idx >= 0 ? uniqueId.Substring(idx + 1) : uniqueId;
        }

        /// <summary>
        /// The match is not symmetric because only the first argument is reduced. "svc:disp1"
        /// matches "disp1" but not "x:disp1".
        /// </summary>
        internal static bool IsCrossLinkMatch(string serviceUniqueId, string transportUniqueId)
            => DeriveDisplayKey(serviceUniqueId) == transportUniqueId;

        internal readonly struct ReseedEntry
        {
            public readonly IZoneDisplay Backend;
            public readonly IZoneDisplay? LinkedServiceDisplay;

            public ReseedEntry(IZoneDisplay backend, IZoneDisplay? linkedServiceDisplay)
            {
                Backend = backend;
                LinkedServiceDisplay = linkedServiceDisplay;
            }
        }

        /// <summary>
        /// Gathers the IServiceZoneDisplay instances from both the backend and the linked slots, in
        /// first-seen order, with duplicates by equality kept once. Other displays are skipped.
        /// </summary>
        internal static List<IZoneDisplay> SelectServiceDisplaysForReseed(
            IEnumerable<ReseedEntry> entries)
        {
            List<IZoneDisplay> displays = new();
            foreach (ReseedEntry entry in entries)
            {
                if (entry.Backend is BaseIServiceZoneDisplay && !displays.Contains(entry.Backend))
                    displays.Add(entry.Backend);
                if (entry.LinkedServiceDisplay is BaseIServiceZoneDisplay && !displays.Contains(entry.LinkedServiceDisplay))
                    displays.Add(entry.LinkedServiceDisplay);
            }
            return displays;
        }

        internal void Register(BaseIZoneDisplay backend)
        {
            // Only wrappers that have a TransporterChanged callback can absorb the new backend.
            // The first match attaches it and returns, so no separate wrapper is created.
            foreach (ZoneDisplayImpl d in _displays)
            {
                if (d.TransporterChanged != null && IsCrossLinkMatch(backend.UniqueId, d.Backend.UniqueId))
                {
                    Log.WriteInfo("Zone display registered (linked to existing transporter): " + backend);
                    d.LinkedServiceDisplay = backend;
                    d.TransporterChanged(backend);
                    return;
                }
            }
            Log.WriteInfo("Zone display registered: " + backend);
            _displays.Add(new ZoneDisplayImpl(this, backend, null));
        }

        internal void Register(BaseIZoneDisplay backend, Action<BaseIZoneDisplay> zoneDisplayServiceRegisteredCallback)
        {
            Log.WriteInfo("Zone display with transporter support registered: " + backend);
            // The new wrapper is always added before the search, so the ReferenceEquals check
            // below is what keeps it from matching itself.
            ZoneDisplayImpl zd = new ZoneDisplayImpl(this, backend, zoneDisplayServiceRegisteredCallback);
            _displays.Add(zd);

            // Cross-link against existing caller-display entries
            ZoneDisplayImpl? existingServiceDisplay = null;
            foreach (ZoneDisplayImpl d in _displays)
            {
                if (!ReferenceEquals(d.Backend, backend) && IsCrossLinkMatch(d.Backend.UniqueId, backend.UniqueId))
                {
                    existingServiceDisplay = d;
                    break;
                }
            }

            if (existingServiceDisplay != null)
            {
                Log.WriteInfo("Zone display with transporter support linked to existing service display: " + existingServiceDisplay.Backend);
                zd.LinkedServiceDisplay = existingServiceDisplay.Backend;
                // The plain wrapper is handed over: its backend becomes the linked display and the
                // callback hears of it. The wrapper is then removed and disposed, after the loop
                // has broken, so the list is never changed during enumeration.
                zoneDisplayServiceRegisteredCallback(existingServiceDisplay.Backend);
                _displays.Remove(existingServiceDisplay);
                existingServiceDisplay.Dispose();
            }
        }

        /// <summary>
        /// Matches on the full UniqueId equal to display_unique_id, not on the key rule, and links
        /// every matching transporter wrapper rather than just the first.
        /// </summary>
        internal void RegisterZoneDisplayServiceDisplay(BaseIZoneDisplay zoneDisplayServiceDisplay, string display_unique_id)
        {
            Log.WriteInfo("ZoneDisplayService display registered: " + zoneDisplayServiceDisplay.UniqueId);
            foreach (ZoneDisplayImpl d in ZoneDisplays)
            {
                if (d.Backend.UniqueId == display_unique_id && d.TransporterChanged != null)
                {
                    d.LinkedServiceDisplay = zoneDisplayServiceDisplay;
                    d.TransporterChanged(zoneDisplayServiceDisplay);
                }
            }
        }

        internal void Unregister(BaseIZoneDisplay backend)
        {
            Log.WriteInfo("Zone display unregistered: " + backend);
            foreach (ZoneDisplayImpl d in _displays)
            {
                // Transporter wrappers linked to this backend are unlinked and told with null
                // before any wrapper is removed.
                if (ReferenceEquals(d.LinkedServiceDisplay, backend) && d.TransporterChanged != null)
                {
                    d.LinkedServiceDisplay = null;
                    d.TransporterChanged(null);
                }
            }
            // Disposal runs inside the predicate, so only wrappers that own this backend are
            // disposed as they are removed.
            _displays.RemoveAll(x =>
            {
                ZoneDisplayImpl zd = (ZoneDisplayImpl)x;
                if (!ReferenceEquals(zd.Backend, backend))
                    return false;
                zd.Dispose();
                return true;
            });
        }

        internal void OnThreadExit()
        {
            // Passes thread exit on to each wrapper without removing any.
            foreach (ZoneDisplay zd in _displays)
            {
                ((ZoneDisplayImpl)zd).OnThreadExit();
            }
        }

        internal List<BaseIZoneDisplay> CollectServiceDisplaysForReseed()
            => SelectServiceDisplaysForReseed(ZoneDisplays.Select(zd => new ReseedEntry(zd.Backend, zd.LinkedServiceDisplay)));

        public void Dispose()
        {
            // Each wrapper is disposed before the list is cleared, so no wrapper is dropped
            // undisposed.
            foreach (ZoneDisplay d in _displays)
            {
                ((ZoneDisplayImpl)d).Dispose();
            }
            _displays.Clear();
        }
    }
}
