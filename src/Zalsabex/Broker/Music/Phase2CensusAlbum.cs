using System;

namespace Zalsabex.Broker.Music
{
    // The Phase-2 census's album-context helper.
    //
    // The album join key is `ZalsabexAlbumId`, taken from the library catalog's parent album of the track,
    // never from the file's album name. A non-empty album id means the album is known; an absent or
    // empty one leaves the field null.
    //
    // The disc / track / album-track-count fields come from the same catalog track and album
    // (`MediaNumber` is the disc, `TrackNumber` the track, the album's track total). They are captured
    // before the file read, like `Description`.
    internal static class Phase2CensusAlbum
    {
        // The durable join key, or null if none is known. `resolve(tiny_sooid)` yields the album's full
        // Sooid, null when there is none.
        internal static string ZalsabexAlbumIdOrNull(long? tiny_sooid, Func<long, Sooid?> resolve)
        {
            if (resolve == null) throw new ArgumentNullException("resolve");
            // A zero tiny id is treated like a missing one, so resolve is never called with 0.
            if (tiny_sooid == null || tiny_sooid.Value == 0) return null;
            var uri = resolve(tiny_sooid.Value);
            // Both a null result and an empty Sooid map to null, so an empty album id is never
            // emitted.
            if (uri == null || uri.Value.IsEmpty) return null;
            return uri.Value.ToString();
        }

        // The whole album slice from a catalog track, or none if the track has no album.
        public static Phase2AlbumFields Capture(Zalsabex.Broker.Music.LibraryTrack track)
        {
            var album = track.Album;
            if (album == null) return Phase2AlbumFields.None;
            return new Phase2AlbumFields(
                ZalsabexAlbumIdOrNull(album.ZalsabexAlbumId, x => TinySooid.TryGetNonEmpty(x)),
                track.MediaNumber,
                track.TrackNumber,
                album.Tracks.Count);
        }

        // Stamp a successful extraction with the album slice; a skipped extraction passes through
        // unchanged (there is no record to stamp).
        public static Phase2ExtractResult Stamp(Phase2ExtractResult result, Phase2AlbumFields album)
        {
            var rec = result.Record;
            // A skip result has no record, so it is returned unchanged.
            if (rec != null)
            {
                rec.ZalsabexAlbumId = album.ZalsabexAlbumId;
                rec.DiscNumber = album.DiscNumber;
                rec.TrackNumber = album.TrackNumber;
                rec.AlbumTrackCount = album.AlbumTrackCount;
            }
            return result;
        }
    }
}
