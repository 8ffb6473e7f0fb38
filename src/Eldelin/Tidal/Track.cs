/*
 * Track.Parse builds a Track from a loosely typed JSON object through the Zalsabex extension
 * methods, passing the nested "album", "artist" and "recordLabel" objects to Album.Parse,
 * Artist.Parse and RecordLabel.Parse. The object passed in is kept on OriginalJson. Scalars read
 * with Get* fill non-nullable properties, while GetOpt* reads give nulls for absent keys.
 */
namespace Eldelin.Tidal {
    using System;
    using Zalsabex.JSONExtensions;
    using static Eldelin.Tidal.TidalUtils;


    /// <summary>
    /// A track record. Album, id, title, duration, stream flags and track and volume numbers are
    /// required; the rest may be absent and stay null.
    /// </summary>
    public class Track {
        public string TrackId { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Filled through GetObject with Album.Parse, so the nested album must itself carry the
        /// "id" and "title" that Album.Parse reads with GetString.
        /// </summary>
        public Album Album { get; set; }
        public Artist? Artist { get; set; }
        /// <summary>
        /// A double here, read with GetDouble, whereas Album.Duration is an int?.
        /// </summary>
        public double Duration { get; set; }
        public bool AllowStreaming { get; set; }
        public bool StreamReady { get; set; }
        public DateTime? StreamStartDate { get; set; }
        public bool PremiumStreamingOnly { get; set; }
        public int TrackNumber { get; set; }
        public int VolumeNumber { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// A missing "popularity" becomes 0 rather than null, so an absent value cannot be told
        /// apart from a real 0.
        /// </summary>
        public int Popularity { get; set; }
        public string Copyright { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public RecordLabel? RecordLabel { get; set; }
        public DateTime? SalesStartDate { get; set; }
        public bool? SalesReady { get; set; }
        public bool? AlbumOnly { get; set; }
        public string PriceCode { get; set; }
        public double? ReplayGain { get; set; }
        public double? Peak { get; set; }
        public SoundQuality? SoundQuality { get; set; }
        /// <summary>
        /// Holds the exact object given to Parse, not a parsed form of it.
        /// </summary>
        public object OriginalJson { get; set; }

        /// <summary>
        /// "audioQuality" is read once up front so a missing value gives a null SoundQuality
        /// instead of None; an unknown code still throws from ParseSoundQuality.
        /// </summary>
        public static Track Parse(object o) {
			var soundQuality = o.GetOptString("audioQuality");
			return new Track {
				OriginalJson = o,
				TrackId = o.GetString("id"),
				Title = o.GetString("title"),
				Album = o.GetObject("album", Eldelin.Tidal.Album.Parse),
				Artist = o.GetOptObject("artist", Eldelin.Tidal.Artist.Parse),
				Duration = o.GetDouble("duration"),
				AllowStreaming = o.GetBool("allowStreaming"),
				StreamReady = o.GetBool("streamReady"),
				StreamStartDate = o.GetOptDateTime("streamStartDate"),
				PremiumStreamingOnly = o.GetBool("premiumStreamingOnly"),
				TrackNumber = o.GetInt("trackNumber"),
				VolumeNumber = o.GetInt("volumeNumber"),
				Version = o.GetOptString("version"),
				Popularity = o.GetOptInt("popularity") ?? 0,
				Copyright = o.GetOptString("copyright"),
				Description = o.GetOptString("description"),
				Url = o.GetOptString("url"),
				RecordLabel = o.GetOptObject("recordLabel", Eldelin.Tidal.RecordLabel.Parse),
				SalesStartDate = o.GetOptDateTime("salesStartDate"),
				SalesReady = o.GetOptBool("salesReady"),
				AlbumOnly = o.GetOptBool("albumOnly"),
				PriceCode = o.GetOptString("priceCode"),
				ReplayGain = o.GetOptDouble("replayGain"),
				Peak = o.GetOptDouble("peak"),
				SoundQuality = soundQuality != null? ParseSoundQuality(soundQuality) : default(SoundQuality?),
			};
        }
    }
}
