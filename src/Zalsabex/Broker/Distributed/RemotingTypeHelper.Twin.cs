/*
 * Finds the generated remote API assembly on the resource search paths and registers each type
 * descriptor it lists with the given remoting context, returning whether that worked.
 */
using System;
using System.IO;
using System.Reflection;
using Zalsabex.Broker.Remoting;
using Zalsabex;
using Zalsabex.Broker.Api;
using Eldelin;

namespace Zalsabex.Broker.Distributed
{
    static class RemotingTypeHelper
    {
        internal static bool Register(IRemotingContext cx)
        {
            try
            {
                foreach( var searchpath in AppEnvironment.ResourceSearchPaths )
                {
                    string filepath = System.IO.Path.Combine( searchpath, "Zalsabex.Broker.Api.Remote.dll" );
                    if( File.Exists( filepath ) )
                    {
                        // The first search path holding the file wins; its top-level
                        // TypeDirectory.GetTypes is called statically with cx as its only argument
                        // and must return a TypeDescriptor array.
                        foreach (TypeDescriptor type in
                            (TypeDescriptor[]) Assembly.LoadFrom(filepath)
                                .GetType("TypeDirectory")
                                .GetMethod("GetTypes")
                                .Invoke(null, new object[] { cx }))
                            cx.RegisterType(type);
                        return true;
                    }
                }
                Debug.WriteWarning("======================================================");
                Debug.WriteWarning("Zalsabex.Broker.Api.Remote.dll not found. Verify that");
                Debug.WriteWarning("Zalsabex.Remoting.targets ran successfully.");
                Debug.WriteWarning("======================================================");
                return false;
            }
            catch (Exception ex)
            {
                // Any load failure, a missing type or method (GetType returns null, giving a
                // NullReferenceException), or a failed cast lands here; types registered before
                // the throw stay registered.
                Debug.WriteWarning("======================================================");
                Debug.WriteWarning("Zalsabex.Broker.Api.Remote.dll failed to load: ");
                Debug.WriteWarning(ex.ToString());
                Debug.WriteWarning("======================================================");
                return false;
            }
        }
    }
}
