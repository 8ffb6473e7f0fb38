/*
 * Turns already-parsed JSON values, passed around as plain object, into typed model classes
 * through static Parse factories built on the JSONExtensions readers. TimestampedItem and
 * PartialList do not parse items themselves. They take an item parser and return a new parser, so
 * calls compose, e.g. PartialList<Track>.Parse(Track.Parse). Track.Parse drives Album.Parse,
 * Artist.Parse and RecordLabel.Parse for its nested objects. Track, Album and Subscription map
 * their quality strings through TidalUtils.ParseSoundQuality. Several models keep the source
 * object in OriginalJson, and SyncTimestamp can also be written back out through ToJson.
 */
namespace Zalsabex.Tidal;

using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using System.Collections;
using JSONExtensions = Zalsabex.JSONExtensions.Extensions;

/// <summary>
/// Callback-style contract: the refreshed token string comes back through cb_result, a
/// ResultCallback&lt;string&gt;, not as a return value, so the result may arrive after RefreshToken
/// has returned.
/// </summary>
public interface ITidalTokenRefreshHelper
{
    void RefreshToken(ResultCallback<string> cb_result);
}

/// <summary>
/// Wraps any parsed item with the optional time it was created, as read from a wrapper object that
/// holds the payload under "item".
/// </summary>
public class TimestampedItem<T>
{
    public DateTime? Created { get; set; }
    public T Item { get; set; }

    /// <summary>
    /// A higher-order factory that calls no parser itself: it returns a function that reads
    /// "created" as an optional date and passes the nested "item" object to parse_item. For
    /// example, TimestampedItem&lt;Album&gt;.Parse(Album.Parse) yields a parser for {"created":
    /// ..., "item": {album}}. The "item" member is read with GetObject rather than GetOptObject.
    /// </summary>
    public static Func<object, TimestampedItem<T>> Parse(Func<object, T> parse_item) => o => new() { Created = JSONExtensions.GetOptDateTime(o, "created"), Item = parse_item(JSONExtensions.GetObject(o, "item")), };
}

/// <summary>
/// Holds one page of a longer collection. Items is this page, Offset is the page's start index in
/// the whole collection, TotalCount is the size of the whole collection, and OriginalJson keeps the
/// raw page object for callers that need fields not mapped here.
/// </summary>
public class PartialList<T>
{
    public IList<T> Items { get; set; }
    public int Offset { get; set; }
    public int TotalCount { get; set; }
    public object OriginalJson { get; set; }

    /// <summary>
    /// Parser for pages whose "items" array holds the payload objects directly. Each entry goes
    /// straight to parse_item.
    /// </summary>
    public static Func<object, PartialList<T>> Parse(Func<object, T> parse_item) => o =>
                                                                                    {
                                                                                        // Kept nullable so that a missing total can be told
                                                                                        // apart from an explicit 0 in the steps below.
                                                                                        int? total = JSONExtensions.GetOptInt(o, "totalNumberOfItems");
                                                                                        PartialList<T> pl = new() { Offset = JSONExtensions.GetOptInt(o, "offset") ?? 0, };

                                                                                        // The "items" key is read only when the total is
                                                                                        // missing or positive. A reported total of 0, or a
                                                                                        // negative one, skips "items" entirely and gives an
                                                                                        // empty list.
                                                                                        if (total == null || total > 0)
                                                                                        {
                                                                                            pl.Items = JSONExtensions.GetList(o, "items", parse_item);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            pl.Items = [];
                                                                                        }

                                                                                        // Without a reported total, the page size stands in
                                                                                        // for it. Example: no totalNumberOfItems and 3
                                                                                        // parsed entries gives TotalCount 3. A total of 250
                                                                                        // with 50 entries at offset 100 keeps TotalCount
                                                                                        // 250.
                                                                                        pl.TotalCount = total ?? pl.Items.Count;
                                                                                        pl.OriginalJson = o;

                                                                                        return pl;
                                                                                    };

    /// <summary>
    /// Parser for pages where each "items" entry is a wrapper whose "item" member holds the
    /// payload; only that inner object reaches parse_item. Unlike Parse, this reads "items"
    /// whatever the reported total is.
    /// </summary>
    public static Func<object, PartialList<T>> ParseWrapped(Func<object, T> parse_item) => o =>
                                                                                            {
                                                                                                PartialList<T> pl = new() { Items = JSONExtensions.GetList(o, "items", x => parse_item(JSONExtensions.GetObject(x, "item"))), Offset = JSONExtensions.GetOptInt(o, "offset") ?? 0, };

                                                                                                // Same fallback as Parse: the reported total wins,
                                                                                                // otherwise the number of entries parsed here.
                                                                                                pl.TotalCount = JSONExtensions.GetOptInt(o, "totalNumberOfItems") ?? pl.Items.Count;
                                                                                                pl.OriginalJson = o;

                                                                                                return pl;
                                                                                            };

    /// <summary>
    /// Parser for module pages. Here the payload of each entry sits under "data", and entries
    /// lacking it are dropped, not parsed. Offset is always 0 and TotalCount equals the kept count,
    /// so the result describes itself as the complete list. Example: 4 entries, one without "data",
    /// gives 3 items and TotalCount 3.
    /// </summary>
    public static Func<object, PartialList<T>> ParseModulePage(Func<object, T> parse_item) => o =>
                                                                                              {
                                                                                                  // The identity selector x => x keeps the raw
                                                                                                  // entries. Each entry is then mapped to its optional
                                                                                                  // "data" object, the nulls are filtered out, the
                                                                                                  // rest are parsed, and the spread materialises the
                                                                                                  // result into a List.
                                                                                                  List<T> items = [.. Enumerable.Select(Enumerable.Where(Enumerable.Select(JSONExtensions.GetList(o, "items", x => x), x => JSONExtensions.GetOptObject(x, "data")), data => data != null), parse_item)];

                                                                                                  PartialList<T> pl = new() { Items = items, Offset = 0 };
                                                                                                  pl.TotalCount = pl.Items.Count;
                                                                                                  pl.OriginalJson = o;

                                                                                                  return pl;
                                                                                              };
}

/// <summary>
/// Promotional tile read from a flat object. Type is the only field read with the non-optional
/// GetString; every other field may be absent and stays null.
/// </summary>
public class Promotion
{
    public string ImageUrl { get; set; }
    public string ArtifactId { get; set; }
    public string Type { get; set; }
    public DateTime? Created { get; set; }
    public string Text { get; set; }
    public string Header { get; set; }
    public string SubHeader { get; set; }
    public string ShortHeader { get; set; }
    public string ShortSubHeader { get; set; }

    /// <summary>
    /// Created is read with GetOptDateTime, so a missing "created" leaves it null.
    /// </summary>
    public static Promotion Parse(object o) => new()
                                               {
                                                   ImageUrl = JSONExtensions.GetOptString(o, "imageURL"),
                                                   ArtifactId = JSONExtensions.GetOptString(o, "artifactId"),
                                                   Type = JSONExtensions.GetString(o, "type"),
                                                   Created = JSONExtensions.GetOptDateTime(o, "created"),
                                                   Text = JSONExtensions.GetOptString(o, "text"),
                                                   Header = JSONExtensions.GetOptString(o, "header"),
                                                   SubHeader = JSONExtensions.GetOptString(o, "subHeader"),
                                                   ShortHeader = JSONExtensions.GetOptString(o, "shortHeader"),
                                                   ShortSubHeader = JSONExtensions.GetOptString(o, "shortSubHeader"),
                                               };
}

/// <summary>
/// Name and Path are read with GetString. Each Has* flag turns the nullable reader result into
/// false when the key is absent, so callers never see a null flag.
/// </summary>
public class Genre
{
    public string Name { get; set; }
    public string Path { get; set; }
    public string Image { get; set; }
    public bool HasPlaylists { get; set; }
    public bool HasArtists { get; set; }
    public bool HasAlbums { get; set; }
    public bool HasTracks { get; set; }
    public bool HasVideos { get; set; }

    public static Genre Parse(object o) => new()
                                           {
                                               Name = JSONExtensions.GetString(o, "name"),
                                               Path = JSONExtensions.GetString(o, "path"),
                                               Image = JSONExtensions.GetOptString(o, "image"),
                                               HasPlaylists = JSONExtensions.GetOptBool(o, "hasPlaylists") ?? false,
                                               HasArtists = JSONExtensions.GetOptBool(o, "hasArtists") ?? false,
                                               HasAlbums = JSONExtensions.GetOptBool(o, "hasAlbums") ?? false,
                                               HasTracks = JSONExtensions.GetOptBool(o, "hasTracks") ?? false,
                                               HasVideos = JSONExtensions.GetOptBool(o, "hasVideos") ?? false,
                                           };
}

/// <summary>
/// Same shape and same parsing rules as Genre, field for field. A change to one parser probably
/// needs matching in the other.
/// </summary>
public class Mood
{
    public string Name { get; set; }
    public string Path { get; set; }
    public string Image { get; set; }
    public bool HasPlaylists { get; set; }
    public bool HasArtists { get; set; }
    public bool HasAlbums { get; set; }
    public bool HasTracks { get; set; }
    public bool HasVideos { get; set; }

    public static Mood Parse(object o) => new()
                                          {
                                              Name = JSONExtensions.GetString(o, "name"),
                                              Path = JSONExtensions.GetString(o, "path"),
                                              Image = JSONExtensions.GetOptString(o, "image"),
                                              HasPlaylists = JSONExtensions.GetOptBool(o, "hasPlaylists") ?? false,
                                              HasArtists = JSONExtensions.GetOptBool(o, "hasArtists") ?? false,
                                              HasAlbums = JSONExtensions.GetOptBool(o, "hasAlbums") ?? false,
                                              HasTracks = JSONExtensions.GetOptBool(o, "hasTracks") ?? false,
                                              HasVideos = JSONExtensions.GetOptBool(o, "hasVideos") ?? false,
                                          };
}

/// <summary>
/// An artist reference. ArtistId and Name are always filled by both parsers; Url and Picture only
/// by Parse.
/// </summary>
public class Artist
{
    public string ArtistId { get; set; }
    public string Name { get; set; }
    public string Url { get; set; }
    public string Picture { get; set; }

    public object OriginalJson { get; set; }

    /// <summary>
    /// Reads the standard artist shape, where the keys are "id" and "name".
    /// </summary>
    public static Artist Parse(object o) => new()
                                            {
                                                OriginalJson = o,
                                                ArtistId = JSONExtensions.GetString(o, "id"),
                                                Name = JSONExtensions.GetString(o, "name"),
                                                Url = JSONExtensions.GetOptString(o, "url"),
                                                Picture = JSONExtensions.GetOptString(o, "picture"),
                                            };

    /// <summary>
    /// Feed entries name the fields "artistId" and "artistName", so this separate parser exists.
    /// Url and Picture stay null, and OriginalJson keeps the feed object rather than an artist
    /// object.
    /// </summary>
    public static Artist ParseFromFeed(object o) => new() { OriginalJson = o, ArtistId = JSONExtensions.GetString(o, "artistId"), Name = JSONExtensions.GetString(o, "artistName"), };
}

/// <summary>
/// Holds three sizes of one image. Every dimension is nullable, and no parser is defined in this
/// class, so whoever builds it fills only the sizes it has.
/// </summary>
public class MixImage
{
    public int? SmallWidth { get; set; }
    public int? SmallHeight { get; set; }
    public string SmallUrl { get; set; }

    public int? MediumWidth { get; set; }
    public int? MediumHeight { get; set; }
    public string MediumUrl { get; set; }

    public int? LargeWidth { get; set; }
    public int? LargeHeight { get; set; }
    public string LargeUrl { get; set; }
}

/// <summary>
/// None is 0 and therefore the default value. The remaining members take 1 to 7 in declared order,
/// so inserting a member renumbers every one after it.
/// </summary>
public enum SoundQuality
{
    None = 0,
    Low,
    High,
    Lossless,
    HiRes,
    HiResLossless,
    AchievableLossless,
    BasicLossless,
}

/// <summary>
/// A single track. Track.Parse is also the entry point that pulls in the nested album, artist and
/// record label parsers.
/// </summary>
public class Track
{
    public string TrackId { get; set; }
    public string Title { get; set; }
    public Album Album { get; set; }
    public Artist Artist { get; set; }
    public double Duration { get; set; }
    public bool AllowStreaming { get; set; }
    public bool StreamReady { get; set; }
    public DateTime? StreamStartDate { get; set; }
    public bool PremiumStreamingOnly { get; set; }
    public int TrackNumber { get; set; }
    public int VolumeNumber { get; set; }
    public string Version { get; set; }
    public int Popularity { get; set; }
    public string Copyright { get; set; }
    public string Description { get; set; }
    public string Url { get; set; }
    public RecordLabel RecordLabel { get; set; }
    public DateTime? SalesStartDate { get; set; }
    public bool? SalesReady { get; set; }
    public bool? AlbumOnly { get; set; }
    public string PriceCode { get; set; }

    public double? ReplayGain { get; set; }
    public double? Peak { get; set; }

    /// <summary>
    /// Null only when "audioQuality" is absent. Otherwise it holds whatever
    /// TidalUtils.ParseSoundQuality returns for the string.
    /// </summary>
    public SoundQuality? SoundQuality { get; set; }

    public object OriginalJson { get; set; }

    /// <summary>
    /// Required fields (id, title, album, duration, the streaming flags, track and volume numbers)
    /// use the non-Opt readers. Everything else uses the Opt readers and may be null, except
    /// Popularity, which falls back to 0.
    /// </summary>
    public static Track Parse(object o)
    {
        // Read up front so that the final step can skip TidalUtils.ParseSoundQuality entirely when
        // the key is missing.
        string quality = JSONExtensions.GetOptString(o, "audioQuality");

        Track t = new() { OriginalJson = o, TrackId = JSONExtensions.GetString(o, "id"), Title = JSONExtensions.GetString(o, "title"), };

        // The album is read with GetObject and handed to Album.Parse. That parser reads "id" and
        // "title" with GetString, so the nested album must carry at least those two keys.
        t.Album = JSONExtensions.GetObject(o, "album", Album.Parse);
        // Unlike the album, the artist object is optional here, so Track.Artist may be null.
        t.Artist = JSONExtensions.GetOptObject(o, "artist", Artist.Parse);
        t.Duration = JSONExtensions.GetDouble(o, "duration");
        t.AllowStreaming = JSONExtensions.GetBool(o, "allowStreaming");
        t.StreamReady = JSONExtensions.GetBool(o, "streamReady");
        t.StreamStartDate = JSONExtensions.GetOptDateTime(o, "streamStartDate");
        t.PremiumStreamingOnly = JSONExtensions.GetBool(o, "premiumStreamingOnly");
        // Track and volume numbers are read with GetInt and have no fallback. Popularity, two
        // lines down, does have one.
        t.TrackNumber = JSONExtensions.GetInt(o, "trackNumber");
        t.VolumeNumber = JSONExtensions.GetInt(o, "volumeNumber");
        t.Version = JSONExtensions.GetOptString(o, "version");
        // A missing popularity becomes 0, which cannot be told apart from a real 0.
        t.Popularity = JSONExtensions.GetOptInt(o, "popularity") ?? 0;
        t.Copyright = JSONExtensions.GetOptString(o, "copyright");
        t.Description = JSONExtensions.GetOptString(o, "description");
        t.Url = JSONExtensions.GetOptString(o, "url");
        // The recordLabel object itself is optional. If it is present, RecordLabel.Parse reads all
        // six of its fields with GetString.
        t.RecordLabel = JSONExtensions.GetOptObject(o, "recordLabel", RecordLabel.Parse);
        t.SalesStartDate = JSONExtensions.GetOptDateTime(o, "salesStartDate");
        t.SalesReady = JSONExtensions.GetOptBool(o, "salesReady");
        t.AlbumOnly = JSONExtensions.GetOptBool(o, "albumOnly");
        t.PriceCode = JSONExtensions.GetOptString(o, "priceCode");
        t.ReplayGain = JSONExtensions.GetOptDouble(o, "replayGain");
        t.Peak = JSONExtensions.GetOptDouble(o, "peak");
        // The nullable enum keeps "absent" apart from any value the mapping returns.
        t.SoundQuality = quality == null ? null : TidalUtils.ParseSoundQuality(quality);

        return t;
    }
}

/// <summary>
/// Apart from AlbumId and Title, every field is nullable and read with an Opt reader. This lets the
/// same parser accept the sparse album nested in a track as well as fuller album objects.
/// </summary>
public class Album
{
    public string AlbumId { get; set; }
    public string Title { get; set; }
    public int? Duration { get; set; }
    public bool? StreamReady { get; set; }
    public DateTime? StreamStartDate { get; set; }

    public bool? AllowStreaming { get; set; }
    public bool? PremiumStreamingOnly { get; set; }
    public int? NumberOfTracks { get; set; }
    public int? NumberOfVolumes { get; set; }
    public string ReleaseDate { get; set; }
    public string Copyright { get; set; }
    public string Version { get; set; }
    public string Type { get; set; }
    public string Url { get; set; }
    /// <summary>
    /// Kept as a string exactly as read, with no date parsing. The same holds for ReleaseDate.
    /// </summary>
    public string ReleaseYear { get; set; }
    public string AlbumCover { get; set; }
    public int? PartialNumberOfTracks { get; set; }
    public string Genre { get; set; }
    public RecordLabel RecordLabel { get; set; }
    public DateTime? SalesStartDate { get; set; }
    public bool? SalesReady { get; set; }
    public bool? AlbumOnly { get; set; }
    public bool? TrackOnly { get; set; }
    public string PriceCode { get; set; }
    /// <summary>
    /// Cover and AlbumCover come from two different keys, "cover" and "albumCover". Neither one
    /// falls back to the other.
    /// </summary>
    public string Cover { get; set; }
    public Artist Artist { get; set; }

    public SoundQuality? SoundQuality { get; set; }
    public object OriginalJson { get; set; }

    public static Album Parse(object o)
    {
        string quality = JSONExtensions.GetOptString(o, "audioQuality");

        // OriginalJson is set to the input object itself, so callers can still reach keys that no
        // property maps.
        Album al = new()
                   {
                       OriginalJson = o,
                       AlbumId = JSONExtensions.GetString(o, "id"),
                       Title = JSONExtensions.GetString(o, "title"),
                       Duration = JSONExtensions.GetOptInt(o, "duration"),
                       StreamReady = JSONExtensions.GetOptBool(o, "streamReady"),
                       StreamStartDate = JSONExtensions.GetOptDateTime(o, "streamStartDate"),
                       AllowStreaming = JSONExtensions.GetOptBool(o, "allowStreaming"),
                       PremiumStreamingOnly = JSONExtensions.GetOptBool(o, "premiumStreamingOnly"),
                       NumberOfTracks = JSONExtensions.GetOptInt(o, "numberOfTracks"),
                       NumberOfVolumes = JSONExtensions.GetOptInt(o, "numberOfVolumes"),
                       ReleaseDate = JSONExtensions.GetOptString(o, "releaseDate"),
                       Copyright = JSONExtensions.GetOptString(o, "copyright"),
                       Type = JSONExtensions.GetOptString(o, "type"),
                       Version = JSONExtensions.GetOptString(o, "version"),
                       Url = JSONExtensions.GetOptString(o, "url"),
                       ReleaseYear = JSONExtensions.GetOptString(o, "releaseYear"),
                       AlbumCover = JSONExtensions.GetOptString(o, "albumCover"),
                       PartialNumberOfTracks = JSONExtensions.GetOptInt(o, "partialNumberOfTracks"),
                   };

        al.RecordLabel = JSONExtensions.GetOptObject(o, "recordLabel", RecordLabel.Parse);
        al.Genre = JSONExtensions.GetOptString(o, "genre");
        al.SalesReady = JSONExtensions.GetOptBool(o, "salesReady");
        al.SalesStartDate = JSONExtensions.GetOptDateTime(o, "salesStartDate");
        al.AlbumOnly = JSONExtensions.GetOptBool(o, "albumOnly");
        al.TrackOnly = JSONExtensions.GetOptBool(o, "trackOnly");
        al.PriceCode = JSONExtensions.GetOptString(o, "priceCode");
        al.Cover = JSONExtensions.GetOptString(o, "cover");
        al.Artist = JSONExtensions.GetOptObject(o, "artist", Artist.Parse);

        // Same rule as Track: null when "audioQuality" is absent, otherwise the mapped value.
        al.SoundQuality = quality == null ? null : TidalUtils.ParseSoundQuality(quality);

        return al;
    }
}

/// <summary>
/// Both fields are read with GetString, so "id" and "name" must be present.
/// </summary>
public class ApplicationType
{
    public string ApplicationTypeId { get; set; }
    public string Name { get; set; }

    public static ApplicationType Parse(object o) => new()
                                                     {
                                                         ApplicationTypeId = JSONExtensions.GetString(o, "id"),
                                                         Name = JSONExtensions.GetString(o, "name"),
                                                     };
}

/// <summary>
/// Metadata of a client application. The per-field notes on the right are kept as they were
/// written.
/// </summary>
public class Application
{
    public string ApplicationId { get; set; }    // get, required) Unique key identifying the client application
    public string Name { get; set; }                // get) Name of the client application
    public string Token { get; set; }                // get) Token identifying the client application
    public bool OfflineContent { get; set; }    // get) Flag indicating whether the client application can store content offline or not
    public bool MultiLogin { get; set; }        // get) Flag indicating whether the client applications permits multiple instance to be logged in at the same time using the same credentials
    public string HighQualityContentTypeId { get; set; }   // get) Id of the high quality content type chosen for the given application
    public string LowQualityContentTypeId { get; set; }   // get) low quality content type chosen for the given app
    public string LosslessQualityContentTypeId { get; set; } // get) Id of the lossless quality content type chosen for the given application
    public string LosslessHDQualityContentTypeId { get; set; } // get) Id of the lossless HD quality content type chosen for the given application
    public string StreamingType { get; set; }  // get) Type of streaming  (i.e.  I think the values are one of: illegal, server, client, embed)
    public ApplicationType Type { get; set; }  // get) Application type object
    public string Service { get; set; }            // (get)

    /// <summary>
    /// Every field, including the nested "type" object, is read with the non-optional readers. This
    /// makes it the strictest parser in this file. Client reads the "application" object itself as
    /// optional, though.
    /// </summary>
    public static Application Parse(object o) => new()
                                                 {
                                                     ApplicationId = JSONExtensions.GetString(o, "id"),
                                                     Name = JSONExtensions.GetString(o, "name"),
                                                     Token = JSONExtensions.GetString(o, "token"),
                                                     OfflineContent = JSONExtensions.GetBool(o, "offlineContent"),
                                                     MultiLogin = JSONExtensions.GetBool(o, "multiLogin"),
                                                     HighQualityContentTypeId = JSONExtensions.GetString(o, "highQualityContentTypeId"),
                                                     LowQualityContentTypeId = JSONExtensions.GetString(o, "lowQualityContentTypeId"),
                                                     LosslessQualityContentTypeId = JSONExtensions.GetString(o, "losslessQualityContentTypeId"),
                                                     LosslessHDQualityContentTypeId = JSONExtensions.GetString(o, "losslessHDQualityContentTypeId"),
                                                     StreamingType = JSONExtensions.GetString(o, "streamingType"),
                                                     Type = JSONExtensions.GetObject(o, "type", ApplicationType.Parse),
                                                     Service = JSONExtensions.GetString(o, "service"),
                                                 };
}

/// <summary>
/// A registered client. The notes on the right are kept as written; for what is actually required,
/// go by Parse.
/// </summary>
public class Client
{
    public string ClientId { get; set; }    // get, required) Unique key identifying the client
    public string Name { get; set; }        // get) Name of the client
    public string ProfileId { get; set; }    // get) Unique key identifying the profile linked to the client
    public Application Application { get; set; }    // get) Application metadata of the client
    public string UniqueKey { get; set; }           // get, required) Unique key of the client
    public bool AuthorizedForOffline { get; set; }    // get) Is the client authorized for offline
    public DateTime? AuthorizedForOfflineDate { get; set; }    // get) Date of the offline authorization
    public DateTime? LastLogin { get; set; }    // get) Date of the client's last login
    public DateTime? Created { get; set; }    // get) Date of the client registration
    public int NumberOfOfflineAlbums { get; set; }    // get) Number of offline album owned by the client
    public int NumberOfOfflinePlaylists { get; set; } // get) Number of offline playlist owned by the client

    /// <summary>
    /// Only "id" is read with GetString. "uniqueKey" and every other key use the Opt readers. The
    /// offline flag falls back to false and both offline counts fall back to 0.
    /// </summary>
    public static Client Parse(object o) => new()
                                            {
                                                ClientId = JSONExtensions.GetString(o, "id"),
                                                UniqueKey = JSONExtensions.GetOptString(o, "uniqueKey"),
                                                Name = JSONExtensions.GetOptString(o, "name"),
                                                ProfileId = JSONExtensions.GetOptString(o, "profileId"),
                                                Application = JSONExtensions.GetOptObject(o, "application", Application.Parse),
                                                AuthorizedForOffline = JSONExtensions.GetOptBool(o, "authorizedForOffline") ?? false,
                                                AuthorizedForOfflineDate = JSONExtensions.GetOptDateTime(o, "authorizedForOfflineDate"),
                                                LastLogin = JSONExtensions.GetOptDateTime(o, "lastLogin"),
                                                Created = JSONExtensions.GetOptDateTime(o, "created"),
                                                NumberOfOfflineAlbums = JSONExtensions.GetOptInt(o, "numberOfOfflineAlbums") ?? 0,
                                                NumberOfOfflinePlaylists = JSONExtensions.GetOptInt(o, "numberOfOfflinePlaylists") ?? 0,
                                            };
}

/// <summary>
/// Flattens the nested "subscription" object into Type and OfflineGracePeriod, following the sample
/// payload below.
/// </summary>
public class Subscription
{
    public DateTime? ValidUntil { get; set; }
    public string Status { get; set; }
    public string Type { get; set; }
    public int OfflineGracePeriod { get; set; }
    /// <summary>
    /// Not nullable, so before Parse assigns it, the value is SoundQuality.None, the enum's 0
    /// member.
    /// </summary>
    public SoundQuality HighestSoundQuality { get; set; }
    public bool PremiumAccess { get; set; }

    /*
{
  "validUntil": "2020-01-21T21:37:06.929+0000",
  "status": "ACTIVE",
  "subscription": {
    "type": "PREMIUM",
    "offlineGracePeriod": 30
  },
  "highestSoundQuality": "LOSSLESS",
  "premiumAccess": true
}
     */

    public static Subscription Parse(object o)
    {
        // The nested object is looked up twice, once per property. If it is absent, Type is null
        // and OfflineGracePeriod is 0. If it is present, "type" inside it is read with GetString.
        // With the sample payload above, the result is Status "ACTIVE", Type "PREMIUM" and
        // OfflineGracePeriod 30.
        Subscription ss = new()
                          {
                              ValidUntil = JSONExtensions.GetOptDateTime(o, "validUntil"),
                              Status = JSONExtensions.GetString(o, "status"),
                              Type = JSONExtensions.GetOptObject(o, "subscription") is object sub ? JSONExtensions.GetString(sub, "type") : null,
                              OfflineGracePeriod = (JSONExtensions.GetOptObject(o, "subscription") is object subGrace ? JSONExtensions.GetOptInt(subGrace, "offlineGracePeriod") : null) ?? 0,
                          };

        // audio quality
        ss.HighestSoundQuality = TidalUtils.ParseSoundQuality(JSONExtensions.GetString(o, "highestSoundQuality"));
        // A missing "premiumAccess" is read as false. "highestSoundQuality", just above it, is
        // read with GetString before the mapping.
        ss.PremiumAccess = JSONExtensions.GetOptBool(o, "premiumAccess") ?? false;
        return ss;
    }
}

/// <summary>
/// A login session. Unlike Subscription, HighestSoundQuality is kept here as the raw string and not
/// mapped to SoundQuality.
/// </summary>
public class Session
{
    public string SessionId { get; set; }
    public string UserId { get; set; }
    public string CountryCode { get; set; }
    public string ProfileId { get; set; }
    public string ChannelGroupId { get; set; }
    public string ChannelId { get; set; }
    public string PartnerId { get; set; }
    public Client Client { get; set; }
    public string SubscriptionType { get; set; }
    public string HighestSoundQuality { get; set; }
    public string Service { get; set; }

    /// <summary>
    /// "sessionId", "userId" and "countryCode" are read with GetString. Every other field,
    /// including the nested client, is optional.
    /// </summary>
    public static Session Parse(object o) => new()
                                             {
                                                 SessionId = JSONExtensions.GetString(o, "sessionId"),
                                                 UserId = JSONExtensions.GetString(o, "userId"),
                                                 ProfileId = JSONExtensions.GetOptString(o, "profileId"),
                                                 CountryCode = JSONExtensions.GetString(o, "countryCode"),
                                                 ChannelGroupId = JSONExtensions.GetOptString(o, "channelGroupId"),
                                                 ChannelId = JSONExtensions.GetOptString(o, "channelId"),
                                                 PartnerId = JSONExtensions.GetOptString(o, "partnerId"),
                                                 Client = JSONExtensions.GetOptObject(o, "client", Client.Parse),
                                                 SubscriptionType = JSONExtensions.GetOptString(o, "subscriptionType"),
                                                 HighestSoundQuality = JSONExtensions.GetOptString(o, "highestSoundQuality"), // LOSSLESS or HIGH, can be null
                                                 Service = JSONExtensions.GetOptString(o, "service"),
                                             };
}

/// <summary>
/// Last-update times for each synced collection. UserId is left to the caller: Parse does not set
/// it, and ToJson does not write it.
/// </summary>
public class SyncTimestamp
{
    public string UserId { get; set; }
    public DateTime? UpdatedFavoriteArtists { get; set; }
    public DateTime? UpdatedFavoriteTracks { get; set; }
    public DateTime? UpdatedFavoritePlaylists { get; set; }
    public DateTime? UpdatedFavoriteAlbums { get; set; }
    public DateTime? UpdatedPlaylists { get; set; }
    public DateTime? UpdatedVideoPlaylists { get; set; }

    /// <summary>
    /// Each timestamp is optional and stays null when its key is absent.
    /// </summary>
    public static SyncTimestamp Parse(object o) => new()
                                                   {
                                                       UpdatedFavoriteArtists = JSONExtensions.GetOptDateTime(o, "updatedFavoriteArtists"),
                                                       UpdatedFavoriteTracks = JSONExtensions.GetOptDateTime(o, "updatedFavoriteTracks"),
                                                       UpdatedFavoritePlaylists = JSONExtensions.GetOptDateTime(o, "updatedFavoritePlaylists"),
                                                       UpdatedFavoriteAlbums = JSONExtensions.GetOptDateTime(o, "updatedFavoriteAlbums"),
                                                       UpdatedPlaylists = JSONExtensions.GetOptDateTime(o, "updatedPlaylists"),
                                                       UpdatedVideoPlaylists = JSONExtensions.GetOptDateTime(o, "updatedVideoPlaylists"),
                                                   };

    /// <summary>
    /// Writes the six timestamps under the same keys that Parse reads. Null values are still added
    /// as entries, so every key is always present in the output.
    /// </summary>
    public object ToJson() => new JDictionary { { "updatedFavoriteArtists", UpdatedFavoriteArtists }, { "updatedFavoriteTracks", UpdatedFavoriteTracks }, { "updatedFavoritePlaylists", UpdatedFavoritePlaylists }, { "updatedFavoriteAlbums", UpdatedFavoriteAlbums }, { "updatedPlaylists", UpdatedPlaylists }, { "updatedVideoPlaylists", UpdatedVideoPlaylists }, };
}

/// <summary>
/// All six fields are read with GetString. This contrasts with Track and Album, which treat the
/// recordLabel object itself as optional.
/// </summary>
public class RecordLabel
{
    public string RecordLabelId { get; set; }
    public string Name { get; set; }
    public string SubLabelId { get; set; }
    public string SubLabelName { get; set; }
    public string ProviderId { get; set; }
    public string ProviderName { get; set; }

    public static RecordLabel Parse(object o) => new()
                                                 {
                                                     RecordLabelId = JSONExtensions.GetString(o, "id"),
                                                     Name = JSONExtensions.GetString(o, "name"),
                                                     SubLabelId = JSONExtensions.GetString(o, "subLabelId"),
                                                     SubLabelName = JSONExtensions.GetString(o, "subLabelName"),
                                                     ProviderId = JSONExtensions.GetString(o, "providerId"),
                                                     ProviderName = JSONExtensions.GetString(o, "providerName"),
                                                 };
}

/// <summary>
/// The creator of some content. Unlike most models here, even the id is optional.
/// </summary>
public class Creator
{
    public object OriginalJson { get; set; }

    // From HertzManager:
    // id, required
    public string CreatorId { get; set; }

    // name, required
    public string Name { get; set; }

    // Type
    public string Type { get; set; } // possible ["BRAND","USER","ARTIST"]

    /// <summary>
    /// Every key is read with GetOptString, so any of the three properties may be null.
    /// OriginalJson keeps the source object.
    /// </summary>
    public static Creator Parse(object o) => new()
                                             {
                                                 OriginalJson = o,
                                                 CreatorId = JSONExtensions.GetOptString(o, "id"),
                                                 Name = JSONExtensions.GetOptString(o, "name"),
                                                 Type = JSONExtensions.GetOptString(o, "type"),
                                             };
}

/// <summary>
/// Members carry explicit values, so reordering them does not renumber them. 0 is also the default
/// value of the type.
/// </summary>
public enum ManifestType
{
    ExternalManfifestUrl = 0,
    BasicTidalStream = 1,
    HttpLiveStreaming = 2,
    Dash = 3
}

/// <summary>
/// None is 0, so a field of this type that was never assigned reads as None.
/// </summary>
public enum EncryptionType
{
    None = 0,
    Cenc = 1
}
