/*
 * Minimal place view: a display name, a sort key and a change event.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface PlaceLite
	{
		string Name             { get; }
		string SortKey          { get; }
		event Action<PlaceLite> Changed;
	}
}
