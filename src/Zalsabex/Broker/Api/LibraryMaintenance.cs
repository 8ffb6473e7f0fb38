/*
 * Flags choosing which track groups maintenance cleans: deleted, unconfigured-storage or
 * disabled-storage.
 */
#region Using directives

using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class LibraryMaintenance
{
    public bool CleanUpDeletedTracks { get; set; }
    public bool CleanUpUnconfiguredStorageTracks { get; set; }
    public bool CleanUpDisabledStorageTracks { get; set; }
}
