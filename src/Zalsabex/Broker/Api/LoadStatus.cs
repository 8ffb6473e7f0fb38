/*
 * Exposes startup and library load progress as read-only flags, with the reason for an
 * incompatible library and a migration offer. Changed passes the status object itself, so a
 * handler re-reads the flags from that argument.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface LoadStatus
	{
		// Accessors
		// --- State ---
		bool IsStartup
		{
			get;
		}
		bool IsTransportLoading
		{
			get;
		}
		bool IsLibraryLoading
		{
			get;
		}
		bool IsLibraryCleaningDatabase
		{
			get;
		}
		bool IsLibraryUpgradingDatabase
		{
			get;
		}
		bool IsLibraryLoadFailed
		{
			get;
		}
		bool IsLibraryLoadIncompatible
		{
			get;
		}
		/// <summary>
		/// The property shares its name with its enum type, which C# allows and resolves by
		/// context.
		/// </summary>
		LibraryLoadIncompatibleReason LibraryLoadIncompatibleReason
		{
			get;
		}
		bool IsBackupInProgress
		{
			get;
		}
		bool IsDatabaseCorrupt
		{
			get;
		}
		bool IsDatabaseStorageUnavailable
		{
			get;
		}
		SqliteMigrationOffer SqliteMigrationOffer
		{
			get;
		}
		// Methods
		// Events
		event Action<LoadStatus> Changed;
	}
	#endregion
}
