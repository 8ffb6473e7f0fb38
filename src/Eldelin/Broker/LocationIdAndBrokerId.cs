/*
 * Value pair of a broker id and a location id. It has value equality, so it can serve as a key in
 * hashed collections.
 */
using System;
using Zalsabex.Broker;

namespace Eldelin.Broker
{
    internal struct LocationIdAndBrokerId
    {
        public readonly Guid BrokerId;
        public readonly Guid LocationId;

        public LocationIdAndBrokerId(Guid brokerid, Guid locationid)
        {
            BrokerId = brokerid;
            LocationId = locationid;
        }

        /// <summary>
        /// Requires an exact broker match plus membership of the location in the array.
        /// </summary>
        public bool Matches(Guid brokerid, Guid[] locationids)
        {
            return brokerid == BrokerId && locationids.Contains(LocationId);
        }

        public override bool Equals(object other)
        {
            if (!(other is LocationIdAndBrokerId))
            {
                return false;
            }

            var o = (LocationIdAndBrokerId)other;

            return o.BrokerId == BrokerId && o.LocationId == LocationId;
        }

        public override int GetHashCode()
        {
            // XOR makes swapped pairs hash alike, and a pair of equal ids hashes to zero; Equals
            // still tells them apart.
            return BrokerId.GetHashCode() ^ LocationId.GetHashCode();
        }
    }
}
