/*
 * Holds the location lists and the storage operations. Getters read current state, while get, add,
 * edit, remove, enable, disable and force-scan run asynchronously and report through callbacks.
 * Changed passes the collection; LocationAdded and LocationRemoved also pass the affected
 * Location.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface Locations
	{
		// Accessors
		// --- State ---
		DataList<Location> Locations
		{
			get;
		}
		DataList<Location> ImportLocations
		{
			get;
		}
		// --- Metadata ---
		bool IsITunesSupported
		{
			get;
		}
		// --- Default values ---
		string ITunesDefaultLibraryPath
		{
			get;
		}
		// Methods
		// --- Properties ---
		Location ImportLocation
		{
			get;
		}
		/// <summary>
		/// Unlike the storage calls, setting the import location takes no callback and returns
		/// nothing.
		/// </summary>
		void SetImportLocation(Location location);
		void GetStorage(FileSystemEntry location, ResultCallback<Location> cb_result);
		/// <summary>
		/// Delivers the resulting Location through its callback, whereas EditStorage's callback
		/// carries no value.
		/// </summary>
		void AddOrUpdateStorage(StorageCreate spec, ResultCallback<Location> cb_result);
		void EditStorage(StorageEdit spec, ResultCallback cb_result);
		void RemoveStorage(Location location, ResultCallback cb_result);
		void DisableStorage(Location location, ResultCallback cb_result);
		void EnableStorage(Location location, ResultCallback cb_result);
		void ForceScan(Location location, ResultCallback cb_result);
		// -- Misc ---
		IList<string> DefaultIgnorePatterns
		{
			get;
		}
		IList<StorageIssue> StorageIssues
		{
			get;
		}
		// Events
		event Action<Locations> Changed;
		event Action<Locations, Location> LocationAdded;
		event Action<Locations, Location> LocationRemoved;
	}
	#endregion
}
