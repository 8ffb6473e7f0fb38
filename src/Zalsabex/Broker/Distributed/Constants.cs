/*
 * Holds the broker's protocol identity: a fixed version string that a "protocol" command-line
 * value can override, a cached strict-version flag, and a protocol hash read from the remote API
 * assembly. ProtocolHash resolves the hash once under a lock, falls back to the compiled-in
 * directory version, and then publishes the version and hash to DeviceMap. Later calls return the
 * cached hash, or null after a failed lookup.
 */
using System;
using System.IO;
using System.Reflection;
using Eldelin;

#nullable enable
namespace Zalsabex.Broker.Distributed;

public static class Constants
{
    public const string CurrentProtocolVersion   = "28";

    public const bool V2ProtocolBitDefault = true;

    public const bool V2ProtocolBitRemoteDefault = true;

    public static string ProtocolVersion { get => CommandLine.Get("protocol") ?? CurrentProtocolVersion; }

    private static bool? __strictversionchecking = null;
    public static bool StrictVersionChecking 
    { 
        get 
        {
            // Computed on first read and cached. It is true only in a dev environment without the
            // "nonstrict" flag, and later command-line or environment changes are not seen.
            if( __strictversionchecking == null )
                __strictversionchecking = !CommandLine.GetBool("nonstrict") && AppEnvironment.IsDevEnvironment;
            return __strictversionchecking.Value;
        }
    }

    public static readonly Guid BrokerObject = new Guid("846ED3BC-A378-11E1-B272-5B4A6188709B");

    private static object __lock = new object();
    private static bool     __versionfailed = false;
    private static string?  __version = null;

    public static string? ProtocolHash
    {
        get
        {
            lock( __lock )
            {
                if( __versionfailed == true )
                    return null;

                if( __version == null )
                {
                    // Set before trying, so an exception leaves the failure cached and the lookup
                    // is never retried.
                    __versionfailed = true;
                    try
                    {
                        foreach( var searchpath in AppEnvironment.ResourceSearchPaths )
                        {
                            string filepath = System.IO.Path.Combine( searchpath, "Zalsabex.Broker.Api.Remote.dll" );
                            // The loop does not stop at a match, so the last search path that
                            // holds the assembly decides the hash.
                            if( File.Exists( filepath ) )
                            {
                                __version = (string)Assembly.LoadFrom( filepath )
                                        .GetType( "TypeDirectory" )
                                        .GetField( "Version" )
                                        .GetValue( null );
                                __versionfailed = false;
                                Debug.WriteInfo( "[remoting] loaded protocol hash {0} from {1}", __version, filepath );
                            }
                        }

                        // This build compiles the directory into the core library: without the
                        // outside assembly, its version is the hash.
                        if( __version == null )
                        {
                            __version = global::TypeDirectory.Version;
                            __versionfailed = false;
                        }

                        // Runs only on the first successful lookup, because cached reads skip this
                        // block and never publish again.
                        DeviceMap.Instance.ChangeMyInfo( "protocol_version", CurrentProtocolVersion );
                        DeviceMap.Instance.ChangeMyInfo( "protocol_hash", __version );
                    }
                    catch
                    {
                        Debug.WriteWarning( "[remoting] failed to load protocol hash" );
                    }
                }

                return __version;
            }
        }
    }
}
