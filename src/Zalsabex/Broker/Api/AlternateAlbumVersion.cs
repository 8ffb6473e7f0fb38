using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Albums that have their contents contained in other albums.  For example, a Beatles Red Album where its content resides commonly  on the Beatles Greatest Hits album has that Beatles Greatest Hits Album as an alternate version.
    /// </summary>
    [ByVal]
    public sealed class AlternateAlbumVersion
    {
        /// <summary>
        /// Formats and ContentSources start empty, but ContentLocations is left null, so readers
        /// must check it before enumerating.
        /// </summary>
        public AlternateAlbumVersion()
        {
            Formats = new List<string>();
            // A version can have several content sources, such as a library copy and a streaming
            // copy.
            ContentSources = new List<MediaSource>();
        }

        /// <summary>
        /// The alternative album.
        /// </summary>
        public AlbumLite Album { get; set; }

        /// <summary>
        /// Any special info needed to specify this version beyond the title.  For example "UK Version", or "Remastered".
        /// When the two albums are called the exact same name, this will give additional info er to differentiate the different versions.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The number of tracks on the album how many tracks are found on this version.  This is usually only used when the version differs from the album such as a partial version.  In these cases both the original and alternate counts are valuable.
        /// </summary>
        public int TrackCount { get; set; }

        /// <summary>
        /// Details about the format of the alternate album
        /// </summary>
        public IList<string> Formats { get; set; }

        /// <summary>
        /// Media sources to indicate where the alternative album's content will be found.
        /// </summary>
        public IList<MediaSource> ContentSources { get; set; }

        /// <summary>
        /// Indicates the location of streaming tracks of this version.
        /// </summary>
        public IList<ContentLocation> ContentLocations { get; set; }
    }
}
