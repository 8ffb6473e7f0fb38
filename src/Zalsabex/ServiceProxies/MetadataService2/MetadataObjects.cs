/*
 * Declares plain MessagePack contracts for the metadata service's album, track, performer, work
 * and performance records. Each class is a set of public fields with no behaviour.
 * MessagePackObject(true) keys every field by its own name, so a field's name is its wire key, and
 * renaming a field stops it matching what the service sends. Nullable value fields stay null when
 * their key is absent, while plain bool fields are left false.
 */
using System;
using System.Collections.Generic;
using MessagePack;

namespace Zalsabex.ServiceProxies.MetadataService2
{
    // The metadata objects the containers in MetadataClasses.cs carry. Keyed by member name like
    // the rest of the service's contracts, so fields the service sends and no member names are
    // skipped when reading.

    [MessagePackObject(true)]
    public class Album {
        /// <summary>
        /// Ids and dates are kept as strings exactly as received; nothing in these classes parses
        /// or checks them.
        /// </summary>
        public string albumId;
        public string title;
        public string collection;
        public IList<string> sourceAlbumIds;
        public string zalsabexAlbumId;
        public string zalsabexReleaseId;
        public string performedBy;
        public string lastFirstPerformedBySortKey;
        public IList<string> mainPerformerIds;
        public IList<LocalizedText> localizedTitle;
        public IList<LocalizedText> localizedAlbumArtist;
        public string releaseDate;
        public string originalReleaseDate;
        public string recordingStartDate;
        public string recordingEndDate;
        public string releaseCountry;
        public string releaseCatalogNumber;
        public string releaseProductCode;
        public IList<string> labels;
        public IList<string> genres;
        public IList<Credit> credits;
        /// <summary>
        /// hasCover is a plain bool, so a record without it cannot be told apart from one that says
        /// false. The nullable flags below keep that distinction.
        /// </summary>
        public bool hasCover;
        public bool? containsExplicitContent;
        public string albumType;
        public AlbumFormat albumFormat;
        public ShowData showData;
        public int? rating;
        public bool? isPick;
        public bool? isLive;
        public bool? isCompilation;
        public bool? isBootleg;
        public int? trackCount;
        public double? albumGain;
        public double? albumPeak;
        public double? popularity;
        public double? weight;
        public IList<Disc> discs;
    }

    /// <summary>
    /// Track holds albumId and performanceId as strings of the same kind that Album and Performance
    /// carry in their own id fields; it holds no object links.
    /// </summary>
    [MessagePackObject(true)]
    public class Track {
        public string trackId;
        public string albumId;
        public string performanceId;
        public string title;
        public string requestId;
        public string collection;
        public IList<string> sourceTrackIds;
        public string zalsabexTrackId;
        public string zalsabexRecordingId;
        public string version;
        public string mediaTitle;
        public string isrc;
        public int? trackNumber;
        public int? mediaNumber;
        public int? mediaCount;
        public int? lengthSeconds;
        public bool? isPick;
        public bool? isLive;
        public bool? containsExplicitContent;
        public bool? hasLyrics;
        public bool? hasLRC;
        public string performanceLocation;
        public PerformanceDates performanceDates;
        public string partName;
        public string sectionName;
        public IList<Credit> credits;
        public StreamingRights streamingRights;
        public TrackFormat trackFormat;
        public double? trackGain;
        public double? trackPeak;
        public double? popularity;
        public double? weight;
    }

    [MessagePackObject(true)]
    public class Performer {
        public string performerId;
        public string name;
        public IList<string> sourcePerformerIds;
        public string zalsabexPerformerId;
        public string lastFirstName;
        public IList<LocalizedText> localizedName;
        /// <summary>
        /// alsoKnownAs is an array while the other lists are IList; both are read from MessagePack
        /// arrays.
        /// </summary>
        public string[] alsoKnownAs;
        public string performerType;
        public bool? isClassicalComposer;
        public bool? isNameOnly;
        public string country;
        public IList<string> genres;
        public IList<string> yearsActive;
        public string birthDate;
        public string deathDate;
        public string birthPlace;
        public string deathPlace;
        public bool hasImage;
        public int? avatarCount;
        public int? photoCount;
        public int? workCount;
        public double? popularity;
        public double? weight;
        public double? composerPopularity;
        public double? composerWeight;
        public double? classicalness;
        public double? composerness;
        public double? conductorness;
        public double? ensembleness;
        public double? producerness;
        public double? albumartistness;
        public double? performerness;
    }

    [MessagePackObject(true)]
    public class Work {
        public string workId;
        public string title;
        public IList<string> sourceWorkIds;
        public string zalsabexWorkId;
        public IList<string> composerIds;
        public string period;
        public string form;
        public string mainClassificationNumber;
        public string secondaryClassificationNumber;
        public string compositionStartDate;
        public string compositionEndDate;
        public int? lengthSeconds;
        public bool? isGloballyInteresting;
        public IList<string> sampleAlbumCoverIds;
        public TextBlob descriptionPreview;
        /// <summary>
        /// performanceCount maps string keys to int counts and is read from a MessagePack map.
        /// </summary>
        public Dictionary<string, int> performanceCount;
        public double? popularity;
        public double? weight;
    }

    [MessagePackObject(true)]
    public class Performance {
        public string performanceId;
        public IList<string> sourcePerformanceIds;
        public string workId;
        public int? lengthSeconds;
        public int? trackCount;
        public bool? isComplete;
    }

    /// <summary>
    /// Genre and GenreFull have no members, so any map read into them drops all its keys and yields
    /// an empty object.
    /// </summary>
    [MessagePackObject(true)]
    public class Genre {
    }

    [MessagePackObject(true)]
    public class GenreFull {
    }
}
