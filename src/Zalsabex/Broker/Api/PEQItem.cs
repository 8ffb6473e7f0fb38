/*
 * PEQ model with an ordered filter list that can be reordered, trimmed, or extended by a type name
 * taken from AddFilterTypes. It also holds a show-all-channels setting, and each change reports
 * through a callback.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQItem
	{
		// Accessors
		// --- One-to-Many Relation ---
		DataList<PEQFilter> Filters
		{
			get;
		}
		void ReorderFilters(IList<PEQFilter> filters, ResultCallback cb_result);
		void RemoveFilters(IList<PEQFilter> filters, ResultCallback cb_result);
		// Methods
		// --- State ---
		bool ShowAllChannels
		{
			get;
		}
		void SetShowAllChannels(bool showallchannels, ResultCallback cb_result);
		// --- Metadata ---
		DataList<string> AddFilterTypes
		{
			get;
		}
		/// <summary>
		/// Delivers the new PEQFilter through its callback.
		/// </summary>
		void AddFilter(string filter_type, ResultCallback<PEQFilter> cb_result);

		// Events
		event Action<PEQItem> Changed;
	}
	#endregion
}
