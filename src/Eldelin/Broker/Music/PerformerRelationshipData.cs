/*
 * Pairs a relationship type with a performer id mapped through TinySooid, compared by value.
 */
using Eldelin.Msg.Metadata;

namespace Eldelin.Broker.Music
{
    public class PerformerRelationshipData
    {
        public PerformerRelationshipData( PerformerRelationship rel )
        {
            RelationshipType = rel.RelationshipType;
            PerformerId = TinySooid.Get( rel.PerformerId );
        }

        public PerformerRelationshipType RelationshipType { get; private set; }

        public long PerformerId { get; private set; }

        /// <summary>
        /// Two instances are equal when both the performer id and the type match, and GetHashCode
        /// combines the same two values by XOR.
        /// </summary>
        public override bool Equals( object o )
        {
            var other = o as PerformerRelationshipData;
            return (other != null && other.PerformerId == PerformerId && other.RelationshipType == RelationshipType);
        }

        public override int GetHashCode()
        {
            return RelationshipType.GetHashCode() ^ PerformerId.GetHashCode();
        }
    }
}
