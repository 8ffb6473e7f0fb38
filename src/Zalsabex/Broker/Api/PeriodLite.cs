/*
 * Minimal period view: a display name, a sort key and a change event.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface PeriodLite
	{
		string Name             { get; }
		string SortKey          { get; }
		event Action<PeriodLite> Changed;
	}
}
