using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// The result of a single search by the CompleteMatchingAlbum
    /// </summary>
    [ByVal]
    public sealed class MetadataSearchResult
    {
        /// <summary>
        /// The list of all albums in the database that have some match with the file information
        /// </summary>
        public IList<AlbumLite> Albums { get; set; }

    }
}
