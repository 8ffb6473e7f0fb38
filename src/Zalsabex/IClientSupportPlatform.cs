/*
 * Declares platform hooks for adding zip bundle entries, registering commands and supplying extra
 * system info.
 */
using Base;
using ICSharpCode.SharpZipLib.Zip;

namespace Zalsabex
{
    // $[CORE APP EXTERNALS]
    public interface IClientSupportPlatform
    {
        void AddBundleEntries(ZipOutputStream zs);
        void RegisterCommands();
        string GetAdditionalSystemInfo();
    }
}
