/*
 * Writes tracks, albums or performers as semicolon-delimited CSV text with a header row, encodes
 * it as UTF-8 and passes the bytes to the caller's callback once every row is written. Each dump
 * method builds its own StringWriter and CSVWriter, so calls share no state except the static
 * debug logger. Identifiers (ISRC, product code) come from the library database for library items,
 * or from the metadata object itself for metadata items, and are written as an empty column in
 * every other case.
 */
namespace Eldelin.Broker.Music
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.IO;
    using Base;
    using Eldelin.Broker.Api;
    using Eldelin.Broker.Metadata;

    public static class SoundiizDump
    {
        /// <summary>
        /// Static debug logger that traces each exported track and album row; it is a public
        /// mutable field, so reassigning it changes logging for every dump.
        /// </summary>
        public static Logger Log = new Logger(null, "exportdebug",
                    "zalsabex.broker.export.debug", new[] { "export", "core", "soundiiz" });

        public static void DumpTracks(Library library, IEnumerable<TrackLite> tracks, Callback<byte[]> cb)
        {
            using (var stw = new StringWriter())
            using (var w = new CSVWriter(stw, ';'))
            {
                w.WriteLine("title", "artist", "album", "isrc");

                foreach (var t in tracks)
                {
                    if (t == null)
                        continue;

                    Log.WriteDebug("[export/soundiiz] write track: {0}", t);

                    // Starts from the album's performer text with links stripped. For a
                    // various-artists or soundtrack album it is replaced below by the track's own
                    // Artist credits, so credits "A" and "B" give "A, B"; if the joined credits
                    // are blank, the album performer stays.
                    string artist = LibraryUtils.StripLinks(t.Album.PerformedBy);

                    if (t.Album.IsVariousArtists || Munge.IsPerformerNameSoundtrack(artist))
                    {
                        var credits = t.Credits.Where(x => x.Type == CreditType.Artist)
                                               .Select(x => x.Performer.Name)
                                               .Join(", ");

                        if (!String.IsNullOrWhiteSpace(credits))
                            artist = credits;
                    }

                    string isrc = null;

                    // Library tracks are looked up by TrackId in the library database to get their
                    // ISRC. A missing database entry, or a track of any other type, leaves the
                    // ISRC column empty.
                    if (t is LibraryTrack)
                    {
                        TrackLiteData tdata;

                        if (library.Database.TryGetValue(t.TrackId, out tdata))
                            isrc = tdata.Isrc;
                    }
                    else if (t is MetadataTrackLite)
                        isrc = ((MetadataTrackLite)t).Isrc;

                    w.WriteLine(t.Title, artist, t.Album.Title, isrc ?? "");
                }

                // Called once, after all rows are written; GetBytes emits no UTF-8 byte order
                // mark.
                cb(Encoding.UTF8.GetBytes(stw.ToString()));
            }
        }

        public static void DumpAlbums(Library library, IEnumerable<AlbumLite> albums, Callback<byte[]> cb)
        {
            using (var stw = new StringWriter())
            using (var w = new CSVWriter(stw, ';'))
            {
                w.WriteLine("title", "artist", "upc");

                foreach (var t in albums)
                {
                    Log.WriteDebug("[export/soundiiz] write album: {0}", t);

                    string productcode = null;

                    if (t is LibraryAlbum)
                    {
                        AlbumLiteData adata;

                        if (library.Database.TryGetValue(t.AlbumId, out adata))
                            productcode = adata.ProductCode;
                    }
                    else if (t is MetadataAlbumLite)
                        productcode = ((MetadataAlbumLite)t).ProductCode;

                    w.WriteLine(t.Title, LibraryUtils.StripLinks(t.PerformedBy), productcode ?? "");
                }

                cb(Encoding.UTF8.GetBytes(stw.ToString()));
            }
        }

        public static void DumpPerformers(Library library, IEnumerable<PerformerLite> performers, Callback<byte[]> cb)
        {
            using (var stw = new StringWriter())
            using (var w = new CSVWriter(stw, ';'))
            {
                w.WriteLine("name");

                foreach (var t in performers)
                    w.WriteLine(t.Name);

                cb(Encoding.UTF8.GetBytes(stw.ToString()));
            }
        }
    }
}
