/*
 * Builds the core row that records which UTC offset to report and where that offset came from.
 * CreateForCurrentCore reads a client offset from the Eldelin registry and a zone name from a
 * file, and passes them to Create together with the machine zone and the current UTC time. Any
 * failure in either read is logged and swallowed, so that input simply becomes null. Create picks
 * the offset by priority, labels its source, and maps the machine zone's id to an IANA id through
 * ResolveIanaTimeZoneId. The zone lookups turn a missing or unknown zone into null rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Eldelin;

namespace Zalsabex.Broker.Music
{
    internal static class YearInSoundCoreRowFactory
    {
        /// <summary>
        /// Registry value holding the client's offset from UTC, read as a double; Create treats it
        /// as minutes.
        /// </summary>
        private const string ClientOffsetRegistryKey = "local_time_offset_from_utc";
        /// <summary>
        /// Text file whose trimmed contents name a zone; a missing or blank file yields no zone.
        /// </summary>
        private const string ZalsabexOsTimezonePath = "/zalsabex/data/MachineSettings/system/timezone";

        /// <summary>
        /// Gathers the live inputs (registry offset, ZalsabexOS zone file, machine zone, current UTC
        /// time) and hands them to Create, so Create itself stays testable with fixed values.
        /// </summary>
        public static YearInSoundCoreRow CreateForCurrentCore(
               string user_id, Guid broker_id, string core_version, string platform, string os,
               string upload_reason, IEnumerable<YearInSoundProfileRow> profiles,
               string content_preferences)
        {
            // Stays null when the value is absent or the read throws, so Create falls back to the
            // zone file or the machine zone.
            double? client_offset = null;
            try
            {
                EldelinRegistry registry = new EldelinRegistry("Core", ClientOffsetRegistryKey);
                if (registry.Exists)
                    client_offset = registry.Double;
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a failed registry read never stops the
                // row from being built.
                Log.WriteError("[yearinsound] failed to read local time offset from registry: " + ex);
            }

            string roonos_zone = _ReadZalsabexOsZone();
            return Create(user_id, broker_id, core_version, platform, os, upload_reason, profiles,
                      client_offset, roonos_zone, TimeZoneInfo.Local, DateTime.UtcNow, content_preferences);
        }

        /// <summary>
        /// Picks the offset in priority order: a finite client offset, else the ZalsabexOS zone if
        /// it resolves, else local_zone. Example: no client value, zone file holds a zone whose
        /// current offset is +1 hour, so offset_minutes is 60 and source is "roonos".
        /// </summary>
        internal static YearInSoundCoreRow Create(
               string user_id, Guid broker_id, string core_version, string platform, string os,
               string upload_reason, IEnumerable<YearInSoundProfileRow> profiles,
               double? client_offset_minutes, string roonos_zone, TimeZoneInfo local_zone,
               DateTime utc_now, string content_preferences = null)
        {
            // local_zone is the last fallback for the offset and the only source of the reported
            // zone ids, so it is required.
            if (local_zone == null)
                throw new ArgumentNullException("local_zone");

            // NaN and infinities count as no client value, so a corrupt registry double falls back
            // to a zone instead of reaching the row.
            bool has_client = client_offset_minutes.HasValue &&
                              !double.IsNaN(client_offset_minutes.Value) &&
                              !double.IsInfinity(client_offset_minutes.Value);

            TimeZoneInfo roonos_zone_info = _ResolveZalsabexOsTimeZone(roonos_zone);
            // The ZalsabexOS zone is used only when there is no usable client offset and the name
            // from the file resolved to a zone on this machine.
            TimeZoneInfo offset_zone =
                !has_client && roonos_zone_info != null ? roonos_zone_info : local_zone;
            // A zone's offset is taken at utc_now, so daylight saving is reflected; a zone at
            // UTC+1 in winter and UTC+2 in summer gives 60 or 120.
            double offset_minutes = has_client
                ? client_offset_minutes.Value
                : offset_zone.GetUtcOffset(_AsUtc(utc_now)).TotalMinutes;
            // The label follows the same priority as the offset, so it always names whichever
            // input actually produced offset_minutes.
            string source = has_client ? "client" :
                            roonos_zone_info != null ? "roonos" : "core_local";
            // The IANA id always comes from local_zone, even when the offset came from the client
            // or the ZalsabexOS zone.
            string iana_time_zone_id = ResolveIanaTimeZoneId(
                    local_zone.Id, System.Runtime.InteropServices.RuntimeInformation
                        .IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows));
            // The raw zone-file name and local_zone.Id are passed to the row beside the chosen
            // offset, even when neither was used for it.
            return new YearInSoundCoreRow(
                    user_id, broker_id, core_version, platform, os, offset_minutes,
                    iana_time_zone_id, source, roonos_zone, local_zone.Id,
                    upload_reason, profiles, content_preferences);
        }

        /// <summary>
        /// Returns an IANA id for the machine zone, or null. On Windows the id is converted from a
        /// Windows id. Elsewhere the id is kept only if .NET can map it to a Windows id or can load
        /// it as a system zone. Example: on Linux "Europe/Berlin" converts and comes back
        /// unchanged.
        /// </summary>
        internal static string ResolveIanaTimeZoneId(string local_zone_id, bool is_windows)
        {
            if (string.IsNullOrWhiteSpace(local_zone_id))
                return null;

            if (is_windows)
            {
                // An unmapped Windows id gives null rather than the Windows id itself.
                if (!TimeZoneInfo.TryConvertWindowsIdToIanaId(local_zone_id, out string iana_id))
                    return null;
                return iana_id;
            }
            else
            {
                // The literal id "Local" yields null rather than being passed through.
                if (local_zone_id == "Local")
                    return null;
                // Ids that convert are returned as given; the converted Windows id is discarded.
                if (TimeZoneInfo.TryConvertIanaIdToWindowsId(local_zone_id, out _))
                    return local_zone_id;
                try
                {
                    // Fallback for ids with no Windows mapping: the id counts only if the system
                    // can load the zone, and the loaded zone's Id is what is returned.
                    return TimeZoneInfo.FindSystemTimeZoneById(local_zone_id).Id;
                }
                catch (TimeZoneNotFoundException)
                {
                    return null;
                }
                catch (InvalidTimeZoneException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Turns the zone-file name into a TimeZoneInfo, or null when it is blank, not found or
        /// invalid, which makes Create skip this zone.
        /// </summary>
        private static TimeZoneInfo _ResolveZalsabexOsTimeZone(string roonos_zone)
        {
            if (string.IsNullOrWhiteSpace(roonos_zone))
                return null;

            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(roonos_zone);
            }
            catch (TimeZoneNotFoundException)
            {
                return null;
            }
            catch (InvalidTimeZoneException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the trimmed file contents as a zone name, or null when the file is missing,
        /// blank or unreadable; read errors are logged.
        /// </summary>
        private static string _ReadZalsabexOsZone()
        {
            try
            {
                if (!File.Exists(ZalsabexOsTimezonePath))
                    return null;

                string timezone = File.ReadAllText(ZalsabexOsTimezonePath).Trim();
                return string.IsNullOrEmpty(timezone) ? null : timezone;
            }
            catch (Exception ex)
            {
                Log.WriteError("[yearinsound] failed to read ZalsabexOS time zone: " + ex);
                return null;
            }
        }

        private static DateTime _AsUtc(DateTime value)
        {
            // Local and Utc values are converted to UTC. An Unspecified value is relabelled as UTC
            // without shifting its ticks. Example: Unspecified 12:00 stays 12:00 UTC, whereas
            // ToUniversalTime would treat it as local time.
            return value.Kind != DateTimeKind.Unspecified ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }
    }
}
