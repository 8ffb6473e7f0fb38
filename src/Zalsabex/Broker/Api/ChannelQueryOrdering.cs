/*
 * Pairs a channel sort key with a direction, and Clone returns a shallow memberwise copy.
 */
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByVal ]
	public sealed class ChannelQueryOrdering
	{
		public ChannelOrdering Ordering { get; set; }
		public OrderingDirection Direction { get; set; }

		public ChannelQueryOrdering Clone()
		{
			return (ChannelQueryOrdering)this.MemberwiseClone();
		}
	}
}
