/*
 * Builds a zone player for a set of endpoints and decides whether two endpoints may be grouped.
 * Create requires every endpoint to share one type. It picks the matching player class and passes
 * each endpoint's integration cast to that player's concrete type. CanLink first rejects
 * machine-private endpoints, then allows only a fixed list of same-type pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Zalsabex.Concurrency;

using Broker = Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
    public static class ZonePlayerFactory
    {
        public static ZonePlayer Create(State state, IEnumerable<Endpoint> endpoints) {
            // An empty set is rejected. The sequence is enumerated many times here and again later
            // through the lazy Select projections, so callers should pass a collection that can be
            // re-enumerated.
            if(!endpoints.Any()) { throw new ArgumentException("endpoints"); }

            // The checks run in order and the first type shared by all endpoints wins, so a mix of
            // types reaches the final NotSupportedException. The integration casts are lazy and
            // run only when the player enumerates the sequence.
            if(endpoints.All((x) => x.Type==Zalsabex.Broker.Api.EndpointType.Linn)) { return new SongcastDirectZonePlayer(state, endpoints, endpoints.Select((x) => ((SongcastDirectEndpointIntegration)x.EndpointIntegration).Device)); }
            // AirPlay is tested twice. The legacy player is used only when every endpoint carries
            // the legacy integration, and any other all-AirPlay set falls to the next check.
            if(endpoints.All((x) => x.Type==Zalsabex.Broker.Api.EndpointType.AirPlay) && endpoints.All((x) => x.EndpointIntegration is LegacyAirPlay.AirPlayEndpointIntegration)) { return new LegacyAirPlay.AirPlayZonePlayer(state, endpoints, endpoints.Select((x) => (LegacyAirPlay.AirPlayEndpointIntegration)x.EndpointIntegration)); }
            if(endpoints.All((x) => x.Type==Zalsabex.Broker.Api.EndpointType.AirPlay)) { return new AirPlayZonePlayer(state, endpoints, endpoints.Select((x) => (AirPlayEndpointIntegration)x.EndpointIntegration)); }
            if(endpoints.All((x) => x.Type==Zalsabex.Broker.Api.EndpointType.Welratra)) { return new WelratraZonePlayer(state, endpoints, endpoints.Select((x) => (WelratraEndpointIntegration)x.EndpointIntegration)); }
            if(endpoints.All((x) => x.Type==Zalsabex.Broker.Api.EndpointType.Galvelin)) { return new GalvelinZonePlayer(state, endpoints, endpoints.Select((x) => (GalvelinEndpointIntegration)x.EndpointIntegration)); }
            if(endpoints.All((x) => x.Type==Zalsabex.Broker.Api.EndpointType.Squeezebox)) { return new SqueezeboxZonePlayer(state, endpoints, endpoints.Select((x) => (SqueezeboxEndpointIntegration)x.EndpointIntegration)); }
            if(endpoints.All((x) => x.Type==Zalsabex.Broker.Api.EndpointType.HQPlayer)) { return new HQPlayerZonePlayer(state, endpoints, endpoints.Select((x) => (HQPlayerEndpointIntegration)x.EndpointIntegration)); }
            if(endpoints.All((x) => x.Type==Zalsabex.Broker.Api.EndpointType.Raat)) { return new RaatZonePlayer(state, endpoints, endpoints.Select((x) => (RaatEndpointIntegration)x.EndpointIntegration)); }
            if(endpoints.All((x) => x.Type==Zalsabex.Broker.Api.EndpointType.Valbedor)) { return new ValbedorZonePlayer(state, endpoints, endpoints.Select((x) => (ValbedorEndpointIntegration)x.EndpointIntegration)); }
            if(endpoints.All((x) => x.Type==Zalsabex.Broker.Api.EndpointType.Telnorex)) { return new TelnorexZonePlayer(state, endpoints, endpoints.Select((x) => (TelnorexEndpointIntegration)x.EndpointIntegration)); }
            if(endpoints.All((x) => x.Type==Zalsabex.Broker.Api.EndpointType.Cast)) { return new CastZonePlayer(state, endpoints, endpoints.Select((x) => (CastEndpointIntegration)x.EndpointIntegration)); }
            throw new NotSupportedException();
        }

        public static bool CanLink(Zalsabex.Broker.Api.Endpoint a, Zalsabex.Broker.Api.Endpoint b) {
            // Casts the API endpoints to the transport type, so any other implementation causes an
            // InvalidCastException.
            return CanLink((Zalsabex.Broker.Transport.Endpoint)a, (Zalsabex.Broker.Transport.Endpoint)b);
        }

        /// <summary>
        /// Two endpoints can be grouped only if both are public and of the same listed type; Galvelin,
        /// HQPlayer, Telnorex and Cast never group.
        /// </summary>
        public static bool CanLink(Endpoint a, Endpoint b) {
            // A non-null PrivateToMachineId on either side rules the pair out before any type is
            // compared, even when both endpoints have the same type.
            if(a.PrivateToMachineId!=null || b.PrivateToMachineId!=null) { return false; }
            if(a.Type==Zalsabex.Broker.Api.EndpointType.Welratra && b.Type==Zalsabex.Broker.Api.EndpointType.Welratra) { return true; }
            if(a.Type==Zalsabex.Broker.Api.EndpointType.Raat && b.Type==Zalsabex.Broker.Api.EndpointType.Raat) { return true; }
            if(a.Type==Zalsabex.Broker.Api.EndpointType.Squeezebox && b.Type==Zalsabex.Broker.Api.EndpointType.Squeezebox) { return true; }
            if(a.Type==Zalsabex.Broker.Api.EndpointType.Valbedor && b.Type==Zalsabex.Broker.Api.EndpointType.Valbedor) { return true; }
            if(a.Type==Zalsabex.Broker.Api.EndpointType.Linn && b.Type==Zalsabex.Broker.Api.EndpointType.Linn) { return true; }
            if(a.Type==Zalsabex.Broker.Api.EndpointType.AirPlay && b.Type==Zalsabex.Broker.Api.EndpointType.AirPlay) { return true; }
            // Pairs of differing types end here.
            return false;
        }
    }
}
