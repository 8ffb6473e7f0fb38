/*
 * Library track counts: available and total, plus the deleted, unconfigured-storage and
 * disabled-storage groups that LibraryMaintenance cleans.
 */
#region Using directives

using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class LibraryMaintenanceInfo
{
    public int AvailableTrackCount { get; set; }
    public int TotalTrackCount { get; set; }
    public int DeletedTrackCount { get; set; }
    public int UnconfiguredStorageTrackCount { get; set; }
    public int DisabledStorageTrackCount { get; set; }
}
