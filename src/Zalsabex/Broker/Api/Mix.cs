/*
 * Adds to MixBase a description kind, performer or genre descriptions, and an item list delivered
 * through a callback. Each item holds tracks.
 */
using System;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface Mix : MixBase
	{
		// Accessors
		// --- Metadata ---
		string DescriptionType
		{
			get;
		}
		PerformerMixDescription PerformerMixDescription
		{
			get;
		}
		GenreMixDescription GenreMixDescription
		{
			get;
		}
		// Methods
		void GetItems(ResultCallback<DataList<MixItem>> cb_result);
		// Events
		event Action<Mix> Changed;
	}
	#endregion
}
