/*
 * Merges mDNS device IDs that name one physical device under varied suffixes into one dictionary
 * key, and refuses the merge when the ID holds no identity to back it. GetOrAdd asks
 * CollapseIfKnown for the key. That method checks the service type and the hex identity in the
 * first label, computes the stripped form with Collapse, and uses it only when the dictionary
 * already holds it. Otherwise the raw ID keys a fresh entry.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zalsabex.Audio.Mdns
{
    public static class MdnsDeviceIdCollapse
    {
        // Length of the identities that two mDNS service types carry ahead of their display name (see CarriesIdentityBeyondItsName).
        private const int KMacHexDigits       = 12; // _raop._tcp:      MAC + "@" + display name
        private const int KCastUuidHexDigits  = 32; // _googlecast._tcp: bare UUID, no '-'

        /// <summary>
        /// Strips a trailing "-&lt;digit&gt;" from the first label, then every " (&lt;digits&gt;)"
        /// anywhere in the ID. "Kitchen-2._googlecast._tcp.local" and "Kitchen
        /// (3)._googlecast._tcp.local" both become "Kitchen._googlecast._tcp.local".
        /// </summary>
        public static string Collapse(string deviceid)
        {
            if (string.IsNullOrEmpty(deviceid)) return deviceid;
            // Only one digit after the dash is recognised: "Room-12" keeps its suffix, because the
            // character before the last is '1', not '-'.
            var part0 = deviceid.Split('.')[0];
            // Handle Chromecast "-0", "-1", "-2", "-3", "-4" (Google Devices "stereo pair" on Sony TV;
            // also enabling "TV Speakers" vs. only "Speaker" on LG TV) are an indicator that the same physical
            // Cast device appears simultaneously at multiple IPs.  These suffixes will appear on repeated
            // boot playing internet radio ordinarily and then will appear to Zalsabex as a different
            // device from the original.
            if (part0.Length >= 2 &&
                part0[part0.Length - 2] == '-' &&
                char.IsNumber(part0[part0.Length - 1]))
            {
                // Remove "-0", "-1", etc.
                // Reassemble to keep port and domain name: e.g.
                //    "JXGL - Family Room-2 (3)._googlecast._tcp.local:55673"
                // becomes
                //    "JXGL - Family Room (3)._googlecast._tcp.local:55673"
                deviceid = string.Concat(part0.AsSpan(0, part0.Length - 2), deviceid.AsSpan(part0.Length));
            }
            // The pattern needs the leading space, so "Room(3)" is kept. "Room-2 (3)" collapses
            // only to "Room-2": its label ends in ')', so the dash strip above does not apply.
            return Regex.Replace(deviceid, @"\ \(\d+\)", "");
        }
        
        /// <summary>
        /// Nothing here locks, so a caller that shares devices across threads must hold its own
        /// lock around the call, as _GetOrCreateData does.
        /// </summary>
        public static TData GetOrAdd<TData>(IDictionary<string,TData> devices, string deviceid, Func<string,TData> create)
        {
            // This collapse is gated on identity (see CollapseIfKnown); without that gate two
            // identical Chromecast speakers can share one discovery slot.
            deviceid = CollapseIfKnown(deviceid, devices.ContainsKey);
            TData device;
            if (devices.TryGetValue(deviceid, out device))
            {
                return device;
            }
            // create runs only on a miss and receives the key actually stored, which is the raw ID
            // whenever the collapsed form was unknown.
            device = create(deviceid);
            devices[deviceid] = device;
            return device;
        }

        /// <summary>
        /// Collapses a device ID only when the collapsed form names a device we already know. The
        /// strip ("JXGL - Family Room-2 (3)" -> "JXGL - Family Room (3)") is an inference from the
        /// display name that carries no identity, so applied unconditionally it merges every cast
        /// speaker sharing a display name into one discovery slot.
        /// </summary>
        public static string CollapseIfKnown(string deviceid, Func<string, bool> isKnownDevice)
        {
            if (string.IsNullOrEmpty(deviceid)) return deviceid;
            // Null or empty IDs return before this check, so a null predicate throws only for a
            // non-empty ID.
            if (isKnownDevice == null) throw new ArgumentNullException(nameof(isKnownDevice));

            if (!CarriesIdentityBeyondItsName(deviceid)) return deviceid;

            var collapsed = Collapse(deviceid);
            if (collapsed == deviceid) return deviceid;

            return isKnownDevice(collapsed) ? collapsed : deviceid;
        }

        /// <summary>
        /// True only for an mDNS ID that carries real identity beyond its human-readable name, so
        /// a suffix strip down to that name loses something: the cast device's 32-hex-digit record
        /// UUID, or the AirPlay receiver's 12-hex-digit MAC. A name alone carries none.
        /// </summary>
        private static bool CarriesIdentityBeyondItsName(string deviceid)
        {
            // "0123456789ab@Living Room._raop._tcp.local" has '@' at index 12 and a hex, non-zero
            // prefix, so it qualifies. "Living Room._raop._tcp.local" does not qualify, and no
            // other service type ever does.
            var name = deviceid.Split('.')[0];
            if (deviceid.IndexOf("._googlecast._tcp", StringComparison.Ordinal) >= 0)
                return ContainsHexRun(name, KCastUuidHexDigits);
            if (deviceid.IndexOf("._raop._tcp", StringComparison.Ordinal) >= 0)
            {
                // Layout is "<mac>@<display name>": only a MAC prefix makes this an identity.
                if (name.IndexOf('@') != KMacHexDigits) return false;
                var mac = name.AsSpan(0, KMacHexDigits);
                return IsHex(mac) && !IsAllZero(mac);
            }
            return false;
        }

        /// <summary>
        /// Counts consecutive hex digits and resets on any other character, so a UUID written with
        /// dashes (longest run 12) never reaches 32.
        /// </summary>
        private static bool ContainsHexRun(string s, int length)
        {
            var run = 0;
            foreach (var c in s)
            {
                run = IsHexDigit(c) ? run + 1 : 0;
                if (run >= length) return true;
            }
            return false;
        }

        private static bool IsHex(ReadOnlySpan<char> s)
        {
            foreach (var c in s) if (!IsHexDigit(c)) return false;
            // An empty span has no digit to fail on, so the length check is what makes it count as
            // not hex.
            return s.Length > 0;
        }

        private static bool IsHexDigit(char c)
        {
            return (c >= '0' && c <= '9')
                || (c >= 'a' && c <= 'f')
                || (c >= 'A' && c <= 'F');
        }

        // An all-zero MAC identifies no one, so it must not collapse a distinct device into
        // another one sharing its display name.
        private static bool IsAllZero(ReadOnlySpan<char> mac)
        {
            if (mac.Length == 0) return true;
            foreach (var c in mac) if (c != '0') return false;
            return true;
        }
    }
}
