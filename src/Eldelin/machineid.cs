using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using static Zalsabex.AppEnvironmentAccess;

using Base;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.JSONExtensions;

namespace Eldelin {
    public static class IpAddressUtils {

        public static IPAddress Normalize(IPAddress addr) {
            return addr.IsIPv4MappedToIPv6 ? addr.MapToIPv4() : addr;
        }

        public static bool IsLoopback(this IPAddress addr) {
            return addr != null && IPAddress.IsLoopback(Normalize(addr));
        }

        // RFC1918 (v4) + ULA fc00::/7 (v6). Do NOT use IPAddress.IsSiteLocal — that
        // method is deprecated and returns false for fc00::/7 (https://github.com/dotnet/runtime/issues/28885).
        public static bool IsPrivateLan(this IPAddress addr) {
            if (addr == null) return false;
            var n = Normalize(addr);
            byte[] b = n.GetAddressBytes();
            if (n.AddressFamily == AddressFamily.InterNetwork) {
                if (b[0] == 10) return true;
                if (b[0] == 172 && b[1] >= 16 && b[1] <= 31) return true;
                if (b[0] == 192 && b[1] == 168) return true;
                return false;
            }
            if (n.AddressFamily == AddressFamily.InterNetworkV6) {
                // The mask 0xfe keeps the top seven bits, so both fc and fd prefixes match
                // fc00::/7.
                return (b[0] & 0xfe) == 0xfc;
            }
            return false;
        }

        public static bool IsIPv4LinkLocal(this IPAddress addr) {
            if (addr == null) return false;
            var n = Normalize(addr);
            if (n.AddressFamily != AddressFamily.InterNetwork) return false;
            byte[] b = n.GetAddressBytes();
            return b[0] == 169 && b[1] == 254;
        }
    }
}


namespace Eldelin
{
    static public class MachineId
    {
        static private object _lock = new object();

        static bool _didinit = false;
        static Guid? _machineid = null;
        /// <summary>
        /// Set only when the stored identifier turned out to be blacklisted; otherwise it stays
        /// null.
        /// </summary>
        static Guid? _lastmachineid = null; // the last stored machine-id, _if_ we applied a blacklist
        static HashSet<Guid> blacklistedMachineIdGuids = null;
        static List<string> allInterfaceGuidStrings = new List<string>();
        static Guid? _osguid = null;

        static bool _checkedForBlacklistArgument = false;
        
        public static void DEBUG(string s) {
        }
        public static void WARNING(string s) {
        }
        
        // Retrieves loaded/cached value IF we discarded it due to a blacklist.
        public static Guid? GetLastMachineId()
        {
            lock(_lock) {
                if (!_didinit) {
                    // Initialisation runs once under the lock; later calls return the stored
                    // result without re-reading any source.
                    GetOrGenerateMachineId();
                    _didinit = true;
                }
                return _lastmachineid;
            }
            
        }
        
        public static Guid GetMachineId() {
            lock(_lock) {
                if (!_didinit) {
                    GetOrGenerateMachineId();
                    _didinit = true;
                }
                // After initialisation _machineid always has a value, because the last resort
                // generates a new GUID.
                return _machineid.Value;
            }
        }
        
        // returns a list of non-blacklisted interface address strings
        public static List<string> GetAllInterfaceIds() {
            lock(_lock) {
                // The list is filled on first use by enumerating interfaces; it is returned
                // outside the lock, so callers share the live list.
                if (allInterfaceGuidStrings.Count == 0) {
                    GetPhysicalAddressGuid();
                }
            }
            return allInterfaceGuidStrings;
        }
        
        /// <summary>
        /// The static constructor applies command-line overrides before any lookup. An override
        /// that is not a GUID is hashed into one, so any string gives a stable id.
        /// </summary>
        static MachineId() {
            string overridestr = CommandLine.Get("overridemachineid");

            // some support flags for debugging:
            if (CommandLine.Get("savemachineidaddress") != null) {
                SaveLastAddressOrGUIDString(GetPhysicalAddress());
            }
            if (CommandLine.Get("forcemachineidaddress") != null) {
                // This is applied before the override, so overridemachineid wins when both are
                // given.
                _machineid = GetPhysicalAddressGuid();
            }
            
            if (overridestr != null) {
                _machineid = null;
                try {
                    _machineid = Guid.Parse(overridestr);
                } catch (Exception ex) {
                    DEBUG($"Cannot parse override string as GUID: {overridestr}. Using as string instead. Exception: {ex}");
                }
                if (!_machineid.HasValue) {
                    _machineid = Zalsabex.StringHash.StringToGuid(overridestr);
                }
            }

            // Registers the prefixes that include zalsabex.base.machine_id_blacklist, read in
            // BlacklistedGuids.
            Bits.AddRequestPrefix("zalsabex.base.");
            Bits.AddRequestPrefix("zalsabex.internet_discovery.");
        }

        static Guid GetOrGenerateMachineId()
        {

            // The machine ID may exist in cache already, though the ID may also be blacklisted.
            if (_machineid == null || MachineIdIsBlacklisted(_machineid)) {
                string physaddr_cachestring = GetLastAddressOrGUIDString();
                if (!String.IsNullOrEmpty(physaddr_cachestring)) {
                    DEBUG("Retrieved cached string: " + physaddr_cachestring);
                    Guid tryguid;
                    if (Guid.TryParse(physaddr_cachestring, out tryguid)) {
                        DEBUG("Found cached GUID: " + physaddr_cachestring);
                        _machineid = tryguid;
                    }
                    else {
                        WARNING("Failed to parse " + physaddr_cachestring + " as GUID. Parsing as physical address.");
                        // It's not a GUID -- it must be a MAC address or something, so we should at minimum GUID-ize it.
                        _machineid = Zalsabex.StringHash.StringToGuid(physaddr_cachestring);
                    }
                    // Save the cached string for future reference.
                    if (MachineIdIsBlacklisted(_machineid)) {
                        _lastmachineid = _machineid;
                    }
                }
            }
            
            // After we've retrieved and checked a saved cache string, we create or retrieve one in other ways if that's not a good result.
            // If we haven't gotten a good ID from the cache, we see if one is available from the OS.
            _osguid = MachineIdentity.GetOSIdentifier();
            if (_osguid.HasValue) {
                DEBUG($"Found viable OS ID: {_osguid}");
            }
            if (_machineid == null || MachineIdIsBlacklisted(_machineid)) {
                _machineid = _osguid;
            }
            
            // If we _still_ don't have a working ID, we attempt to find and generate a machine ID from available physical addresses
            if (_machineid == null || MachineIdIsBlacklisted(_machineid)) {
                _machineid = GetPhysicalAddressGuid();
                if (_machineid.HasValue) {
                    DEBUG($"Found viable address-based ID: {_machineid}");
                }
            }
            
            // if everything else fails, generate a new GUID.
            if (_machineid == null || MachineIdIsBlacklisted(_machineid)) {
                _machineid = Guid.NewGuid();
                if (_machineid.HasValue) {
                    DEBUG($"Generated ID: {_machineid}");
                }
            }

            DEBUG($"Final machine ID: {_machineid}");
            
            // Whatever was chosen is written back, so the next start takes it from the stored
            // string.
            SaveLastGUID(_machineid.Value);
            return _machineid.Value;
        }
        
        static void ParseGuidFromCommandLineOptionAndAddToBlacklist(string options) {
            if (options != null) {
                // A comma-separated list adds each entry; entries that fail to parse are logged
                // and skipped.
                if (options.Contains(',')) {
                    string[] option_strings = options.Split(',');
                    foreach (string s in option_strings) {
                        ParseGuidFromStringAndAddToBlacklist(s);
                    }
                }
                else {
                    ParseGuidFromStringAndAddToBlacklist(options);
                }
            }
        }
        
        static void ParseGuidFromStringAndAddToBlacklist(string blacklist_id) {
            if (blacklist_id != null) {
                Guid tryblacklist;
                if (Guid.TryParse(blacklist_id, out tryblacklist)) {
                    blacklistedMachineIdGuids.Add(tryblacklist);
                }
                else {
                    WARNING($"Cannot parse blacklisted id from string: {blacklist_id}");
                }
            }
        }
        
        // Create or retrieve the _blacklistedMachineIdGuids structure,
        // load it from the machine_id_blacklist file in startup, and
        // otherwise ensure it's available and up to date in general so it can be
        // checked at later.
        static HashSet<Guid> BlacklistedGuids()
        {
            // might as well do a quick check to return the most common case --
            // the one where the built-in blacklist architecture has been set up.
            if (blacklistedMachineIdGuids != null) {
                // The set is built once. The command-line list and Bits are read only on the first
                // call, so later Bits changes are not picked up.
                return blacklistedMachineIdGuids;
            }
            if (blacklistedMachineIdGuids == null) {
                blacklistedMachineIdGuids = new HashSet<Guid>();
            }
            // Only ParseGuidFromCommandLineOptionAndAddToBlacklist if we haven't already done so.
            if (!_checkedForBlacklistArgument) {
                ParseGuidFromCommandLineOptionAndAddToBlacklist(CommandLine.Get("blacklistmachineid"));
                _checkedForBlacklistArgument = true;
            }
            JDictionary blacklist_bits = Bits.Get("zalsabex.base.machine_id_blacklist").GetJDictionary(null);
            if (blacklist_bits == null) {
                WARNING($"unable to find bits for `zalsabex.base.machine_id_blacklist`");
            }
            JList blacklist_jobj = blacklist_bits?.GetOptList("blacklist");
            if (blacklist_jobj != null) {
                foreach (object it in blacklist_jobj) {
                    if (it is JDictionary id_dict) {
                        string maybe_id = id_dict.GetOptString("machine_id");
                        if (maybe_id != null) {
                            ParseGuidFromStringAndAddToBlacklist(maybe_id);
                        }
                        else {
                            WARNING($"invalid blacklist entry '{it}'. Expected 'machine_id' property.");
                        }
                    }
                    else {
                        WARNING($"invalid blacklist entry '{it}'. Expected JSON object.");
                    }
                }
            } else {
                WARNING($"unable to parse JSON property, 'blacklist'.");
            }
            
            return blacklistedMachineIdGuids;
        }

        // Certain machine-ids on some devices are fixed and unchanging,
        // and therefore unreliable. Callers should check whether a
        // given machine id is black-listed.
        // The null case looks backwards because we should always prefer a new GUID generation if the given id is null.
        static bool MachineIdIsBlacklisted(Guid? id)
        {
            // A missing id counts as not blacklisted, so callers fall through to the next source
            // by their own null check.
            if (!id.HasValue) return false;
            Guid id_value = id.Value;
            bool IsBlacklisted = BlacklistedGuids().Contains(id_value);
            if (IsBlacklisted) {
                DEBUG($"Skipping blacklisted GUID: {id_value}");
            }
            return IsBlacklisted;
        }

        static Guid? GetPhysicalAddressGuid() {
            string physaddr = GetPhysicalAddress();
            if (physaddr!=null) {
                return Zalsabex.StringHash.StringToGuid(physaddr);
            }
            return null;
        }

        static string GetPhysicalAddress() {
            string p = null;
            // The Physical Address algorithm goes through all available network interface physical addresses.
            if (p == null) {
                string last_valid = null;
                // Every non-blacklisted address is added to allInterfaceGuidStrings. The last one
                // enumerated is returned, or null if all are blacklisted or none exist.
                foreach (string maybe_str in MachineIdentity.GetPhysicalAddresses()) {
                    p = maybe_str;
                    Guid guid_candidate = Zalsabex.StringHash.StringToGuid(p);
                    DEBUG($"GetPhysicalAddress: Found address GUID: {guid_candidate}");
                    // Don't bother with blacklisted ids:
                    if (MachineIdIsBlacklisted(guid_candidate)) {
                        p = null;
                    }
                    else {
                        last_valid = p;
                        // Repeated calls append again, so the list can hold duplicates.
                        allInterfaceGuidStrings.Add(p);
                    }
                }
                if (last_valid != null) {
                    p = last_valid;
                }
            }
            return p;
        }
       
        // If the OS identifier fails, we return the most recently stored physical address if if exists.
        // otherwise, we retrieve the physical address from the system as the last possible fallback before generating a new GUID.
        static string GetLastAddressOrGUIDString() {
            string maybe_guidstr = MachineIdentity.ReadStoredIdentifier();
            // With no stored identifier the current interface address is used, which the caller
            // then hashes into a GUID.
            return maybe_guidstr ?? GetPhysicalAddress();
        }
        
        static void SaveLastGUID(Guid guid)
        {
            SaveLastAddressOrGUIDString(guid.ToString());
        }

        static void SaveLastAddressOrGUIDString(string addressOrGuid) {
            DEBUG("Caching string: " + addressOrGuid);
            MachineIdentity.WriteStoredIdentifier(addressOrGuid);
        }
    }
}
