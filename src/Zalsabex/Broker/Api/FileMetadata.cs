using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Stores file metadata.
    /// </summary>
    [ByVal]
    public sealed class FileMetadata
    {
        /// <summary>
        /// The name of the main performer of the album.
        /// </summary>
        public string AlbumMainPerformer { get; set; }

        /// <summary>
        /// The name of the main performer for the track.  Typically is the same as the album.
        /// </summary>
        public string TrackMainPerformer { get; set; }

        /// <summary>
        /// Title of the album.
        /// </summary>
        public string AlbumTitle {get;set;}

        /// <summary>
        /// Title of the track.
        /// </summary>
        public string Title { get; set; }
        
        /// <summary>
        /// Track number of the track within the album.
        /// </summary>
        public int? TrackNumber { get; set; }

        /// <summary>
        /// CD/disc number of the track within the album.
        /// </summary>
        public int? MediaNumber { get; set; }

        /// <summary>
        /// Track number parsed from the filename when internal tags are absent or untrusted.
        /// </summary>
        public int? TrackNumberFromFilename { get; set; }

        /// <summary>
        /// Disc (media) number parsed from the filename when internal tags are absent or untrusted.
        /// </summary>
        public int? MediaNumberFromFilename { get; set; }

        /// <summary>
        /// Date and/or year of the track.
        /// Note : Files created with Software other than Zalsabex may use a variety of strings for this tag. The client will make an education guess at what the year is based on reporting from the Broker.
		///
		/// Many taggers use the ID3v2 "Year" tag for any recording or release year infomation.
        /// </summary>
        public NullDate Date { get; set; }
    }
}
