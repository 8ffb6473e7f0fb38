/*
 * Maps one album JSON object onto an Album, copying each known key into a nullable property and
 * keeping the source object in OriginalJson. Nested recordLabel and artist objects are handed to
 * RecordLabel.Parse and Artist.Parse. The audioQuality string is converted through
 * TidalUtils.ParseSoundQuality. Only id and title are read with GetString; every other key goes
 * through a GetOpt variant.
 */
namespace Eldelin.Tidal {
    using System.Runtime.CompilerServices;
    using Zalsabex.JSONExtensions;


    public class Album {
        public string? AlbumId { get; set; }
        public string? Title { get; set; }
        public int? Duration { get; set; }
        public bool? StreamReady { get; set; }
        public System.DateTime? StreamStartDate { get; set; }
        public bool? AllowStreaming { get; set; }
        public bool? PremiumStreamingOnly { get; set; }
        public int? NumberOfTracks { get; set; }
        public int? NumberOfVolumes { get; set; }
        /// <summary>
        /// ReleaseDate and ReleaseYear stay as strings; unlike the two DateTime properties, they
        /// are not parsed into dates.
        /// </summary>
        public string? ReleaseDate { get; set; }
        public string? Copyright { get; set; }
        public string? Version { get; set; }
        public string? Type { get; set; }
        public string? Url { get; set; }
        public string? ReleaseYear { get; set; }
        /// <summary>
        /// AlbumCover and Cover come from two distinct keys, albumCover and cover, and are filled
        /// independently of each other.
        /// </summary>
        public string? AlbumCover { get; set; }
        public int? PartialNumberOfTracks { get; set; }
        public string? Genre { get; set; }
        /// <summary>
        /// Built by RecordLabel.Parse from the recordLabel key; see that method for which of the
        /// label's keys are read.
        /// </summary>
        public RecordLabel? RecordLabel { get; set; }
        public System.DateTime? SalesStartDate { get; set; }
        public bool? SalesReady { get; set; }
        public bool? AlbumOnly { get; set; }
        public bool? TrackOnly { get; set; }
        public string? PriceCode { get; set; }
        public string? Cover { get; set; }
        public Artist? Artist { get; set; }
        public SoundQuality? SoundQuality { get; set; }
        /// <summary>
        /// Holds the exact object passed to Parse, so keys not mapped to a property can still be
        /// read from it later.
        /// </summary>
        public object? OriginalJson { get; set; }


        /// <summary>
        /// Reads audioQuality before building the object so the conversion can be skipped when it
        /// is null. A non-null string that ParseSoundQuality does not recognise, such as "MEDIUM",
        /// throws ArgumentException, and no Album is returned. For example, "LOSSLESS_HD" and
        /// "HI_RES" both end up as SoundQuality.HiRes.
        /// </summary>
        public static Album Parse(object o) {
            var audioQuality = o.GetOptString("audioQuality");
            return new Album {
                OriginalJson            = o,
                AlbumId                 = o.GetString("id"),
                Title                   = o.GetString("title"),
                Duration                = o.GetOptInt("duration"),
                StreamReady             = o.GetOptBool("streamReady"),
                StreamStartDate         = o.GetOptDateTime("streamStartDate"),
                AllowStreaming          = o.GetOptBool("allowStreaming"),
                PremiumStreamingOnly    = o.GetOptBool("premiumStreamingOnly"),
                NumberOfTracks          = o.GetOptInt("numberOfTracks"),
                NumberOfVolumes         = o.GetOptInt("numberOfVolumes"),
                ReleaseDate             = o.GetOptString("releaseDate"),
                Copyright               = o.GetOptString("copyright"),
                Type                    = o.GetOptString("type"),
                Version                 = o.GetOptString("version"),
                Url                     = o.GetOptString("url"),
                ReleaseYear             = o.GetOptString("releaseYear"),
                AlbumCover              = o.GetOptString("albumCover"),
                PartialNumberOfTracks   = o.GetOptInt("partialNumberOfTracks"),
                RecordLabel             = o.GetOptObject("recordLabel", Eldelin.Tidal.RecordLabel.Parse),
                Genre                   = o.GetOptString("genre"),
                SalesReady              = o.GetOptBool("salesReady"),
                SalesStartDate          = o.GetOptDateTime("salesStartDate"),
                AlbumOnly               = o.GetOptBool("albumOnly"),
                TrackOnly               = o.GetOptBool("trackOnly"),
                PriceCode               = o.GetOptString("priceCode"),
                Cover                   = o.GetOptString("cover"),
                Artist                  = o.GetOptObject("artist", Eldelin.Tidal.Artist.Parse),
                SoundQuality            = audioQuality != null? TidalUtils.ParseSoundQuality(audioQuality) : default(SoundQuality?),
            };
        }
    }
}
