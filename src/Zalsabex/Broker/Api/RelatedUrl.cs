using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Holds information about a related url.  Used in the RelatedUrls collection of AlbumProfile.
    /// </summary>
    [ByVal]
    public sealed class RelatedUrl
    {
        /// <summary>
        /// The url.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The type of url this is.
        /// </summary>
        public RelatedUrlType Type { get; set; }
    }
}
