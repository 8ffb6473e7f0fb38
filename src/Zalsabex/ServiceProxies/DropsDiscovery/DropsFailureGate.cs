/*
 * Tracks failing routes so that repeated failures are logged once per window. A route's first
 * failure logs. Later failures with the same signature are only counted until the rearm time
 * passes or the signature changes. A success removes the route. Each method locks the route
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex.ServiceProxies.DropsDiscovery
{
    public sealed class DropsFailureGate
    {
        public static readonly TimeSpan DefaultRearm = TimeSpan.FromMinutes( 15 );

        readonly TimeSpan _rearm;

        /// <summary>
        /// The signature last logged, how many failures were held back since, and when the last log
        /// happened.
        /// </summary>
        sealed class RouteState
        {
            public string Signature;
            public int Suppressed;
            public DateTime LastLogged;
        }

        readonly Dictionary<string, RouteState> _routes = new Dictionary<string, RouteState>( StringComparer.Ordinal );

        public DropsFailureGate( TimeSpan? rearm = null )
            => _rearm = rearm ?? DefaultRearm;

        public bool ShouldLog( string route, string signature, DateTime nowutc, out int suppressed )
        {
            lock( _routes )
            {
                if( !_routes.TryGetValue( route, out var rs ) )
                {
                    _routes[route] = new RouteState { Signature = signature, Suppressed = 0, LastLogged = nowutc };
                    suppressed = 0;
                    return true;
                }

                // A changed signature or an elapsed window logs again and returns the count held
                // back since. With the 15-minute default, same-signature failures at 0, 1 and 2
                // minutes give true, false, false, and one at 16 minutes gives true with 2.
                if( !string.Equals( rs.Signature, signature, StringComparison.Ordinal )
                    || ( nowutc - rs.LastLogged ) >= _rearm )
                {
                    suppressed = rs.Suppressed;
                    rs.Signature = signature;
                    rs.Suppressed = 0;
                    rs.LastLogged = nowutc;
                    return true;
                }

                rs.Suppressed++;
                suppressed = rs.Suppressed;
                return false;
            }
        }

        /// <summary>
        /// True only when the route had a record; after removal, its next failure logs at once.
        /// </summary>
        public bool NoteSuccess( string route, out int suppressed )
        {
            lock( _routes )
            {
                if( !_routes.TryGetValue( route, out var rs ) )
                {
                    suppressed = 0;
                    return false;
                }
                suppressed = rs.Suppressed;
                _routes.Remove( route );
                return true;
            }
        }
        public bool IsFailing( string route )
        {
            lock( _routes )
                return _routes.ContainsKey( route );
        }
    }
}
