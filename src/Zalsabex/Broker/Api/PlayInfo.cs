/*
 * Play history for an item: an optional last play time and a play count.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface PlayInfo
	{
		DateTime?         LastPlayedTime    { get; }
		int               PlayCount         { get; }
	}
}
