/*
 * One improver over a playlist: its kind, a count and the improved items it proposes.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface PlaylistImprover
	{
		PlaylistImproverType ImproverType		{ get; }
		int ImproveCount						{ get; }
		DataList<ImprovedItem> ImprovedItems    { get; }

		/// <summary>
		/// Applies the given list of improved items; completion comes back through cb_done.
		/// </summary>
		void CommitImprovements(System.Collections.Generic.IList<ImprovedItem> new_items, ResultCallback cb_done);

		event Action<PlaylistImprover> Changed;
	}
}
