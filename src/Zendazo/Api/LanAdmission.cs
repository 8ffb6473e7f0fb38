using System;
using System.Collections.Generic;
using System.Net;
using Eldelin;

namespace Zendazo.Api
{
    /// <summary>
    /// Source-aware admission for the LAN-exposed REST API (REST_API.md § LAN exposure, F2).
    /// Loopback peers come from this machine and are admitted ungated exactly as before;
    /// a peer off loopback is admitted only when the LAN switch is on AND its source is a
    /// private LAN range or IPv4 link-local (deliberately narrow, see IpAddressUtils.
    /// IsPrivateLan for why the rest of RFC 6890-special space stays refused).
    /// LAN exposure changes who may reach /stream, so an off-loopback browser-shaped
    /// request — an Origin header or a named Host — is refused: the browser must first
    /// fetch a config blob mirroring the bearer token, which on loopback is
    /// SameSite=Strict-protected but on the LAN would hand external JS the credential.
    /// /stream's mint access control is IP-keyed rather than bearer-only (F6), so an
    /// off-loopback admitted peer also gets no CORS response headers (RefusalHeaders.md):
    /// cross-origin script cannot read the /stream handle a LAN peer is permitted to mint.
    /// </summary>
    public static class LanAdmission
    {
        /// <summary>
        /// A peer off the loopback interface. A null RemoteEndPoint does not count as
        /// off loopback and takes the historical loopback path unchanged, as do
        /// loopback peers.
        /// </summary>
        public static bool IsOffLoopback(IPAddress peer) => peer != null && !peer.IsLoopback();

        /// <summary>
        /// The source-aware LAN gate (F2). Loopback is always allowed; any other peer
        /// needs the LAN switch on plus a private/link-local source. The link-local
        /// clause is a tested interface property, not range arithmetic (F1) — changing
        /// it would strand the VPN use case this switch exists to enable (ADR 0011).
        /// </summary>
        public static bool IsSourceAllowed(IPAddress peer, bool lanEnabled)
        {
            // A null peer is not off loopback, so it is admitted here without the LAN switch.
            if (!IsOffLoopback(peer)) return true;
            // Off loopback, both the switch and the address class must hold. With lanEnabled
            // false, every non-loopback peer is refused whatever its range.
            return lanEnabled && (peer.IsPrivateLan() || peer.IsIPv4LinkLocal());
        }

        /// <summary>
        /// Browser-shape refusal for an ADMITTED off-loopback peer (F2). Loopback peers
        /// never trip this. An Origin header or a named Host marks a browser-shaped
        /// request; LAN exposure changes who may reach /stream, so minting stays
        /// bearer/numeric-host only — a browser must fetch the config blob (same-origin,
        /// SameSite-protected for loopback use, but handing external JS the bearer on
        /// the LAN) before it may mint.
        /// </summary>
        public static BrowserRefusal RefuseBrowserShaped(IPAddress peer, string origin, string host)
        {
            // The browser-shape checks run only for off-loopback peers; loopback requests with an
            // Origin or a named Host pass unchanged.
            if (!IsOffLoopback(peer)) return BrowserRefusal.None;
            // Origin is checked before Host, so a request carrying both reports CrossOrigin. An
            // empty Origin header counts as absent.
            if (!string.IsNullOrEmpty(origin)) return BrowserRefusal.CrossOrigin;
            // A missing or empty Host is not numeric, so it is refused as NamedHost.
            if (!AuthRouting.IsNumericHost(host)) return BrowserRefusal.NamedHost;
            return BrowserRefusal.None;
        }

        // The response-header wildcard on the loopback path is an accepted debt
        // (REST_API.md §116, F15), so it is kept byte-identical.
        // Off loopback, minting no longer depends on Bearer, so a wildcard response
        // against an off-loopback peer would let cross-origin script read the /stream
        // handle that peer is permitted to mint. This kills the script-READABLE response;
        // a LAN form/top-level thief still captures the mint URL from history and
        // redeems it within the TTL (F6).
        private static readonly KeyValuePair<string, string>[] NoHeaders = new KeyValuePair<string, string>[0];

        /// <summary>
        /// These shared arrays are returned by reference through IReadOnlyList; callers must not
        /// cast them back and mutate them. Max-Age 86400 lets a browser cache the preflight for one
        /// day.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] LoopbackCorsHeaders = new[]
        {
            new KeyValuePair<string, string>("Access-Control-Allow-Origin", "*"),
            new KeyValuePair<string, string>("Access-Control-Allow-Methods", "GET, POST, OPTIONS"),
            new KeyValuePair<string, string>("Access-Control-Allow-Headers", "Authorization, Content-Type"),
            new KeyValuePair<string, string>("Access-Control-Max-Age", "86400"),
        };

        /// <summary>
        /// The CORS response headers for a peer (RefusalHeaders.md §3.3). Includes
        /// Access-Control-Max-Age for preflight cache. Off-loopback peers get none:
        /// /stream's mint access control is IP-keyed rather than bearer-only (F6), so
        /// the loopback wildcard must not extend to a LAN-admitted peer. Loopback keeps
        /// its accepted debt unchanged (REST_API.md §116, F15).
        /// </summary>
        public static IReadOnlyList<KeyValuePair<string, string>> CorsHeaders(IPAddress peer)
        {
            // The same null-peer rule as IsOffLoopback applies: a null peer gets the loopback
            // wildcard set.
            return IsOffLoopback(peer) ? NoHeaders : LoopbackCorsHeaders;
        }
    }

    /// <summary>
    /// CORS browser-shape refusal for an admitted off-loopback peer (F2).
    /// </summary>
    public enum BrowserRefusal
    {
        /// <summary>No refusal: loopback peer, or an admitted off-loopback request with no browser mark (a sound client).</summary>
        None,
        /// <summary>An Origin header is present — a browser on the LAN. Refused: LAN browser access would hand external JS the bearer from the unauthenticated config blob.</summary>
        CrossOrigin,
        /// <summary>No Origin but a named (non-numeric-IP) Host — possible DNS rebinding, mirroring <see cref="AuthRouting.IsNumericHost"/>.</summary>
        NamedHost,
    }
}
