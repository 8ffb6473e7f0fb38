using System;
using System.Collections.Generic;

namespace Zalsabex.Broker
{
    /* The idea behind ContentLocation is to create a descriptor that can be used as a bridge between the content thats
     * available over the network and the content that is actually available locally. We want to develop this descriptor
     * in a way that is format-agnostic and specific enough that a separate service could resolve locations without
     * needing to know about the way ZFS or iTunes (or whatever arbitrary file format we use down the road), but we want
     * to encode this information in such a way that it can be used to resolve files without hitting yet another content
     * service first */
    public class ContentLocation
    {
        /// <summary>
        /// One instance per Guid, so two locations with the same id are the same object and
        /// reference equality holds.
        /// </summary>
        private Guid _g;
        private ContentLocation(Guid g) { _g = g; }

        public static ContentLocation Get(Guid g)
        {
            // The lock makes lookup and insert atomic, so concurrent calls for a new Guid still
            // share one instance. Entries are never removed.
            lock (__locations)
            {
                ContentLocation cl;
                if (__locations.TryGetValue(g, out cl))
                    return cl;
                else
                    return __locations[g] = new ContentLocation(g);
            }
        }

        public Guid LocationId { get { return _g; } }

        static Dictionary<Guid, ContentLocation> __locations = new Dictionary<Guid, ContentLocation>();
    }
}
