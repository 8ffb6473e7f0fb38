/*
 * Exposes the broker's load and database state flags, and adds one combined loading flag.
 */
using System.Diagnostics.CodeAnalysis;
using Base;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
[ExposeProperty("is_startup", "IsStartup")]
[ExposeProperty("is_transport_loading", "IsTransportLoading")]
[ExposeProperty("is_library_loading", "IsLibraryLoading")]
[ExposeProperty("is_library_upgrading_database", "IsLibraryUpgradingDatabase")]
[ExposeProperty("is_library_cleaning_database", "IsLibraryCleaningDatabase")]
[ExposeProperty("is_library_load_failed", "IsLibraryLoadFailed")]
[ExposeProperty("is_library_load_incompatible", "IsLibraryLoadIncompatible")]
[ExposeProperty("library_load_incompatible_reason", "LibraryLoadIncompatibleReason")]
[ExposeProperty("is_backup_in_progress", "IsBackupInProgress")]
[ExposeProperty("is_database_corrupt", "IsDatabaseCorrupt")]
[ExposeProperty("is_database_storage_unavailable", "IsDatabaseStorageUnavailable")]
[ExposeProperty("sqlite_migration_offer", "SqliteMigrationOffer")]
[Extension(typeof(LoadStatus))]
public static class brooexposure_BROKERLoadStatus {
	/// <summary>
	/// True if the library is loading or upgrading its database, or if the transport is loading.
	/// Startup, database cleaning and backups do not count.
	/// </summary>
	public static bool property_get_loading(Zalsabex.Broker.Api.LoadStatus o) { return o.IsLibraryUpgradingDatabase || o.IsLibraryLoading || o.IsTransportLoading; }
} // static class

} // namespace
