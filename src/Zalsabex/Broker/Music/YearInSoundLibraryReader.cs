/*
 * Adapts a Library to IYearInSoundLibrary by turning tracks, plays, albums, favorites and ratings
 * into plain Year in Sound data objects. Albums come from two sets: the library's own albums, then
 * "held" albums. Held albums are found by grouping unreferenced, non-deleted tracks whose album is
 * also unreferenced. Albums(), AlbumCountsBySource() and SummaryTracks() all go through the same
 * two sets, so counts and summaries cover the same albums. For an album with no references,
 * source, added date and media count are derived from its tracks rather than from the album
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music;

internal sealed class YearInSoundLibraryReader : IYearInSoundLibrary
{
    private readonly Library _library;

    public YearInSoundLibraryReader(Library library)
    {
        _library = library ?? throw new ArgumentNullException(nameof(library));
    }

    /// <summary>
    /// Returns null when the library has no track with this id. Otherwise it copies the track and
    /// its album into one flat record.
    /// </summary>
    public YearInSoundTrackData? GetTrack(long library_track_id)
    {
        LibraryTrack? track = _library.GetTrackById(library_track_id, true, false);
        if (track is null) return null;
        LibraryAlbum? album = track.Album;
        // A track counts as identified if it is marked identified or carries either a Zalsabex or
        // an external track id.
        bool identified = !track.IsIdentified && track.ZalsabexTrackId is null && track.ExternalTrackId is null ? false : true;
        // The packed format value is decoded three ways, into codec string, sample rate and bit
        // depth.
        int format = track.SafeFormat;
        return new YearInSoundTrackData
        {
            LibraryTrackId = library_track_id,
            LibraryAlbumId = album?.AlbumId,
            IsIdentified = identified,
            ZalsabexTrackId = Phase2CensusAlbum.ZalsabexAlbumIdOrNull(track.ZalsabexTrackId, x => TinySooid.TryGetNonEmpty(x)),
            ZalsabexAlbumId = Phase2CensusAlbum.ZalsabexAlbumIdOrNull(album?.ZalsabexAlbumId, x => TinySooid.TryGetNonEmpty(x)),
            ZalsabexPerformerIds = track.AggregatedArtists.Select(x => Phase2CensusAlbum.ZalsabexAlbumIdOrNull(x.ZalsabexPerformerId, y => TinySooid.TryGetNonEmpty(y))).Where(x => x is not null).ToList()!,
            LengthSeconds = track.LengthSeconds,
            Source = _SourceName(track.ContentSource),
            Codec = TinyFileFormat.ToFileFormatString(format),
            SampleRate = TinyFileFormat.ToSampleRate(format),
            BitDepth = TinyFileFormat.ToBitDepth(format),
            FileFormat = track.ApiFileFormat?.ToString(),
            AlbumImageKey = album?.MainImage?.Key,
            TrackNumber = track.TrackNumber,
            DiscNumber = track.MediaNumber,
            Title = track.Title,
            AlbumTitle = track.AlbumTitleTag ?? album?.Title,
            Artist = string.Join(" / ", track.AggregatedArtists.Select(x => x.Name)),
            AlbumArtist = album?.PerformedBy
        };
    }

    /// <summary>
    /// Passed straight through from the library API.
    /// </summary>
    public string ContentPreferences => _library.LibraryApi.ContentPreferencesString;

    /// <summary>
    /// Returns null if the play cannot be resolved through the library, using the caller's cache,
    /// or if it has no library track. Format details come from the resolved API track, while the id
    /// comes from the library track.
    /// </summary>
    public YearInSoundPlayFormat? PlayFormat(Play play, Dictionary<long, TrackLite> cache)
    {
        if (!_library.TryGetPlay(play, out LibraryPlay resolved, cache)) return null;
        var track = resolved.LibraryTrack;
        if (track is null) return null;
        var api = resolved.Track;
        return new YearInSoundPlayFormat(_SourceName(api.ContentSource), api.FileFormat, api.SampleRate, api.BitDepth, track.TrackId);
    }

    public IEnumerable<YearInSoundAlbumData> Albums()
    {
        foreach ((LibraryAlbum album, IReadOnlyList<LibraryTrack> tracks) in _LibraryAlbums())
        {
        var source_ids = album.SourceIds;
        Zalsabex.NullDateValue date = album.Date;
        var genres = album.Genres.ToList();
        // An unreferenced album with tracks takes its source, added date and media count from its
        // tracks.
        bool held = !album.HasReferences && tracks.Count > 0;
        MediaSource content_source = 0;
        DateTime import_date = DateTime.MinValue;
        var media_numbers = new HashSet<int>();
        // Starts true only if there are tracks, so an empty album reports no length. Any track
        // whose length is 0 or less also turns it to null. Example: lengths 200 and 180 give 380,
        // while 200 and 0 give null.
        bool length_complete = tracks.Count > 0;
        long length_seconds = 0;
        foreach (LibraryTrack track in tracks)
        {
            // Length is summed before the held check, so it applies to every album. The remaining
            // aggregation runs only for held albums.
            if (track.LengthSeconds > 0) length_seconds += track.LengthSeconds; else length_complete = false;
            if (!held) continue;
            content_source |= track.ContentSource;
            if (track.ImportDate > import_date) import_date = track.ImportDate;
            media_numbers.Add(track.MediaNumber);
        }
        // If no track had an import date later than DateTime.MinValue, the value stays MinValue
        // and AddedTs below becomes null.
        DateTime added = held ? import_date : album.ImportDate;
        // The checked cast throws OverflowException if the total length exceeds int.MaxValue.
        // GenresWithAncestors holds each genre plus its parent chain, with duplicates removed by
        // ordinal comparison.
        yield return new YearInSoundAlbumData
        {
            AlbumId = album.AlbumId,
            MetadataAlbumId = source_ids.Count > 0 ? source_ids[0] : (long?)null,
            ZalsabexAlbumId = Phase2CensusAlbum.ZalsabexAlbumIdOrNull(album.ZalsabexAlbumId, x => TinySooid.TryGetNonEmpty(x)),
            Source = _SourceName(held ? content_source : album.ContentSource),
            AddedTs = added == DateTime.MinValue ? null : YearInSoundLibraryJson.AsUtc(added),
            Title = album.Title,
            Artist = album.PerformedBy,
            TrackCount = tracks.Count,
            MediaCount = held ? media_numbers.Count : album.MediaCount,
            LengthSeconds = length_complete ? checked((int)length_seconds) : null,
            ReleaseDate = date.HasValue ? date.ToNullDate()?.ToString() : null,
            Label = album.Labels.Count > 0 ? album.Labels[0].Name : null,
            Genres = genres.Select(x => x.Name).ToList(),
            GenresWithAncestors = genres.SelectMany(_WithAncestors).Distinct(StringComparer.Ordinal).ToList(),
            ImageKey = album.MainImage?.Key,
            IsFavorite = _library.LoadProfileFavoriteBanData(album.AlbumId, source_ids).Any(x => x.IsFavorite)
        };
        }
    }

    /// <summary>
    /// Library albums are counted under their own source. Held albums are counted under the OR of
    /// their tracks' sources, because _HeldAlbums only yields unreferenced albums with at least one
    /// track.
    /// </summary>
    public IReadOnlyDictionary<string, int> AlbumCountsBySource()
    {
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (LibraryAlbum album in _library.Albums) _Count(counts, album.ContentSource);
        foreach ((LibraryAlbum album, List<LibraryTrack> tracks) in _HeldAlbums().Values) _Count(counts, _ContentSource(album, tracks));
        return counts;
    }

    private static void _Count(Dictionary<string, int> counts, MediaSource source)
    {
        string name = _SourceName(source);
        counts.TryGetValue(name, out int old);
        counts[name] = old + 1;
    }

    private IEnumerable<(LibraryAlbum Album, IReadOnlyList<LibraryTrack> Tracks)> _LibraryAlbums()
    {
        // Each album's track list is copied to a list, so callers can count it and iterate it
        // repeatedly.
        foreach (LibraryAlbum album in _library.Albums) yield return (album, album.Tracks.ToList());
        // Held albums are sorted by AlbumId so output order does not depend on dictionary order.
        foreach ((LibraryAlbum album, List<LibraryTrack> tracks) in _HeldAlbums().Values.OrderBy(x => x.Album.AlbumId)) yield return (album, tracks);
    }

    /// <summary>
    /// A track is skipped if it has no album, has references, is deleted, or belongs to an album
    /// with references. The remaining tracks are grouped by album id. The dictionary is rebuilt on
    /// every call.
    /// </summary>
    private Dictionary<long, (LibraryAlbum Album, List<LibraryTrack> Tracks)> _HeldAlbums()
    {
        var albums = new Dictionary<long, (LibraryAlbum Album, List<LibraryTrack> Tracks)>();
        foreach (LibraryTrack track in _library.AllTracks)
        {
            LibraryAlbum? album = track.Album;
            if (album is null || track.HasReferences || track.IsDeleted || album.HasReferences) continue;
            if (!albums.TryGetValue(album.AlbumId, out var row)) albums[album.AlbumId] = row = (album, new List<LibraryTrack>());
            row.Tracks.Add(track);
        }
        return albums;
    }

    private static MediaSource _ContentSource(LibraryAlbum album, IReadOnlyList<LibraryTrack> tracks)
    {
        if (album.HasReferences || tracks.Count == 0) return album.ContentSource;
        // The empty check above matters because Aggregate throws on an empty sequence.
        return tracks.Select(x => x.ContentSource).Aggregate((a, b) => a | b);
    }

    public IEnumerable<YearInSoundFavoriteData> Favorites()
    {
        foreach (ProfileFavoriteBanData item in _library.ProfileDb.LoadProfileFavoriteBanData())
            yield return new YearInSoundFavoriteData { ProfileId = item.ProfileId, MediaId = item.MediaId, State = item.State, ChangedTs = item.StateTimestamp };
    }

    public IEnumerable<YearInSoundRatingData> Ratings()
    {
        foreach (ProfileRatingData item in _library.ProfileDb.LoadProfileRatingData())
            yield return new YearInSoundRatingData { ProfileId = item.ProfileId, MediaId = item.MediaId, Rating = item.Rating, ChangedTs = item.RatingTimestamp };
    }

    /// <summary>
    /// Yields every track of every album that Albums() reports, in the same order, with its format
    /// decoded the same way as in GetTrack.
    /// </summary>
    public IEnumerable<YearInSoundSummaryTrack> SummaryTracks()
    {
        foreach (LibraryTrack track in _LibraryAlbums().SelectMany(x => x.Tracks))
        {
            int format = track.SafeFormat;
            yield return new YearInSoundSummaryTrack(_SourceName(track.ContentSource), TinyFileFormat.ToFileFormatString(format), TinyFileFormat.ToSampleRate(format), TinyFileFormat.ToBitDepth(format), track.LengthSeconds);
        }
    }

    /// <summary>
    /// Yields the genre's own name first, then each ancestor's name up the Parent chain until a
    /// null parent.
    /// </summary>
    private static IEnumerable<string> _WithAncestors(GenreLite genre)
    {
        GenreLite? current = genre;
        while (current is not null)
        {
            yield return current.Name;
            current = current.Parent;
        }
    }

    private static string _SourceName(MediaSource source) => YearInSoundSources.Name(source);
}
