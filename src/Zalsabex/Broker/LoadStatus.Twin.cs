/*
 * Reports a load status in which nothing is ever loading, failed, corrupt or in progress: every
 * flag is false, the incompatibility reason is Unknown and there is no SQLite migration offer.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker;

public class LoadStatus : Api.LoadStatus
{
    public bool IsStartup => false;
    public bool IsTransportLoading => false;
    public bool IsLibraryLoading => false;
    public bool IsLibraryUpgradingDatabase => false;
    public bool IsLibraryCleaningDatabase => false;
    public bool IsLibraryLoadFailed => false;
    public bool IsLibraryLoadIncompatible => false;
    public Api.LibraryLoadIncompatibleReason LibraryLoadIncompatibleReason => LibraryLoadIncompatibleReason.Unknown;
    public bool IsBackupInProgress => false;
    public bool IsDatabaseCorrupt => false;
    public bool IsDatabaseStorageUnavailable => false;

    public SqliteMigrationOffer SqliteMigrationOffer => null;

    public event Action<Api.LoadStatus> Changed
    {
        // Handlers are discarded on add and remove, so Changed never reaches anyone.
        add { }
        remove { }
    }
}
