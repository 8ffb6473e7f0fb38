/*
 * Builds a spreadsheet of chosen albums, tracks, works and performers from a music library and
 * hands the saved workbook bytes to a callback. DumpToExcel first tries to resolve each requested
 * id from the library (and, for works, the metadata cache). It then starts asynchronous metadata
 * requests for the ids it could not resolve and awaits them. Every resolved item goes into a
 * per-kind dictionary keyed by its own id and each of its source ids, and the optional
 * associated-items step walks the relations between kinds to add more entries. It then builds row
 * lists, sorts them unless order is to be kept, and writes one worksheet per non-empty kind, using
 * _FormatId for the External Id columns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Base;
using ClosedXML.Excel;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Eldelin;
using static Zalsabex.Broker.Transport.Extensions;

namespace Zalsabex.Broker.Music;

/// <summary>
/// Stateless; all state lives in locals of DumpToExcel, so concurrent dumps share nothing through
/// this class.
/// </summary>
public static class ExcelDump
{
    /// <summary>
    /// Maps a stored id to the External Id cell text by decoding it with TinySooid.Get and choosing
    /// a prefix by its type. Rovi album, release group, performance and work, and MusicBrainz work,
    /// use the string data. MusicBrainz album, track and performer use the GUID. A null id, any
    /// type not listed, or an exception while reading the data yields an empty string, so the cell
    /// stays blank and the dump continues.
    /// </summary>
    private static string _FormatId(long? id)
    {
        if (!id.HasValue)
            return "";

        // Decoding runs before the try block; only the reads of the type and data parts below are
        // inside it.
        var sid = TinySooid.Get(id.Value);

        try
        {
            if (sid.Type == SooidType.RoviAlbum)
                return "rovi:" + sid.StringData;

            if (sid.Type == SooidType.RoviReleaseGroup)
                return "rovi:" + sid.StringData;

            if (sid.Type == SooidType.RoviPerformance)
                return "rovi:" + sid.StringData;

            if (sid.Type == SooidType.RoviWork)
                return "rovi:" + sid.StringData;

            if (sid.Type == SooidType.MusicBrainzAlbum)
                return "mb:" + sid.GuidData.ToString("N");

            if (sid.Type == SooidType.MusicBrainzTrack)
                return "mb:" + sid.GuidData.ToString("N");

            if (sid.Type == SooidType.MusicBrainzWork)
                return "mb:" + sid.StringData;

            if (sid.Type == SooidType.MusicBrainzPerformer)
                return "mb:" + sid.GuidData.ToString("N");
            
        }
        catch (Exception)
        {
            // Any failure while reading the id's data parts is swallowed here and gives the same
            // blank cell as an unknown type.
            return "";
        }

        // Reached for every id type not matched above.
        return "";
    }

    /// <summary>
    /// Declared async void, so callers cannot await it or observe its exceptions; the only result
    /// is the single cb call, with null when there is nothing to write and the workbook bytes
    /// otherwise. When DumpAll or a DumpAllX flag is set, the matching spec list is replaced with
    /// the whole library collection, and the caller sees that change on its spec object.
    /// </summary>
    public static async void DumpToExcel(Library library, Zalsabex.Broker.Metadata.Module metadata, DumpToExcelSpec spec, Base.Callback<byte[]?> cb)
    {
        // Measures two phases for the debug log: resolving items and writing sheets.
        var timer = Stopwatch.StartNew();

        // Pre-fetch album/track/performer/work metadata lites asynchronously
        // to trigger resolution. Without this, the synchronous loop below
        // just grabs whatever is already cached and gets nulls for the rest.
        var albums_by_id = new Dictionary<long, AlbumLite>();
        // Like albums_by_id, keyed by the track's own id and by every source id. One track can
        // therefore appear several times in Values, and a row id from the spec finds the track
        // whichever kind of id it holds.
        var tracks_by_id = new Dictionary<long, TrackLite>();
        // Same double keying as the album and track maps; the associated-items passes read and
        // extend this map.
        var performers_by_id = new Dictionary<long, PerformerLite>();
        // Filled from library work objects, metadata-cache lites and back-filled fetched works,
        // all under both own id and source ids.
        var works_by_id = new Dictionary<long, WorkLite>();
        // Holds the fetched work lites keyed only by their WorkId. It serves the back-fill below
        // and the Total Performances column of library works.
        var work_from_source_id = new Dictionary<long, WorkLite>();

        // Null inputs are ignored, so callers can pass lookups that may fail without checking. For
        // an album with id 10 and source ids 501 and 502, three keys point to the same object; a
        // later add under the same key replaces the earlier entry.
        void _AddAlbum(AlbumLite? album)
        {
            if (album is not null)
            {
                albums_by_id[album.AlbumId] = album;
                foreach (var src_id in album.GetSourceIds())
                    albums_by_id[src_id] = album;
            }
        }

        // Same keying rule as _AddAlbum; a track is stored under its TrackId and each source id.
        void _AddTrack(TrackLite? track)
        {
            if (track is not null)
            {
                tracks_by_id[track.TrackId] = track;
                foreach (var src_id in track.GetSourceIds())
                    tracks_by_id[src_id] = track;
            }
        }

        // Same keying rule as _AddAlbum, for performers.
        void _AddPerformer(PerformerLite? performer)
        {
            if (performer is not null)
            {
                performers_by_id[performer.PerformerId] = performer;
                foreach (var src_id in performer.GetSourceIds())
                    performers_by_id[src_id] = performer;
            }
        }

        // Same keying rule as _AddAlbum, for works.
        void _AddWork(WorkLite? work)
        {
            if (work is not null)
            {
                works_by_id[work.WorkId] = work;
                foreach (var src_id in work.GetSourceIds())
                    works_by_id[src_id] = work;
            }
        }

        // Expand "all" sets first, so that the async prefetches below
        // cover everything we're about to dump.

        if(spec.DumpAll || spec.DumpAllAlbums)
            spec.Albums.Replace(library.Albums);

        // Ids the library cannot turn into a lite right now; only these are sent to the metadata
        // service.
        var album_sids = new List<long>();
        foreach (var album in spec.Albums)
        {
            var resolved = library.GetAlbumLite(album.AlbumId);
            if (resolved is not null)
                _AddAlbum(resolved);
            else
                album_sids.Add(album.AlbumId);
        }

        // Left null when every album was resolved locally, so the await further down is skipped
        // and no request is made.
        Task<Result<IList<AlbumLite>>>? album_prefetch = album_sids.Count == 0
            ? null
            : metadata.GetAlbumLitesAsync(album_sids.Select(TinySooid.Get), metadata.StreamingContext, null);

        // Tracks go through the same expand, resolve and collect steps as albums.
        if (spec.DumpAll || spec.DumpAllTracks)
            spec.Tracks.Replace(library.Tracks);

        var track_sids = new List<long>();
        foreach (var track in spec.Tracks)
        {
            // The track list may hold null entries; they are skipped here and filtered again when
            // rows are built.
            if (track is null)
                continue;

            var resolved = library.GetTrackLite(track.TrackId);
            if (resolved is not null)
                _AddTrack(resolved);
            else
                track_sids.Add(track.TrackId);
        }

        // The request starts now and is awaited only after the work and performer requests have
        // started too, so all the requests are issued before the first await.
        Task<Result<IList<TrackLite>>>? track_prefetch = track_sids.Count == 0
            ? null
            : metadata.GetTrackLitesAsync(track_sids.Select(x => TinySooid.Get(x)), metadata.StreamingContext, null);

        // Works: try fast library resolution, but also collect work sids for async prefetch
        var work_source_sids = new List<long>();
        if(spec.DumpAll || spec.DumpAllWorks)
            spec.Works.Replace(library.Works);
        foreach (var work in spec.Works)
        {
            // The library object counts only if it is itself a WorkLite. Otherwise the metadata
            // cache is asked with no date argument, and a miss puts the id on the back-fill list.
            var library_work = library.GetWorkById(work.WorkId, false, false);
            var work_lite = library_work as WorkLite
                            ?? metadata.GetCachedWorkLite(work.WorkId, (DateTime?) null);
            if (work_lite is not null)
                _AddWork(work_lite);
            else
                work_source_sids.Add(work.WorkId);
        }

        // Async-fetch all works by sid.
        var work_prefetch = metadata.GetWorkLitesAsync(
            spec.Works.Select(x => TinySooid.Get(x.WorkId)),
            metadata.StreamingContext);

        // Performers follow the same pattern as albums; their request below passes no streaming
        // context.
        if(spec.DumpAll || spec.DumpAllPerformers)
         spec.Performers.Replace(library.Performers);

        var performer_sids = new List<long>();
        foreach (var performer in spec.Performers)
        {
            var resolved = library.GetPerformerLite(performer.PerformerId);
            if (resolved is not null)
                _AddPerformer(resolved);
            else
                performer_sids.Add(performer.PerformerId);
        }

        // Null when nothing is missing, which skips the await below.
        Task<Result<IList<PerformerLite>>>? perf_prefetch = performer_sids.Count == 0
            ? null
            : metadata.GetPerformerLitesAsync(performer_sids.Select(x => TinySooid.Get(x)), null);

        // Await all async prefetches to populate the cache
        if (album_prefetch is not null)
        {
            // Awaited in the fixed order albums, tracks, performers, works. A failed result leaves
            // those ids unresolved, so they produce no rows.
            var album_results = await album_prefetch;
            if (album_results.IsSuccess)
            {
                // Fetched album lites are not stored directly. Each id is looked up in the library
                // again, and _AddAlbum drops the nulls, so only albums the library can return
                // after the fetch are added.
                foreach (var a in album_results.Value)
                    _AddAlbum(library.GetAlbumLite(a.AlbumId));
            }
                }

        if (track_prefetch is not null)
        {
            var track_results = await track_prefetch;
            if (track_results.IsSuccess)
            {
                // Same rule as albums: each track is looked up in the library again after the
                // fetch, and nulls are dropped.
                foreach (var t in track_results.Value)
                    _AddTrack(library.GetTrackLite(t.TrackId));
            }
        }

        if (perf_prefetch is not null)
        {
            var perf_results = await perf_prefetch;
            if (perf_results.IsSuccess)
            {
                // Same library re-lookup for performers; those still unknown to the library are
                // left out.
                foreach (var p in perf_results.Value)
                    _AddPerformer(library.GetPerformerLite(p.PerformerId));
            }
        }

        if (work_prefetch is not null)
        {
            // Unlike the other kinds, fetched works are used as returned rather than looked up in
            // the library again.
            var work_results = await work_prefetch;
            if (work_results.IsSuccess)
            {
                // TryAdd keeps the first lite when the result repeats an id.
                foreach (var w in work_results.Value)
                    work_from_source_id.TryAdd(w.WorkId, w);

                // Back-fill works that could not be resolved locally
                foreach (var sid in work_source_sids)
                    if (work_from_source_id.TryGetValue(sid, out var w2))
                        _AddWork(w2);
            }
        }

        // Runs only when the dump is not already everything. Each pass reads one dictionary and
        // writes another, so no dictionary changes while its own Values are being enumerated. Each
        // relation is walked once, in this order. For example, tracks added from works feed the
        // tracks-to-albums pass, but albums added there are not expanded into their tracks,
        // because that pass has already run.
        if (!spec.DumpAll && spec.DumpAssociatedItems)
        {
            foreach (var item in performers_by_id.Values)
            {
                // Only library objects carry the relations walked below; metadata lites in the map
                // are skipped in every pass.
                if (item is not LibraryPerformer performer)
                    continue;

                // Because a performer sits in Values under each of its keys, it can be visited
                // more than once here; re-adding the same album only rewrites the same keys.
                foreach (var album in performer.MainAlbums)
                    _AddAlbum(album);

                // A composer's works are added only when the performer is flagged
                // composer-interesting and the work itself is flagged interesting.
                if (performer.IsComposerInteresting)
                {
                    foreach (var work in performer.Works)
                        if (work.IsWorkInteresting)
                            _AddWork(work);
                }
            }

            foreach (var item in works_by_id.Values)
            {
                if (item is not LibraryWork work)
                    continue;

                // Every track of every performance of a selected library work becomes an
                // associated track.
                foreach (var performance in work.Performances)
                foreach (var track in performance.Tracks)
                    _AddTrack(track);
            }

            foreach(var item in albums_by_id.Values)
            {
                if (item is not LibraryAlbum album)
                    continue;

                // Adds each library album's tracks, including albums pulled in from performers
                // above.
                foreach (var track in album.Tracks)
                    _AddTrack(track);
            }

            foreach (var item in tracks_by_id.Values)
            {
                if (item is not LibraryTrack track)
                    continue;

                // Adds each track's album, which catches tracks that came from works.
                _AddAlbum(track.Album);
            }

            foreach (var item in albums_by_id.Values)
            {
                if (item is not LibraryAlbum album)
                    continue;

                // Main performers of all albums gathered so far, including those added from tracks
                // just above.
                foreach (var performer in album.MainPerformers)
                    _AddPerformer(performer);
            }

            foreach (var item in tracks_by_id.Values)
            {
                if (item is not LibraryTrack track)
                    continue;

                // Only credits of type Performer count; other credit types do not pull in
                // performers.
                foreach (var performer in track.Credits.Where(x => x.Type == CreditType.Performer).Select(x => x.Performer))
                    _AddPerformer(performer);
            }

            foreach (var item in works_by_id.Values)
            {
                if (item is not LibraryWork work)
                    continue;

                // Composers of every library work gathered so far become associated performers.
                foreach (var performer in work.Composers)
                    _AddPerformer(performer);
            }
        }

        // The language preferences are fixed here and not taken from the spec.
        var env = new SortEnv
        {
            OrderByLastFirstName = spec.OrderByLastFirstName,
            OrderComposersByLastFirstName = spec.OrderComposersByLastFirstName,
            LanguagePreferences = new List<string> { "en", "latn" },
            Library = library
        };

        // Rows come from the spec lists, then associated items gathered above are appended; ids
        // with no resolved item are left out.
        var tracks = new List<ISortableTrack>();
        // Rows follow the spec order. A spec entry repeated, or two entries reaching the same item
        // through its own id and a source id, gives a repeated row.
        foreach (var iid in spec.Tracks.Where(x=>x is not null).Select(x => x.TrackId))
        {
            // The cast expects every stored track object to implement ISortableTrack.
            if (tracks_by_id.TryGetValue(iid, out var item))
                tracks.Add((ISortableTrack)item);
        }

        var works = new List<ISortableWork>();
        foreach (var iid in spec.Works.Select(x => x.WorkId))
        {
            if (works_by_id.TryGetValue(iid, out var item))
                works.Add((ISortableWork)item);
        }

        var albums = new List<ISortableAlbum>();
        foreach (var iid in spec.Albums.Select(x => x.AlbumId))
        {
            if (albums_by_id.TryGetValue(iid, out var item))
                albums.Add((ISortableAlbum)item);
        }

        var performers = new List<ISortablePerformer>();
        foreach (var iid in spec.Performers.Select(x => x.PerformerId))
        {
            if (performers_by_id.TryGetValue(iid, out var item))
                performers.Add((ISortablePerformer)item);
        }

        if (!spec.DumpAll && spec.DumpAssociatedItems)
        {
            // Except returns distinct elements by default equality. An item stored under several
            // keys is appended once, and items already added from the spec are not appended again.
            tracks.AddRange(tracks_by_id.Values.Cast<ISortableTrack>().Except(tracks).ToList());
            works.AddRange(works_by_id.Values.Cast<ISortableWork>().Except(works).ToList());
            albums.AddRange(albums_by_id.Values.Cast<ISortableAlbum>().Except(albums).ToList());
            performers.AddRange(performers_by_id.Values.Cast<ISortablePerformer>().Except(performers).ToList());
        }

        // When sorting, associated items are sorted together with the spec items: tracks by title,
        // works by composer, albums by main performer name and performers by name, all ascending.
        if (!spec.PreserveOrder)
        {
            var track_comparer = ComparerFactory.CreateTrackComparer(env, (TrackOrdering.TrackTitle), OrderingDirection.Ascending);
            tracks.Sort(track_comparer);

            var works_comparer = ComparerFactory.CreateWorkComparer(env, WorkOrdering.Composer, OrderingDirection.Ascending, null);
            works.Sort(works_comparer);

            var album_comparer = ComparerFactory.CreateAlbumComparer(env, AlbumOrdering.MainPerformerName, OrderingDirection.Ascending);
            albums.Sort(album_comparer);

            var performer_comparer = ComparerFactory.CreatePerformerComparer(env, PerformerOrdering.Name, OrderingDirection.Ascending);
            performers.Sort(performer_comparer);
        }

        // Nothing resolved for any kind means no workbook is built and the callback gets null.
        if (albums.Count + tracks.Count + works.Count + performers.Count == 0)
        {
            cb.Invoke(null);
            return;
        }

        Eldelin.Debug.WriteDebug("[music/exceldump] phase 1: {0} albums {1} tracks {2} works {3} performers in {4}ms (media thread)",
            albums.Count, tracks.Count, works.Count, performers.Count, timer.ElapsedMilliseconds);
        // Restarted so the phase 2 figure counts only the sheet-writing work.
        timer.Restart();

        // The workbook is only written once and saved; this ClosedXML keeps no event tracking.
        var doc = new XLWorkbook();

        {
            // A sheet is added only for a non-empty kind, so a workbook can have one to four
            // sheets, in the order Albums, Tracks, Performers, Works.
            if (albums.Count > 0)
            {
                var sheet = doc.Worksheets.Add("Albums");
                var row = 1;
                var col = 1;

                (string Header, int Width)[] content =
                [
                    ("Album Artist", 300),
                    ("Title", 300),
                    ("Version", 100),
                    ("Type", 66),
                    ("Track Count", 68),
                    ("Max Media#", 71),
                    ("Media Count", 50),
                    ("Duration", 50),
                    ("Date", 56),
                    ("Genres", 319),
                    ("Artwork Size", 69),
                    ("External Id", 135),
                    ("Is Dup?", 55),
                    ("Is Hidden", 55),
                    ("File Format", 146),
                    ("Tags", 650)
                ];

                // Header text goes in row 1 and data starts at row 2. The width is an int divided
                // by 10 with integer division, so 68 gives 6 and 300 gives 30.
                foreach (var (header, width) in content)
                {
                    sheet.Cell(row, col).SetValue(header);
                    sheet.Column(col).Width = width / 10;
                    col += 1;
                }
                row += 1;
                col = 1;

                foreach (var album in albums)
                {
                    // An item that is neither LibraryAlbum nor MetadataAlbumLite writes nothing
                    // and does not advance the row, so the sheet has no blank line for it.
                    if (album is LibraryAlbum la)
                    {
                        sheet.Cell(row, col++).SetValue(la.PerformedBy.StripLinks());
                        sheet.Cell(row, col++).SetValue(la.Title);
                        sheet.Cell(row, col++).SetValue(la.Version);
                        sheet.Cell(row, col++).SetValue(la.Type.ToString());
                        sheet.Cell(row, col++).SetValue(la.Tracks.Count);
                        sheet.Cell(row, col++).SetValue(la.MaxMediaNumber);
                        sheet.Cell(row, col++).SetValue(la.MediaCount);
                        // Duration is the sum of the tracks' LengthSeconds, written as a number.
                        sheet.Cell(row, col++).SetValue(la.Tracks.Sum(x => x.LengthSeconds));
                        sheet.Cell(row, col++).SetValue(la.Date.HasValue ? la.Date.ToString() : "");
                        sheet.Cell(row, col++).SetValue(string.Join(", ", la.Genres.Select(x => x.Name)));
                        sheet.Cell(row, col++).SetValue(la.MainImage == null ? "None" : la.MainImage.Size.ToString());
                        // External Id shows only the first source id; an album with none gets an
                        // empty cell.
                        sheet.Cell(row, col++).SetValue(la.SourceIds.Count == 0 ? "" : _FormatId(la.SourceIds[0]));
                        sheet.Cell(row, col++).SetValue(la.IsDuplicate ? "yes" : "no");
                        sheet.Cell(row, col++).SetValue(la.IsHidden ? "yes" : "no");
                        // Each distinct track format appears once, joined with commas.
                        sheet.Cell(row, col++).SetValue(string.Join(", ", la.Tracks.Select(x => x.Format).Distinct().Select(x => TinyFileFormat.ToDisplayString(x))));
                        sheet.Cell(row, col++).SetValue(string.Join(", ", la.Tags.Select(x => x.Name)));

                        row += 1;
                        col = 1;
                    }
                    else if( album is MetadataAlbumLite ma)
                    {
                        // Metadata lites fill a subset of the columns, and each bare col increment
                        // leaves one column empty so later values stay under their headers. The
                        // empty columns are Track Count, Duration, Date, Artwork Size, External Id
                        // and File Format.
                        sheet.Cell(row, col++).SetValue(ma.PerformedBy.StripLinks());
                        sheet.Cell(row, col++).SetValue(ma.Title);
                        sheet.Cell(row, col++).SetValue(ma.Version);
                        sheet.Cell(row, col++).SetValue(ma.Type.ToString());
                        // Leaves Track Count empty.
                        col+=1;
                        sheet.Cell(row, col++).SetValue(ma.MaxMediaNumber);
                        sheet.Cell(row, col++).SetValue(ma.MediaCount);
                        // These two increments leave Duration and Date empty.
                        col += 1;
                        col += 1;
                        sheet.Cell(row, col++).SetValue(string.Join(", ", ma.Genres));
                        // These leave Artwork Size and External Id empty.
                        col += 1;
                        col += 1;
                        sheet.Cell(row, col++).SetValue(ma.IsDuplicate ? "yes" : "no");
                        sheet.Cell(row, col++).SetValue(ma.IsHidden ? "yes" : "no");
                        // Leaves File Format empty, so Tags lands in the sixteenth column.
                        col += 1;
                        sheet.Cell(row, col++).SetValue(string.Join(", ", ma.Tags.Select(x => x.Name)));
                        row += 1;
                        col = 1;
                    }
                }
            }
            
            if(tracks.Count > 0)
            {
                var sheet = doc.Worksheets.Add("Tracks");
                var row = 1;
                var col = 1;

                (string Header, int Width)[] content =
                [
                    ("Album Artist", 300),
                    ("Album", 300),
                    ("Disc#", 35),
                    ("Track#", 40),
                    ("Title", 300),
                    ("Track Artist(s)", 300),
                    ("Composer(s)", 300),
                    ("External Id", 107),
                    ("Source", 42),
                    ("Is Dup?", 50),
                    ("Is Hidden?", 50),
                    ("Tags", 260),
                    ("Path", 650)
                ];

                foreach (var (header, width) in content)
                {
                    sheet.Cell(row, col).SetValue(header);
                    sheet.Column(col).Width = width / 10;
                    col += 1;
                }
                row += 1;
                col = 1;

                foreach (var track in tracks)
                {
                                                // Rows are built only for LibraryTrack and
                                                // MetadataTrackLite; other track objects are skipped
                                                // without a row.
                                                if (track is LibraryTrack lt)
                        {
                            // Album is dereferenced without a null check, so a library track must
                            // have an album here.
                            var album_artist = lt.Album.PerformedBy.StripLinks();
                            var album = lt.Album.Title;
                            var disc = lt.MediaNumber;
                            var track_num = lt.TrackNumber;
                            var title = lt.Title;
                            // Artists and composers are joined with " / ", while tags use ", ".
                            var artists = string.Join(" / ", lt.MainPerformers.Select(x => x.Name));
                            var composers = string.Join(" / ", lt.AggregatedComposers.Select(x => x.Name));
                            var tags = string.Join(", ", lt.Tags.Select(x => x.Name));

                            sheet.Cell(row, col++).SetValue(album_artist);
                            sheet.Cell(row, col++).SetValue(album);
                            sheet.Cell(row, col++).SetValue(disc);
                            sheet.Cell(row, col++).SetValue(track_num);
                            sheet.Cell(row, col++).SetValue(title);
                            sheet.Cell(row, col++).SetValue(artists);
                            sheet.Cell(row, col++).SetValue(composers);
                            // A library track's External Id comes from its EditionId, not from its
                            // source ids as on the other sheets.
                            sheet.Cell(row, col++).SetValue(_FormatId(lt.EditionId));
                            sheet.Cell(row, col++).SetValue(lt.ContentSource.ToString());
                            sheet.Cell(row, col++).SetValue(lt.IsDuplicate ? "yes" : "no");
                            sheet.Cell(row, col++).SetValue(lt.IsHidden ? "yes" : "no");
                            sheet.Cell(row, col++).SetValue(tags);
                            // A null display path is written as an empty cell.
                            sheet.Cell(row, col++).SetValue(library.GetDisplayPath(lt) ?? "");
                            row += 1;
                            col = 1;
                        }
                        else if (track is MetadataTrackLite mt)
                        {
                            var album_artist = mt.Album.PerformedBy.StripLinks();
                            var album = mt.Album.Title;
                            var disc = mt.MediaNumber;
                            var track_num = mt.TrackNumber;
                            var title = mt.Title;
                            var tags = string.Join(", ", mt.Tags.Select(x => x.Name));

                            sheet.Cell(row, col++).SetValue(album_artist);
                            sheet.Cell(row, col++).SetValue(album);
                            sheet.Cell(row, col++).SetValue(disc);
                            sheet.Cell(row, col++).SetValue(track_num);
                            sheet.Cell(row, col++).SetValue(title);
                            // These three increments leave Track Artist(s), Composer(s) and
                            // External Id empty; Path stays empty because the row ends after Tags.
                            col += 1;
                            col += 1;
                            col += 1;
                            sheet.Cell(row, col++).SetValue(mt.ContentSource.ToString());
                            sheet.Cell(row, col++).SetValue(mt.IsDuplicate ? "yes" : "no");
                            sheet.Cell(row, col++).SetValue(mt.IsHidden ? "yes" : "no");
                            sheet.Cell(row, col++).SetValue(tags);
                            row += 1;
                            col = 1;
                        }
                }
            }

            if (performers.Count > 0)
            {
                var sheet = doc.Worksheets.Add("Performers");
                var row = 1;
                var col = 1;

                (String, int)[] content =
                [
                    ("Name", 300),
                    ("Main Album Count", 96),
                    ("Work Count", 64),
                    ("Birth Place", 209),
                    ("Death Place", 209),
                    ("Country", 185),
                    ("Birth/Formed Date", 95),
                    ("Death/Disbanded Date", 114),
                    ("Years Active", 67),
                    ("External Id", 133),
                    ("Genres", 650),
                    ("Artist Tags", 300),
                    ("Composer Tags", 300)
                ];

                // Same header and width rule as the other sheets; 650 gives a width of 65.
                foreach (var ( header,width) in content)
                {
                    sheet.Cell(row, col).SetValue(header);
                    sheet.Column(col).Width = width / 10;
                    col += 1;
                }

                row += 1;
                col = 1;

                foreach (var performer in performers)
                {
                    if (performer is LibraryPerformer lp)
                    {
                        sheet.Cell(row, col++).SetValue(lp.Name);
                        sheet.Cell(row, col++).SetValue(lp.MainPerformerAlbumCount);
                        sheet.Cell(row, col++).SetValue(lp.WorkCount);
                        // Place and country objects are written by their Name; a missing one gives
                        // an empty cell.
                        sheet.Cell(row, col++).SetValue(lp.BirthPlace == null ? "" : lp.BirthPlace.Name);
                        sheet.Cell(row, col++).SetValue(lp.DeathPlace == null ? "" : lp.DeathPlace.Name);
                        sheet.Cell(row, col++).SetValue(lp.Country == null ? "" : lp.Country.Name);
                        sheet.Cell(row, col++).SetValue(lp.BirthDate.HasValue ? lp.BirthDate.ToString() : "");
                        sheet.Cell(row, col++).SetValue(lp.DeathDate.HasValue ? lp.DeathDate.ToString() : "");
                        sheet.Cell(row, col++).SetValue(lp.YearsActive.HasValue ? lp.YearsActive.ToString() : "");
                        // External Id shows only the first source id, as on the album sheet.
                        sheet.Cell(row, col++).SetValue(lp.SourceIds.Count == 0 ? "" : _FormatId(lp.SourceIds[0]));
                        sheet.Cell(row, col++).SetValue(string.Join(", ", lp.Genres.Select(x => x.Name)));
                        sheet.Cell(row, col++).SetValue(string.Join(", ", lp.PerformerTags.Select(x => x.Name)));
                        sheet.Cell(row, col++).SetValue(string.Join(", ", lp.ComposerTags.Select(x => x.Name)));

                        row += 1;
                        col = 1;
                    }
                    else if (performer is MetadataPerformerLite mp)
                    {
                        sheet.Cell(row, col++).SetValue(mp.Name);
                        sheet.Cell(row, col++).SetValue(mp.MainPerformerAlbumCount);
                        sheet.Cell(row, col++).SetValue(mp.WorkCount);
                        // The metadata lite's places are written as given, with null turned into
                        // an empty string.
                        sheet.Cell(row, col++).SetValue(mp.BirthPlace == null ? "" : mp.BirthPlace);
                        sheet.Cell(row, col++).SetValue(mp.DeathPlace == null ? "" : mp.DeathPlace);
                        // These six increments leave Country, the two dates, Years Active,
                        // External Id and Genres empty, so the tag columns land in columns 12 and
                        // 13.
                        col+=1;
                        col+=1;
                        col+=1;
                        col+=1;
                        col+=1;
                        col += 1;
                        sheet.Cell(row, col++).SetValue(string.Join(", ", mp.PerformerTags.Select(x => x.Name)));
                        sheet.Cell(row, col++).SetValue(string.Join(", ", mp.ComposerTags.Select(x => x.Name)));

                        row += 1;
                        col = 1;
                    }
                }
            }

            if (works.Count > 0)
            {
                var sheet = doc.Worksheets.Add("Works");
                var row = 1;
                var col = 1;

                (string Header, int Width)[] content =
                [
                    ("Title", 450),
                    ("Composer(s)", 300),
                    ("Library Performances", 160),
                    ("Total Performances", 150),
                    ("Catalog #(s)", 105),
                    ("Period", 80),
                    ("Instrumentation", 130),
                    ("Form", 65),
                    ("Comp Start", 65),
                    ("Comp End", 65),
                    ("External Id", 107),
                    ("Tags", 300)
                ];

                foreach (var (header, width) in content)
                {
                    sheet.Cell(row, col).SetValue(header);
                    sheet.Column(col).Width = width / 10;
                    col += 1;
                }

                row += 1;
                col = 1;

                foreach (var work in works)
                {
                    if (work is LibraryWork lw)
                    {
                        // Total Performances for a library work comes from the fetched metadata
                        // lite. It is found by the work's own id first, then by each source id in
                        // turn, and the first hit wins.
                        WorkLite? resolved_lite = null;
                        if (!work_from_source_id.TryGetValue(work.WorkId, out resolved_lite))
                        {
                            foreach (var src_id in lw.GetSourceIds())
                            {
                                if (work_from_source_id.TryGetValue(src_id, out resolved_lite))
                                    break;
                            }
                        }

                        sheet.Cell(row, col++).SetValue(lw.Title);
                        sheet.Cell(row, col++).SetValue(string.Join(" / ", lw.Composers.Select(x => x.Name)));
                        sheet.Cell(row, col++).SetValue(lw.PerformanceCount);
                        // Blank when no fetched lite matched; the library count is in the column
                        // before.
                        sheet.Cell(row, col++).SetValue(resolved_lite != null ? resolved_lite.PerformanceCount.ToString() : "");
                        // Each catalog number is written as its system name, a space, then the
                        // number; several are joined with commas.
                        sheet.Cell(row, col++).SetValue(lw.CatalogNumbers.Length == 0 ? "" : string.Join(", ", lw.CatalogNumbers.Select(x => x.SystemName + " " + x.Number)));
                        sheet.Cell(row, col++).SetValue(lw.Period == null ? "" : lw.Period.Name);
                        // Instrumentation is shown through its summary's display string; no
                        // instrumentation gives an empty cell.
                        sheet.Cell(row, col++).SetValue(lw.Instrumentation == null ? "" : lw.Instrumentation.Summary.ToDisplayString());
                        sheet.Cell(row, col++).SetValue(lw.Form == null ? "" : lw.Form.Name);
                        sheet.Cell(row, col++).SetValue(lw.CompositionStartDate.HasValue ? lw.CompositionStartDate.ToString() : "");
                        sheet.Cell(row, col++).SetValue(lw.CompositionEndDate.HasValue ? lw.CompositionEndDate.ToString() : "");
                        sheet.Cell(row, col++).SetValue(lw.SourceIds.Count == 0 ? "" : _FormatId(lw.SourceIds[0]));
                        sheet.Cell(row, col++).SetValue(string.Join(", ", lw.Tags.Select(x => x.Name)));

                        row += 1;
                        col = 1;
                    }
                    else if (work is MetadataWorkLite mw)
                    {
                        sheet.Cell(row, col++).SetValue(mw.Title);
                        sheet.Cell(row, col++).SetValue(string.Join(" / ", mw.Composers.Select(x => x.Name)));
                        // A metadata work has no library performance count, so that column stays
                        // empty and its PerformanceCount goes under Total Performances.
                        col += 1;
                        sheet.Cell(row, col++).SetValue(mw.PerformanceCount);
                        sheet.Cell(row, col++).SetValue(mw.CatalogNumbers.Count == 0 ? "" : string.Join(", ", mw.CatalogNumbers.Select(x => x.SystemName + " " + x.Number)));
                        sheet.Cell(row, col++).SetValue(mw.Period == null ? "" : mw.Period);
                        sheet.Cell(row, col++).SetValue(mw.Instrumentation == null ? "" : mw.Instrumentation.Summary.ToDisplayString());
                        sheet.Cell(row, col++).SetValue(mw.Form == null ? "" : mw.Form);
                        // These three increments leave Comp Start, Comp End and External Id empty,
                        // so Tags lands in column 12.
                        col += 1;
                        col += 1;
                        col += 1;
                        sheet.Cell(row, col++).SetValue(string.Join(", ", mw.Tags.Select(x => x.Name)));

                        row += 1;
                        col = 1;
                    }
                }
            }
        }

        // This timing ends before the workbook is saved, so the save time is not included.
        Eldelin.Debug.WriteDebug("[music/exceldump] phase 2: {0} albums {1} tracks {2} works {3} performers in {4}ms (media thread)",
            albums.Count, tracks.Count, works.Count, performers.Count, timer.ElapsedMilliseconds);

        using var ms = new MemoryStream();
        doc.SaveAs(ms, true, false);
        // ToArray copies the stream contents, so the callback gets bytes that do not depend on the
        // stream, which is disposed when the method returns.
        var bits = ms.ToArray();

        // Called once, after every sheet has been written and saved, with the whole workbook as
        // one byte array.
        cb.Invoke(bits);
    }
}
