/*
 * Holds protocol constants for the broker and computes values that depend on the command line and
 * the environment. ProtocolVersion reads a "protocol" command-line override on every access and
 * otherwise falls back to CurrentProtocolVersion. StrictVersionChecking is worked out once and
 * cached. ProtocolHash runs under a lock. It finds the remote API assembly in the resource search
 * paths, reads its static TypeDirectory.Version field by reflection and caches that value. It then
 * publishes the version and the hash into this device's DeviceMap info.
 */
using System;
using System.IO;
using System.Reflection;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Utils;
using Eldelin;

namespace Zalsabex.Broker.Distributed
{
    public static class Constants
    {
        public static readonly Guid BrokerObject = new Guid("846ED3BC-A378-11E1-B272-5B4A6188709B");

        public const bool V2ProtocolBitDefault       = true;
        public const bool V2ProtocolBitRemoteDefault = true;

        public const string CurrentProtocolVersion = "28";

        public static string ProtocolVersion
        {
            get
            {
                // Null means no override, so the compiled-in version is used; any non-null value
                // is returned as given, with no check.
                var args = CommandLine.Get("protocol");
                return (args != null) ? args : CurrentProtocolVersion;
            }
        }

        /// <summary>
        /// Null until the first read; after that it keeps the first answer, so later command-line
        /// or environment changes are never seen.
        /// </summary>
        private static bool? __strictversionchecking;

        public static bool StrictVersionChecking
        {
            get
            {
                if (! __strictversionchecking.HasValue ) {
                    // Strict only when the process runs in a dev environment and "nonstrict" was
                    // not passed; a non-dev environment is never strict.
                    __strictversionchecking = (!CommandLine.GetBool("nonstrict") && AppEnvironment.IsDevEnvironment);
                }

                return __strictversionchecking.Value;
            }
        }

        private static object __lock = new object();
        /// <summary>
        /// Once true, every later read returns null at once without searching again.
        /// </summary>
        private static bool __versionfailed;
        private static string __version;
        public static string ProtocolHash
        {
            get
            {
                lock (__lock) {
                    if (__versionfailed) {
                        return null;
                    }

                    if (__version != null) {
                        return __version;
                    }

                    // Set before the search so that no dll found, or an exception before a match,
                    // leaves the failure latched; a successful load clears it.
                    __versionfailed = true;
                    try {
                        // The loop does not stop at a match: each dll found is loaded, and the
                        // Version of the last one wins.
                        foreach (var path in AppEnvironment.ResourceSearchPaths) {
                            var dll = Path.Combine(path, "Zalsabex.Broker.Api.Remote.dll");
                            if (File.Exists(dll)) {
                               var assembly = Assembly.LoadFrom(dll);
                               var directoryType = assembly.GetType("TypeDirectory");
                               var getVersion = directoryType.GetField("Version");
                               __version = (string)getVersion.GetValue(null);
                               __versionfailed = false;
                               Eldelin.Debug.WriteInfo("[remoting] loaded protocol hash {0} from {1}", __version, dll);
                            }
                        }

                        // Runs even when no dll was found, in which case the hash is published as
                        // null.
                        DeviceMap.Instance.ChangeMyInfo("protocol_version", CurrentProtocolVersion);
                        DeviceMap.Instance.ChangeMyInfo("protocol_hash", __version);
                    }
                    catch {
                        Eldelin.Debug.WriteWarning("[remoting] failed to load protocol hash");
                    }

                    return __version;
                }
            }
        }
    }
}
