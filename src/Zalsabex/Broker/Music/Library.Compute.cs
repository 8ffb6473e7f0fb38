/*
 * Recomputes derived work, part and performance grouping for changed tracks and writes the results
 * back to the music database. Compute keeps only tracks that have a metadata lookup status and
 * handles each album once. For each album it loads the album's other tracks and passes the whole
 * set to PerformWorkPartMunge, which groups tracks into works and performances on the tracks'
 * local records. Performer ids are derived from normalized merge keys, memoized in
 * _clumping_performer_cache, and created in the database on first use. ComputeEnv is a per-batch
 * read cache of works, performers and albums, and ComputeTrack lazily loads per-track data through
 * it for WorkPartMunger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;
using PribeNia;
using Zalsabex.Http;
using Zalsabex.Metadata;
using Zalsabex.Storage;
using Eldelin;

namespace Zalsabex.Broker.Music
{
    public partial class Library
    {
        /// <summary>
        /// Wraps the raw name in a key so the lookup goes through the merge-key cache rather than
        /// comparing names directly.
        /// </summary>
        private Sooid _GetPerformerId (string name)
        {
            return _GetPerformerId (new ClumpingPerformerKey (name));
        }

        /// <summary>
        /// Memoizes ids per key; because keys compare only by MergeKey, names that normalize to the
        /// same merge key share one cached id. Results for the Unknown Composer and Various Artists
        /// strings are cached as well.
        /// </summary>
        private Sooid _GetPerformerId (ClumpingPerformerKey perf)
        {
            Sooid cached;
            if (_clumping_performer_cache.TryGetValue (perf, out cached))
            {
                return cached;
            }

            Sooid sooid = _GetPerformerId_Uncached (perf);
            _clumping_performer_cache [perf] = sooid;

            return sooid;
        }

        /// <summary>
        /// Clears album title and release date tags on every track when they agree across all
        /// tracks, and keeps them on all tracks when at least one differs. Example: three tracks
        /// tagged album "X" with no date give one distinct title and one distinct date, so all are
        /// cleared; a fourth track tagged "Y" makes the album mixed and all tags stay.
        /// </summary>
        private static void _SuppressUniformTrackTags (List<MusicDb.LocalTrack> localtracks)
        {
            // Tracks whose LocalMetadata is null are dropped here, so they neither count towards
            // the comparison nor get cleared.
            var tracklocalmetadata = localtracks.Select (x => x.LocalMetadata).Where(x=> x!=null ).ToList();

            // With zero or one metadata entry there is nothing to compare, so the tags are cleared
            // outright; for zero entries this does nothing.
            if (tracklocalmetadata.Count < 2)
            {
                _ClearTrackTags(tracklocalmetadata);
                return;
            }

            bool mixedAlbum = tracklocalmetadata.Select(x => x.AlbumTitleTag).Distinct().Count() > 1;
            // Dates are compared by their string form. A missing date becomes null and counts as
            // its own distinct value, so one dated and one undated track count as mixed; the same
            // holds for null album titles.
            bool mixedDate = tracklocalmetadata.Select(x => x.ReleaseDateTag?.ToString()).Distinct().Count () > 1;

            if (!mixedAlbum && !mixedDate)
            {
                _ClearTrackTags(tracklocalmetadata);
            }
        }

        /// <summary>
        /// Sets both tags to null on each metadata object in the list.
        /// </summary>
        private static void _ClearTrackTags(List<MusicDb.LocalTrackMetadata> meta)
        {
            foreach (var m in meta)
            {
                m.AlbumTitleTag = null;
                m.ReleaseDateTag = null;
            }
        }

        /// <summary>
        /// Builds replay-gain data only when a track or album gain is present. Peaks and reference
        /// loudness are copied alongside but cannot trigger creation on their own. Returns null
        /// otherwise.
        /// </summary>
        private MusicDb.ReplayGainData _GetReplayGainData (MusicTags tags)
        {
            if (tags.ReplayGainTrackGainDb != null || tags.ReplayGainAlbumGainDb != null)
            {
                return new MusicDb.ReplayGainData
                {
                    TrackGainDb = tags.ReplayGainTrackGainDb,
                    TrackPeakLinear = tags.ReplayGainTrackPeakLinear,
                    AlbumGainDb = tags.ReplayGainAlbumGainDb,
                    AlbumPeakLinear = tags.ReplayGainAlbumPeakLinear,
                    ReferenceLoudnessLUFS = tags.ReplayGainReferenceLoudnessLUFS
                };
            }
            return null;
        }

        /// <summary>
        /// On when the "clumpingtrace" command-line option is present; it is read once, when the
        /// type is initialized.
        /// </summary>
        private static bool _trace = CommandLine.Get ("clumpingtrace") != null;

        /// <summary>
        /// Cache key for performers. Hashing and equality use only MergeKey, so different spellings
        /// with the same merge key are the same key, while Name keeps the spelling it was built
        /// from.
        /// </summary>
        private class ClumpingPerformerKey
        {
            public readonly string Name;
            public readonly string MergeKey;

            public ClumpingPerformerKey (string name)
            {
                Name = name;
                MergeKey = KeyNameHelper.DefaultMergeKey (name);
            }

            public override int GetHashCode ()
            {
                return MergeKey.GetHashCode ();
            }

            public override bool Equals (object other)
            {
                return ((ClumpingPerformerKey) other).MergeKey == MergeKey;
            }
        }

        /// <summary>
        /// Album key: two keys are equal when both the performer merge keys and the title merge
        /// keys match. Title and IsTitleReal are carried along but play no part in equality or
        /// hashing.
        /// </summary>
        private class ClumpingAlbumKey
        {
            public readonly ClumpingPerformerKey PerformerKey;
            public readonly string Title;
            public readonly string MergeKey;

            public readonly bool IsTitleReal;
            
            public ClumpingAlbumKey(ClumpingPerformerKey performerkey, string title, bool istitlestringreal )
            {
                PerformerKey = performerkey;
                Title = title;
                IsTitleReal = istitlestringreal;
                MergeKey = KeyNameHelper.DefaultMergeKey (title);
            }

            /// <summary>
            /// Same as the other constructor, but builds the performer key from a raw performer
            /// name.
            /// </summary>
            public ClumpingAlbumKey (string performername, string title, bool istitlestringreal)
            {
                PerformerKey = new ClumpingPerformerKey (performername);
                Title = title;
                MergeKey = KeyNameHelper.DefaultMergeKey (title);
                IsTitleReal = istitlestringreal;
            }

            public override int GetHashCode ()
            {
                // Combines the title merge-key hash and the performer-key hash with XOR, matching
                // the two fields that Equals compares.
                return MergeKey.GetHashCode () ^ PerformerKey.GetHashCode ();
            }

            public override bool Equals (object other)
            {
                ClumpingAlbumKey o = (ClumpingAlbumKey) other;
                return o.PerformerKey.Equals (PerformerKey) && o.MergeKey == MergeKey;
            }
        }

        /// <summary>
        /// Returns the Various Artists performer under its fixed id, writing a new record on first
        /// use. It then reads the record back so the caller gets the library's view, and throws if
        /// the read still finds nothing.
        /// </summary>
        public LibraryPerformer GetVariousArtists ()
        {
            LibraryPerformer existing = GetPerformerById (LibraryUtils.VariousArtistsId);
            if (existing != null)
            {
                return existing;
            }
            MusicDb.LocalPerformer performer = new MusicDb.LocalPerformer
            {
                PerformerId = LibraryUtils.VariousArtistsSooid,
                Timestamp = RealTime.UtcNow.Ticks,
                LocalMetadata = new MusicDb.LocalPerformerMetadata
                {
                    Name = VariousArtistsString,
                    IsVariousArtists = true,
                },
            };
            _db.PutPerformer (performer);
            existing = GetPerformerById (LibraryUtils.VariousArtistsId);
            if (existing == null)
            {
                throw new InvalidOperationException();
            }
            return existing;
        }

        /// <summary>
        /// Same pattern as GetVariousArtists, for the fixed Unknown Composer record.
        /// </summary>
        public LibraryPerformer GetUnknownComposer ()
        {
            LibraryPerformer existing = GetPerformerById (LibraryUtils.UnknownComposerId);
            if (existing != null)
            {
                return existing;
            }
            MusicDb.LocalPerformer performer = new MusicDb.LocalPerformer
            {
                PerformerId = LibraryUtils.UnknownComposerSooid,
                Timestamp = RealTime.UtcNow.Ticks,
                LocalMetadata = new MusicDb.LocalPerformerMetadata
                {
                    Name = "Unknown Composer",
                    IsUnknownComposer = true,
                },
            };
            _db.PutPerformer (performer);
            existing = GetPerformerById (LibraryUtils.UnknownComposerId);
            if (existing == null)
            {
                throw new InvalidOperationException();
            }
            return existing;
        }

        /// <summary>
        /// Special composer and artist strings map to the fixed records. Any other name gets an id
        /// built from type byte '1' and the merge key, so equal merge keys always yield the same
        /// id. The performer record is written only when no record with that id exists yet.
        /// </summary>
        private Sooid _GetPerformerId_Uncached (ClumpingPerformerKey perf)
        {
            if (Munge.IsUnknownComposerString (perf.Name))
            {
                return TinySooid.Get (GetUnknownComposer ().PerformerId);
            }

            if (Munge.IsVariousArtistsString (perf.Name))
            {
                return TinySooid.Get (GetVariousArtists().PerformerId);
            }

            Sooid sooid = new Sooid ((byte) '1', perf.MergeKey);
            long tinysooid = TinySooid.Get (sooid);

            PerformerLiteData potential_sauce;
            // A hit means the performer already exists, so nothing is written and the existing
            // record keeps its stored name.
            if (_db.TryGetValue (tinysooid, out potential_sauce, true))
            {
                return sooid;
            }

            // The new record takes the Name from the key that first reached this path, since later
            // keys with the same merge key are served from the cache.
            MusicDb.LocalPerformer performer = new MusicDb.LocalPerformer
                {
                    PerformerId = sooid,
                    Timestamp = RealTime.UtcNow.Ticks,
                    LocalMetadata = new MusicDb.LocalPerformerMetadata
                    {
                        Name = perf.Name,
                    },
                };
            _db.PutPerformer (performer);
            return sooid;
        }

        /// <summary>
        /// load_tracklitedata is both read and filled here. Tracks loaded from the database are
        /// added to it, and entries for written tracks are replaced with freshly read data, so the
        /// caller's dictionary reflects the results.
        /// </summary>
        public void Compute (IList<TrackLiteData> tracks, IDictionary<long, TrackLiteData> load_tracklitedata)
        {
            ComputeEnv env = new ComputeEnv (this);

            int incomingcount = tracks.Count;

            // Tracks without a metadata lookup status are skipped; both counts are logged below.
            tracks = tracks.Where (x => x.MetadataLookupStatus != null).ToList();

            Debug.WriteTrace ("[library/compute] computing {0} / {1} tracks", tracks.Count, incomingcount);

            if (tracks.Count == 0)
            {
                return;
            }

            // Set for fast changed checks
            var modifiedTracks = new HashSet<long> ();
            // Used to tell whether an album sibling loaded from the database is also one of the
            // incoming tracks.
            foreach (var modifiedTrack in tracks)
            {
                modifiedTracks.Add (modifiedTrack.TrackId);
            }

            // Counts distinct albums processed, to pace the flushes below.
            int progressDistinct = 0;
            // Set to detect groups of tracks associated with one album.
            HashSet<long> unseenAlbums = new HashSet<long>();
            foreach (var modifiedTrack in tracks)
            {
                // Only the first incoming track of each album starts work; the album's other
                // incoming tracks are reached through the album's track id list instead.
                if (unseenAlbums.Add (modifiedTrack.AlbumId))
                {
                    List<ComputeTrack> album_tracks = new List<ComputeTrack>();

                    // Stamps the track's current compute hash and TrackComputeVersion on its local
                    // record before grouping.
                    var track = new ComputeTrack(env, modifiedTrack);
                    track.IsModified = true;
                    track.LocalTrack.EffectiveComputeHash = track.Track.ComputeHash.ToByteArray();
                    track.LocalTrack.EffectiveComputeVersion = TrackComputeVersion;
                    album_tracks.Add(track);

                    // The first track is already in album_tracks, so it is skipped in the loop
                    // below to avoid adding it twice.
                    long album_firsttrackid = modifiedTrack.TrackId;

                    // Add previously known tracks.
                    var all_album_related_tracks = Database.GetTrackIdsByAlbumId(modifiedTrack.AlbumId);
                    foreach (var otherTrackId in all_album_related_tracks)
                    {
                        if (otherTrackId != album_firsttrackid)
                        {
                            track = null;
                            TrackLiteData otherTrack;

                            // The caller's dictionary is tried first, then the database, whose
                            // hits are cached. A track id found in neither is skipped.
                            if (load_tracklitedata.TryGetValue (otherTrackId, out otherTrack))
                            {
                                track = new ComputeTrack(env, otherTrack);
                            } 
                            else if (Database.TryGetValue(otherTrackId, out otherTrack))
                            {
                                load_tracklitedata[otherTrackId] = otherTrack;
                                track = new ComputeTrack(env, otherTrack);
                            }

                            if (track != null)
                            {
                                // Siblings that are also incoming tracks are stamped and flagged
                                // like the first one. Other siblings only give context for
                                // grouping and are written only if the munge changes them.
                                if (modifiedTracks.Contains(otherTrackId))
                                {
                                    track.IsModified = true;
                                    track.LocalTrack.EffectiveComputeHash = track.Track.ComputeHash.ToByteArray();
                                    track.LocalTrack.EffectiveComputeVersion = TrackComputeVersion;
                                }

                                album_tracks.Add(track);
                            }
                        }
                    }

                    // Grouping may set IsModified on further tracks whose munged fields or
                    // performance id change.
                    PerformWorkPartMunge(env, album_tracks, load_tracklitedata);

                    foreach (var track1 in album_tracks)
                    {
                        if (track1.IsModified)
                        {
                            // Only modified tracks are written, and their lite data is then
                            // re-read so the cache holds the updated values.
                            Database.PutTrack (track1.LocalTrack);
                            TrackLiteData ltd;
                            if (_db.TryGetValue (track1.Track.TrackId, out ltd))
                            {
                                load_tracklitedata[track1.Track.TrackId] = ltd;
                            }
                        }
                    }
                    // Every 20th distinct album flushes the database and empties the env caches to
                    // bound memory. With 45 albums, flushes happen after the 20th and 40th albums,
                    // and the final flush below covers the rest.
                    if (++progressDistinct % 20 == 0)
                    {
                        _db.Flush();
                        env.Clear();
                    }
                }
            }
            _db.Flush();
        }

        private static readonly char[] _directory_separators = { '/', '\\' };

        /// <summary>
        /// Per-batch read cache. Works and performers are also stored under each of their source
        /// ids, so looking up an id that has been merged away returns the surviving entity.
        /// </summary>
        public class ComputeEnv
        {
            private Dictionary<long, PerformerLiteData> performers = new Dictionary<long, PerformerLiteData>();
            private Dictionary<long, WorkLiteData> works = new Dictionary<long, WorkLiteData>();
            private Dictionary<long, AlbumLiteData> albums = new Dictionary<long, AlbumLiteData>();

            public ComputeEnv(Library library)
            {
                Library = library;
            }

            public Library Library
            {
                get; set;
            }

            /// <summary>
            /// Returns null when the work is absent. Misses are not cached, so a repeated lookup
            /// queries the database again.
            /// </summary>
            public WorkLiteData GetWorkById(long id)
            {
                WorkLiteData work;
                if (works.TryGetValue(id, out work))
                {
                    return work;
                }
                if (!Library.Database.TryGetValue(id, out work))
                {
                    return null;
                }
                // Link source ids to the found entity
                works[work.WorkId] = work;
                foreach (var sourceWorkId in work.SourceWorkIds)
                {
                    works[sourceWorkId] = work;
                }
                return work;
            }

            /// <summary>
            /// Unlike albums, a missing performer yields null with a warning rather than an
            /// exception, so callers filter nulls out.
            /// </summary>
            public PerformerLiteData GetPerformerById(long id)
            {
                PerformerLiteData performer;
                if (performers.TryGetValue(id, out performer))
                {
                    return performer;
                }
                if (!Library.Database.TryGetValue(id, out performer, true /* Its possible to delete performers through merge operations, and we need to not assert when this happens */))
                {
                    Debug.WriteWarning("[workpartmunge] ID not found during workpartmunge " + TinySooid.Get(id));
                    //There have been crashes in the field because of a null pointer exception in PerformerId,
                    //Don't crash, return null
                    return null;
                }
                performers[performer.PerformerId] = performer;
                foreach (var sourcePerformerId in performer.SourcePerformerIds)
                {
                    performers[sourcePerformerId] = performer;
                }
                return performer;
            }

            // Expects the Id to be found.
            public AlbumLiteData GetAlbumById(long id)
            {
                // Throws InvalidOperationException when the album is absent. Albums are indexed
                // only by their own id.
                AlbumLiteData album;
                if (albums.TryGetValue(id, out album))
                {
                    return album;
                }
                if (!Library.Database.TryGetValue(id, out album))
                {
                    throw new InvalidOperationException(string.Format("Album {0} not found", id));
                }
                albums[album.AlbumId] = album;
                return album;
            }

            /// <summary>
            /// Empties the dictionaries and then replaces them with new instances.
            /// </summary>
            public void Clear()
            {
                performers.Clear();
                works.Clear();
                albums.Clear();

                // The old dictionaries may take an arbitrary number of generations to finalize so the memory space can be reused,.
                performers = new Dictionary<long, PerformerLiteData>();
                works = new Dictionary<long, WorkLiteData>();
                albums = new Dictionary<long, AlbumLiteData>();
            }
        }

        /// <summary>
        /// Adapter handing one track to WorkPartMunger. Album, composers, local record, composer
        /// ids and catalog numbers are each loaded on first access and then kept.
        /// </summary>
        public class ComputeTrack : WorkPartMunger.ITrack, IComparable<ComputeTrack>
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
            /// Orders by media number, then track number, then track id as a tiebreaker, so the
            /// order is total. Example: disc 1 track 2 comes before disc 2 track 1, and two tracks
            /// with equal numbers are ordered by the lower id.
            /// </summary>
            public int CompareTo(ComputeTrack other)
            {
                int result = Track.MediaNumber.CompareTo(other.Track.MediaNumber);
                if (result != 0)
                {
                    return result;
                }
                result = Track.TrackNumber.CompareTo(other.Track.TrackNumber);
                if (result != 0)
                {
                    return result;
                }
                return Track.TrackId.CompareTo(other.Track.TrackId);
            }

            public bool IsModified { get; set; }

            /// <summary>
            /// Set by PerformWorkPartMunge; tracks with this false are passed over by its grouping
            /// loop.
            /// </summary>
            public bool NeedsMunge { get; set; }

            public long TrackId
            {
                get { return Track.TrackId; }
            }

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
                    // Resolved through the env cache and throws if the album does not exist.
                    if (_album == null)
                    {
                        _album = _env.GetAlbumById(Track.AlbumId);
                    }
                    return _album;
                }
            }

            public IList<PerformerLiteData> Composers
            {
                get
                {
                    // Keeps only credits with the role "Composer" and resolves them through the
                    // env. Missing performers are dropped, so the list can be shorter than the
                    // credit list, and merged ids resolve to the surviving performer.
                    if (_composers == null)
                    {
                        _composers = Track.Credits
                            .Where(x => x.Role == "Composer")
                            .Select(x => _env.GetPerformerById(x.PerformerId))
                            .Where(x => x != null)
                            .ToList();
                    }
                    return _composers;
                }
            }

            public MusicDb.LocalTrack LocalTrack
            {
                get
                {
                    // Loaded once and then reused, so every change the munge makes lands on the
                    // same object that Compute later writes. Throws if the local track record is
                    // missing.
                    if (_localtrack == null && !_env.Library.Database.TryGetValue(TinySooid.Get(Track.TrackId), out _localtrack, true))
                    {
                        throw new InvalidOperationException();
                    }
                    return _localtrack;
                }
            }

            public IList<Sooid> ComposerIds
            {
                get
                {
                    if (_composerids == null)
                    {
                        // Same order as Composers, converted to full ids.
                        _composerids = Composers.Select(x => TinySooid.Get(x.PerformerId)).ToList();
                    }
                    return _composerids;
                }
            }

            public IList<CatalogNumber> CatalogNumbers
            {
                get
                {
                    if (_catalognumbers == null)
                    {
                        // Derived from the composer ids and the track title only; the two other
                        // inputs are passed as null.
                        _catalognumbers = CatalogNumberMunge.Munge(ComposerIds, Title, null, null)
                            .Select(x => x.ToCatalogNumber())
                            .ToList();
                    }
                    return _catalognumbers;
                }
            }

            public TrackLiteData Track { get; private set; }

            public string Title
            {
                get { return Track.Title; }
            }

            /// <summary>
            /// The munged names and work id are read by the grouping loop in PerformWorkPartMunge,
            /// which fills them from the local tags for tracks that keep their tagged grouping.
            /// </summary>
            public string MungedWorkName { get; set; }

            public string MungedPartName { get; set; }

            public string MungedSectionName { get; set; }

            public string MungedWorkId { get; set; }

            public bool IsDuplicate { get; set; }
        }

        /// <summary>
        /// Both options are read once from the command line: one enables grouping traces, the other
        /// skips performance grouping entirely.
        /// </summary>
        private static bool _workmungetrace = CommandLine.Get("workmungetrace") != null;
        private static bool _disableworkmunge = CommandLine.Get("disableworkmunge") != null;

        /// <summary>
        /// Assigns munged part and section names and a computed performance id to each track of one
        /// album. Tracks follow one of three routes: local work and part tags, a linked metadata
        /// performance, or grouping runs of tracks into works and performances. Changes are made on
        /// LocalTrack, and a track is flagged IsModified only when a value actually changes.
        /// </summary>
        public void PerformWorkPartMunge(ComputeEnv env, List<ComputeTrack> album_tracks, IDictionary<long, TrackLiteData> load_tracklitedata)
        {
            bool hasWorkTags = album_tracks.Any(x => x.Track.HasWorkPartTags);
            
            // Several old cut down canned performances are missing work/part tags, but have composers and canned performances
            bool hasMetadataPerformance = album_tracks.Any(x => x.Track.MetadataPerformanceId != null);

            // An album-level setting overrides the library default. The first track stands for the
            // album, since Compute groups tracks by album id and always passes at least one track.
            bool preferLocalGrouping = album_tracks[0].Album.PreferLocalPerformanceGrouping ?? env.Library.Settings.AlbumPreferLocalPerformanceGrouping;
            // A null setting counts as false.
            bool disableUnseenWorkMunge = album_tracks[0].Album.ClearBasePerformanceGrouping.GetValueOrDefault();

            Dictionary<Sooid, Sooid> metaPerformanceMap = new Dictionary<Sooid, Sooid>();

            // Sorts in place into disc and track order, so the grouping below sees consecutive
            // tracks in play order.
            album_tracks.Sort();

            // Maps each metadata performance already linked to a local performance, so tracks of
            // the same metadata performance reuse one local performance instead of creating
            // another.
            if (hasMetadataPerformance)
            {
                foreach (var track in album_tracks)
                {
                    if (track.Track.PerformanceId != null)
                    {
                        // Local performance ids are expected to carry type 'u'; any other type
                        // throws.
                        if (TinySooid.GetType(track.Track.PerformanceId.Value) != 'u')
                        {
                            throw new InvalidOperationException();
                        }
                        MusicDb.LocalPerformance lperf;
                        if (_db.TryGetValue(TinySooid.Get(track.Track.PerformanceId.Value), out lperf, true))
                        {
                            if (lperf.MetadataPerformanceId != null)
                            {
                                metaPerformanceMap[lperf.MetadataPerformanceId.Value] = lperf.PerformanceId;
                            }
                        }
                    }
                }
            }

            // The munger runs unless the album relies on metadata performances and has no work or
            // part tags.
            if (!hasMetadataPerformance || hasWorkTags)
            {
                if (_workmungetrace)
                {
                    Debug.WriteTrace("[workpartmunge] munging {0} tracks", album_tracks.Count);
                }
                WorkPartMunger.Munge(album_tracks);
                if (_workmungetrace)
                {
                    foreach (ComputeTrack track in album_tracks)
                    {
                        Debug.WriteTrace("[workpartmunge]     [{4}] {2:00}-{3:00} {0} - {1}", track.Album.Title, track.Track.Title, track.Track.MediaNumber, track.Track.TrackNumber, TinySooid.Get(track.Track.FileKey));
                    }
                }
            }

            foreach (var track in album_tracks)
            {
                // Defaults to taking part in grouping; the metadata-performance route below turns
                // this off.
                track.NeedsMunge = true;

                if (track.Track.HasWorkPartTags)
                {
                    // Tagged tracks take their local tags verbatim, unless the album links
                    // metadata performances and does not prefer local grouping.
                    if (preferLocalGrouping || !hasMetadataPerformance)
                    {
                        track.MungedWorkName = track.LocalTrack.LocalMetadata.WorkTag;
                        track.MungedPartName = track.LocalTrack.LocalMetadata.PartTag;
                        track.MungedSectionName = track.LocalTrack.LocalMetadata.SectionTag;
                        track.MungedWorkId = track.LocalTrack.LocalMetadata.WorkIdTag;
                        continue;
                    }
                }

                // With metadata performances, grouping is skipped for the track and its
                // performance comes from the metadata link. A track without its own link gets
                // null, which clears its previous value.
                if (hasMetadataPerformance)
                {
                    track.NeedsMunge = false;

                    Sooid? intendedPerformanceId = null;

                    if (track.Track.MetadataPerformanceId != null)
                    {
                        Sooid metaPerfId = TinySooid.Get(track.Track.MetadataPerformanceId.Value);

                        Sooid existing;
                        // Reuses the local performance mapped earlier for this metadata
                        // performance.
                        if (metaPerformanceMap.TryGetValue(metaPerfId, out existing))
                        {
                            intendedPerformanceId = existing;
                        }
                        else
                        {
                            Eldelin.Msg.Metadata.Performance perf;
                            if (_db.TryGetValue(metaPerfId, out perf, true))
                            {
                                // Creates a local performance with a random 'u' id and records it
                                // in the map so later tracks of the same metadata performance
                                // share it.
                                var new_perf_id = new Sooid((byte)'u', Guid.NewGuid());
                                var new_perf = new MusicDb.LocalPerformance
                                {
                                    PerformanceId = new_perf_id,
                                    Timestamp = DateTime.UtcNow.Ticks,
                                    MetadataPerformanceId = metaPerfId
                                };

                                UpdatePerformance(new_perf);

                                intendedPerformanceId = new_perf_id;
                                metaPerformanceMap[metaPerfId] = intendedPerformanceId.Value;
                            }
                            else
                            {
                                // A dangling metadata link leaves the intended id null.
                                Debug.WriteWarning("[workpartmunge] ignoring missing metaperformance {0}", metaPerfId);
                            }
                        }
                    }
                    // Skips the write when the part name is already cleared and the performance id
                    // matches, so unchanged tracks are not flagged.
                    if (track.LocalTrack.MungedPartName == null && track.LocalTrack.ComputedPerformanceId == intendedPerformanceId)
                    {
                        continue;
                    }
                    track.LocalTrack.MungedPartName = null;
                    track.LocalTrack.MungedSectionName = null;
                    track.LocalTrack.ComputedPerformanceId = intendedPerformanceId;
                    track.IsModified = true;
                }
            }

            // When either setting disables grouping, every track's munged part, section and
            // performance id are cleared, and nothing further runs.
            if (disableUnseenWorkMunge || _disableworkmunge)
            {
                // Bail out before having to do an extensive search for whether this works has a composer that has been seen before.
                foreach (var track in album_tracks)
                {
                    if (track.LocalTrack.MungedPartName == null && track.LocalTrack.ComputedPerformanceId == null)
                    {
                        continue;
                    }
                    track.LocalTrack.MungedPartName = null;
                    track.LocalTrack.MungedSectionName = null;
                    track.LocalTrack.ComputedPerformanceId = null;
                    track.IsModified = true;
                }
                return;
            }

            // Running state of the current group, consumed and reset by AssignPerformerId.
            string extracted_title = null;
            IList<PerformerLiteData> track_composers = null;
            List<ComputeTrack> performance_tracks = new List<ComputeTrack>();

            // Closes the current group. It snapshots and resets the shared state first, so a call
            // on an empty group does nothing and the next group starts clean.
            var AssignPerformerId = new Action(() =>
            {
                List<ComputeTrack> perftracks = performance_tracks.ToList();

                string title_snapshot = extracted_title;
                IList<PerformerLiteData> composer_snapshot = track_composers;

                performance_tracks.Clear();
                track_composers = null;
                extracted_title = null;

                if (perftracks.Count == 0)
                {
                    return;
                }

                // Because && binds tighter than ||, a blank title alone clears the group at any
                // size. A single track with no composer is also cleared. Example: three tracks
                // titled "Sonata" with no composers pass this check and go on to get a work under
                // Unknown Composer.
                if (perftracks.Count == 1 && composer_snapshot.Count == 0 || string.IsNullOrWhiteSpace(title_snapshot))
                {
                    // Single track works are generally not performances.
                    // Works without a composer probably lack sufficient data to capture as a work.

                    foreach (var track in perftracks)
                    {
                        if (track.LocalTrack.MungedPartName == null && track.LocalTrack.ComputedPerformanceId == null)
                        {
                            continue;
                        }
                        track.LocalTrack.MungedPartName = null;
                        track.LocalTrack.MungedSectionName = null;
                        track.LocalTrack.ComputedPerformanceId = null;
                        track.IsModified = true;
                    }

                    return;
                }

                // The performance id is generated from the group's tracks.
                Sooid performanceId = LibraryUtils.GeneratePerformanceId(perftracks);

                string workmergekey = KeyNameHelper.DefaultWorkMergeKey(title_snapshot);

                Sooid? found_work_id = null;


                // Candidate works share the title's merge key. The first one sharing at least one
                // composer is reused, so a group with no composers never matches an existing work
                // and always gets a new one.
                foreach (var existingworkid in _db.GetWorkIdsByMergeKey(workmergekey))
                {
                    long tinywork = TinySooid.Get(existingworkid);
                    var existingwork = env.GetWorkById(tinywork);

                    if (existingwork != null)
                    {
                        // Both sides are resolved performers, so composer ids that were merged
                        // away compare as their surviving performer.
                        var existingworkcomposers = existingwork.ComposerIds.Select(x => env.GetPerformerById (x)).Where(x => x != null).ToList();

                        int matches = 0;
                        foreach (var newcomposer in composer_snapshot)
                        {
                            foreach (var existingcomposer in existingworkcomposers)
                            {
                                if (newcomposer.PerformerId == existingcomposer.PerformerId)
                                {
                                    matches++;
                                }
                            }
                        }

                        if (matches != 0)
                        {
                            found_work_id = existingworkid;
                            break;
                        }
                    }
                }
                 
                if (found_work_id == null)
                {
                    // The new work gets a random 't' id. Its composers are the group's distinct
                    // composer ids, or Unknown Composer when there are none.
                    var newwork = new MusicDb.LocalWork();
                    newwork.WorkId = new Sooid((byte)'t', Guid.NewGuid());
                    newwork.Timestamp = DateTime.UtcNow.Ticks;
                    newwork.LocalMetadata = new MusicDb.LocalWorkMetadata
                    {
                        Title = title_snapshot,
                        ComposerIds = (composer_snapshot.Count != 0) ? composer_snapshot
                                            .Select(x => TinySooid.Get(x.PerformerId))
                                            .Distinct()
                                            .ToList() : new List<Sooid> { _GetPerformerId (new ClumpingPerformerKey ("Unknown Composer"))}
                    };
                    found_work_id = newwork.WorkId;
                    UpdateWork(newwork);
                }

                // The performance record links the group's performance id to the work; it is
                // written each time a group closes.
                MusicDb.LocalPerformance performance = new MusicDb.LocalPerformance
                {
                    PerformanceId = performanceId,
                    Timestamp = DateTime.UtcNow.Ticks,
                    LocalMetadata = new MusicDb.LocalPerformanceMetadata
                    {
                        WorkId = found_work_id.Value,
                    }
                };

                UpdatePerformance(performance);

                // Tracks whose munged names and performance id already match are left unflagged.
                foreach (var track in perftracks)
                {
                    var local = track.LocalTrack;

                    if (local.MungedPartName == track.MungedPartName &&
                        local.MungedSectionName == track.MungedSectionName &&
                        local.ComputedPerformanceId == performanceId)
                    {
                        continue;
                    }

                    local.MungedPartName = track.MungedPartName;
                    local.MungedSectionName = track.MungedSectionName;
                    local.ComputedPerformanceId = performanceId;
                    track.IsModified = true;
                }
            });

            // Any track of a Classical-type album makes every track its own group in the loop
            // below.
            bool isCanned = album_tracks.Any(x => x.Album.Type == Broker.Api.AlbumType.Classical);

            string lastWorkId = null;
            // Tracks with NeedsMunge false are passed over without closing the current group.
            foreach (var track in album_tracks)
            {
                if (track.NeedsMunge) // Covers modified track tags or different cached version.
                {
                    // Finish Part/Work group
                    if (track.MungedWorkName == null || track.MungedPartName == null || isCanned)
                    {
                        // End the current part group and begin a new work group.
                        AssignPerformerId(); // Ends group if appropriate.

                        // A track without a work or part name, or any track on a Classical-type
                        // album, closes the open group and forms a one-track group. Its title is
                        // the work name, or the track title if none, and it is closed at once.
                        extracted_title = track.MungedWorkName ?? track.Title;
                        track_composers = track.Composers.Where(x => !x.IsUnknownComposer && !x.IsVariousArtists).ToList();
                        performance_tracks.Add(track);

                        AssignPerformerId(); // Return to a uniform state
                        continue;
                    }

                    // If a track can't finish a part/section group, and the work changes, end the part group.
                    if (track.MungedWorkName != extracted_title)
                    {
                        AssignPerformerId();
                    }
                    if (track.MungedWorkId != lastWorkId)
                    {
                        AssignPerformerId();
                    }

                    performance_tracks.Add(track);
                    extracted_title = track.MungedWorkName;
                    // Each added track overwrites the title and composers, so a group is closed
                    // with the values of its last track.
                    track_composers = track.Composers.Where(x=> !x.IsUnknownComposer && !x.IsVariousArtists).ToList();
                    lastWorkId = track.MungedWorkId;
                }
            }

            // close the final group.
            AssignPerformerId();
        }

        /// <summary>
        /// Forwards the database upgrade notification to OnUpgrading.
        /// </summary>
        void _OnDatabaseUpgrading(MusicDatabase database)
        {
            OnUpgrading();
        }
    }
}
