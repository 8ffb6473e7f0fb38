/*
 * Default support hooks: they add nothing to the support zip stream, register no commands and
 * return no extra system info unless overridden.
 */
using ICSharpCode.SharpZipLib.Zip;
using Zalsabex;

namespace PlatformTools.Platform.Shared;

public abstract class ClientSupportPlatformBase : IClientSupportPlatform
{
    public virtual void AddBundleEntries(ZipOutputStream zs) { }
    public virtual void RegisterCommands() { }
    public virtual string? GetAdditionalSystemInfo() => null;
}
