/*
 * Builds two comma-separated text reports from a Library: one row per track and one row per album.
 * Each report first writes a header row, then sorts a copy of the library's collection with a
 * comparer, then writes one row per item into a string buffer, which is returned as a single
 * string. Both reports use _FormatId to turn a stored numeric source id into a prefixed external
 * id. That id is empty when there is no id, when the kind is not recognised, or when reading it
 * fails.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Eldelin.Broker;
using Zalsabex.Core.OrderedCache;
using Zalsabex.Platform.Tools.TinyEldelin.Constants;
using Zalsabex.Platform.Tools.TinyEldelin.Kind.Performer;
using Zalsabex.Audio;

namespace Eldelin.Broker.Music
{
    public static class CSVDump
    {
        /// <summary>
        /// Resolves the id with TinySooid.Get and picks a prefix from its kind. Rovi and both
        /// AllMusic kinds give "rovi:" plus the string data. The MusicBrainz album kind gives "mb:"
        /// plus the string data. The MusicBrainz pair and artist kinds give "mb:" plus the GUID in
        /// "N" format, which is 32 hex digits with no hyphens. A null id or an unlisted kind gives
        /// an empty string.
        /// </summary>
        static private string _FormatId(long? id)
        {
            if (id == null)
                return "";

            // This call sits outside the try, so only failures while reading the kind or data
            // fields below are turned into an empty string.
            var sid = TinySooid.Get(id.Value);

            try
            {
                switch (sid.Type)
                {
                    case SidType.Rovi:
                        return "rovi:" + sid.StringData;
                    case SidType.AllMusicAlbum:
                        return "rovi:" + sid.StringData;
                    case SidType.AllMusicArtist:
                        return "rovi:" + sid.StringData;
                    case SidType.MusicBrainzABPair:
                        return "mb:" + sid.GuidData.ToString("N");
                    case SidType.MusicBrainzAlbum:
                        return "mb:" + sid.StringData;
                    case SidType.MusicBrainzArtist:
                        return "mb:" + sid.GuidData.ToString("N");
                    default:
                        return "";
                }
            }
            catch
            {
                return "";
            }
        }

        static public string GenerateTracks(Library library)
        {
            using (StringWriter strw = new StringWriter())
            using (CSVWriter writer = new CSVWriter(strw, ','))
            {
                writer.WriteLine("Disc#", "Track#", "Title", "Album", "Main Artist(s)", "Album Type", "TrackId", "AlbumId", "Source", "Path");

                // Sorts a copy rather than library.Tracks itself, so the export does not reorder
                // the library's own collection.
                LibraryTrackComparerAdapter compare = new LibraryTrackComparerAdapter(new TrackAlbumPerformedByOrdering(new SortEnv(), true));
                List<LibraryTrack> libtracks = new List<LibraryTrack>(library.Tracks);
                libtracks.Sort(compare);
                foreach (LibraryTrack track in libtracks)
                {
                    // Uses the album's main performers, not per-track artists. Several performers
                    // are joined as, for example, "A / B".
                    string trackartists = string.Join(" / ", track.Album.MainPerformers.Select(x => x.Name));
                    string albumtitle = track.Album.Title;
                    string albumtype = track.Album.Type.ToString();
                    string mediaNumber = track.MediaNumber.ToString();
                    string trackno = track.TrackNumber.ToString();
                    string tracktitle = track.Title;
                    string trackId = _FormatId(track.EditionId);
                    // Only the album's first source id is exported. An album with no source ids
                    // gets an empty column.
                    string albumId = track.Album.SourceIds.Count == 0 ? "" : _FormatId(track.Album.SourceIds[0]);
                    string source = track.ContentSource.ToString();
                    // A track with no display path gets an empty column instead of a null.
                    string path = library.GetDisplayPath(track) ?? "";

                    // Any of these checks throws InvalidOperationException and aborts the whole
                    // export, so no partial CSV is returned.
                    if (trackartists == null) throw new InvalidOperationException("null artist_names");
                    if (albumtitle == null) throw new InvalidOperationException("null album_title");
                    if (mediaNumber == null) throw new InvalidOperationException("null media_number");
                    if (trackno == null) throw new InvalidOperationException("null track_number");
                    if (tracktitle == null) throw new InvalidOperationException("null track_title");
                    if (trackId == null) throw new InvalidOperationException("null external_track_id");
                    if (albumId == null) throw new InvalidOperationException("null external_album_id");
                    if (source == null) throw new InvalidOperationException("null content_source");
                    if (path == null) throw new InvalidOperationException("null path");

                    // The values follow the same order as the header written above; a column added
                    // to one must be added to the other.
                    writer.WriteLine(mediaNumber, trackno, tracktitle, albumtitle, trackartists, albumtype, trackId, albumId, source, path);
                }

                return strw.ToString();
            }
        }

        static public string GenerateAlbums(Library library)
        {
            using (StringWriter strw = new StringWriter())
            using (CSVWriter writer = new CSVWriter(strw, ','))
            {
                writer.WriteLine("Main Artist(s)", "Title", "Type", "Track Count", "Max Media#", "Media Count", "Duration", "Date", "Genres", "Artwork?", "Is Identified?", "AlbumId", "Mixed Formats?", "Best Format");

                List<LibraryAlbum> albums = new List<LibraryAlbum>(library.Albums);
                LibraryAlbumComparerAdapter compare = new LibraryAlbumComparerAdapter(new AlbumMainPerformerOrdering(new SortEnv(), true));
                albums.Sort(compare);

                foreach (LibraryAlbum album in albums)
                {
                    string artistnames = string.Join(" / ", album.MainPerformers.Select(x => x.Name));
                    string albumtitle = album.Title;
                    string albumtype = album.Type.ToString();
                    string albumtracki = album.Tracks.Count.ToString();
                    string maxmediano = album.MaxMediaNumber.ToString();
                    string mediacount = album.MediaCount.ToString();
                    // A missing date becomes an empty column.
                    string date = album.Date != null ? album.Date.ToString() : "";
                    string genrenames = string.Join(", ", album.Genres.Select(x => x.Name));
                    // The total of the tracks' lengths in seconds; for example, tracks of 180 and
                    // 240 give "420".
                    string duration = album.Tracks.Sum(x => x.LengthSeconds).ToString();
                    string hasArt = album.MainImage != null ? "yes" : "no";
                    string isIdentified = album.IsIdentified ? "yes" : "no";
                    string albumId = album.SourceIds.Count == 0 ? "" : _FormatId(album.SourceIds[0]);
                    // Holds the distinct format codes in track order. "Mixed Formats?" is "yes"
                    // when there are two or more, and "Best Format" shows the format of the first
                    // track in the album's track order.
                    List<int> trackFormats = album.Tracks.Select(x => x.Format).Distinct().ToList();

                    writer.WriteLine(
                        artistnames, albumtitle, albumtype, albumtracki, maxmediano, mediacount, duration, date, genrenames, hasArt, isIdentified, albumId,
                        trackFormats.Count > 1 ? "yes" : "no",
                        TinyFileFormat.ToDisplayString(trackFormats.First())
                    );
                }

                return strw.ToString();
            }
        }
    }
}
