/*
 * Registers remoting type descriptors with a context. It first looks for a remote API assembly in
 * the resource search paths and calls its static TypeDirectory.GetTypes by reflection. When none
 * exists, it uses the TypeDirectory compiled into this build. It returns true once registration
 * finishes. Any exception is logged as a framed warning and gives false, and types registered
 * before the failure stay registered.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Distributed
{
    internal static class RemotingTypeHelper
    {
        internal static bool Register(IRemotingContext cx)
        {
            try
            {
                foreach(string path in AppEnvironment.ResourceSearchPaths)
                {
                    string dll = Path.Combine(path, "Zalsabex.Broker.Api.Remote.dll");
                    if (File.Exists(dll))
                    {
                        var assembly = System.Reflection.Assembly.LoadFrom(dll);
                        var directoryType = assembly.GetType("TypeDirectory");
                        var getTypes = directoryType.GetMethod("GetTypes");
                        // GetTypes receives the context and must return a TypeDescriptor array;
                        // any other return type makes the cast throw, which leads to the false
                        // result.
                        var types = (TypeDescriptor[])getTypes.Invoke(null, new object[] { cx });
                        foreach (var t in types)
                            cx.RegisterType(t);
                        // Returns at the first match, so later search paths are never tried.
                        return true;
                    }
                }
                // This build compiles the directory into the core library: without the outside
                // assembly, that one is registered.
                foreach (var t in global::TypeDirectory.GetTypes(cx))
                    cx.RegisterType(t);
                return true;
            }
            catch(Exception x) {
                Eldelin.Debug.WriteWarning("======================================================");
                Eldelin.Debug.WriteWarning("Zalsabex.Broker.Api.Remote.dll failed to load: ");
                Eldelin.Debug.WriteWarning(x.ToString());
                Eldelin.Debug.WriteWarning("======================================================");
            }
            return false;
        }
    }
}
