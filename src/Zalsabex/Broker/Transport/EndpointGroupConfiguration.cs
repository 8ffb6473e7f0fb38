/*
 * Describes a zone as an id plus the endpoints grouped in it; two configurations count as equal
 * when their zone ids match.
 */
using Zalsabex.Logging;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Transport
{
    public class EndpointGroupConfiguration
	{
		public Sooid ZoneId { get; private set; }
		public IList<Sooid> EndpointIds { get; private set; }

		
		
		/// <summary>
		/// A lone endpoint gets a zone id built from its GuidData with 22 as the first Sooid
		/// argument.
		/// </summary>
		public EndpointGroupConfiguration(Sooid endpointid) : this(new Sooid(22, endpointid.GuidData), new[] { endpointid }) { }
		public EndpointGroupConfiguration(Sooid zoneid, IEnumerable<Sooid> endpointids)
		{
			ZoneId = zoneid;
			EndpointIds = endpointids.ToList();
		}

		/// <summary>
		/// Hash and equality use ZoneId only; endpoint lists are ignored.
		/// </summary>
		public override int GetHashCode() { return ZoneId.GetHashCode(); }
		public override bool Equals(object obj_other)
		{
			var other = obj_other as EndpointGroupConfiguration;
			if (other == null) return false;
			return other.ZoneId == ZoneId;
		}

		public override string ToString()
		{
			return string.Format("EndpointGroupConfiguration[ZoneId={0}, EndpointIds={1}]", ZoneId, string.Join(",", EndpointIds.Select(x => x.Encode())));
		}

    }
}
