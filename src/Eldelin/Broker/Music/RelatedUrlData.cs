/*
 * Holds a typed related link, built from metadata or a service reference, that converts to the API
 * RelatedUrl and compares by value.
 */
using Eldelin.Broker.Api;
using Eldelin.Msg.Metadata;

namespace Eldelin.Broker.Music
{
    public class RelatedUrlData
    {
        public RelatedUrlData( RelatedUrl rel )
        {
            Type = rel.Type.ToApi();
            Url = rel.Url;
        }

        public RelatedUrlData( Zalsabex.ServiceProxies.MetadataService2.Reference rel )
        {
            // The service gives the type as text. Any exception from parsing it, such as from an
            // unknown name, makes the type Other, so the constructor does not fail on that value.
            try { Type = Utils.Parse<RelatedUrlType>( rel.type ); } catch { Type = RelatedUrlType.Other; }
            Url = rel.url;
        }

        public RelatedUrlType Type { get; private set; }

        public string Url { get; private set; }

        public RelatedUrl ToApi()
        {
            return new RelatedUrl
            {
                Url = Url,
                Type = Type,
            };
        }

        /// <summary>
        /// Equality uses the same two fields that GetHashCode combines: the URL string and the
        /// type.
        /// </summary>
        public override bool Equals( object o )
        {
            var other = o as RelatedUrlData;
            return (other != null && other.Url == Url) && other.Type == Type;
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode() ^ Url.GetHashCode();
        }
    }
}
