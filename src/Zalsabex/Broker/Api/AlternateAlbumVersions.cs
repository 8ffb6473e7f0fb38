using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Structure containing information on the alternate versions of a specific version of an album.  Contains both 
    /// collections and singular items.
    /// </summary>
    [ByVal]
    public sealed class AlternateAlbumVersions
    {
        /// <summary>
        /// Pages of library alternates grouped together. This list is only enumerable
        /// </summary>
        public DataList<AlternateAlbumVersion> LibraryGroupVersions { get; set; }

        /// <summary>
        /// Pages of library alternates not grouped together. This list is only enumerable.
        /// </summary>
        public  DataList<AlternateAlbumVersion> LibraryOtherVersions { get; set; }

        /// <summary>
        /// Pages of streaming alternates. This list is only enumerable.
        /// </summary>
        public DataList<AlternateAlbumVersion> StreamingVersions { get; set; }
    }
}
