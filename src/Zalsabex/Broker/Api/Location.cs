/*
 * Describes one storage location through read-only metadata, capability flags and scan state.
 * Changed passes the location itself so listeners can re-read it.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface Location
	{
		// Accessors
		// --- Metadata ---
		Guid LocationId
		{
			get;
		}
		/// <summary>
		/// Category and Type are separate enums; most Type values fall in the hundred-range of a
		/// Category value.
		/// </summary>
		LocationCategory Category
		{
			get;
		}
		LocationType Type
		{
			get;
		}
		bool IsOnline
		{
			get;
		}
		string Name
		{
			get;
		}
		string DisplayName
		{
			get;
		}
		string FocusDisplayName
		{
			get;
		}
		string OfflineReason
		{
			get;
		}
		bool IsEnabled
		{
			get;
		}
		bool SupportsRemove
		{
			get;
		}
		bool SupportsEnableDisable
		{
			get;
		}
		bool SupportsForceScan
		{
			get;
		}
		bool SupportsImport
		{
			get;
		}
		bool SupportsRealTimeWatching
		{
			get;
		}
		bool SupportsLocationEdit
		{
			get;
		}
		bool SupportsOptionsEdit
		{
			get;
		}
		// --- State ---
		bool IsScanning
		{
			get;
		}
		/// <summary>
		/// The counts and LastScanTime are nullable, so null is a legal value distinct from zero.
		/// </summary>
		int? ScannedFileCount
		{
			get;
		}
		DateTime? LastScanTime
		{
			get;
		}
		int? MusicFileCount
		{
			get;
		}
		ImportLocationInfo ImportInfo
		{
			get;
		}
		StorageConfig Config
		{
			get;
		}
		// Methods
		// Events
		event Action<Location> Changed;
	}
	#endregion
}
