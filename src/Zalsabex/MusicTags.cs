/*
 * Turns a file's raw tag dictionary, where one key can hold several values, into typed properties,
 * and turns those properties back into a dictionary. All reading happens in the constructor that
 * takes a MultiDictionary and a path; the other constructors only build that dictionary and pass
 * it on. Each property looks up a lower-case key and its upper-case form through _First or _List,
 * then goes through a static parser for numbers, flags, dates, times or ids. List values are split
 * on the delimiters from MusicTagsSettings. ToCleanTags goes the other way through the _Put
 * overloads, which drop null and blank values.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalsabex
{
    // This class exists to hyphenating long lines without completely ruining the formatting.
    public static class MusicTagDelimiters
    {
        /// <summary>
        /// Used for user tags, image URLs and image file keys whatever the settings say, and as the
        /// artist delimiters of the default settings.
        /// </summary>
        public static readonly string[] SemiLine = new[] { ";", "\n" };
        /// <summary>
        /// With the comma added, a genre value "Rock, Pop" becomes two genres, "Rock" and "Pop".
        /// </summary>
        public static readonly string[] SemiCommaLine = new[] { ";", ",", "\n" };
    }

/// <summary>
/// Only the MusicTags constructor reads this; a null settings object there means Default.
/// </summary>
public class MusicTagsSettings
{
    /// <summary>
    /// Artists split only on semicolons and newlines, while genres also split on commas, so an
    /// artist name containing a comma stays whole.
    /// </summary>
    public static readonly MusicTagsSettings Default = new MusicTagsSettings
    {
        ArtistDelimiters = MusicTagDelimiters.SemiLine,
        GenreDelimiters = MusicTagDelimiters.SemiCommaLine,
    };

    /// <summary>
    /// These delimiters split every person list and the labels as well, not only the artist tag.
    /// </summary>
    public string[] ArtistDelimiters { get; set; }
    public string[] GenreDelimiters { get; set; }
}


/// <summary>
/// The tags of one music file, read from its raw tag dictionary (lower-case native keys, or the
/// same keys in upper case) into typed values. ToCleanTags writes them back under the same keys,
/// so a file's tags survive a round trip through this class, and list values are split on the
/// settings' delimiters when read.
/// </summary>
public class MusicTags
{
    /// <summary>
    /// Stored in each track's TagExtractVersion; raising it makes the library read every file's
    /// tags again.
    /// </summary>
    public const int CurrVersion = 1;

    /// <summary>
    /// Year group 1 is required; month group 2 and day group 3 are optional, and a missing one is
    /// read as 0 by _Date.
    /// </summary>
    static readonly Regex _date_regex = new Regex(@"^\s*(\d{4})(?:-(\d{1,2})(?:-(\d{1,2}))?)?");
    /// <summary>
    /// Needs a digit before any dot, so ".5" gives no match, and "1e3" matches only its "1".
    /// </summary>
    static readonly Regex _number_regex = new Regex(@"^\s*[+-]?\d+(?:\.\d+)?");
    /// <summary>
    /// A performer value names its role in trailing brackets: "Jane Doe (violin)".
    /// </summary>
    static readonly Regex _personnel_regex = new Regex(@"^(.+?)\s*\(([^()]+)\)\s*$");
    /// <summary>
    /// The separators accepted when a toc value is read; ToCleanTags writes the toc back with
    /// spaces only.
    /// </summary>
    static readonly char[] _toc_separators = new[] { ' ', '+', ',' };

    /// <summary>
    /// Never null after construction, because the constructor falls back to
    /// MusicTagsSettings.Default.
    /// </summary>
    readonly MusicTagsSettings _settings;

    public string Title { get; set; }
    public string Artist { get; set; }
    public string AlbumArtist { get; set; }
    public string Album { get; set; }
    public string DiscSubtitle { get; set; }
    public string Version { get; set; }
    /// <summary>
    /// The four numbers come from the native Tags reader and not from _Int, so "num/count" values
    /// are understood.
    /// </summary>
    public int? TrackNumber { get; set; }
    public int? TrackCount { get; set; }
    public int? MediaNumber { get; set; }
    public int? MediaCount { get; set; }
    /// <summary>
    /// Numbers read from the file's path (the path given to the constructor, else the
    /// originalpath tag); never written by ToCleanTags.
    /// </summary>
    public int? TrackNumberFromFilename { get; set; }
    public int? MediaNumberFromFilename { get; set; }
    public string OriginalPath { get; set; }

    /// <summary>
    /// Length in whole seconds.
    /// </summary>
    public int? Length { get; set; }
    /// <summary>
    /// Read from "lengthms" by _Int, while Length comes from the native reader; the two are not
    /// checked against each other.
    /// </summary>
    public int? LengthMs { get; set; }
    /// <summary>
    /// Length in CD sectors, 75 to the second.
    /// </summary>
    public int? CdSectorLength { get; set; }
    /// <summary>
    /// Null when the tag is missing or any of its entries is not a whole number.
    /// </summary>
    public int[] Toc { get; set; }
    public int? TocIndex { get; set; }

    public string Format { get; set; }
    public int? SampleRate { get; set; }
    /// <summary>
    /// Read from and written to the "originalsamplerate" key.
    /// </summary>
    public int? MQASampleRate { get; set; }
    public int? BitsPerSample { get; set; }
    public int? Channels { get; set; }
    public string ChannelLayout { get; set; }
    public long? FrameCount { get; set; }
    public int? BitRate { get; set; }

    /// <summary>
    /// Not nullable, so ToCleanTags writes an ismusic key for every instance, and a clean
    /// dictionary read again keeps this value instead of working it out from the podcast and audio
    /// book flags.
    /// </summary>
    public bool IsMusic { get; set; }
    public bool? IsPodcast { get; set; }
    public bool? IsAudioBook { get; set; }
    public bool? IsRadioBan { get; set; }
    public bool? IsLive { get; set; }
    public bool? IsPrimaryVersion { get; set; }
    public bool? IsBootleg { get; set; }
    public bool? IsCompilation { get; set; }
    public bool? IsSingle { get; set; }
    public bool? IsExtendedPlay { get; set; }
    public bool? IsSoundtrack { get; set; }

    /// <summary>
    /// Empty when the tag is missing or does not start with a four-digit year; a missing month or
    /// day is stored as 0.
    /// </summary>
    public NullDateValue ReleaseDate { get; set; }
    public NullDateValue OriginalReleaseDate { get; set; }
    public NullDateValue PerformanceDate { get; set; }
    public NullDateValue PerformanceStartDate { get; set; }
    public NullDateValue PerformanceEndDate { get; set; }
    public string PerformanceLocation { get; set; }

    public string AlbumUid { get; set; }
    public string ProductCode { get; set; }
    public string CatalogNumber { get; set; }
    public string Country { get; set; }

    public string Work { get; set; }
    public string WorkId { get; set; }
    public string Part { get; set; }
    public string Section { get; set; }
    public string Lyrics { get; set; }
    public string SyncedLyrics { get; set; }

    public Sooid? TidalTrackId { get; set; }
    public Sooid? TidalAlbumId { get; set; }
    public Sooid? QobuzTrackId { get; set; }
    public Sooid? QobuzAlbumId { get; set; }
    public Sooid? KKBoxTrackId { get; set; }
    public Sooid? KKBoxAlbumId { get; set; }
    /// <summary>
    /// A streaming track's rights, as an encoded TidalTrackCopyright message.
    /// </summary>
    public string TrackRights { get; set; }
    /// <summary>
    /// Times are read as UTC when they carry no offset and are converted to UTC when they do.
    /// </summary>
    public DateTime? ImportDate { get; set; }
    public DateTime? TidalImportDate { get; set; }
    public DateTime? QobuzImportDate { get; set; }
    public DateTime? KKBoxImportDate { get; set; }
    public DateTime? ITunesImportDate { get; set; }

    public double? ReplayGainTrackGainDb { get; set; }
    public double? ReplayGainTrackPeakLinear { get; set; }
    public double? ReplayGainAlbumGainDb { get; set; }
    public double? ReplayGainAlbumPeakLinear { get; set; }
    public double? ReplayGainReferenceLoudnessLUFS { get; set; }

    /// <summary>
    /// The artist tag split on the artist delimiters; Artist keeps the same tag unsplit.
    /// </summary>
    public IList<string> Performers { get; set; }
    public IList<string> AlbumPerformers { get; set; }
    public IList<string> Featuring { get; set; }
    public IList<string> Composers { get; set; }
    public IList<string> Soloists { get; set; }
    public IList<string> Conductors { get; set; }
    public IList<string> Producers { get; set; }
    public IList<string> Lyricists { get; set; }
    public IList<string> Librettists { get; set; }
    public IList<string> Vocalists { get; set; }
    public IList<string> RemixedBy { get; set; }
    public IList<string> DjMixers { get; set; }
    public IList<string> Mixers { get; set; }
    public IList<string> Engineers { get; set; }
    public IList<string> Arrangers { get; set; }
    public IList<string> Ensembles { get; set; }
    public IList<string> Orchestras { get; set; }
    public IList<string> Authors { get; set; }
    public IList<string> Writers { get; set; }
    /// <summary>
    /// Name and role of each performer tag that names a role.
    /// </summary>
    public IList<Tuple<string, string>> Personnel { get; set; }
    public IList<string> Genres { get; set; }
    public IList<string> Labels { get; set; }
    /// <summary>
    /// Album and track user tags are split on semicolons and newlines only, whatever the settings
    /// say.
    /// </summary>
    public IList<string> ZalsabexAlbumTags { get; set; }
    public IList<string> ZalsabexTrackTags { get; set; }
    /// <summary>
    /// The user's tags written into an exported file; read back as the track's tags.
    /// </summary>
    public IList<string> UserTags { get { return ZalsabexTrackTags; } set { ZalsabexTrackTags = value; } }
    public IList<string> ImageUrls { get; set; }
    public IList<Sooid> ImageFileKeys { get; set; }

    /// <summary>
    /// LengthMs, else Length, else the CD sector length, else 0.
    /// </summary>
    public int BestEffortLengthMs
    {
        // Lifted int? arithmetic passes null through, so each step falls to the next one. For
        // example, with only CdSectorLength = 150, this gives 150 * 1000 / 75 = 2000 ms.
        get { return LengthMs ?? (Length * 1000) ?? (CdSectorLength * 1000 / 75) ?? 0; }
    }

    /// <summary>
    /// The cast picks the settings constructor over the dictionary overloads, which a bare null
    /// would make ambiguous.
    /// </summary>
    public MusicTags() : this((MusicTagsSettings)null)
    {
    }

    /// <summary>
    /// No tags; a null settings means MusicTagsSettings.Default.
    /// </summary>
    public MusicTags(MusicTagsSettings settings)
    {
        _settings = settings ?? MusicTagsSettings.Default;
        IsMusic = true;
        // Every list starts empty, so an instance built without tags can be filled in and written
        // by ToCleanTags, which calls Count and Select on these lists.
        Performers = new List<string>();
        AlbumPerformers = new List<string>();
        Featuring = new List<string>();
        Composers = new List<string>();
        Soloists = new List<string>();
        Conductors = new List<string>();
        Producers = new List<string>();
        Lyricists = new List<string>();
        Librettists = new List<string>();
        Vocalists = new List<string>();
        RemixedBy = new List<string>();
        DjMixers = new List<string>();
        Mixers = new List<string>();
        Engineers = new List<string>();
        Arrangers = new List<string>();
        Ensembles = new List<string>();
        Orchestras = new List<string>();
        Authors = new List<string>();
        Writers = new List<string>();
        Personnel = new List<Tuple<string, string>>();
        Genres = new List<string>();
        Labels = new List<string>();
        ZalsabexAlbumTags = new List<string>();
        ZalsabexTrackTags = new List<string>();
        ImageUrls = new List<string>();
        ImageFileKeys = new List<Sooid>();
    }

    /// <summary>
    /// No path is given, so the numbers from the file name can only come from an originalpath tag.
    /// </summary>
    public MusicTags(MultiDictionary<string, string> tags, MusicTagsSettings settings = null) : this(tags, null, settings)
    {
    }

    /// <summary>
    /// A null sequence stays null here and becomes an empty dictionary in the main constructor.
    /// Repeated keys in the sequence are all added.
    /// </summary>
    public MusicTags(IEnumerable<Tuple<string, string>> tags, MusicTagsSettings settings = null)
        : this(_ToMultiDictionary(tags?.Select(x => new KeyValuePair<string, string>(x.Item1, x.Item2))), null, settings)
    {
    }

    /// <summary>
    /// A plain dictionary holds one value per key, but list values are still split on newlines, so
    /// output of the ToDictionary extension reads back as lists.
    /// </summary>
    public MusicTags(IDictionary<string, string> tags, MusicTagsSettings settings = null)
        : this(_ToMultiDictionary(tags), null, settings)
    {
    }

    /// <summary>
    /// Reads the raw tags; path, when given, is the file's path, from which the numbers in
    /// TrackNumberFromFilename and MediaNumberFromFilename are read.
    /// </summary>
    public MusicTags(MultiDictionary<string, string> tags, string path, MusicTagsSettings settings) : this(settings)
    {
        // With no tags, every property ends as null, empty or false, except IsMusic, which becomes
        // true because no podcast or audio book flag is set.
        if (tags == null)
            tags = new MultiDictionary<string, string>();

        var artists = _settings.ArtistDelimiters;
        // The native accessors read the numbers, including "num/count" forms such as "2/3".
        var native = new Zalsabex.Media.Tags(tags);

        // Only the first non-blank value counts; any further title values are ignored.
        Title = _First(tags, "title");
        Artist = _First(tags, "artist");
        AlbumArtist = _First(tags, "albumartist");
        Album = _First(tags, "album");
        DiscSubtitle = _First(tags, "discsubtitle");
        Version = _First(tags, "version");
        TrackNumber = native.TrackNumber;
        TrackCount = native.TrackCount;
        MediaNumber = native.MediaNumber;
        MediaCount = native.MediaCount;
        // The tag wins over the path argument here, while the file-name parse below prefers the
        // path argument, so the two can come from different sources.
        OriginalPath = _First(tags, "originalpath") ?? path;

        Length = native.Length;
        LengthMs = _Int(tags, "lengthms");
        CdSectorLength = _Int(tags, "cdsectorlength");
        // Example: "150 25000+47000" gives [150, 25000, 47000], while "150 x" gives null.
        Toc = _Toc(_First(tags, "toc"));
        TocIndex = _Int(tags, "tocindex");

        Format = _First(tags, "format");
        SampleRate = _Int(tags, "samplerate");
        MQASampleRate = _Int(tags, "originalsamplerate");
        BitsPerSample = _Int(tags, "bitspersample");
        Channels = _Int(tags, "channels");
        ChannelLayout = _First(tags, "channellayout");
        FrameCount = _Long(tags, "framecount");
        BitRate = _Int(tags, "bitrate");

        IsPodcast = _Bool(tags, "podcast");
        IsAudioBook = _Bool(tags, "audiobook");
        // A file says it is no music only with an ismusic tag, or by being a podcast or audio book.
        IsMusic = _Bool(tags, "ismusic") ?? !(IsPodcast == true || IsAudioBook == true);
        IsRadioBan = _Bool(tags, "radioban");
        IsLive = _Bool(tags, "live");
        IsPrimaryVersion = _Bool(tags, "primaryversion");
        IsBootleg = _Bool(tags, "bootleg");
        IsCompilation = _Bool(tags, "compilation");
        IsSingle = _Bool(tags, "single");
        IsExtendedPlay = _Bool(tags, "ep");
        IsSoundtrack = _Bool(tags, "soundtrack");

        ReleaseDate = _Date(tags, "date");
        // The year tag is only a fallback. ToCleanTags writes the result under "date", so a
        // year-only file comes back with a date tag.
        if (!ReleaseDate.HasValue)
            ReleaseDate = _Date(tags, "year");
        OriginalReleaseDate = _Date(tags, "originaldate");
        PerformanceDate = _Date(tags, "performancedate");
        PerformanceStartDate = _Date(tags, "performancestartdate");
        PerformanceEndDate = _Date(tags, "performanceenddate");
        PerformanceLocation = _First(tags, "performancelocation");

        AlbumUid = _First(tags, "albumuid");
        // The barcode key fills ProductCode, and releasecountry fills Country; ToCleanTags writes
        // them back under the same keys.
        ProductCode = _First(tags, "barcode");
        CatalogNumber = _First(tags, "catalognumber");
        Country = _First(tags, "releasecountry");

        Work = _First(tags, "work");
        WorkId = _First(tags, "workid");
        Part = _First(tags, "part");
        Section = _First(tags, "section");
        Lyrics = _First(tags, "lyrics");
        SyncedLyrics = _First(tags, "syncedlyrics");

        TidalTrackId = _Sooid(tags, "tidaltrackid");
        TidalAlbumId = _Sooid(tags, "tidalalbumid");
        QobuzTrackId = _Sooid(tags, "qobuztrackid");
        QobuzAlbumId = _Sooid(tags, "qobuzalbumid");
        KKBoxTrackId = _Sooid(tags, "kkboxtrackid");
        KKBoxAlbumId = _Sooid(tags, "kkboxalbumid");
        // Stored under the tidaltrackcopyright key, with no parsing of the message.
        TrackRights = _First(tags, "tidaltrackcopyright");
        ImportDate = _Time(tags, "importdate");
        TidalImportDate = _Time(tags, "tidalimportdate");
        QobuzImportDate = _Time(tags, "qobuzimportdate");
        KKBoxImportDate = _Time(tags, "kkboximportdate");
        ITunesImportDate = _Time(tags, "itunesimportdate");

        // Takes only the leading number, so a value with a unit such as " dB" still reads.
        ReplayGainTrackGainDb = _Double(tags, "replaygain_track_gain");
        ReplayGainTrackPeakLinear = _Double(tags, "replaygain_track_peak");
        ReplayGainAlbumGainDb = _Double(tags, "replaygain_album_gain");
        ReplayGainAlbumPeakLinear = _Double(tags, "replaygain_album_peak");
        ReplayGainReferenceLoudnessLUFS = _Double(tags, "replaygain_reference_loudness");

        // Same key as Artist, split: "A; B" gives Performers ["A", "B"] while Artist stays "A; B".
        Performers = _List(tags, artists, "artist");
        AlbumPerformers = _List(tags, artists, "albumartist");
        Featuring = _List(tags, artists, "featuring");
        Composers = _List(tags, artists, "composer");
        Soloists = _List(tags, artists, "soloist");
        Conductors = _List(tags, artists, "conductor");
        Producers = _List(tags, artists, "producer");
        Lyricists = _List(tags, artists, "lyricist");
        Librettists = _List(tags, artists, "librettist");
        Vocalists = _List(tags, artists, "vocalist");
        RemixedBy = _List(tags, artists, "remixer");
        DjMixers = _List(tags, artists, "djmixer");
        Mixers = _List(tags, artists, "mixer");
        Engineers = _List(tags, artists, "engineer");
        Arrangers = _List(tags, artists, "arranger");
        Ensembles = _List(tags, artists, "ensemble");
        Orchestras = _List(tags, artists, "orchestra");
        Authors = _List(tags, artists, "author");
        Writers = _List(tags, artists, "writer");
        // Performer tags feed only Personnel; there is no performer list of their own.
        foreach (var performer in _List(tags, artists, "performer"))
        {
            // A performer without a role is no personnel entry: artist names the performers.
            var m = _personnel_regex.Match(performer);
            if (m.Success)
                Personnel.Add(Tuple.Create(m.Groups[1].Value, m.Groups[2].Value.Trim()));
        }
        // Genres use their own delimiters; labels below use the artist delimiters.
        Genres = _List(tags, _settings.GenreDelimiters, "genre");
        Labels = _List(tags, artists, "label");
        ZalsabexAlbumTags = _List(tags, MusicTagDelimiters.SemiLine, "albumusertags");
        ZalsabexTrackTags = _List(tags, MusicTagDelimiters.SemiLine, "usertags");
        ImageUrls = _List(tags, MusicTagDelimiters.SemiLine, "imageurl");
        foreach (var key in _List(tags, MusicTagDelimiters.SemiLine, "imagefilekeys"))
        {
            Sooid filekey;
            // A key that does not parse is dropped without any error.
            if (Sooid.TryParse(key, out filekey))
                ImageFileKeys.Add(filekey);
        }

        // The path argument is tried first, then OriginalPath, which at this point may already
        // hold the originalpath tag.
        var filepath = path ?? OriginalPath;
        if (filepath != null)
        {
            int? medianum;
            int? tracknum;
            // The return value is ignored; each out value stays null when the path yields no
            // number.
            MusicTagsUtils.TryGetMediaTrackNumbersFromPath(filepath, out medianum, out tracknum);
            MediaNumberFromFilename = medianum;
            TrackNumberFromFilename = tracknum;
        }
    }

    /// <summary>
    /// The tags again as a raw dictionary, under the keys they are read from, without empty
    /// values and without the numbers taken from the file name.
    /// </summary>
    public MultiDictionary<string, string> ToCleanTags()
    {
        var d = new MultiDictionary<string, string>();
        _Put(d, "title", Title);
        // A set Artist wins. Only when Artist is null are the Performers joined with "; ", which
        // the default artist delimiters split again on reading; there is no separate key for the
        // list.
        _Put(d, "artist", Performers.Count > 0 && Artist == null ? string.Join("; ", Performers) : Artist);
        _Put(d, "albumartist", AlbumPerformers.Count > 0 && AlbumArtist == null ? string.Join("; ", AlbumPerformers) : AlbumArtist);
        _Put(d, "album", Album);
        _Put(d, "discsubtitle", DiscSubtitle);
        _Put(d, "version", Version);
        // Written as plain integers; the count is not folded into a "num/count" value.
        _Put(d, "tracknumber", TrackNumber);
        _Put(d, "trackcount", TrackCount);
        _Put(d, "medianumber", MediaNumber);
        _Put(d, "mediacount", MediaCount);
        // The numbers from the file name are not written back, so they are worked out again from
        // this path when the dictionary is read.
        _Put(d, "originalpath", OriginalPath);

        _Put(d, "length", Length);
        _Put(d, "lengthms", LengthMs);
        _Put(d, "cdsectorlength", CdSectorLength);
        // An empty array joins to an empty string, which _Put drops, so no toc key is written.
        if (Toc != null)
            _Put(d, "toc", string.Join(" ", Toc.Select(x => x.ToString(CultureInfo.InvariantCulture))));
        _Put(d, "tocindex", TocIndex);

        _Put(d, "format", Format);
        _Put(d, "samplerate", SampleRate);
        _Put(d, "originalsamplerate", MQASampleRate);
        _Put(d, "bitspersample", BitsPerSample);
        _Put(d, "channels", Channels);
        _Put(d, "channellayout", ChannelLayout);
        _Put(d, "framecount", FrameCount);
        _Put(d, "bitrate", BitRate);

        // The cast to bool? picks the flag overload, and IsMusic is never null, so this key is
        // always written.
        _Put(d, "ismusic", (bool?)IsMusic);
        _Put(d, "podcast", IsPodcast);
        _Put(d, "audiobook", IsAudioBook);
        _Put(d, "radioban", IsRadioBan);
        _Put(d, "live", IsLive);
        _Put(d, "primaryversion", IsPrimaryVersion);
        _Put(d, "bootleg", IsBootleg);
        _Put(d, "compilation", IsCompilation);
        _Put(d, "single", IsSingle);
        _Put(d, "ep", IsExtendedPlay);
        _Put(d, "soundtrack", IsSoundtrack);

        // Only "date" is written; a value first read from "year" comes back under date.
        _Put(d, "date", ReleaseDate);
        _Put(d, "originaldate", OriginalReleaseDate);
        _Put(d, "performancedate", PerformanceDate);
        _Put(d, "performancestartdate", PerformanceStartDate);
        _Put(d, "performanceenddate", PerformanceEndDate);
        _Put(d, "performancelocation", PerformanceLocation);

        _Put(d, "albumuid", AlbumUid);
        _Put(d, "barcode", ProductCode);
        _Put(d, "catalognumber", CatalogNumber);
        _Put(d, "releasecountry", Country);

        _Put(d, "work", Work);
        _Put(d, "workid", WorkId);
        _Put(d, "part", Part);
        _Put(d, "section", Section);
        _Put(d, "lyrics", Lyrics);
        _Put(d, "syncedlyrics", SyncedLyrics);

        _Put(d, "tidaltrackid", TidalTrackId);
        _Put(d, "tidalalbumid", TidalAlbumId);
        _Put(d, "qobuztrackid", QobuzTrackId);
        _Put(d, "qobuzalbumid", QobuzAlbumId);
        _Put(d, "kkboxtrackid", KKBoxTrackId);
        _Put(d, "kkboxalbumid", KKBoxAlbumId);
        _Put(d, "tidaltrackcopyright", TrackRights);
        _Put(d, "importdate", ImportDate);
        _Put(d, "tidalimportdate", TidalImportDate);
        _Put(d, "qobuzimportdate", QobuzImportDate);
        _Put(d, "kkboximportdate", KKBoxImportDate);
        _Put(d, "itunesimportdate", ITunesImportDate);

        _Put(d, "replaygain_track_gain", ReplayGainTrackGainDb);
        _Put(d, "replaygain_track_peak", ReplayGainTrackPeakLinear);
        _Put(d, "replaygain_album_gain", ReplayGainAlbumGainDb);
        _Put(d, "replaygain_album_peak", ReplayGainAlbumPeakLinear);
        _Put(d, "replaygain_reference_loudness", ReplayGainReferenceLoudnessLUFS);

        _Put(d, "featuring", Featuring);
        _Put(d, "composer", Composers);
        _Put(d, "soloist", Soloists);
        _Put(d, "conductor", Conductors);
        _Put(d, "producer", Producers);
        _Put(d, "lyricist", Lyricists);
        _Put(d, "librettist", Librettists);
        _Put(d, "vocalist", Vocalists);
        _Put(d, "remixer", RemixedBy);
        _Put(d, "djmixer", DjMixers);
        _Put(d, "mixer", Mixers);
        _Put(d, "engineer", Engineers);
        _Put(d, "arranger", Arrangers);
        _Put(d, "ensemble", Ensembles);
        _Put(d, "orchestra", Orchestras);
        _Put(d, "author", Authors);
        _Put(d, "writer", Writers);
        // Rebuilds the "name (role)" form that the personnel regex reads back. Performers without
        // a role were never kept, so none are written.
        _Put(d, "performer", Personnel.Select(x => x.Item1 + " (" + x.Item2 + ")"));
        _Put(d, "genre", Genres);
        _Put(d, "label", Labels);
        _Put(d, "albumusertags", ZalsabexAlbumTags);
        _Put(d, "usertags", ZalsabexTrackTags);
        _Put(d, "imageurl", ImageUrls);
        // Keys that failed to parse on reading are gone, so only valid keys come back.
        _Put(d, "imagefilekeys", ImageFileKeys.Select(x => x.Encode()));
        return d;
    }

    static MultiDictionary<string, string> _ToMultiDictionary(IEnumerable<KeyValuePair<string, string>> tags)
    {
        // A null input returns null; the main constructor then uses an empty dictionary.
        if (tags == null)
            return null;
        var d = new MultiDictionary<string, string>();
        foreach (var pair in tags)
            d.Add(pair.Key, pair.Value);
        return d;
    }

    // Each key is looked up as written (lower case) and in upper case.
    static string _First(MultiDictionary<string, string> d, string key)
    {
        // Goes through the GetValues extension, which trims values and skips blank ones. The
        // lower-case key's values come first, and only then the upper-case key's.
        return d.GetValues(key, key.ToUpperInvariant()).FirstOrDefault();
    }

    static IList<string> _List(MultiDictionary<string, string> d, string[] delimiters, string key)
    {
        // Distinct removes exact repeats after trimming, across both spellings of the key, and
        // keeps the order in which values first appear. Example: artist "A; B" with ARTIST "B"
        // gives ["A", "B"].
        return d.GetValues(delimiters, key, key.ToUpperInvariant()).Distinct().ToList();
    }

    static int? _Int(MultiDictionary<string, string> d, string key)
    {
        int i;
        var s = _First(d, key);
        // NumberStyles.Integer allows a sign and surrounding spaces but no decimals or units, so
        // "44.1" or "320 kbps" gives null.
        return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : (int?)null;
    }

    static long? _Long(MultiDictionary<string, string> d, string key)
    {
        long l;
        var s = _First(d, key);
        return s != null && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : (long?)null;
    }

    /// <summary>
    /// The number at the start of the value, so "-6.5 dB" gives -6.5.
    /// </summary>
    static double? _Double(MultiDictionary<string, string> d, string key)
    {
        var s = _First(d, key);
        var m = s == null ? null : _number_regex.Match(s);
        return m != null && m.Success ? double.Parse(m.Value, NumberStyles.Float, CultureInfo.InvariantCulture) : (double?)null;
    }

    static bool? _Bool(MultiDictionary<string, string> d, string key)
    {
        // Matching ignores case because the value is lower-cased; a missing tag or any other text
        // such as "2" gives null.
        switch (_First(d, key)?.ToLowerInvariant())
        {
            case "1": case "true": case "yes": return true;
            case "0": case "false": case "no": return false;
        }
        return null;
    }

    /// <summary>
    /// "yyyy", "yyyy-mm" or "yyyy-mm-dd", with anything after it ignored, so a full timestamp
    /// gives its date.
    /// </summary>
    static NullDateValue _Date(MultiDictionary<string, string> d, string key)
    {
        var s = _First(d, key);
        var m = s == null ? null : _date_regex.Match(s);
        if (m == null || !m.Success)
            return NullDateValue.Empty;
        // Month and day are 0 when their groups did not match, so "yyyy" alone gives year-only
        // dates; month and day are not checked against real calendar ranges.
        return new NullDateValue(int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
                                 m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 0,
                                 m.Groups[3].Success ? int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) : 0);
    }

    static DateTime? _Time(MultiDictionary<string, string> d, string key)
    {
        DateTime t;
        var s = _First(d, key);
        // A value with no offset is taken as UTC, one with an offset is converted, and a value
        // that does not parse gives null.
        return s != null && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out t) ? t : (DateTime?)null;
    }

    static Sooid? _Sooid(MultiDictionary<string, string> d, string key)
    {
        Sooid s;
        var v = _First(d, key);
        return v != null && Sooid.TryParse(v, out s) ? s : (Sooid?)null;
    }

    /// <summary>
    /// Numbers separated by spaces, '+' or ','; null when any of them is no number.
    /// </summary>
    static int[] _Toc(string s)
    {
        if (s == null)
            return null;
        // RemoveEmptyEntries lets mixed separators such as " + " or ", " sit between numbers
        // without making empty parts.
        var parts = s.Split(_toc_separators, StringSplitOptions.RemoveEmptyEntries);
        var toc = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
            if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out toc[i]))
                return null;
        return toc;
    }

    static void _Put(MultiDictionary<string, string> d, string key, string value)
    {
        // Whitespace-only strings are dropped too, so blanks are never written.
        if (!string.IsNullOrWhiteSpace(value))
            d.Add(key, value);
    }

    static void _Put(MultiDictionary<string, string> d, string key, IEnumerable<string> values)
    {
        // Each item becomes its own value under the key, so lists come back as repeated keys
        // instead of one joined string.
        if (values != null)
            foreach (var value in values)
                _Put(d, key, value);
    }

    /// <summary>
    /// int? values reach this overload through the implicit conversion to long?.
    /// </summary>
    static void _Put(MultiDictionary<string, string> d, string key, long? value)
    {
        if (value != null)
            d.Add(key, value.Value.ToString(CultureInfo.InvariantCulture));
    }

    static void _Put(MultiDictionary<string, string> d, string key, double? value)
    {
        if (value != null)
            d.Add(key, value.Value.ToString("R", CultureInfo.InvariantCulture));
    }

    static void _Put(MultiDictionary<string, string> d, string key, bool? value)
    {
        if (value != null)
            d.Add(key, value.Value ? "1" : "0");
    }

    static void _Put(MultiDictionary<string, string> d, string key, NullDateValue value)
    {
        if (value.HasValue)
            d.Add(key, value.ToString());
    }

    static void _Put(MultiDictionary<string, string> d, string key, DateTime? value)
    {
        if (value != null)
            d.Add(key, value.Value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
    }

    static void _Put(MultiDictionary<string, string> d, string key, Sooid? value)
    {
        if (value != null)
            d.Add(key, value.Value.Encode());
    }
}
}
