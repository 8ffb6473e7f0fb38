/*
 * Summary of a performance: work, length, track count, flags, a date range and credits. Changed is
 * typed on PerformanceLite, so handlers get that type even when a Performance raises it.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PerformanceLite : PerformanceBase, FavoriteLite
	{
		// Accessors
		// --- Metadata ---
		WorkLite Work
		{
			get;
		}
		int? LengthSeconds
		{
			get;
		}
		bool IsExportSupported
		{
			get;
		}
		int TrackCount
		{
			get;
		}
		bool IsHidden
		{
			get;
		}
		/// <summary>
		/// Nullable, so it can be true, false or null.
		/// </summary>
		bool? IsComplete
		{
			get;
		}
		bool IsPick
		{
			get;
		}
		string Location
		{
			get;
		}
		NullDate StartDate
		{
			get;
		}
		NullDate EndDate
		{
			get;
		}
		DataList<Credit> Credits
		{
			get;
		}
		// Methods
		// Events
		event Action<PerformanceLite> Changed;
	}
	#endregion
}
