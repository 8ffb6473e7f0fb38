/*
 * Declares the MessagePack data contracts exchanged with the metadata service. They cover
 * identify, search, edition matching, browse, shared-link resolving, wiki and text calls, the
 * value types those calls nest, and container responses that pair a primary object with a
 * string-keyed map of Dependency entries. Every class is marked [MessagePackObject(true)], so each
 * public field is written under its own name as a map key, and field names and their case are part
 * of the wire format. Only the three link-data classes carry logic: each FromQueryString fills a
 * new object from a URL query, and the Resolve*LinkRequest types embed the result. Nullable
 * members can travel as nil, while non-nullable value-type fields are always written.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using Base;
using System.Web;

namespace Zalsabex.ServiceProxies.MetadataService2
{
    #pragma warning disable CA1707

    /// <summary>
    /// Generic wrapper whose only key is "tracks". The type argument must itself be
    /// MessagePack-serializable for the closed type to round-trip.
    /// </summary>
    [MessagePackObject(true)]
    public class BrowseTracksContainer<TBrowseTrack> {
        public IList<TBrowseTrack> tracks;
    }

    [MessagePackObject(true)]
    public class BrowseAlbumsContainer<TBrowseAlbum> {
        public IList<TBrowseAlbum> albums;
    }

    /// <summary>
    /// Same single-list pattern as the track and album wrappers, keyed by "works".
    /// </summary>
    [MessagePackObject(true)]
    public class BrowseWorksContainer<TBrowseWork> {
        public IList<TBrowseWork> works;
    }

    /// <summary>
    /// All five lists share the one type argument, so main, non-main and restricted groupings
    /// deserialize into the same album type. Any list absent from the payload stays null.
    /// </summary>
    [MessagePackObject(true)]
    public class BrowsePerformerAlbumsContainer<TBrowseAlbum> {
        public IList<TBrowseAlbum> mainAlbums;
        public IList<TBrowseAlbum> nonMainAlbums;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public IList<TBrowseAlbum> composedByAlbums;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public IList<TBrowseAlbum> producedByAlbums;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public IList<TBrowseAlbum> appearsOnAlbums;
    }

    /// <summary>
    /// Per-file tag set sent for identification inside IdentifyFileInfo. Numeric tags are nullable,
    /// so a missing tag is sent as nil rather than 0. isMusic is a plain bool, so it is always
    /// written and defaults to false.
    /// </summary>
    [MessagePackObject(true)]
    public class IdentifyTags {
        public string albumArtist;
        public int? trackNumber;
        public string originalPath;
        public int? lengthMs;
        /// <summary>
        /// length sits beside lengthMs as a separate key. Neither is derived from the other here,
        /// so a caller that sets one leaves the other null.
        /// </summary>
        public int? length;
        public int? cdSectorLength;
        public string album;
        public string artist;
        public string title;
        /// <summary>
        /// null
        /// </summary>
        public int? mediaNumber;
        public string albumUid;
        public bool isMusic;
        /// <summary>
        /// null
        /// </summary>
        public int[] toc;
        /// <summary>
        /// null
        /// </summary>
        public int? tocIndex;
        public string trackId;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public string releaseDate;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public string productCode;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public string label;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public string catalogNumber;
    }
    
    /// <summary>
    /// fileId is a caller-supplied string. IdentifyTrack in IdentifyAlbumResult has a fileId key of
    /// the same name next to its trackId.
    /// </summary>
    [MessagePackObject(true)]
    public class IdentifyFileInfo {
        public string fileId;
        public IdentifyTags tags;
    }
    
    /// <summary>
    /// requestId is a non-nullable Guid, so it is always written. Nothing here generates one; the
    /// caller assigns it.
    /// </summary>
    [MessagePackObject(true)]
    public class IdentifyTocRequest {
        public Guid requestId;
        public int[] toc;
    }
    
    /// <summary>
    /// files is an array and is written in array order. The nullable bool flags serialize as nil
    /// when left unset.
    /// </summary>
    [MessagePackObject(true)]
    public class IdentifyAlbumRequest {
        public Guid requestId;
        public IdentifyFileInfo[] files;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public bool? withTrace;
        /// <summary>
        /// Fingerprint collection
        /// </summary>
        public string collection;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter. Internal only
        /// </summary>
        public bool? returnService;
    }
    
    /// <summary>
    /// Unlike IdentifyTags, the CD sector, track position and length fields here are non-nullable
    /// ints. They are always present and read 0 when the payload omits them. Only the media and
    /// track numbering below is nullable.
    /// </summary>
    [MessagePackObject(true)]
    public class IdentifyCdTags {
        public int cdSectorLength;
        public int cdTrackNumber;
        public int cdTrackCount;
        public int lengthMs;
        public int length;
        public string title;
        public string artist;
        public string album;
        public int? mediaNumber;
        public int? mediaCount;
        public int? trackNumber;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public int? trackCount;
    }

    [MessagePackObject(true)]
    public class IdentifyTrack {
        public string fileId;
        public string trackId;
    }

    /// <summary>
    /// objectType is a nullable enum, so nil stays distinct from the enum's default member.
    /// </summary>
    [MessagePackObject(true)]
    public class IdentifyMetadata {
        /// <summary>
        /// Album ID, Track ID or Performer ID
        /// </summary>
        public string objectId;
        /// <summary>
        /// [RESTRICTED] null
        /// </summary>
        public MetadataObjectType? objectType;
    }

    /// <summary>
    /// IdentifyTocRequest sends a bare int[] toc, and this result returns a list of IdentifyCdTags
    /// under the trackTags key.
    /// </summary>
    [MessagePackObject(true)]
    public class IdentifyTocResult {
        public IList<IdentifyCdTags> trackTags;
    }
    
    [MessagePackObject(true)]
    public class IdentifyAlbumResult {
        public string albumId;
        public IList<IdentifyTrack> tracks;
    }

    /// <summary>
    /// Each TOC is wrapped in a WizardToc object instead of being sent as a bare int array. Every
    /// tocs entry is therefore a map with a single toc key.
    /// </summary>
    [MessagePackObject(true)]
    public class AutomaticSearchRequest {
        public WizardToc[] tocs;
        public WizardFileInfo[] files;
    }

    [MessagePackObject(true)]
    public class UserSearchRequest {
        public string album;
        public string artist;
    }
    
    /// <summary>
    /// files uses WizardFileInfo, which wraps WizardTags. Each file therefore travels as a map
    /// containing a nested tags map.
    /// </summary>
    [MessagePackObject(true)]
    public class MatchEditionsRequest {
        public string albumId;
        public WizardFileInfo[] files;
    }

    [MessagePackObject(true)]
    public class WizardToc {
        public int[] toc;
    }
    
    [MessagePackObject(true)]
    public class WizardFileInfo {
        public WizardTags tags;
    }
    
    /// <summary>
    /// lengthMs is the one non-nullable number, so it is always sent and reads 0 when unset.
    /// mediaNumber and trackNumber can be nil.
    /// </summary>
    [MessagePackObject(true)]
    public class WizardTags {
        public string originalPath;
        public string album;
        public string artist;
        public string albumArtist;
        public string title;
        public int? mediaNumber;
        /// <summary>
        /// 1-based
        /// </summary>
        public int? trackNumber;
        public int lengthMs;
        /// <summary>
        /// [RESTRICTED] null
        /// </summary>
        public string serviceTrackId;
    }

    /// <summary>
    /// Both maps are string-keyed and may be null. Check the map for null first, then use
    /// TryGetValue, because the indexer throws KeyNotFoundException for an absent key.
    /// </summary>
    [MessagePackObject(true)]
    public class MetadataContainer {
        /// <summary>
        /// null
        /// </summary>
        public IDictionary<string, Album> albums;
        /// <summary>
        /// null
        /// </summary>
        public IDictionary<string, Track> tracks;
    }

    /// <summary>
    /// Adds no members, so it serializes exactly as MetadataContainer with albums and tracks keys.
    /// </summary>
    [MessagePackObject(true)]
    public class AutomaticSearchResult : MetadataContainer {
    }

    /// <summary>
    /// Like AutomaticSearchResult, an empty subclass carrying only the two inherited keys.
    /// </summary>
    [MessagePackObject(true)]
    public class UserSearchResult : MetadataContainer {
    }
    
    /// <summary>
    /// dependencies is a nested MetadataContainer, not a base class. Its albums and tracks maps
    /// therefore appear one level down, under the dependencies key.
    /// </summary>
    [MessagePackObject(true)]
    public class MatchEditionsResult {
        public MatchingEdition[] editions;
        public MetadataContainer dependencies;
    }

    /// <summary>
    /// confidence is non-nullable, so every edition carries a number, 0 when the payload omits it.
    /// trackIds is a plain string array.
    /// </summary>
    [MessagePackObject(true)]
    public class MatchingEdition {
        public string albumId;
        public string[] trackIds;
        public int confidence;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public string releaseDate;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public ReleaseMediaFormat? releaseMediaFormat;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public string releaseTitle;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public string[] releaseLabels;
    }

    /// <summary>
    /// All six identifiers are strings. Any of them may be null after FromQueryString, because only
    /// keys present in the query are assigned.
    /// </summary>
    [MessagePackObject(true)]
    public class AlbumLinkData {
        public string sourceAlbumId;
        public string zalsabexReleaseId;
        public string zalsabexAlbumId;
        public string upc;
        public string albumTitle;
        public string albumArtist;

        public static AlbumLinkData FromQueryString(string query)
        {
            // ParseQueryString URL-decodes names and values. A null query throws
            // ArgumentNullException; an empty string yields an empty collection, leaving every
            // field null.
            var reqParms = HttpUtility.ParseQueryString(query);

            var data = new AlbumLinkData();

            // AllKeys can contain a null key for a token without '=', for example the second token
            // of "a=1&flag". It equals none of the names below and is skipped.
            foreach (var key in reqParms.AllKeys)
            {
                // For a repeated key, Get returns the values joined by commas, so "upc=1&upc=2"
                // stores "1,2".
                var value = reqParms.Get(key);

                // Matching is exact and case-sensitive, so "UPC" or "albumtitle" are ignored. The
                // checks are separate ifs rather than else-if. A key equals at most one name, so
                // the result is the same either way.
                if (key == "sourceAlbumId")
                    data.sourceAlbumId = value;
                if (key == "zalsabexReleaseId")
                    data.zalsabexReleaseId = value;
                if (key == "zalsabexAlbumId")
                    data.zalsabexAlbumId = value;
                if (key == "upc")
                    data.upc = value;
                if (key == "albumTitle")
                    data.albumTitle = value;
                if (key == "albumArtist")
                    data.albumArtist = value;
            }

            // Unknown keys are dropped without error and no value is validated. Callers must check
            // which identifiers came back non-null.
            return data;
        }
    }

    /// <summary>
    /// trackArtists is the one member FromQueryString below does not assign, so it is null on a
    /// freshly parsed object.
    /// </summary>
    [MessagePackObject(true)]
    public class TrackLinkData {
        public string sourceTrackId;
        public string zalsabexTrackId;
        public string zalsabexRecordingId;
        public string isrc;
        public string trackTitle;
        public IList<LinkArtist> trackArtists;
        /// <summary>
        /// Same parsing as AlbumLinkData.FromQueryString, with the track key names. Repeated keys
        /// arrive comma-joined; unknown or differently-cased keys are ignored.
        /// </summary>
        public static TrackLinkData FromQueryString(string query)
        {
            var reqParms = HttpUtility.ParseQueryString(query);

            var data = new TrackLinkData();

            foreach (var key in reqParms.AllKeys)
            {
                var value = reqParms.Get(key);

                if (key == "sourceTrackId")
                    data.sourceTrackId = value;
                if (key == "zalsabexTrackId")
                    data.zalsabexTrackId = value;
                if (key == "zalsabexRecordingId")
                    data.zalsabexRecordingId = value;
                if (key == "isrc")
                    data.isrc = value;
                if (key == "trackTitle")
                    data.trackTitle = value;
            }

            return data;
        }
    }
    
    [MessagePackObject(true)]
    public class ArtistLinkData {
        public string sourceArtistId;
        public string zalsabexArtistId;
        public string artistName;
        /// <summary>
        /// Query-string parsing for artist links, reading sourceArtistId, zalsabexArtistId and
        /// artistName. Any other key is skipped and any absent key stays null.
        /// </summary>
        public static ArtistLinkData FromQueryString(string query)
        {
            var reqParms = HttpUtility.ParseQueryString(query);

            var data = new ArtistLinkData();

            // A null key from a token without '=' matches no name and is skipped. A repeated key
            // is comma-joined by Get, as in the album parser.
            foreach (var key in reqParms.AllKeys)
            {
                var value = reqParms.Get(key);

                if (key == "sourceArtistId")
                    data.sourceArtistId = value;
                if (key == "zalsabexArtistId")
                    data.zalsabexArtistId = value;
                if (key == "artistName")
                    data.artistName = value;
            }

            return data;
        }
    }

    /// <summary>
    /// Name and id pair used in the trackArtists lists of TrackLinkData and
    /// ResolveSharedTrackLinkResponse.
    /// </summary>
    [MessagePackObject(true)]
    public class LinkArtist
    {
        public string artistName;
        public string zalsabexArtistId;
    }

    /// <summary>
    /// linkData is embedded as a full AlbumLinkData map. resolveMode and contentPreferences are
    /// plain strings that this class neither parses nor validates.
    /// </summary>
    [MessagePackObject(true)]
    public class ResolveSharedAlbumLinkRequest
    {
        public AlbumLinkData linkData;
        public string resolveMode;
        public string contentPreferences;
    }

    [MessagePackObject(true)]
    public class ResolveSharedTrackLinkRequest
    {
        public TrackLinkData linkData;
        public string resolveMode;
        public string contentPreferences;
    }

    /// <summary>
    /// Unlike the album and track requests, this request has no contentPreferences key.
    /// </summary>
    [MessagePackObject(true)]
    public class ResolveSharedArtistLinkRequest
    {
        public ArtistLinkData linkData;
        public string resolveMode;
    }

    /// <summary>
    /// specificAlbum and fallbackAlbum are full AlbumContainers, each with its own deps map,
    /// alongside the bare release and album ids. haveCover is nullable, so nil differs from false.
    /// </summary>
    [MessagePackObject(true)]
    public class ResolveSharedAlbumLinkResponse
    {
        public string zalsabexReleaseId;
        public AlbumContainer specificAlbum;
        public string zalsabexAlbumId;
        public AlbumContainer fallbackAlbum;
        public AlbumLinkData linkData;
        public string albumTitle;
        public string albumArtist;
        public string sourceAlbumId;
        public bool? haveCover;
    }
    
    /// <summary>
    /// Holds one specific and two fallback TrackContainer slots, each of which can be nil on its
    /// own. trackArtists uses the same LinkArtist shape as TrackLinkData.
    /// </summary>
    [MessagePackObject(true)]
    public class ResolveSharedTrackLinkResponse
    {
        public string zalsabexTrackId;
        public string zalsabexReleaseId;
        public TrackContainer specificTrack;
        public string zalsabexRecordingId;
        public string zalsabexAlbumId;
        public TrackContainer fallbackTrack1;
        public TrackContainer fallbackTrack2;
        public TrackLinkData linkData;
        public string trackTitle;
        public IList<LinkArtist> trackArtists;
        public string albumTitle;
        public string albumArtist;
        public string sourceTrackId;
        /// <summary>
        /// True if the related specificAlbum has cover
        /// </summary>
        public bool? haveCover;
    }

    /// <summary>
    /// artist is a full PerformerContainer with its own deps. haveAvatar is nullable, so nil
    /// differs from false.
    /// </summary>
    [MessagePackObject(true)]
    public class ResolveSharedArtistLinkResponse
    {
        public string zalsabexArtistId;
        public PerformerContainer artist;
        public ArtistLinkData linkData;
        public string artistName;
        public string sourceArtistId;
        public bool? haveAvatar;
    }

    [MessagePackObject(true)]
    public class WikiPageTitleWithLang {
        public string pageTitle;
        /// <summary>
        /// Two letter language code (ISO 639-1) for the language of the title
        /// </summary>
        public string language;
    }

    /// <summary>
    /// isAvailable is non-nullable and reads false when absent.
    /// </summary>
    [MessagePackObject(true)]
    public class WikiPageTitleWithIdAndAvailability {
        public string pageTitle;
        public string objectId;
        public bool isAvailable;
    }
    
    /// <summary>
    /// Has the same four string keys as TextBlob but is a separate C# type. The two serialize
    /// identically but cannot be assigned to each other.
    /// </summary>
    [MessagePackObject(true)]
    public class RoviTextBlob {
        public string text;
        public string author;
        public string source;
        public string copyright;
    }

    [MessagePackObject(true)]
    public class IdAndAvailability {
        public string objectId;
        public bool isAvailable;
    }
    
    /// <summary>
    /// languages is a list, so one object id can be translated into several languages in a single
    /// request.
    /// </summary>
    [MessagePackObject(true)]
    public class WikiTranslateZalsabexObjectIdRequest {
        public string objectId;
        /// <summary>
        /// Two letter (ISO 639-1) codes of requested languages
        /// </summary>
        public IList<string> languages;
    }
    
    [MessagePackObject(true)]
    public class WikiTranslatePageTitlesRequest {
        public IList<string> pageTitles;
        /// <summary>
        /// Two letter (ISO 639-1) code of the language of the given page titles
        /// </summary>
        public string language;
        /// <summary>
        /// Session specific content preferences describing environmental constraints and user's subscriptions
        /// </summary>
        public string contentPreferences;
    }
    
    [MessagePackObject(true)]
    public class RoviTextBlobRequest {
        public string objectId;
        public string contentPreferences;
    }
    
    /// <summary>
    /// Generic wrapper with a single "items" key. T must be MessagePack-serializable.
    /// </summary>
    [MessagePackObject(true)]
	public class MetadataTextContainer<T> {
        public IList<T> items;
    }

    /// <summary>
    /// linkIds pairs object ids with availability flags through IdAndAvailability, separately from
    /// the text itself.
    /// </summary>
    [MessagePackObject(true)]
    public class RoviTextBlobResponse {
        public RoviTextBlob textBlob;
        public IList<IdAndAvailability> linkIds;
    }
    
    /// <summary>
    /// performerId, role and type are free strings; nothing here restricts their values.
    /// </summary>
    [MessagePackObject(true)]
    public class Credit {
        public string performerId;
        /// <summary>
        /// e.g. Bass Guitar, Electric Guitar 1
        /// </summary>
        public string role;
        /// <summary>
        /// musician, conductor, composer, lyricist, ...
        /// </summary>
        public string type;
    }
    
    /// <summary>
    /// sequenceNumber is nullable and counts within the containing section. Part.sequenceNumber is
    /// required and counts across the whole tree.
    /// </summary>
    [MessagePackObject(true)]
    public class Section {
        public string sectionId;
        /// <summary>
        /// 1-based: numbering within the containing section
        /// </summary>
        public int? sequenceNumber;
        public string title;
        public string firstLine;
        /// <summary>
        /// "parallel", "attaccacoda" ...
        /// </summary>
        public string role;
        /// <summary>
        /// Importance to listen to the section
        /// Higher the number, more important. Suggestion values [0, 100]
        /// null = 0
        /// </summary>
        public int? sectionImportance;
    }
    
    /// <summary>
    /// Order parts by sequenceNumber, which is always present. When ranking, read partImportance ??
    /// 0 so a missing value counts as 0 instead of throwing on .Value.
    /// </summary>
    [MessagePackObject(true)]
    public class Part {
        public string partId;
        /// <summary>
        /// 1-based for the full tree
        /// </summary>
        public int sequenceNumber;
        /// <summary>
        /// isAlternate is nullable, so test it with == true rather than reading .Value.
        /// </summary>
        public bool? isAlternate;
        public string title;
        public string sectionId;
        public string firstLine;
        /// <summary>
        /// "parallel", "attaccacoda" ...
        /// </summary>
        public string role;
        /// <summary>
        /// Importance to listen to the part
        /// Higher the number, more important. Suggestion values [0, 100]
        /// null = 0
        /// </summary>
        public int? partImportance;
    }
    
    /// <summary>
    /// Links this album to another albumId by a relation type. Every numeric member is nullable, so
    /// disc bounds, sequence and confidence can each be absent independently.
    /// </summary>
    [MessagePackObject(true)]
    public class AlbumRelationship {
        public string type; // aka relation_type
        public string albumId;
        /// <summary>
        /// 1-based
        /// </summary>
        public int? firstDisc;
        /// <summary>
        /// 1-based
        /// </summary>
        public int? lastDisc;
        /// <summary>
        /// 1-based
        /// </summary>
        public int? sequence;
        public string basis; // aka relationship_basis
        /// <summary>
        /// 0-100% presumably of "104" in string format for matches aka relationship_confidence
        /// </summary>
        public int? confidence;
        /// <summary>
        /// Zalsabex Release id of record that default (by service provider) was the source of the relationship - aka authoring release id
        /// </summary>
        public string authoringReleaseId; // aka relationship_authority
    }

    /// <summary>
    /// type is a plain string, so compare it against "derived_performer" or "original_performer"
    /// exactly, including case.
    /// </summary>
    [MessagePackObject(true)]
    public class PerformerRelationship {
        /// <summary>
        /// "derived_performer" or "original_performer"
        /// </summary>
        public string type;
        public string performerId;
    }
    
    /// <summary>
    /// isPartial is non-nullable and reads false when the payload omits it.
    /// </summary>
    [MessagePackObject(true)]
    public class CatalogNumber {
        public string systemName;
        public string number;
        /// <summary>
        /// Is this an incomplete value?
        /// </summary>
        public bool isPartial;
    }
    
    [MessagePackObject(true)]
    public class TextBlob {
        public string text;
        public string author;
        public string source;
        public string copyright;
    }
    
    /// <summary>
    /// languages is an array, so one text can carry several language codes. sortKey treats null and
    /// "" differently, so don't collapse them with string.IsNullOrEmpty.
    /// </summary>
    [MessagePackObject(true)]
    public class LocalizedText {
        /// <summary>
        /// null
        /// </summary>
        public string[] languages;
        public string text;
        /// <summary>
        /// null = ignore, "" = override, whatever = good    //Since: 2.0b410
        /// </summary>
        public string sortKey;
        /// <summary>
        /// null = false    //Since: 210
        /// </summary>
        public bool isNative;
    }
    
    [MessagePackObject(true)]
    public class Copyright {
        /// <summary>
        /// null
        /// </summary>
        public string[] regions;
        public string author;
        public string publisher;
    }
    
    /// <summary>
    /// bytes is written as a MessagePack binary value. width and height are nullable, so size
    /// checks need HasValue.
    /// </summary>
    [MessagePackObject(true)]
    public class Image {
        public string url;
        public byte[] bytes;
        public string author;
        public string copyright;
        public string caption;
        /// <summary>
        /// "Portrait", "Gallery", "Cover", "MIMEType" (image/png, image/jpeg)
        /// </summary>
        public string format;
        public int? width;
        public int? height;
        /// <summary>
        /// "Front", "Back", etc
        /// </summary>
        public string type;
        /// <summary>
        /// [RESTRICTED] Don't use this parameter
        /// </summary>
        public int? quality;
        /// <summary>
        /// "Wikipedia", "Rovi", etc
        /// </summary>
        public string source;
    }
    
    [MessagePackObject(true)]
    public class Reference {
        public string url;
        /// <summary>
        /// "Wikipedia", "Discogs," etc
        /// </summary>
        public string type;
    }

    /// <summary>
    /// The two dates are strings and are not parsed here. allowStreaming is non-nullable and reads
    /// false when absent.
    /// </summary>
    [MessagePackObject(true)]
    public class StreamingRights {
        public bool allowStreaming;
        public string streamingStartDate;
        public string streamingEndDate;
    }

    /// <summary>
    /// sampleRate, bitsPerSample and channels are required ints that read 0 when absent. Only
    /// mqaOriginalSampleRate is nullable.
    /// </summary>
    [MessagePackObject(true)]
    public class TrackFormat {
        public string format;
        public int sampleRate;
        public int bitsPerSample;
        public int channels;
        public int? mqaOriginalSampleRate;
    }

    /// <summary>
    /// Has TrackFormat's five keys plus isMixed. There is no conversion between the two types, so
    /// copying is field by field.
    /// </summary>
    [MessagePackObject(true)]
    public class AlbumFormat {
        /// <summary>
        /// True if the album's tracks have more than one format
        /// False if all tracks share the same format from the parent album (which lists all possible formats)
        /// If a track's format is different from its parent album's format; Please check the track's format instead of the parent album's format
        /// </summary>
        public bool isMixed;
        public string format;
        public int sampleRate;
        public int bitsPerSample;
        public int channels;
        public int? mqaOriginalSampleRate;
    }

    [MessagePackObject(true)]
    public class ShowData {
        public string show_id;
        public string performanceDate;
        public ShowVenue venue;
        public ShowNote[] notes;
    }

    [MessagePackObject(true)]
    public class ShowVenue {
        public string name;
        public string city;
        public string state;
        public string country;
    }


    [MessagePackObject(true)]
    public class ShowNote {
        public string text;
    }

    // We support (at most) one layer of album groupings
    [MessagePackObject(true)]
    public class Disc {
        public int? mediaNumber;
        public string discTitle;
        /// <summary>
        /// trackCount is required and always written, while firstTrackNumber, lastTrackNumber and
        /// durationSeconds may be nil. Nothing here keeps trackCount consistent with the
        /// track-number span.
        /// </summary>
        public int trackCount;
        public int? firstTrackNumber;
        public int? lastTrackNumber;
        public int? durationSeconds;
    }

    /// <summary>
    /// type names which shape is in use. All date members are strings and none is parsed here.
    /// </summary>
    [MessagePackObject(true)]
    public class PerformanceDates {
        /// <summary>
        /// "daterange", "datelist"
        /// </summary>
        public string type;
        public string[] dates;
        public string startDate;
        public string endDate;
    }
    
    [MessagePackObject(true)]
    public class Lyrics {
        public string lyricsId;
        public string text;
        /// <summary>
        /// null
        /// </summary>
        public string lrc;
        public Copyright[] copyrights;
    }
    
    /// <summary>
    /// One slot per kind of object. Nothing here enforces that only one slot is filled, so readers
    /// test each slot for null.
    /// </summary>
    [MessagePackObject(true)]
    public class Dependency {
        public Track track;
        public Album album;
        public Work work;
        public Performance performance;
        public Lyrics lyrics;
        public Performer performer;
    }

    [MessagePackObject(true)]
    public class TrackMatchQueryAlbum
    {
        public string artist;
        public string title;
        public string originalReleaseDate;
        public string releaseDate;
        public string upc;
    }

    /// <summary>
    /// artists is a list, so several artist names can be supplied. The nested album block and
    /// trackIds can each be nil.
    /// </summary>
    [MessagePackObject(true)]
    public class TrackMatchQuery
    {
        public string title;
        /// <summary>
        /// 1-based
        /// </summary>
        public int? trackNumber;
        /// <summary>
        /// null
        /// </summary>
        public int? mediaNumber;
        public string isrc;
        /// <summary>
        /// null
        /// </summary>
        public int? lengthMs;
        public IList<string> artists;
        /// <summary>
        /// null
        /// </summary>
        public TrackMatchQueryAlbum album;
        /// <summary>
        /// null
        /// </summary>
        public IList<string> trackIds;
    }

    /// <summary>
    /// Every option is nullable, so unset options are sent as nil rather than as 0.
    /// </summary>
    [MessagePackObject(true)]
    public class TrackMatchQueryOptions
    {
        /// <summary>
        /// null
        /// </summary>
        public int? lengthMsTolerance;
        /// <summary>
        /// null
        /// </summary>
        public int? offset;
        /// <summary>
        /// null
        /// </summary>
        public int? count;
    }

    /// <summary>
    /// popularity and labelReputation are nullable doubles. Missing values are nil, not 0.0.
    /// </summary>
    [MessagePackObject(true)]
    public class TrackMatchCandidateAlbum
    {
        public string title;
        public string performedBy;
        public string upc;
        public string releaseDate;
        public string originalReleaseDate;
        public double? popularity;
        public double? labelReputation;
        /// <summary>
        /// aka Advisory
        /// </summary>
        public bool? containsExplicitContent;
    }

    /// <summary>
    /// lengthMs, trackNumber and mediaNumber are required ints, unlike the nullable counterparts in
    /// TrackMatchQuery. A candidate always carries them, reading 0 when absent.
    /// </summary>
    [MessagePackObject(true)]
    public class TrackMatchCandidate
    {
        public string trackId;
        public string zalsabexTrackId;
        public int lengthMs;
        public string title;
        public int trackNumber;
        public int mediaNumber;
        public double? popularity;
        /// <summary>
        /// A list of lists: each inner List&lt;LocalizedText&gt; is a group of texts, and each text
        /// carries its own languages.
        /// </summary>
        public IList<List<LocalizedText>> performerLocalizedNames;
        /// <summary>
        /// aka Advisory
        /// </summary>
        public bool? containsExplicitContent;
        public TrackMatchCandidateAlbum album;
    }

    ///
    /// Responses
    ///

    [MessagePackObject(true)]
    public class AlbumContainer {
        /// <summary>
        /// deps is the side map of related objects that travels with the album. Use TryGetValue,
        /// since the indexer throws for a missing key.
        /// </summary>
        public IDictionary<string, Dependency> deps;
        public Album album;
    }

    [MessagePackObject(true)]
    public class PerformerContainer {
        public IDictionary<string, Dependency> deps;
        public Performer performer;
    }

    [MessagePackObject(true)]
    public class WorkContainer {
        public IDictionary<string, Dependency> deps;
        public Work work;
    }

    [MessagePackObject(true)]
    public class PerformanceContainer {
        public IDictionary<string, Dependency> deps;
        public Performance performance;
    }

    [MessagePackObject(true)]
    public class TrackContainer {
        public IDictionary<string, Dependency> deps;
        public Track track;
    }
    
    [MessagePackObject(true)]
    public class LyricsContainer {
        public Lyrics lyrics;
    }
    
    /// <summary>
    /// offset and totalCount are non-nullable ints that read 0 when absent. Nothing here ties
    /// totalCount to albums.Count.
    /// </summary>
    [MessagePackObject(true)]
	public class AlbumsContainer {
        public IDictionary<string, Dependency> deps;
        public IList<Album> albums;
        public int offset;
        public int totalCount;
    }
    
    [MessagePackObject(true)]
    public class PerformersContainer {
        public IDictionary<string, Dependency> deps;
        public IList<Performer> performers;
        public int offset;
        public int totalCount;
    }
    
    [MessagePackObject(true)]
    public class WorksContainer {
        public IDictionary<string, Dependency> deps;
        public IList<Work> works;
        public int offset;
        public int totalCount;
    }
    
	[MessagePackObject(true)]
    public class TracksContainer {
        public IDictionary<string, Dependency> deps;
        public IList<Track> tracks;
        public int offset;
        public int totalCount;
    }
    
	[MessagePackObject(true)]
    public class CreditsContainer {
        public IDictionary<string, Dependency> deps;
        public IList<Credit> credits;
    }
    
	/// <summary>
	/// credits holds album-level entries. trackCredits maps each string key to its own separate
	/// credit list.
	/// </summary>
	[MessagePackObject(true)]
    public class AlbumCreditsContainer {
        public IDictionary<string, Dependency> deps;
        public IList<Credit> credits;
        public IDictionary<string, IList<Credit>> trackCredits;
    }
    
    [MessagePackObject(true)]
    public class ReviewsContainer {
        public IList<TextBlob> reviews;
    }
    
    [MessagePackObject(true)]
    public class DescriptionsContainer {
        public IList<TextBlob> descriptions;
    }
    
    [MessagePackObject(true)]
    public class BiographiesContainer {
        public IList<TextBlob> biographies;
    }
    
    [MessagePackObject(true)]
    public class ReferencesContainer {
        public IList<Reference> refs;
    }
    
    [MessagePackObject(true)]
    public class AlbumRelationshipsContainer {
        public IList<AlbumRelationship> relationships;
        public IDictionary<string, Dependency> deps;
    }

    [MessagePackObject(true)]
    public class PerformerRelationshipsContainer {
        public IList<PerformerRelationship> relationships;
        public IDictionary<string, Dependency> deps;
    }

    /// <summary>
    /// sections can be nil even when parts is filled, so Part.sectionId values may have no matching
    /// Section in the same container.
    /// </summary>
    [MessagePackObject(true)]
    public class PartsContainer {
        public IList<Part> parts;
        /// <summary>
        /// null
        /// </summary>
        public IList<Section> sections;
    }

    [MessagePackObject(true)]
    public class GenreContainer {
        public GenreFull genre;
    }

    [MessagePackObject(true)]
    public class GenresContainer {
        public IList<Genre> genres;
    }

    /// <summary>
    /// Uses the same "genres" key as GenresContainer but with GenreFull elements. The two payloads
    /// cannot be told apart by key alone, so deserialize into the type that matches the call.
    /// </summary>
    [MessagePackObject(true)]
    public class GenreFullsContainer {
        public IList<GenreFull> genres;
    }
}
