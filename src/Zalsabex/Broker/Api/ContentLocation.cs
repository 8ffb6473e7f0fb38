using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Indicates local position of track content.
    /// </summary>
    [ByVal]
    public sealed class ContentLocation
    {
        /// <summary>
        /// Parameterless constructor kept for wire serialization.
        /// </summary>
        public ContentLocation()
        {}

        /// <summary>
        /// RelativePath defaults to null, meaning the location id alone identifies the content.
        /// </summary>
        public ContentLocation(Guid locationid, string relpath = null)
        {
            LocationId = locationid;
            RelativePath = relpath;
        }

        /// <summary>
        /// Indicates location id where content is found
        /// </summary>
        public Guid LocationId { get; set; }

        /// <summary>
        /// Indicates relative path from root of location where content is found.
        /// May be null when LocationId is sufficient.
        /// </summary>
        public string RelativePath { get; set; }


        /// <summary>
        /// A null path leaves only the location hash, so equal objects always hash equal, as Equals
        /// requires.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = LocationId.GetHashCode();
            if (RelativePath != null)
            {
                // XOR combines both parts.
                hash ^= RelativePath.GetHashCode();
            }

            return hash;
        }

        public override bool Equals(object o)
        {
            ContentLocation other = o as ContentLocation;
            if(other == null)
            {
                return false;
            }

            // String equality is ordinal and case-sensitive, so paths differing only by case are
            // different locations.
            return other.LocationId == this.LocationId && other.RelativePath == this.RelativePath;
        }

        public override string ToString()
        {
            return $"locationid={LocationId} relpath={RelativePath}";
        }
    }
}
