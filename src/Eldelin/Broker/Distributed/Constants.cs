/*
 * Holds the remoting protocol constants and works out the version, strictness and hash values for
 * this process. ProtocolVersion and StrictVersionChecking read command-line switches. ProtocolHash
 * loads a version field from an assembly found on the resource search paths and caches the result
 * under a lock.
 */
using Base;
using System;
using System.Reflection;

namespace Eldelin.Broker.Distributed
{
    public static class Constants
    {
        public static string ProtocolVersion
        {
            get
            {
                // A "protocol" command-line value overrides the built-in version, and without one
                // CurrentProtocolVersion is returned.
                var pv = 
                    Zalsabex.CommandLine.Get("protocol") ??
                    CurrentProtocolVersion;

                return pv;
            }
        }

        private static bool? __strictversionchecking;
        public static bool StrictVersionChecking
        {
            get
            {
                // Worked out on first read and cached: strict only in a dev environment when
                // "nonstrict" is not set to true.
                if (__strictversionchecking == null)
                    __strictversionchecking = Zalsabex.CommandLine.GetBool("nonstrict") != true && Utils.IsDevEnvironment;
                return __strictversionchecking.Value;
            }
        }

        private static object __lock = new object();
        private static bool __versionfailed = false;
        private static string __version;
        public static string ProtocolHash
        {
            get
            {
                lock (__lock)
                {
                    if (__versionfailed == true)
                        return null;
                    if (__version != null)
                        return __version;

                    // Set before the search, so an exception or finding no DLL leaves it true and
                    // every later call returns null without searching again.
                    __versionfailed = true; // in case of exception

                    try
                    {
                        // find a Zalsabex.Broker.Api.Remote.dll in our app path
                        foreach (var path in Utils.ResourceSearchPaths)
                        {
                            var apppath = System.IO.Path.Combine(path, "Zalsabex.Broker.Api.Remote.dll");
                            // Every search path is checked, so when several hold the DLL the last
                            // one loaded sets __version.
                            if (System.IO.File.Exists(apppath))
                            {
                                __version = (string)Assembly.LoadFrom(apppath).GetType("TypeDirectory").GetField("Version").GetValue(null);
                                __versionfailed = false; // success
                                Debug.WriteInfo("[remoting] loaded protocol hash {0} from {1}", __version, apppath);
                            }
                        }

                        // Publishes both values to the device map after the search, whether or not
                        // a DLL was found.
                        DeviceMap.Instance.ChangeMyInfo("protocol_version", CurrentProtocolVersion);
                        DeviceMap.Instance.ChangeMyInfo("protocol_hash", __version);
                    } catch
                    {
                        Debug.WriteWarning("[remoting] failed to load protocol hash");
                    }
                    return __version;
                }
            }
        }

        public static readonly Guid BrokerObject = new Guid("{846ED3BC-A378-11E1-B272-5B4A6188709B}");

        public const bool V2ProtocolBitDefault = true;
        public const bool V2ProtocolBitRemoteDefault = true;

        public const string CurrentProtocolVersion = "28";
    }
}
