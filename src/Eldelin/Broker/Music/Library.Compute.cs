/*
 * Recomputes how a library's tracks are grouped into works and performances, and supplies the
 * performer-id helpers that this grouping uses. Compute walks the requested tracks album by album
 * and wraps every track of each album in a ComputeTrack. All of these share one ComputeEnv cache,
 * and each album's tracks are handed to PerformWorkPartMunge. That method either threads metadata
 * performances through, or runs WorkPartMunger and cuts the sorted tracks into runs. Each run is
 * written as a LocalPerformance attached to an existing or new LocalWork. Compute then writes back
 * the changed LocalTrack rows, flushing the database and emptying the env after every 20th album
 * and once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Audio;
using PribeNia;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Network;
using Zalsabex.Plugin;
using Zalsabex.Search.PetitSearch;
using Zalsabex.Search.Utils;
using Zalsabex.Storage;
using ZalsabexLabs.API;
using Eldelin.Broker.Api;
using Eldelin.Broker.Discovery;
using Eldelin.Msg.Metadata;
using Eldelin.Broker.Messages.Online;
using Eldelin.Broker.Topics;
using Eldelin.Metadata;
using Eldelin.Msg;
using Eldelin.Msg.Base;
using CalriRio.PlatformTools;
using Eldelin.Core.OrderedCache;
using System.Runtime;


namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        #region Clumping helpers

        /// <summary>
        /// Identity for a performer name during clumping. Two keys are equal when their
        /// DefaultMergeKey values match, so names that share a merge key resolve to one cached
        /// performer id.
        /// </summary>
        private class ClumpingPerformerKey
        {
            public readonly string Name;
            public readonly string MergeKey;

            public ClumpingPerformerKey(string name)
            {
                Name = name;
                // MergeKey alone drives GetHashCode and Equals. Name is carried so that a new
                // performer row can be created with the spelling of the key that first reached the
                // uncached path.
                MergeKey = KeyNameHelper.DefaultMergeKey(name);
            }

            public override int GetHashCode()
            {
                return MergeKey.GetHashCode();
            }

            public override bool Equals(object other)
            {
                var other_ = (ClumpingPerformerKey) other;
                return other_.MergeKey == MergeKey;
            }
        }

        /// <summary>
        /// Identity for an album during clumping. Two keys are equal when both their performer keys
        /// and their title merge keys match; Title and IsTitleReal take no part in equality or
        /// hashing.
        /// </summary>
        private class ClumpingAlbumKey
        {
            public readonly ClumpingPerformerKey PerformerKey;
            public readonly string Title;
            public readonly string MergeKey;
            public readonly bool IsTitleReal;

            public ClumpingAlbumKey(ClumpingPerformerKey performerkey, string title, bool istitlestringreal)
            {
                PerformerKey = performerkey;
                Title = title;
                IsTitleReal = istitlestringreal;
                MergeKey = KeyNameHelper.DefaultMergeKey(title);
            }

            /// <summary>
            /// Convenience overload that builds the performer key from a raw name. It yields a key
            /// equal to passing new ClumpingPerformerKey(performername) to the other constructor.
            /// </summary>
            public ClumpingAlbumKey(string performername, string title, bool istitlestringreal)
            {
                PerformerKey = new ClumpingPerformerKey(performername);
                Title = title;
                MergeKey = KeyNameHelper.DefaultMergeKey(title);
                IsTitleReal = istitlestringreal;
            }

            public override int GetHashCode()
            {
                // XOR of the title merge-key hash and the performer key hash, which is itself the
                // performer merge-key hash. This stays consistent with Equals because equal keys
                // have equal MergeKey strings on both parts.
                return MergeKey.GetHashCode() ^ PerformerKey.GetHashCode();
            }

            public override bool Equals(object other)
            {
                var other_ = (ClumpingAlbumKey)other;
                return other_.PerformerKey.Equals(PerformerKey) && other_.MergeKey == MergeKey;
            }
        }

        private Sooid _GetPerformerId(string name)
        {
            return _GetPerformerId(new ClumpingPerformerKey(name));
        }

        /// <summary>
        /// Memoizes name-to-id resolution. A cache hit by merge key returns at once. A miss runs
        /// the uncached path, which may write a performer row, and stores its id so that later
        /// calls with any name of the same merge key reuse it.
        /// </summary>
        private Sooid _GetPerformerId(ClumpingPerformerKey perf)
        {
            Sooid id;
            if (_clumping_performer_cache.TryGetValue(perf, out id))
                return id;

            id = _GetPerformerId_Uncached(perf);
            _clumping_performer_cache[perf] = id;
            return id;
        }

        #endregion

        /// <summary>
        /// Builds replay-gain data when either the track gain or the album gain is present. Peak
        /// and reference-loudness values are copied as they are, even when null. With neither gain
        /// set, the result is null.
        /// </summary>
        private MusicDb.ReplayGainData _GetReplayGainData(MusicTags tags)
        {
            // MusicTags replaygain stuff is always null or non-null together, it's assumed the SD will also
            if (tags.ReplayGainTrackGainDb != null || tags.ReplayGainAlbumGainDb != null)
            {
                return new MusicDb.ReplayGainData
                {
                    TrackGainDb = tags.ReplayGainTrackGainDb,
                    TrackPeakLinear= tags.ReplayGainTrackPeakLinear,
                    AlbumGainDb= tags.ReplayGainAlbumGainDb,
                    AlbumPeakLinear= tags.ReplayGainAlbumPeakLinear,
                    ReferenceLoudnessLUFS = tags.ReplayGainReferenceLoudnessLUFS
                };
            }

            return null;
        }

        /// <summary>
        /// Returns the Various Artists performer, creating its row on first use. The id is fixed,
        /// so repeated calls find the same row. After writing, the row is read back through
        /// GetPerformerById, and an exception is thrown if that read still finds nothing.
        /// </summary>
        public LibraryPerformer GetVariousArtists()
        {
            var varia = GetPerformerById(LibraryUtils.VariousArtistsId);
            if (varia != null)
            {
                return varia;
            }

            var perf = new MusicDb.LocalPerformer
            {
                PerformerId = LibraryUtils.VariousArtistsSooid,
                Timestamp = RealTime.UtcNow.Ticks,
                LocalMetadata = new MusicDb.LocalPerformerMetadata
                {
                    Name = VariousArtistsString,
                    IsVariousArtists = true
                }
            };
            _db.PutPerformer(perf);

            varia = GetPerformerById(LibraryUtils.VariousArtistsId);
            if (varia == null)
            {
                throw new InvalidOperationException();
            }

            return varia;
        }

        /// <summary>
        /// Uses the same create-on-demand pattern as GetVariousArtists, this time for the fixed
        /// Unknown Composer performer flagged with IsUnknownComposer.
        /// </summary>
        public LibraryPerformer GetUnknownComposer()
        {
            var comp = GetPerformerById(LibraryUtils.UnknownComposerId);
            if (comp != null)
            {
                return comp;
            }

            var perf = new MusicDb.LocalPerformer
            {
                PerformerId = LibraryUtils.UnknownComposerSooid,
                Timestamp = RealTime.UtcNow.Ticks,
                LocalMetadata = new MusicDb.LocalPerformerMetadata
                {
                    Name = "Unknown Composer",
                    IsUnknownComposer = true
                }
            };
            _db.PutPerformer(perf);

            comp = GetPerformerById(LibraryUtils.UnknownComposerId);
            if (comp == null)
            {
                throw new InvalidOperationException();
            }

            return comp;
        }

        /// <summary>
        /// Names that Munge recognizes as unknown-composer or various-artists strings map to the
        /// two fixed special performers. Any other name gets an id computed from its merge key, so
        /// the same merge key yields the same id on every call. The row is created only when no row
        /// with that id exists.
        /// </summary>
        private Sooid _GetPerformerId_Uncached(ClumpingPerformerKey perf)
        {
            // This function ensures all our VA lookups work.

            if (Munge.IsUnknownComposerString(perf.Name))
            {
                return TinySooid.Get(GetUnknownComposer().PerformerId);
            }

            if (Munge.IsVariousArtistsString(perf.Name))
            {
                return TinySooid.Get(GetVariousArtists().PerformerId);
            }

            var id = new Sooid(49, perf.MergeKey);
            PerformerLiteData existing;
            // Because history_too also counts rows held only in history, a performer id that
            // existed before is reused rather than written again.
            if (_db.TryGetValue(TinySooid.Get(id), out existing, history_too: true))
            {
                return id;
            }

            var localperf = new MusicDb.LocalPerformer
            {
                PerformerId = id,
                Timestamp = RealTime.UtcNow.Ticks,
                LocalMetadata = new MusicDb.LocalPerformerMetadata
                {
                    Name = perf.Name
                }
            };
            // The new row records the key's Name, which is the spelling of the first name that
            // reached this point for this merge key in the current cache.
            _db.PutPerformer(localperf);
            return id;
        }

        #region Computing

        private static readonly bool _trace = CommandLine.Get("clumpingtrace") != null; // Should be something, but unused right now
        /// <summary>
        /// These flags are read once when the type initializes, and each is on whenever its option
        /// appears on the command line at all. workmungetrace logs the album's tracks after
        /// WorkPartMunger runs. disableworkmunge makes PerformWorkPartMunge clear every computed
        /// part and performance and skip grouping.
        /// </summary>
        private static readonly bool _workmungetrace = CommandLine.Get("workmungetrace") != null;
        private static readonly bool _disableworkmunge = CommandLine.Get("disableworkmunge") != null;

        /// <summary>
        /// Per-run cache of performer, work and album rows keyed by long id. It is shared by all
        /// ComputeTracks of one Compute call, so each row is read from the database at most once
        /// between calls to Clear.
        /// </summary>
        public class ComputeEnv
        {
            public ComputeEnv(Library library)
            {
                Library = library;
            }
            public Library Library { get; set; }

            Dictionary<long, PerformerLiteData> performers = new Dictionary<long, PerformerLiteData>();
            Dictionary<long, WorkLiteData> works = new Dictionary<long, WorkLiteData>();
            Dictionary<long, AlbumLiteData> albums = new Dictionary<long, AlbumLiteData>();

            /// <summary>
            /// Returns a work by id, or null when the database has none. A loaded work is indexed
            /// under its own WorkId and under every SourceWorkIds entry. A later lookup by any of
            /// those ids therefore returns the same object without another database read.
            /// </summary>
            public WorkLiteData GetWorkById(long id)
            {
                WorkLiteData work;
                if (works.TryGetValue(id, out work))
                    return work;

                if (!Library.Database.TryGetValue(id, out work))
                    return null;

                works[work.WorkId] = work;
                foreach (var tid in work.SourceWorkIds)
                {
                    works[tid] = work;
                }
                return work;
            }

            /// <summary>
            /// Indexes loaded performers the same way as GetWorkById, but its database lookup
            /// includes history rows. A miss logs a warning and returns null, and every caller in
            /// this file drops null performers.
            /// </summary>
            public PerformerLiteData GetPerformerById(long id)
            {
                PerformerLiteData perf;
                if (performers.TryGetValue(id, out perf))
                    return perf;

                if (!Library.Database.TryGetValue(id, out perf, history_too: true))
                {
                    // Just like Performance data may not be computed until after
                    // a library is released. This check ensures we're holding on
                    // to references to these rows.
                    Debug.WriteWarning("[workpartmunge] ID not found during workpartmunge " + TinySooid.Get(id));
                    return null;
                }

                performers[perf.PerformerId] = perf;
                foreach (var tid in perf.SourcePerformerIds)
                {
                    performers[tid] = perf;
                }
                return perf;
            }

            /// <summary>
            /// Unlike the other lookups, a missing album is an error here. It throws
            /// InvalidOperationException, which surfaces from ComputeTrack.Album and ends the munge
            /// pass. Albums are indexed under AlbumId only.
            /// </summary>
            public AlbumLiteData GetAlbumById(long id)
            {
                AlbumLiteData album;
                if (albums.TryGetValue(id, out album))
                    return album;

                // We specifically want to hit the database here not use something cached. The consumers
                // of this are not tolerant to stale albums from caching.
                if (!Library.Database.TryGetValue(id, out album))
                {
                    throw new InvalidOperationException(string.Format("Album {0} not found", id));
                }

                albums[album.AlbumId] = album;
                return album;
            }

            // The point of this is to relase memory. We don't want to just repeatedly put into a
            // Dictionger since from my experiments it could end up just hanging on to memory.
            // But also from Testing we don't seem to trigger GC enough because of all the 
            // huge byte blocks generally attached to music rows. Call this when you use
            // one of these ComputeEnv objects so memory never gets too bloated.
            public void Clear()
            {
                // A little more specific about intent
                performers.Clear();
                // Each dictionary is emptied and then replaced with a new one, because
                // Dictionary.Clear keeps the bucket capacity the old instance had grown to.
                works.Clear();
                albums.Clear();

                performers = new Dictionary<long, PerformerLiteData>();
                works = new Dictionary<long, WorkLiteData>();
                albums = new Dictionary<long, AlbumLiteData>();
            }
        }

        /// <summary>
        /// One track as seen by the munger and the grouping pass. It wraps a TrackLiteData and
        /// resolves the album, composers and editable LocalTrack lazily through the shared
        /// ComputeEnv. It also carries the munged work, part, section and work-id values plus the
        /// IsModified and NeedsMunge flags that decide what gets written.
        /// </summary>
        public class ComputeTrack: WorkPartMunger.ITrack, IComparable<ComputeTrack>
        {
            private readonly ComputeEnv _env;
            private Sooid? _tracksooid;
            private AlbumLiteData _album;
            private List<PerformerLiteData> _composers;
            private MusicDb.LocalTrack _localtrack;

            private List<Sooid> _composerids;
            private List<CatalogNumber> _catalognumbers;

            public ComputeTrack(ComputeEnv env, TrackLiteData track)
            {
                _env = env;
                Track = track;
            }

            /// <summary>
            /// Orders tracks by media number, then track number, then track id, so sorting gives
            /// disc-and-track order with the id breaking ties. For example, disc 1 track 3 sorts
            /// before disc 2 track 1.
            /// </summary>
            public int CompareTo(ComputeTrack other)
            {
                var c = Track.MediaNumber.CompareTo(other.Track.MediaNumber);
                if (c != 0)
                    return c;

                c = Track.TrackNumber.CompareTo(other.Track.TrackNumber);
                if (c != 0)
                    return c;

                c = Track.TrackId.CompareTo(other.Track.TrackId);
                return c;
            }

            /// <summary>
            /// IsModified marks tracks whose LocalTrack Compute must write back. NeedsMunge marks
            /// tracks that the grouping pass in PerformWorkPartMunge still has to place into a
            /// performance.
            /// </summary>
            public bool IsModified { get; set; }
            public bool NeedsMunge { get; set; }

            public long TrackId
            {
                get { return Track.TrackId; }
            }

            /// <summary>
            /// Computed once from Track.TrackId and kept for later reads.
            /// </summary>
            public Sooid TrackSooid
            {
                get
                {
                    if (_tracksooid == null)
                    {
                        _tracksooid = TinySooid.Get(Track.TrackId);
                    }

                    return _tracksooid.Value;
                }
            }

            public AlbumLiteData Album
            {
                get
                {
                    if (_album == null)
                    {
                        _album = _env.GetAlbumById(Track.AlbumId);
                    }

                    return _album;
                }
            }

            /// <summary>
            /// Composers are the credits whose role is exactly "Composer", resolved through the
            /// env. Credits whose performer cannot be found are dropped. The list is built once, so
            /// later env changes do not affect it.
            /// </summary>
            public IList<PerformerLiteData> Composers
            {
                get
                {
                    if (_composers == null)
                    {
                        _composers = Track.Credits.Where(x => x.Role == "Composer")
                            .Select(x => _env.GetPerformerById(x.PerformerId))
                            .Where(x => x != null)
                            .ToList();
                    }

                    return _composers;
                }
            }

            /// <summary>
            /// Loads the editable row once, history included, and returns that same instance on
            /// every read. PerformWorkPartMunge changes it in place, and Compute writes it with
            /// PutTrack. A missing row throws InvalidOperationException, which also stops Compute.
            /// </summary>
            public MusicDb.LocalTrack LocalTrack
            {
                get
                {
                    // We can update the track and album row in conflict, this is how we skip when someone already did it first. 
                    if (_localtrack == null && !_env.Library.Database.TryGetValue(TinySooid.Get(Track.TrackId), out _localtrack, history_too: true))
                        throw new InvalidOperationException();
                    return _localtrack;
                }
            }

            public IList<Sooid> ComposerIds
            {
                get
                {
                    if (_composerids == null)
                    {
                        _composerids = Composers.Select(x => TinySooid.Get(x.PerformerId)).ToList();
                    }

                    return _composerids;
                }
            }

            /// <summary>
            /// Derived once from ComposerIds and Title through CatalogNumberMunge, so it reflects
            /// the composers as they stood on first access.
            /// </summary>
            public IList<CatalogNumber> CatalogNumbers
            {
                get
                {
                    if (_catalognumbers == null)
                    {
                        _catalognumbers = CatalogNumberMunge.Munge(ComposerIds, Title)
                            .Select(x => x.ToCatalogNumber())
                            .ToList();
                    }

                    return _catalognumbers;
                }
            }

            public TrackLiteData Track { get; private set; }
            public string Title { get { return Track.Title; } }
            /// <summary>
            /// These are the values the grouping pass reads. For tagged tracks,
            /// PerformWorkPartMunge copies them from the local tag metadata; otherwise they hold
            /// whatever was set through the ITrack interface.
            /// </summary>
            public string MungedWorkName { get; set; }
            public string MungedPartName { get; set; }
            public string MungedSectionName { get; set; }
            public string MungedWorkId { get; set; }
            public bool IsDuplicate { get; set; }
        }

        // Recomputes the given tracks album by album. Every other track of each
        // touched album is loaded too, so that work and part clumping sees the
        // whole album.
        public void Compute(IList<TrackLiteData> tracks, IDictionary<long, TrackLiteData> load_tracklitedata)
        {
            // One env serves the whole call, so rows cached for one album can serve the next until
            // the periodic Clear.
            var env = new ComputeEnv(this);
            var total_count = tracks.Count;
            // Only tracks that have a MetadataLookupStatus are computed, and total_count is used
            // only in the trace message. When none remain, nothing is loaded or flushed.
            tracks = tracks.Where(x => x.MetadataLookupStatus != null).ToList();
            Debug.WriteTrace("[library/compute] computing {0} / {1} tracks", tracks.Count, total_count);
            if (tracks.Count == 0)
                return;

            // Requested ids, used to decide which of an album's sibling tracks count as modified.
            var requested_track_ids = new HashSet<long>();
            foreach (var track in tracks)
            {
                requested_track_ids.Add(track.TrackId);
            }

            var album_count = 0;
            var seen_album_ids = new HashSet<long>();
            foreach (var track in tracks)
            {
                // The first requested track of each album drives that album. Any later requested
                // track of the same album is skipped here because it is picked up as a sibling
                // below.
                if (!seen_album_ids.Add(track.AlbumId))
                    continue;

                var album_tracks = new List<ComputeTrack>();
                var compute_track = new ComputeTrack(env, track);
                // The driving track is always marked modified. Its row is stamped with the track's
                // current compute hash and TrackComputeVersion, so the stored effective values
                // match this pass.
                compute_track.IsModified = true;
                compute_track.LocalTrack.EffectiveComputeHash = compute_track.Track.ComputeHash.ToByteArray();
                compute_track.LocalTrack.EffectiveComputeVersion = TrackComputeVersion;
                album_tracks.Add(compute_track);

                var first_track_id = track.TrackId;
                // Siblings come from load_tracklitedata when present, otherwise from the database;
                // database hits are added to load_tracklitedata for the caller. A sibling found in
                // neither place is left out of the album's munge.
                foreach (var other_track_id in Database.GetTrackIdsByAlbumId(track.AlbumId))
                {
                    if (other_track_id == first_track_id)
                        continue;

                    compute_track = null;
                    TrackLiteData other_track;
                    if (load_tracklitedata.TryGetValue(other_track_id, out other_track))
                    {
                        compute_track = new ComputeTrack(env, other_track);
                    }
                    else if (Database.TryGetValue(other_track_id, out other_track))
                    {
                        load_tracklitedata[other_track_id] = other_track;
                        compute_track = new ComputeTrack(env, other_track);
                    }

                    if (compute_track == null)
                        continue;

                    // Siblings that were also requested get the same modified flag and stamps. The
                    // rest are loaded only as context and are written only if the munge changes
                    // them.
                    if (requested_track_ids.Contains(other_track_id))
                    {
                        compute_track.IsModified = true;
                        compute_track.LocalTrack.EffectiveComputeHash = compute_track.Track.ComputeHash.ToByteArray();
                        compute_track.LocalTrack.EffectiveComputeVersion = TrackComputeVersion;
                    }
                    album_tracks.Add(compute_track);
                }

                // The munge sees every available track of the album at once, so a run of one work
                // can include tracks that were not requested.
                PerformWorkPartMunge(env, album_tracks, load_tracklitedata);

                foreach (var album_track in album_tracks)
                {
                    // Only modified tracks are written. The TrackLiteData read back after the
                    // write replaces the caller's entry, so load_tracklitedata reflects the new
                    // values.
                    if (!album_track.IsModified)
                        continue;

                    Database.PutTrack(album_track.LocalTrack);
                    TrackLiteData updated_track;
                    if (_db.TryGetValue(album_track.Track.TrackId, out updated_track))
                    {
                        load_tracklitedata[album_track.Track.TrackId] = updated_track;
                    }
                }

                // Flush and release cached rows every so often so memory stays bounded.
                if (++album_count % 20 == 0)
                {
                    // After the 20th, 40th, 60th album and so on, pending writes are flushed and
                    // the env caches are dropped. Rows needed later are simply read again.
                    _db.Flush();
                    env.Clear();
                }
            }

            // This final flush covers the albums processed since the last multiple of 20.
            _db.Flush();
        }

        // Fields
        // * Track.HasWorkPartTags
        // * Track.Album.PreferLocalPerformanceGrouping
        // * Track.Album.ClearBasePerformanceGrouping

        // Performs the work and part clumping.
        //
        // You can call this passing in multiple tracks from the same album and
        // it'll list all the clumpable musical works (e.g. track album_tracks)
        // and split them up.
        public void PerformWorkPartMunge(ComputeEnv env, List<ComputeTrack> album_tracks, IDictionary<long, TrackLiteData> load_tracklitedata)
        {
            // has_work_part_tags is true when any track has explicit work or part tags.
            // take_metadata_performance is true when any track carries a metadata performance id.
            // Together they choose between threading metadata through and running the munger.
            var has_work_part_tags = album_tracks.Any(x => x.Track.HasWorkPartTags);
            var take_metadata_performance = album_tracks.Any(x => x.Track.MetadataPerformanceId != null);

            // We will generate Performance objects in the database for metadata ones that
            // don't have corresponding ones yet. This also applies to work and part clumping results
            // We make sure all those that reference the same metaperformance use the same request performance id.
            // Even through we process as discovered in tracks.
            var reuse_performance_id = album_tracks[0].Album.PreferLocalPerformanceGrouping ?? env.Library.Settings.AlbumPreferLocalPerformanceGrouping;
            // Both grouping options come from the first track's album. The album setting overrides
            // the library setting when it is set, and a missing clear option counts as false.
            var clear_performance_overrides = album_tracks[0].Album.ClearBasePerformanceGrouping ?? false;

            // Maps metadata performance ids to the local performance ids that represent them, so
            // every track pointing at the same metadata performance ends up on one local
            // performance.
            var metaperf_to_perf_req_id = new Dictionary<Sooid, Sooid>();

            // Order matters because the grouping pass joins only adjacent tracks, so the sort
            // decides which tracks can share a run.
            album_tracks.Sort();

            // Seeds the map from the performances that tracks already point to. A PerformanceId
            // whose type is not 117, the type this method uses for new performance ids, throws.
            if (take_metadata_performance)
            {
                foreach (var t in album_tracks)
                {
                    if (t.Track.PerformanceId != null)
                    {
                        if (TinySooid.GetType(t.Track.PerformanceId.Value) != 117)
                        {
                            throw new InvalidOperationException();
                        }

                        MusicDb.LocalPerformance existing_performance;
                        if (_db.TryGetValue(TinySooid.Get(t.Track.PerformanceId.Value), out existing_performance, history_too: true))
                        {
                            if (existing_performance.MetadataPerformanceId != null)
                            {
                                metaperf_to_perf_req_id[existing_performance.MetadataPerformanceId.Value] = existing_performance.PerformanceId;
                            }
                        }
                    }
                }
            }

            // WorkPartMunger runs when no track has a metadata performance, or when some track has
            // explicit tags; otherwise metadata alone decides the grouping.
            if (!take_metadata_performance || has_work_part_tags)
            {
                if (_workmungetrace)
                {
                    Debug.WriteTrace("[workpartmunge] munging {0} tracks", album_tracks.Count);
                }
                WorkPartMunger.Munge(album_tracks);
                if (_workmungetrace)
                {
                    foreach (var t in album_tracks)
                    {
                        Debug.WriteTrace("[workpartmunge]     [{4}] {2:00}-{3:00} {0} - {1}", t.Album.Title, t.Track.Title, t.Track.MediaNumber, t.Track.TrackNumber, TinySooid.Get(t.Track.FileKey));
                    }
                }
            }

            // Normalize the per-track item
            foreach (var track in album_tracks)
            {
                // Every track starts out needing munge. A tagged track keeps that flag and takes
                // its names straight from the local tag metadata when the album prefers local
                // grouping or no metadata performances exist. Such a track skips the metadata
                // step.
                track.NeedsMunge = true;
                if (track.Track.HasWorkPartTags)
                {
                    if (reuse_performance_id || !take_metadata_performance)
                    {
                        // Tracks with explicit work/part tags take them directly.
                        track.MungedWorkName = track.LocalTrack.LocalMetadata.WorkTag;
                        track.MungedPartName = track.LocalTrack.LocalMetadata.PartTag;
                        track.MungedSectionName = track.LocalTrack.LocalMetadata.SectionTag;
                        track.MungedWorkId = track.LocalTrack.LocalMetadata.WorkIdTag;
                        continue;
                    }
                }

                if (take_metadata_performance)
                {
                    // Take whatever metadata is there and thread it through
                    Sooid? perf_id = null;
                    // With metadata performances in play, every track reaching this point leaves
                    // the grouping pass. It gets its performance from metadata, or null when it
                    // has no metadata id or that row is missing.
                    track.NeedsMunge = false;

                    if (track.Track.MetadataPerformanceId != null)
                    {
                        // The intent here is for all the metadata that uses the 
                        // same MetadataPerformanceId we're going to change to all rely
                        // on the same request performance id. Otherwise they will
                        // each get their own representative MusicDb.LocalPerformance row
                        // in the database. There is an implication that the work/part data
                        // may differ but we just go with whatever we encountered first.
                        var t = TinySooid.Get(track.Track.MetadataPerformanceId.Value);
                        Sooid found_perf_id;

                        // Example: tracks 1 and 2 both carry metadata performance M. Track 1
                        // misses the map, creates local performance R pointing at M, and stores M
                        // to R. Track 2 then finds R, so both tracks end with
                        // ComputedPerformanceId R.
                        if (metaperf_to_perf_req_id.TryGetValue(t, out found_perf_id))
                        {
                            perf_id = found_perf_id;
                        }
                        else
                        {
                            Eldelin.Msg.Metadata.Performance p;
                            // A new local row is created only when the metadata performance
                            // exists, history included. Its id uses a fresh Guid, so it differs
                            // between runs unless the map was seeded from an existing track.
                            if (_db.TryGetValue(t, out p, history_too: true))
                            {
                                // Create
                                var req_sooid = new Sooid(117, Guid.NewGuid());
                                var perf = new MusicDb.LocalPerformance
                                {
                                    PerformanceId = req_sooid,
                                    Timestamp = DateTime.UtcNow.Ticks,
                                    MetadataPerformanceId = t
                                };
                                UpdatePerformance(perf);
                                perf_id = req_sooid;
                                metaperf_to_perf_req_id[t] = perf_id.Value;
                            }
                            else
                            {
                                Debug.WriteWarning("[workpartmunge] ignoring missing metaperformance {0}", t);
                            }
                        }
                    }

                    // We're just doing ComputedPerformanceId here, not LocalPerformanceId
                    if (!(track.LocalTrack.MungedPartName == null && track.LocalTrack.ComputedPerformanceId == perf_id))
                    {
                        // Reached only on a change. Part and section names are cleared, the
                        // performance id is set, and IsModified is raised so that Compute stores
                        // the row.
                        track.LocalTrack.MungedPartName = null;
                        track.LocalTrack.MungedSectionName = null;
                        track.LocalTrack.ComputedPerformanceId = perf_id;
                        track.IsModified = true;
                    }
                }
            }

            // Clear when the album asks for it, or when work munging is disabled
            if (clear_performance_overrides || _disableworkmunge)
            {
                // This runs after the metadata step and before grouping. Every track therefore
                // ends with no part, section or computed performance, including ids just assigned
                // from metadata, and grouping never runs.
                foreach (var track in album_tracks)
                {
                    if (!(track.LocalTrack.MungedPartName == null && track.LocalTrack.ComputedPerformanceId == null))
                    {
                        track.LocalTrack.MungedPartName = null;
                        track.LocalTrack.MungedSectionName = null;
                        track.LocalTrack.ComputedPerformanceId = null;
                        track.IsModified = true;
                    }
                }
                return;
            }

            // Now do the work/part extraction logic. This reduces tracks
            // into sequences that share the extracted work title. Each
            // sequence is flushed into a performance attached to a matching
            // or newly created work. Tracks already handled by metadata
            // don't end up in this pass.

            string extracted_title = null;
            // Shared state of the current run: the title, composers and tracks that the loop below
            // accumulates and flush consumes.
            IList<PerformerLiteData> track_composers = null;
            var performance_tracks = new List<ComputeTrack>();

            // Turns the current run into at most one performance, then leaves an empty run for the
            // next track.
            Action flush = () =>
            {
                // The run is copied and the shared state reset first, so every early return below
                // still leaves the next run empty.
                var tracks = performance_tracks.ToList();
                var title = extracted_title;
                var composers = track_composers;

                performance_tracks.Clear();
                track_composers = null;
                extracted_title = null;

                if (tracks.Count == 0)
                    return;

                // A run with a blank title, or a lone track without usable composers, gets no
                // performance; its part, section and performance id are cleared instead. For
                // example, a single track whose only composer credit is Various Artists ends with
                // a null ComputedPerformanceId.
                if ((tracks.Count == 1 && composers.Count == 0) || string.IsNullOrWhiteSpace(title))
                {
                    foreach (var track in tracks)
                    {
                        if (!(track.LocalTrack.MungedPartName == null && track.LocalTrack.ComputedPerformanceId == null))
                        {
                            track.LocalTrack.MungedPartName = null;
                            track.LocalTrack.MungedSectionName = null;
                            track.LocalTrack.ComputedPerformanceId = null;
                            track.IsModified = true;
                        }
                    }

                    // this track is by itself, so no extraction is needed
                    return;
                }

                // The performance id is derived from the run's tracks by
                // LibraryUtils.GeneratePerformanceId.
                var current_performance_id = LibraryUtils.GeneratePerformanceId(tracks);

                // "Is there a work that relates to this work by a match singly or at all on the merge key and at least one composer from our list?"
                var expected_work_merge_key = KeyNameHelper.DefaultWorkMergeKey(title);

                Sooid? reuse_work_id = null;
                // Reuses the first work with the same work merge key that shares at least one
                // composer with the run, skipping works that cannot be loaded. A run with no
                // composers can never match, so it always gets a new work.
                foreach (var work_id in _db.GetWorkIdsByMergeKey(expected_work_merge_key))
                {
                    var work_tid = TinySooid.Get(work_id);
                    var work = env.GetWorkById(work_tid);
                    if (work != null)
                    {
                        var other_work_matches_composers = work.ComposerIds.Select(x => env.GetPerformerById(x))
                            .Where(x => x != null).ToList();

                        int shared_composers = 0;
                        foreach (var composer in composers)
                        {
                            foreach (var match in other_work_matches_composers)
                            {
                                if (composer.PerformerId == match.PerformerId)
                                {
                                    shared_composers++;
                                }
                            }
                        }

                        if (shared_composers != 0)
                        {
                            // The existing other work matches one of the composers of the new work.
                            reuse_work_id = work_id;
                            break;
                        }
                    }
                }

                // When nothing matches, a new work is created with a fresh Guid id, the run's
                // title, and the run's distinct composer ids, or the Unknown Composer performer
                // when the run has no composers.
                if (reuse_work_id == null)
                {
                    // Always output a work name on each performance though

                    var localwork = new MusicDb.LocalWork
                    {
                        WorkId = new Sooid(116, Guid.NewGuid()),
                        Timestamp = DateTime.UtcNow.Ticks,
                        LocalMetadata = new MusicDb.LocalWorkMetadata
                        {
                            Title = title,
                            ComposerIds = composers.Count != 0 ? composers.Select(x => TinySooid.Get(x.PerformerId)).Distinct().ToList() : new[] { _GetPerformerId(new ClumpingPerformerKey("Unknown Composer")) }.ToList()
                        }
                    };
                    reuse_work_id = localwork.WorkId;
                    UpdateWork(localwork);
                }

                // The performance is written under the generated id and points at the chosen or
                // new work.
                var perf = new MusicDb.LocalPerformance
                {
                    PerformanceId = current_performance_id,
                    Timestamp = DateTime.UtcNow.Ticks,
                    LocalMetadata = new MusicDb.LocalPerformanceMetadata
                    {
                        WorkId = reuse_work_id.Value
                    },
                };
                UpdatePerformance(perf);

                // Tracks that already hold the same part, section and performance id stay
                // unmarked, so a rerun that yields the same grouping writes nothing for them.
                foreach (var track in tracks)
                {
                    var tdb = track.LocalTrack;
                    if (tdb.MungedPartName == track.MungedPartName &&
                        tdb.MungedSectionName == track.MungedSectionName &&
                        tdb.ComputedPerformanceId == current_performance_id)
                        continue;
                    tdb.MungedPartName = track.MungedPartName;
                    tdb.MungedSectionName = track.MungedSectionName;
                    tdb.ComputedPerformanceId = current_performance_id;
                    track.IsModified = true;
                }
            };

            // Simplification
            var album_has_album_releasetype = album_tracks.Any(x => x.Album.Type == Eldelin.Broker.Api.AlbumType.Album);

            // To keep all the titles in sync, we do this little step:
            // We do not sync composers though, for various artists mashups that actually just makes
            // things worse.
            string current_work_id = null;
            // Groups the sorted tracks that still need munging; album_has_album_releasetype is
            // true when any track's album type is Album. A track lacking a work or part name, or
            // any track on such an album, becomes a performance of its own. Other tracks extend
            // the current run until the work name or work id changes, and a final flush after the
            // loop writes the last run. Example: work names X, X, Y with null work ids give one
            // run of two X tracks and one run of one Y track.
            foreach (var track in album_tracks)
            {
                if (track.NeedsMunge)
                {
                    if ((track.MungedWorkName == null || track.MungedPartName == null) || album_has_album_releasetype)
                    {
                        // Terminate any in progress performance
                        flush();
                        // This track becomes a performance of its own.
                        extracted_title = track.MungedWorkName ?? track.Title;
                        // Unknown Composer and Various Artists are excluded, so they neither
                        // satisfy the lone-track check nor take part in matching an existing work.
                        track_composers = track.Composers.Where(x => !x.IsUnknownComposer && !x.IsVariousArtists).ToList();
                        performance_tracks.Add(track);
                        flush();
                    }
                    else
                    {
                        // Output on title change in order to start a new work & part, because that's what we have to do.
                        // This also separates album tracks into performances always.
                        if (track.MungedWorkName != extracted_title)
                        {
                            flush();
                        }
                        // So long as locality has been maintained between metadata-cued work/part boundaries we can use
                        // a traditional type of work id cue. 
                        if (track.MungedWorkId != current_work_id)
                        {
                            // A change of work id splits the run even when the work name stays the
                            // same.
                            flush();
                        }
                        performance_tracks.Add(track);
                        extracted_title = track.MungedWorkName;
                        // Each track replaces track_composers, so a run's composers are those of
                        // its last track.
                        track_composers = track.Composers.Where(x => !x.IsUnknownComposer && !x.IsVariousArtists).ToList();
                        current_work_id = track.MungedWorkId;
                    }
                }
            }

            // Ammend the output with the last queued track, flushing our contents.
            flush();
        }
        #endregion
    }
}
