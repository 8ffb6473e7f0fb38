/*
 * Builds the full list of rows to dump from an IYearInSoundLibrary and the plays. Rows() adds, in
 * order: one row per played library track, one per album, favorite and album-rating rows, and one
 * library summary row last. Every row receives the same id decoder, which defaults to
 * YearInSoundIds.Decode. The album list is materialised once and shared by the album rows and the
 * summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Music;

internal sealed class YearInSoundLibrarySource
{
    private readonly IYearInSoundLibrary _library;
    private readonly Func<long, string> _decode;

    public YearInSoundLibrarySource(IYearInSoundLibrary library, Func<long, string>? decode = null)
    {
        _library = library ?? throw new ArgumentNullException(nameof(library));
        _decode = decode ?? YearInSoundIds.Decode;
    }

    /// <summary>
    /// Throws if plays is null. When sources is null, every album counts as available.
    /// </summary>
    public IReadOnlyList<IYearInSoundRow> Rows(IEnumerable<YearInSoundPlayRow> plays, YearInSoundSourceState? sources = null)
    {
        if (plays is null) throw new ArgumentNullException(nameof(plays));
        var rows = new List<IYearInSoundRow>();
        var albums = _library.Albums().ToList();
        rows.AddRange(_TrackRows(plays));
        rows.AddRange(_AlbumRows(albums, sources));
        rows.AddRange(_FavoriteRows());
        rows.AddRange(_RatingRows());
        rows.Add(_Summary(albums));
        return rows;
    }

    private IEnumerable<IYearInSoundRow> _TrackRows(IEnumerable<YearInSoundPlayRow> plays)
    {
        // The sorted set removes duplicate track ids and orders them ascending. Plays without a
        // library track id are ignored, and ids the library cannot resolve produce no row.
        var track_ids = new SortedSet<long>();
        foreach (YearInSoundPlayRow play in plays) if (play.LibraryTrackId.HasValue) track_ids.Add(play.LibraryTrackId.Value);
        foreach (long track_id in track_ids)
        {
            YearInSoundTrackData? track = _library.GetTrack(track_id);
            if (track is not null) yield return new YearInSoundTrackRow(track, _decode);
        }
    }

    private IEnumerable<IYearInSoundRow> _AlbumRows(IEnumerable<YearInSoundAlbumData> albums, YearInSoundSourceState? sources)
    {
        foreach (YearInSoundAlbumData album in albums) yield return new YearInSoundAlbumRow(album, _decode, sources?.IsAvailable(album.Source) ?? true);
    }

    private IEnumerable<IYearInSoundRow> _FavoriteRows()
    {
        foreach (YearInSoundFavoriteData item in _library.Favorites())
        {
            // Favorites whose media id matches none of the known id types are dropped.
            string? type = YearInSoundLibraryItems.TypeOf(item.MediaId);
            if (type is not null) yield return new YearInSoundFavoriteRow(item.ProfileId, type, item.MediaId, YearInSoundLibraryItems.StateName(item.State), YearInSoundLibraryJson.AsUtc(item.ChangedTs), _decode);
        }
    }

    private IEnumerable<IYearInSoundRow> _RatingRows()
    {
        // Only ratings on album ids become rows.
        foreach (YearInSoundRatingData item in _library.Ratings())
            if (YearInSoundLibraryItems.TypeOf(item.MediaId) == "album") yield return new YearInSoundRatingRow(item.ProfileId, item.MediaId, item.Rating, YearInSoundLibraryJson.AsUtc(item.ChangedTs), _decode);
    }

    private YearInSoundLibrarySummaryRow _Summary(IEnumerable<YearInSoundAlbumData> albums)
    {
        var source_counts = new SortedDictionary<string, long>(StringComparer.Ordinal);
        var genre_counts = new SortedDictionary<string, long>(StringComparer.Ordinal);
        foreach (YearInSoundAlbumData album in albums)
        {
            // Albums or tracks with a null source are counted under "unknown".
            _Add(source_counts, album.Source ?? "unknown", 1);
            foreach (string genre in album.GenresWithAncestors) _Add(genre_counts, genre, 1);
        }
        var track_source = new SortedDictionary<string, long>(StringComparer.Ordinal);
        var duration_source = new SortedDictionary<string, long>(StringComparer.Ordinal);
        // Tracks are counted per distinct combination of source, codec, sample rate and bit depth.
        var counts = new Dictionary<(string, string, int?, int?), long>();
        foreach (YearInSoundSummaryTrack track in _library.SummaryTracks())
        {
            string source = track.Source ?? "unknown";
            _Add(track_source, source, 1);
            _Add(duration_source, source, track.LengthSeconds);
            var key = (source, track.Codec, track.SampleRate, track.BitDepth);
            counts.TryGetValue(key, out long old);
            counts[key] = old + 1;
        }
        // YearInSoundCount arguments are source, codec, sample rate, bit depth, genre and count.
        // The format rows are ordered by their key parts joined with "|", where a null part
        // becomes empty: source "a", codec "b", rate 44100 and no depth give "a|b|44100|".
        return new YearInSoundLibrarySummaryRow(
            source_counts.Select(x => new YearInSoundCount(x.Key, null, null, null, null, x.Value)).ToList(),
            track_source.Select(x => new YearInSoundCount(x.Key, null, null, null, null, x.Value)).ToList(),
            counts.OrderBy(x => string.Join("|", x.Key.Item1, x.Key.Item2, x.Key.Item3, x.Key.Item4), StringComparer.Ordinal).Select(x => new YearInSoundCount(x.Key.Item1, x.Key.Item2, x.Key.Item3, x.Key.Item4, null, x.Value)).ToList(),
            genre_counts.Select(x => new YearInSoundCount(null, null, null, null, x.Key, x.Value)).ToList(),
            duration_source.Select(x => new YearInSoundCount(x.Key, null, null, null, null, x.Value)).ToList());
    }

    /// <summary>
    /// Adds amount to the key's running total, starting from 0 when the key is absent.
    /// </summary>
    private static void _Add(SortedDictionary<string, long> totals, string key, long amount)
    {
        totals.TryGetValue(key, out long old);
        totals[key] = old + amount;
    }
}

internal static class YearInSoundLibraryItems
{
    /// <summary>
    /// The checks run in order album, track, performer, work, and the first match wins. Null means
    /// none matched.
    /// </summary>
    public static string? TypeOf(long media_id)
    {
        if (Zalsabex.Broker.Api.Utils.IsAlbumId(media_id)) return "album";
        if (Zalsabex.Broker.Api.Utils.IsTrackId(media_id)) return "track";
        if (Zalsabex.Broker.Api.Utils.IsPerformerId(media_id)) return "artist";
        if (Zalsabex.Broker.Api.Utils.IsWorkId(media_id)) return "composition";
        return null;
    }

    /// <summary>
    /// Any state other than Favorite or Banned is reported as "none".
    /// </summary>
    public static string StateName(ProfileMediaState state) => state switch
    {
        ProfileMediaState.Favorite => "favorite",
        ProfileMediaState.Banned => "banned",
        _ => "none"
    };
}
