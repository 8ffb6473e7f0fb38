/*
 * registers remoting types with an IRemotingContext by loading the remote API assembly at run time
 * and asking it for its type descriptors, and returns whether that worked.
 */
using System;
using Eldelin.Broker.Remoting;
using System.IO;
using System.Reflection;
using Base;

namespace Eldelin.Broker.Distributed
{
    static class RemotingTypeHelper
    {
        // dynamically load Api.Remote.dll because it can be installed in our app
        // path from simpleproject.  compiling in a reference to it here would leave
        // it in the output folder which would then muck up reinstallation.
        internal static bool Register(IRemotingContext cx)
        {
            try {
                // find a Zalsabex.Broker.Api.Remote.dll in our app path
                foreach (string path in Utils.ResourceSearchPaths) {
                    string api = Path.Combine(path, "Zalsabex.Broker.Api.Remote.dll");
                    if (File.Exists(api)) {
                        var dll = Assembly.LoadFrom(api);
                        // the type is looked up by the bare name TypeDirectory with no namespace;
                        // if it is missing, GetType returns null, the next line throws, and the
                        // catch below turns that into false.
                        var type = dll.GetType("TypeDirectory");
                        var method = type.GetMethod("GetTypes");
                        // GetTypes is invoked as a static method that takes the context; any
                        // return value that isn't a TypeDescriptor array fails the cast and is
                        // caught below.
                        TypeDescriptor[] types = (TypeDescriptor[])method.Invoke(null, new object[] { cx });

                        foreach (TypeDescriptor desc in types) {
                            cx.RegisterType(desc);
                        }
                        return true;
                    }
                }
            }
            catch (System.Exception e) {
                Debug.WriteWarning("======================================================");
                Debug.WriteWarning("Zalsabex.Broker.Api.Remote.dll failed to load: ");
                Debug.WriteWarning(e.ToString());
                Debug.WriteWarning("======================================================");
                return false;
            }

            Debug.WriteWarning("======================================================");
            Debug.WriteWarning("Zalsabex.Broker.Api.Remote.dll not found. Verify that");
            Debug.WriteWarning("Zalsabex.Remoting.targets ran successfully.");
            Debug.WriteWarning("======================================================");
            return false;
        }
    }
}
