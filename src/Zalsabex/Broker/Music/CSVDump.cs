/*
 * Builds two comma-delimited text exports of a Library, one row per track and one row per album,
 * and returns each as a single string. Both generators copy the library's collection into a list,
 * sort it with an ordering wrapped in an adapter, write a header row, then write one row per item
 * through a CSVWriter that sits on a StringWriter. External ids in both exports pass through
 * _FormatId, which turns a nullable long into a prefixed text id. Each row's fields are checked
 * for null before writing, so a missing value stops the export with an InvalidOperationException
 * that names the field.
 */
using System;
using System.IO;
using System.Linq;

#nullable enable

namespace Zalsabex.Broker.Music;

/// <summary>
/// Helper for producing CSV dumps of a <see cref="Library"/>,
/// primarily intended for quick import into Excel for analysis.
/// </summary>
public static class CSVDump
{
    /// <summary>
    /// Turns a stored id into "rovi:" plus its string data or "mb:" plus its Guid in "N" form,
    /// which is 32 hex digits with no hyphens, so a MusicBrainz id comes out as 35 characters.
    /// </summary>
    static string _FormatId(long? id)      
    {
        // A null id gives an empty cell rather than an error.
        if (id == null) return "";

        var sooid = TinySooid.Get(id.Value);
        // Any exception while reading the decoded id becomes an empty cell, so one bad id cannot
        // abort the export.
        try {
            switch (sooid.Type)
            {
                case SooidType.RoviAlbum  : return "rovi:" + sooid.StringData;
                case SooidType.RoviPerformer : return "rovi:" + sooid.StringData;
                case SooidType.RoviTrack  : return "rovi:" + sooid.StringData;
                case SooidType.MusicBrainzPerformer   : return "mb:" + sooid.GuidData.ToString("N");
                case SooidType.MusicBrainzReleaseGroup : return "mb:" + sooid.GuidData.ToString("N");
            }
        } catch { return ""; };
        // SooidType values not listed in the switch also give an empty string.
        return "";
    }

    /// <summary>
    /// Writes ten columns per track, in the same order as the header row; the header and the row
    /// array must change together.
    /// </summary>
    public static string GenerateTracks(Library library)
    {
        using var sw = new System.IO.StringWriter();
        using (var csv = new Base.CSVWriter(sw, ',')) {
            csv.WriteLine(new [] { "Disc#","Track#","Title","Album","Main Artist(s)","Album Type","TrackId","AlbumId","Source","Path"});

            // Tracks are copied before sorting so the library's own collection is not reordered.
            var cmp = new LibraryTrackComparerAdapter(new TrackAlbumPerformedByOrdering(new SortEnv(), true));
            var tracks = new System.Collections.Generic.List<LibraryTrack>(library.Tracks);
            tracks.Sort(cmp);
            foreach (var track in tracks) {
                // Artists come from the album, not the track, so every track on an album shows the
                // same names; two performers appear as "A / B".
                var artist_names = String.Join(" / " , track.Album.MainPerformers.Select(x => x.Name).ToList());
                var album_title  = track.Album.Title;
                var album_type   = track.Album.Type.ToString();
                var media_number = track.MediaNumber.ToString();
                var track_number = track.TrackNumber.ToString();
                var track_title  = track.Title;
                var external_track_id = _FormatId(track.EditionId);
                // Only the first source id of the album is exported, and an album with none gets
                // an empty cell instead of an index error.
                var external_album_id = 
                      (track.Album.SourceIds.Count == 0)
                    ? ""
                    : _FormatId(track.Album.SourceIds[0]);
                var content_source = track.ContentSource.ToString();
                // A track with no display path gets an empty cell, so the null check below never
                // fires for it.
                var path = library.GetDisplayPath(track) ?? "";

                // Each check throws with the field's name, stopping the whole export instead of
                // writing a row with a missing cell.
                if (artist_names == null) throw new InvalidOperationException("null artist_names");
                if (album_title  == null) throw new InvalidOperationException("null album_title");
                if (media_number == null) throw new InvalidOperationException("null media_number");
                if (track_number == null) throw new InvalidOperationException("null track_number");
                if (track_title  == null) throw new InvalidOperationException("null track_title");
                if (external_track_id == null) throw new InvalidOperationException("null external_track_id");
                if (external_album_id == null) throw new InvalidOperationException("null external_album_id");
                if (content_source == null) throw new InvalidOperationException("null content_source");
                if (path == null) throw new InvalidOperationException("null path");


                csv.WriteLine(new [] {
                    media_number, 
                    track_number, 
                    track_title, 
                    album_title, 
                    artist_names, 
                    album_type, 
                    external_track_id, 
                    external_album_id,
                    content_source,
                    path
                }); 
            }

            return sw.ToString();             
        }

    }

    /// <summary>
    /// Writes fourteen columns per album, sorted by main performer; the values in the row array
    /// follow the header order.
    /// </summary>
    public static string GenerateAlbums(Library library)
    {
        using var sw = new System.IO.StringWriter();
        using (var csv = new Base.CSVWriter(sw, ',')) {
            csv.WriteLine(new [] { "Main Artist(s)","Title","Type","Track Count","Max Media#","Media Count", "Duration", "Date", "Genres", "Artwork?", "Is Identified?", "AlbumId", "Mixed Formats?", "Best Format"});

            var albums = new System.Collections.Generic.List<LibraryAlbum>(library.Albums);
            var cmp = new LibraryAlbumComparerAdapter(new AlbumMainPerformerOrdering(new SortEnv(), true));
            albums.Sort(cmp);
            foreach (var album in albums) {
                var artist_names   = String.Join(" / " , album.MainPerformers.Select(x => x.Name).ToList());
                var album_title    = album.Title;
                var album_type     = album.Type.ToString();
                var track_count    = album.Tracks.Count.ToString();
                var max_media_num  = album.MaxMediaNumber.ToString();
                var media_count    = album.MediaCount.ToString();
                // An album without a date gets an empty cell.
                var date           = album.Date == null ? "" : album.Date.ToString();
                var genre_names    = String.Join(", ", album.Genres.Select(x => x.Name).ToList());
                // Duration is the sum of the tracks' LengthSeconds, so tracks of 180 and 240
                // seconds give "420".
                var total_duration = album.Tracks.Sum(x => x.LengthSeconds).ToString();
                var img_likelyhood = album.MainImage != null ? "yes" : "no";
                var is_identified  = album.IsIdentified ? "yes" : "no";
                var external_album_id = 
                      (album.SourceIds.Count == 0)
                    ? ""
                    : _FormatId(album.SourceIds[0]);
                // The distinct formats keep the order in which the album's tracks first use them,
                // so "Mixed Formats?" is "yes" as soon as there are two or more.
                var trackFormats     = album.Tracks.Select(x=>x.Format).Distinct().ToList();
                var mixed_formats    = trackFormats.Count > 1 ? "yes" : "no";
                // The "best" format is the first distinct format in track order, not one picked by
                // rank; an album with no tracks makes First throw InvalidOperationException.
                var best_format      = TinyFileFormat.ToDisplayString(trackFormats.First(), 0);
                    
                if (artist_names == null)  throw new InvalidOperationException("null artist_names");
                if (album_title == null)   throw new InvalidOperationException("null album_title");
                if (album_type == null)    throw new InvalidOperationException("null album_type");
                if (track_count == null)   throw new InvalidOperationException("null track_count");
                if (max_media_num == null) throw new InvalidOperationException("null max_media_num");
                if (media_count == null)   throw new InvalidOperationException("null media_count");
                if (date == null)          throw new InvalidOperationException("null date");
                if (genre_names == null)   throw new InvalidOperationException("null genre_names");
                if (total_duration == null)   throw new InvalidOperationException("null total_duration");
                if (img_likelyhood == null)   throw new InvalidOperationException("null img_likelyhood");
                if (is_identified == null)  throw new InvalidOperationException("null is_identified");
                if (external_album_id == null) throw new InvalidOperationException("null external_album_id");

                // mixed_formats and best_format have no null check here, unlike the other fields.
                csv.WriteLine(new [] { artist_names, album_title, album_type, track_count, max_media_num, media_count, total_duration, date, genre_names, img_likelyhood, is_identified, external_album_id, mixed_formats, best_format});               
            }
            // The text is read from the StringWriter while the CSVWriter is still open, before its
            // using block ends.
            return sw.ToString();
        }
    }
}
