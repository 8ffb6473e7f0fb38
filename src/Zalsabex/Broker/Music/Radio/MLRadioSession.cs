/*
 * Runs one radio session against a remote radio service reached through SwimProxy. Each batch of
 * recommended items is turned into playable entries by matching every recommended track to library
 * copies or to tracks fetched from streaming collections, and the entries are served to the player
 * in order. Init builds a seed from the media spec, may queue one preplay item taken from the seed
 * itself, calls Begin, and starts a ping timer that keeps the session alive within its
 * time-to-live. The ISwimSession calls wrap their work in Post; GetNextItems requests are queued
 * and handled one at a time, each topping up the item queue with Continue batches before
 * dequeuing. Served items move to _picked_items so that later flushes and feedback can map player
 * track ids back to service items, and a failed service call restarts the session through ReInit.
 */
using Zalsabex.Concurrency;
using MessagePack;
using Base;
using Zalsabex.JSONExtensions;
using CalriRio;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Zalsabex.Http;
using Zalsabex.Broker.Tidal;
using Zalsabex.Broker.Qobuz;
using Zalsabex.Broker.KKBox;
using Zalsabex.BitsManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using Zalsabex.Logging;
using Messaging;

namespace Zalsabex.Broker.Music.Radio
{
    internal partial class MLRadioSession : SharedObject<MLRadioSession, MediaThread>, ISwimSession, IDisposable
    {
        /// <summary>
        /// Counter shared by all sessions; the constructor increments it so that each session's
        /// logger carries its own number as a tag.
        /// </summary>
        static long __sessionid;
        /// <summary>
        /// Static event stores reached through AddHandler, RemoveHandler and FireEvent. OnChanged
        /// raises Changed and _SaveState raises Persist, each passing this session as the first
        /// argument.
        /// </summary>
        static Event<Action<ISwimSession>> ChangedEvent = new Event<Action<ISwimSession>>();
        static Event<Action<ISwimSession, IMessage>> PersistEvent = new Event<Action<ISwimSession, IMessage>>();

        public event Action<ISwimSession> Changed { add => AddHandler(ChangedEvent, value); remove => RemoveHandler(ChangedEvent, value); }
        public event Action<ISwimSession, IMessage> Persist { add => AddHandler(PersistEvent, value); remove => RemoveHandler(PersistEvent, value); }

        /// <summary>
        /// Per-session logger. The constructor also appends every message it writes to _logsb,
        /// which GetLog returns as the client log.
        /// </summary>
        private readonly Logger Log;

        private readonly Library _library;
        private readonly Sooid _profileid;
        private readonly SwimMediaSpec _spec;
        private readonly Sooid _zoneid;
        /// <summary>
        /// Set by Init from the service's description, or built locally when Begin returns none;
        /// read through ISwimSession.Description.
        /// </summary>
        private SwimDescription _description;
        private HashSet<long> _thumbsup;
        private HashSet<long> _thumbsdown;
        /// <summary>
        /// True once a preplay item has been served. It is restored from saved state and persisted
        /// by _SaveState, so a resumed session does not ask for preplay again.
        /// </summary>
        private bool _did_preplay;
        /// <summary>
        /// Mirrors whether debug logging is on; it gates DebugId and is passed to Begin.
        /// </summary>
        private bool _debug;
        private SwimProxy _proxy;
        /// <summary>
        /// Service session id: null before Begin and after CleanupSession. The ping timer compares
        /// it with its captured copy to detect that the session changed.
        /// </summary>
        private string _session_id;
        /// <summary>
        /// Absolute UTC time at which the service session expires, moved forward by UpdateTTL. It
        /// stays null until a TTL arrives, and while it is null the ping check never fires.
        /// </summary>
        private DateTime? _session_expiration_utc;
        /// <summary>
        /// Owns the periodic ping timer; Dispose cancels it.
        /// </summary>
        private readonly CallingThread.TimerOwner _pingTimer = new CallingThread.TimerOwner();

        private bool _isdisposed;
        private string _swim_type;
        private bool _is_user_initiated;

        /// <summary>
        /// Collects every log line of this session for GetLog.
        /// </summary>
        private StringBuilder _logsb = new StringBuilder();
        private List<LibraryTrack> _picked = new List<LibraryTrack>();
        /// <summary>
        /// Items accepted by AddItems and not yet served, in the order they will be handed out.
        /// Preplay items are queued first.
        /// </summary>
        private Queue<Item> _items = new Queue<Item>();
        /// <summary>
        /// Items already handed to the player and not yet returned. TrackIdsToItems searches only
        /// this list, so feedback and flushes reach served items only.
        /// </summary>
        private List<Item> _picked_items = new List<Item>();

        /// <summary>
        /// Number of preplay candidates asked of Begin when the seed should be played first and has
        /// not been yet.
        /// </summary>
        const int PreplayBatchSize = 10;
        /// <summary>
        /// Items requested per Continue call, and from Begin when no preplay is wanted.
        /// </summary>
        const int BatchSize = 25;
        /// <summary>
        /// Minimum queue depth that EnsureItems tops up to, before or after serving.
        /// </summary>
        const int LowWaterMark = 15;

        // What can we pick from our (Library) local playback?
        bool CanPickLocal(LibraryTrack track)
        {
            // Battle of the bands
            if (track.Performance != null)
            {
                // A performance split into more than six tracks is rejected; one with six or fewer
                // passes this check.
                if (track.Performance.Tracks.Count > 6)
                    return false;
            }

            if (track != null && !RadioUtils.CanPlayTrack(track, _profileid))
                return false;

            if (track.IsAudioBook || track.IsPodcast || track.IsRadioBan)
                return false;

            // Length must be from 45 seconds to 45 minutes (2700 s), both ends inclusive. A 2701 s
            // track fails here and a 44 s track fails at the next check.
            if (track.LengthSeconds > 45 * 60)
                return false;

            if (track.LengthSeconds < 45)
                return false;

            // The podcast, intro and interview tests use whole-word matching from _ContainsWord. A
            // title containing 'Podcasting' is not rejected, but one containing 'My Podcast #3'
            // is.
            if (_ContainsWord(track.Album.Title, "podcast"))
                return false;

            if (_ContainsWord(track.Title, "podcast"))
                return false;

            // The genre test compares the sort key exactly against lowercase podcast.
            if (track.Album.Genres.Any(x => x.SortKey == "podcast"))
                return false;

            // Explicit content is dropped only when the spec asks to filter it; either the track
            // or its album being marked explicit is enough.
            if (track.ContainsExplicitContent && _spec.FilterExplicit)
                return false;

            if (track.Album.ContainsExplicitContent && _spec.FilterExplicit)
                return false;

            // Tracks of four minutes or less are also rejected when the title names an intro,
            // skit, introduction or interlude. Longer tracks keep those titles.
            if (track.LengthSeconds <= 240)
            {
                if (_ContainsWord(track.Title, "introduction") ||
                    _ContainsWord(track.Title, "skit") ||
                    _ContainsWord(track.Title, "intro") ||
                    _ContainsWord(track.Title, "interlude"))
                    return false;
            }
            
            // Interview titles are rejected at any length.
            if (_ContainsWord(track.Title, "interview"))
                return false;
            return true;
        }

        /// <summary>
        /// Case-insensitive whole-word test in which only letters count as word characters, so
        /// digits, spaces and punctuation act as boundaries.
        /// </summary>
        bool _ContainsWord(string s, string word)
        {
            // Only the first occurrence is examined. For 'Introspective intro' and the word
            // 'intro', the hit at index 0 is followed by 's', so the result is false even though a
            // whole word appears later.
            var i = s.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            if (i == -1)
                return false;
            // A match at index 0 has no left neighbour, so only the right side is tested.
            if (i != 0)
            {
                if (char.IsLetter(s[i - 1]))
                    return false;
            }
            // A match ending exactly at the end of the string has no right neighbour. For example,
            // 'Skit' in 'Bonus Skit' starts at 6 and ends at length 10, so it passes.
            if (i + word.Length < s.Length)
            {
                if (char.IsLetter(s[i + word.Length]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a preplay item from a service track without consulting the radio service, so
        /// RadioItem and RadioTrack stay null.
        /// </summary>
        Item MakeNonLibraryPreplayItem(TrackLite track, IList<TrackLite> albumtracks)
        {
            var item = new Item { IsPreplayTrack = true };
            if (track.Performance == null)
            {
                item.Tracks.Add(new Track { Tracks = { track } });
            }
            else
            {
                // For a track that belongs to a performance, the single Track entry holds every
                // track in albumtracks with the same performance id, in the order of albumtracks.
                // That includes the seed whenever albumtracks contains it.
                var performance_tracks = albumtracks.Where(x => x.Performance != null && x.Performance.PerformanceId == track.Performance.PerformanceId).ToList();
                item.Tracks.Add(new Track { Tracks = performance_tracks });
            }
            return item;
        }

        /// <summary>
        /// Builds a preplay item from a library track. Like the service variant it carries no
        /// RadioItem, so _Feedback and FlushItems leave it out of their service calls.
        /// </summary>
        Item MakeLibraryPreplayItem(LibraryTrack track)
        {
            var item = new Item { IsPreplayTrack = true };
            // A performance contributes one Track per movement that passes CanPickLocal. If none
            // pass, the item has no tracks and MakeItem throws when it is served.
            if (track.Performance != null && track.Performance.Tracks.Count > 0)
            {
                foreach (LibraryTrack performance_track in track.Performance.Tracks)
                {
                    if (CanPickLocal(performance_track))
                        item.Tracks.Add(new Track { Tracks = { performance_track } });
                }
            }
            else
            {
                item.Tracks.Add(new Track { Tracks = { track } });
            }
            return item;
        }

        /// <summary>
        /// Turns the service's description into a SwimDescription. Each list key is optional, and
        /// an absent key leaves the default list of a new SwimDescription.
        /// </summary>
        SwimDescription ParseDescription(JDictionary desc)
        {
            Log.WriteTrace("Got Radio Description {0}", desc);

            var result = new SwimDescription();
            result.Albums = desc.GetOptList("albums")?.Select(x => ParseAlbumDescription(x)).ToList() ?? result.Albums;
            result.Tracks = desc.GetOptList("tracks")?.Select(x => ParseTrackDescription(x)).ToList() ?? result.Tracks;
            result.Works  = desc.GetOptList("works" )?.Select(x => ParseWorkDescription(x)).ToList() ?? result.Works;
            result.Genres = desc.GetOptList("genres")?.Select(x => (string)x).ToList() ?? result.Genres;
            result.Performers = desc.GetOptList("performers")?.Select(x => (string)x).ToList() ?? result.Performers;
            result.Composers = desc.GetOptList("composers")?.Select(x => (string)x).ToList() ?? result.Composers;
            return result;
        }

        /// <summary>
        /// Static so that these parsers work without a session instance; main_performers falls back
        /// to an empty list when absent.
        /// </summary>
        internal static SwimAlbumDescription ParseAlbumDescription(object jd)
        {
            return new SwimAlbumDescription
            {
                Title = jd.GetString("title"),
                PerformedBy = jd.GetString("performed_by"),
                MainPerformers = jd.GetOptList("main_performers")?.Select(x => (string)x).ToList() ?? new List<string>()
            };
        }

        /// <summary>
        /// The nested album object is parsed with ParseAlbumDescription.
        /// </summary>
        internal static SwimTrackDescription ParseTrackDescription(object jd)
        {
            return new SwimTrackDescription
            {
                Title = jd.GetString("title"),
                Album = ParseAlbumDescription(jd.GetObject("album")),
                MainPerformers = jd.GetOptList("main_performers")?.Select(x => (string)x).ToList() ?? new List<string>()
            };
        }

        internal static SwimWorkDescription ParseWorkDescription(object jd)
        {
            return new SwimWorkDescription
            {
                Title = jd.GetString("title"),
                Composers = jd.GetOptList("composers")?.Select(x => (string)x).ToList() ?? new List<string>()
            };
        }

        /// <summary>
        /// Exposes the service session id only while debug logging is on; otherwise null.
        /// </summary>
        public string DebugId => _debug ? _session_id : null;


        (InitStatus, JDictionary) ComputeSeed()
        {
            // Chooses the seed request for Begin from the spec. Branches are tried in order, so a
            // spec with exactly one performer and one album seeds from the performer. The start
            // type is auto_queue for auto swims, otherwise user_initiated or unknown according to
            // the constructor flag.
            var start_type = (_spec.IsAutoSwim ? "auto_queue" : (_is_user_initiated ? "user_initiated" : "unknown"));

            // Every seed carries the same filter_explicit, is_user_initiated and radio_start_type
            // fields; only type and the id list differ. LimitToSeed switches a performer seed to
            // artistonly.
            if (_spec.IsSingleObjectRadio && _spec.PerformerIds.Count == 1)
            {
                var artistId = TinySooid.Get(_spec.PerformerIds[0]).ToString();
                return (InitStatus.Success, new JDictionary() { { "type", _spec.LimitToSeed ? "artistonly" : "artist" }, { "artist_ids", new JList() { artistId } }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
            }
            else if (_spec.IsSingleObjectRadio && _spec.ComposerIds.Count == 1)
            {
                var composerId = TinySooid.Get(_spec.ComposerIds[0]).ToString();
                // With LimitToSeed, a composer is sent as an artistonly seed under artist_ids;
                // otherwise it is sent as a composer seed.
                if (_spec.LimitToSeed)
                    return (InitStatus.Success, new JDictionary() { { "type", _spec.LimitToSeed ? "artistonly" : "artist" }, { "artist_ids", new JList() { composerId } }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
                else
                    return (InitStatus.Success, new JDictionary() { { "type", "composer" }, { "composer_ids", new JList() { composerId } }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
            }
            else if (_spec.IsSingleObjectRadio && _spec.PerformanceIds.Count >= 1)
            {
                // Unlike the other branches, this one accepts several performance ids and uses the
                // first. The seed becomes the performance's work, whose id must be of type
                // BrokerWork.
                var performanceId = _spec.PerformanceIds[0];
                var performance = _library.GetPerformanceById(performanceId, true);
                // A work of any other id type, or a performance not found in the library, throws.
                // Init catches both and reports FailedUnexpectedError.
                if (performance != null)
                {
                    var workId = performance.Work.WorkId;
                    if (TinySooid.GetType(workId) == SooidType.BrokerWork)
                        return (InitStatus.Success, new JDictionary() { { "type", "work" }, { "work_ids", new JList() { TinySooid.Get(workId).ToString() } }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
                    else
                        throw new Exception("Local work not supported");
                }
                else
                {
                    throw new Exception("TODO: support TIDAL works");
                }
            }
            else if (_spec.IsSingleObjectRadio && _spec.WorkIds.Count == 1)
            {
                var workId = TinySooid.Get(_spec.WorkIds[0]).ToString();
                return (InitStatus.Success, new JDictionary() { { "type", "work" }, { "work_ids", new JList() { workId } }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
            }
            else if (_spec.IsSingleObjectRadio && _spec.AlbumIds.Count == 1)
            {
                // A service album id is sent as it is. A BrokerAlbum id is a library album and
                // must first be mapped to something the service knows.
                var albumId = TinySooid.Get(_spec.AlbumIds[0]);
                if (albumId.Type == SooidType.BrokerAlbum)
                {
                    // We can end up in here when Favorites generates a swim containing an album
                    // We want to use the Service ID for the album, and optionally use the performer ids
                    var libalbum = _library.GetAlbumById(TinySooid.Get(albumId), true, false);
                    if (libalbum != null)
                    {
                        // Preferred mapping: the album's first source id replaces albumId and
                        // falls through to the album seed below.
                        if (libalbum.SourceIds.Count > 0)
                        {
                            albumId = TinySooid.Get(libalbum.SourceIds.First());
                        }
                        else
                        {
                            // Without source ids, the fallback is an artist seed from the album's
                            // main performers that have source ids, skipping various-artists and
                            // unknown-composer entries. Each performer contributes its first
                            // source id.
                            var ids1 = libalbum?.MainPerformers.Where(x => !x.IsVariousArtists && !x.IsUnknownComposer && x.SourceIds.Count > 0).Select(x => x.SourceIds.First()).ToList();
                            if (ids1.Count > 0)
                            {
                                return (InitStatus.Success, new JDictionary() { { "type", "artist" }, { "artist_ids", new JList(ids1.Select(x => TinySooid.Get(x).ToString())) }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
                            }
                            // If no album performer qualifies, the performers of the album's
                            // tracks are tried, deduplicated by Distinct. When none of those
                            // qualify either, the seed is reported as not found.
                            var ids2 = libalbum?.Tracks.SelectMany(x => x.MainPerformers).Distinct().Where(x => !x.IsVariousArtists && !x.IsUnknownComposer && x.SourceIds.Count > 0).Select(x => x.SourceIds.First()).ToList();
                            if (ids2.Count > 0)
                            {
                                return (InitStatus.Success, new JDictionary() { { "type", "artist" }, { "artist_ids", new JList(ids2.Select(x => TinySooid.Get(x).ToString())) }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
                            }
                            return (InitStatus.FailedSeedNotFound, null);
                        }
                    }
                    else
                    {
                        // Could log something here, but we would never have gotten here (i think) without the local library containing the album
                        return (InitStatus.FailedSeedNotFound, null);
                    }
                }

                // Reached for service album ids and for library albums mapped to a source id.
                return (InitStatus.Success, new JDictionary() { { "type", "album" }, { "album_ids", new JList() { albumId.ToString() } }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
            }
            else if (_spec.IsSingleObjectRadio && _spec.TrackIds.Count == 1)
            {
                var trackId = TinySooid.Get(_spec.TrackIds[0]);
                // Library tracks follow a similar mapping order: the track's source id, the
                // track's performers, the album's source id as an album seed, the album's
                // performers, then the performers across the album's tracks.
                if (trackId.Type == SooidType.BrokerTrack)
                {
                    // We can end up in here when Favorites generates a swim containing a track
                    // We want to use the Service ID for the track, and optionally use the performer ids
                    var libtrack = _library.GetTrackById(TinySooid.Get(trackId), true, false);
                    if (libtrack != null)
                    {
                        if (libtrack.SourceIds.Count > 0)
                        {
                            // The mapped source id falls through to the track seed at the end of
                            // this branch.
                            trackId = TinySooid.Get(libtrack.SourceIds.First());
                        }
                        else
                        {
                            var ids1 = libtrack.MainPerformers.Where(x => !x.IsVariousArtists && !x.IsUnknownComposer && x.SourceIds.Count > 0).Select(x => x.SourceIds.First()).ToList();
                            if (ids1.Count > 0)
                            {
                                return (InitStatus.Success, new JDictionary() { { "type", "artist" }, { "artist_ids", new JList(ids1.Select(x => TinySooid.Get(x).ToString())) }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
                            }
                            var album = libtrack.Album;
                            if (album.SourceIds.Count > 0)
                            {
                                var id3 = TinySooid.Get(album.SourceIds.First());
                                return (InitStatus.Success, new JDictionary() { { "type", "album" }, { "album_ids", new JList() { id3.ToString() } }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
                            }
                            var ids2 = album.MainPerformers.Where(x => !x.IsVariousArtists && !x.IsUnknownComposer && x.SourceIds.Count > 0).Select(x => x.SourceIds.First()).ToList();
                            if (ids2.Count > 0)
                            {
                                return (InitStatus.Success, new JDictionary() { { "type", "artist" }, { "artist_ids", new JList(ids2.Select(x => TinySooid.Get(x).ToString())) }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
                            }
                            var ids3 = album.Tracks.SelectMany(x => x.MainPerformers).Distinct().Where(x => !x.IsVariousArtists && !x.IsUnknownComposer && x.SourceIds.Count > 0).Select(x => x.SourceIds.First()).ToList();
                            if (ids3.Count > 0)
                            {
                                return (InitStatus.Success, new JDictionary() { { "type", "artist" }, { "artist_ids", new JList(ids3.Select(x => TinySooid.Get(x).ToString())) }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
                            }
                            return (InitStatus.FailedSeedNotFound, null);
                        }
                    }
                    else
                    {
                        // Could log something here, but we would never have gotten here (i think) without the local library containing the track
                        return (InitStatus.FailedSeedNotFound, null);
                    }
                }

                return (InitStatus.Success, new JDictionary() { { "type", "track" }, { "track_ids", new JList() { trackId.ToString() } }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
            }
            else if (_spec.IsSingleObjectRadio && _spec.Genres.Count == 1)
            {
                // Genre seeds send the genre string itself rather than an id.
                return (InitStatus.Success, new JDictionary() { { "type", "genre" }, { "genre", _spec.Genres.First() }, { "filter_explicit", _spec.FilterExplicit }, { "is_user_initiated", _is_user_initiated }, { "radio_start_type", start_type } });
            }
            else
            {
                // Any other spec, including one that is not single-object, throws here, and Init
                // turns this into FailedUnexpectedError.
                throw new NotSupportedException();
            }
        }


        /// <summary>
        /// One radio recommendation as served to the player: its service item plus one Track entry
        /// per recommended track.
        /// </summary>
        class Item
        {
            public MLRadioItem RadioItem { get; set; }
            public List<Track> Tracks { get; set; }
            /// <summary>
            /// Defaults to true, which the preplay builders rely on; AddItems overrides it with its
            /// for_preplay argument.
            /// </summary>
            public bool IsPreplayTrack { get; set; } = true;
            
            public Item()
            {
                Tracks = new List<Track>();
            }

            public override string ToString()
            {
                return Tracks.FirstOrDefault()?.ToString() ?? "<Empty Item>";
            }
        }

        /// <summary>
        /// One recommended track and the playable copies found for it, from the library and from
        /// services. After SortTracks the best copy comes first, and MakeItem plays that one.
        /// </summary>
        class Track
        {
            public MLRadioTrack RadioTrack { get; set; }
            public IList<TrackLite> Tracks { get; set; }

            public Track()
            {
                Tracks = new List<TrackLite>();
            }

            /// <summary>
            /// Order matters: SortTracks orders ascending by this enum, so lower values are
            /// preferred. Hi-res beats MQA, which beats lossless, which beats lossy, and within
            /// each level the library copy beats the service copy.
            /// </summary>
            public enum Quality { LibraryHiRes, ServiceHiRes, LibraryMQA, ServiceMQA, LibraryLossless, ServiceLossless, LibraryLossy, ServiceLossy, Unknown }

            Quality GetQuality(TrackLite tl)
            {
                // For library copies MQA is checked first; then hi-res means more than 48 kHz or
                // more than 16 bits. For example, a non-lossy 44.1 kHz/16-bit file is
                // LibraryLossless, and a 96 kHz/24-bit file is LibraryHiRes.
                var lt = tl as LibraryTrack;
                if (lt != null)
                {
                    if (lt.MQASampleRate != null)
                        return Quality.LibraryMQA;
                    if (lt.SampleRate > 48000 || lt.BitsPerSample > 16)
                        return Quality.LibraryHiRes;
                    else
                    {
                        if (lt.IsLossy)
                            return Quality.LibraryLossy;
                        else
                            return Quality.LibraryLossless;
                    }
                }

                var mt = tl as MetadataTrackLite;
                if (mt != null)
                {
                    // Service copies are rated from their album's format. With no format, or with
                    // a codec other than MP3, AAC or MP4 at 48 kHz/16-bit or below, the copy
                    // counts as ServiceLossless. A 96 kHz service copy therefore sorts ahead of a
                    // 44.1 kHz library copy.
                    var af = mt.Album.AlbumFormat;
                    if (af != null)
                    {
                        if (af.MQASampleRate != null)
                            return Quality.ServiceMQA;
                        if (af.SampleRate > 48000 || af.BitsPerSample > 16)
                            return Quality.ServiceHiRes;
                        else
                        {
                            if (af.Format == FileFormat.Mp3 || af.Format == FileFormat.Aac || af.Format == FileFormat.Mp4)
                                return Quality.ServiceLossy;
                        }
                    }
                    return Quality.ServiceLossless;
                }

                // Any other TrackLite subtype sorts last.
                return Quality.Unknown;
            }

            public void SortTracks()
            {
                // OrderBy is stable, so copies of equal quality keep their insertion order
                // (library match first, then service copies). ToArray leaves Tracks fixed-size, so
                // nothing may be added after sorting.
                Tracks = Tracks.OrderBy(x => GetQuality(x)).ToArray();
            }            

            public override string ToString()
            {
                // Requires RadioTrack to be set, as it is for every Track built by AddItems.
                if (RadioTrack.Metadata != null)
                {
                    var _title = RadioTrack.Metadata.GetString("title");
                    var _album_artist = RadioTrack.Metadata.GetString("album_artist");
                    var _album_title = RadioTrack.Metadata.GetString("album_title");
                    return $"[{RadioTrack.TrackId}] {_album_artist} - {_album_title} - {_title}";
                }
                return RadioTrack.TrackId;
            }
        }

        internal void _SaveState()
        {
            // Only save preplay state
            // If we saved the rest of the state, we wouldn't savea anything until
            // the radio session is terminated.
            var state = new TransportDb.SwimState
            {
                DidPreplay = _did_preplay,
            };
            // Handlers receive this session and the state; the constructor reads the same
            // SwimState back to restore DidPreplay.
            FireEvent(PersistEvent, x => x(this, state));
        }



        /// <summary>
        /// Converts an internal item into what the player gets: the first copy of each Track, which
        /// after SortTracks is the highest-quality one.
        /// </summary>
        SwimSessionItem MakeItem(Item item, bool force = false)
        {
            SwimSessionItem result = new SwimSessionItem { IsPreplayTrack = item.IsPreplayTrack };
            foreach (var t in item.Tracks)
            {
                result.Add(t.Tracks[0]);
            }

            // An item with no tracks, such as a library performance whose movements all fail
            // CanPickLocal, throws here, and SpinGetQueue turns the exception into an
            // UnexpectedError result.
            if (result.Count == 0)
                throw new System.InvalidOperationException("item with 0 tracks");
            return result;
        }

        /// <summary>
        /// Resolves a batch of service recommendations into playable items and queues the usable
        /// ones. It returns how many it queued, which EnsureItems uses to spot unproductive
        /// batches.
        /// </summary>
        async Task<int> AddItems(IEnumerable<MLRadioItem> mlitems, bool for_preplay = false)
        {
            int additems_count = 0;

            if (mlitems.Any())
            {
                // Each recommended track becomes a Track with no copies yet. Copies are attached
                // below, first from the library and then from service fetches.
                var items = mlitems.Select(mlitem => new Item
                {
                    RadioItem = mlitem,
                    Tracks = mlitem.Tracks.Select(x => new Track { RadioTrack = x }).ToList(),
                    IsPreplayTrack = for_preplay,
                }).ToList();

                // One entry per collection in the recommendation context: its Context plus the
                // list of service track ids to fetch. A media entry naming a collection outside
                // this set makes the lookup below throw KeyNotFoundException.
                var collections = _library.State.Metadata.RecommendationContext.Collections.ToDictionary(collection => collection, collection => (_library.State.Metadata.GetContextByCollectionName(collection), new List<Sooid>()));

                // Index from each library track's source ids to that track; if two library tracks
                // share an id, the later one wins.
                var tideId_to_libtrack = new Dictionary<long, LibraryTrack>();
                foreach (var libtrack in _library.Tracks)
                {
                    foreach (var id in libtrack.SourceIds)
                        tideId_to_libtrack[id] = libtrack;                    
                }

                var now = DateTime.UtcNow;

                HashSet<Item> withdraw = new HashSet<Item>();

                foreach (var item in items)
                {
                    foreach (var mt in item.Tracks)
                    {
                        bool skipit = false;
                        var rt = mt.RadioTrack;

                        LibraryTrack tl = null;
                        if (rt.RecordingId != null)
                        {
                            // If it's a recording-id style, so like="3472342;123123;2341234" then find ALL libtracks with this recording id, sorted by 
                            // quality (DESC), then pick the first one IF it's within the correct quality i.e. not lossy.
                            tl = _library.GetTracksByRecordingId(TinySooid.Get(new Sooid(rt.RecordingId)), false).OrderByDescending(x => x.GetQuality(false, false)).FirstOrDefault();
                        }

                        // Without a recording match, the recommended service track id is looked up
                        // among the library source ids.
                        if (tl == null)
                        {
                            tideId_to_libtrack.TryGetValue(TinySooid.Get(new Sooid(rt.TrackId)), out tl);
                        }

                        // A usable library copy is attached. A copy that fails CanPickLocal is
                        // ignored, and the track then relies on service copies.
                        if (tl != null && CanPickLocal(tl))
                        {
                            mt.Tracks.Add(tl);
                            // If track was recently played, ignore it
                            var lastplay = tl.GetLastPlay(_profileid.GuidData);
                            if (lastplay != null)
                            {
                                // A library copy played less than 8 days ago withdraws the whole
                                // item. For example, a last play 3.5 days ago gives days_since
                                // 3.5, so the item is skipped and later returned to the service.
                                var days_since = (now - lastplay.Value).TotalDays;
                                if (lastplay != null && days_since < 8)
                                {
                                    Log.WriteTrace("Skipping recently played track {0} last played {1} days ago", tl, days_since);
                                    withdraw.Add(item);
                                    skipit = true;
                                }
                            }
                        }

                        // Service copies are requested for every media entry of this track unless
                        // this track just withdrew the item.
                        if (!skipit)
                        {
                            foreach (var media in rt.Media)
                            {
                                var x = collections[media.Collection];
                                x.Item2.Add(new Sooid(media.TrackId));
                            }
                        }
                    }
                }

                // Attaches the fetched service tracks to every recommended track whose media entry
                // in the same collection names that id; keys are compared as TinySooid strings.
                void MergeServiceTracks(string collection, IList<TrackLite> service_tracks)
                {
                    // Map service_track.id -> service_track
                    var lookup = new Dictionary<string, TrackLite>();
                    foreach (var service_track in service_tracks)
                        lookup[TinySooid.Get(service_track.TrackId).ToString()] = service_track;

                    // add service tracks to the track list passed from the server
                    foreach (var track in items.SelectMany(x => x.Tracks))
                    {
                        foreach (var media in track.RadioTrack.Media)
                        {
                            // Add track if we found it, otherwise we'll end up just showing a track id
                            TrackLite found_track;
                            if (media.Collection == collection && lookup.TryGetValue(media.TrackId, out found_track))
                            {
                                track.Tracks.Add(found_track);
                            }
                        }
                    }
                }

                // Fetches one collection's tracks. A failed fetch is only logged, leaving those
                // tracks with whatever library copy they already have.
                async Task FetchServiceTracks(Context context, List<Sooid> toget)
                {
                    if (toget.Count > 0)
                    {
                        var result_tracks = await _library.State.Metadata.GetTrackLitesAsync(toget, context, _library.LibraryApi.ContentPreferencesString);
                        if (result_tracks.IsSuccess)
                        {
                            MergeServiceTracks(context.Collection, result_tracks.Value);
                            Log.WriteWarning("Merging {0} tracks: {1}", context.Collection, result_tracks);
                        }
                        else
                        {
                            Log.WriteWarning("Failed to get {0} tracks: {1}", context.Collection, result_tracks);
                        }
                    }
                }

                // All collections are fetched concurrently and merged before any item is judged.
                await Task.WhenAll(collections.Values.Select(x => FetchServiceTracks(x.Item1, x.Item2)));

                // Add valid items to our work list
                int idx = 0;
                foreach (var item in items)
                {
                    // An item is kept only if it is not withdrawn and every one of its tracks found
                    // at least one copy, from the library or from a service. One missing track
                    // drops the whole item.
                    if (!withdraw.Contains(item) && item.Tracks.Count > 0 && item.Tracks.All(x => x.Tracks.Count > 0))
                    {
                        // Sorting happens only for kept items, after all copies have been
                        // attached.
                        foreach (var track in item.Tracks)
                            track.SortTracks();

                        // Any banned copy drops the whole item, even if its other copies are
                        // allowed.
                        var atrack_banned = item.Tracks.SelectMany(x => x.Tracks).Any(x => IsBanned(x));
                        if (atrack_banned)
                        {
                            Log.WriteTrace("skipping {0} [banned]", item);
                        }
                        else
                        {
                            // Logs the sources of the first track's copies, best first.
                            var sources = string.Join(", ", item.Tracks.First().Tracks.Select(x => x.Source.ToString()));
                            Log.WriteTrace("accepting {0} from {1}", item, sources);
                            _items.Enqueue(item);
                            ++additems_count;
                            // Preplay wants only one item. The first accepted item is queued,
                            // every other item of the batch, before or after it, goes back to the
                            // service, and the loop stops.
                            if (for_preplay)
                            {
                                Log.WriteTrace("successful preplay of {0}", item);
                                // idx is the position of the accepted item in items; the
                                // index-aware Select keeps every other position.
                                var other_items = items.Select((x, oidx) => new { x = x, oidx = oidx }).Where(x => x.oidx != idx).Select(x => x.x).ToList();                                
                                var r = await _proxy.Return(_session_id, other_items.Select(x => x.RadioItem).ToList());
                                var success = r.Item1;
                                int? ttl = r.Item2;
                                // A successful return refreshes the TTL; a failed one restarts the
                                // session through ReInit.
                                if (success)
                                {
                                    UpdateTTL(ttl);
                                    _picked_items.RemoveAll(x => items.Contains(x));
                                }
                                else
                                {
                                    await ReInit();
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        Log.WriteTrace("skipping {0} [not available]", item);
                    }
                    ++idx;
                }
                // Items withdrawn for recent plays are handed back to the service with Return; a
                // failed call restarts the session.
                if (withdraw.Count > 0)
                {
                    {
                        var r = await _proxy.Return(_session_id, withdraw.Select(x => x.RadioItem).ToList());
                        var success = r.Item1;
                        int? ttl = r.Item2;
                        if (success)
                        {
                            UpdateTTL(ttl);
                            _picked_items.RemoveAll(x => withdraw.Contains(x));
                        }
                        else
                        {
                            await ReInit();
                        }
                    }
                }
            }
            else
            {
                Log.WriteTrace("Got no mlitems");
            }
            return additems_count;
        }

        /// <summary>
        /// An album counts as banned if its library album (the object itself, or one found by id)
        /// is banned for this profile, or, failing both, if the service album is banned. It also
        /// counts as banned if any of its main performers is banned.
        /// </summary>
        bool IsBanned(AlbumLite album)
        {
            LibraryAlbum libalbum;
            MetadataAlbumLite malbum;
            if (null != (libalbum = album as LibraryAlbum))
            {
                if (libalbum.GetIsBanned(_profileid.GuidData))
                    return true;
            }
            else if (null != (libalbum = _library.GetAlbumById(album.AlbumId, true, false)))
            {
                if (libalbum.GetIsBanned(_profileid.GuidData))
                    return true;
            }
            else if (null != (malbum = album as MetadataAlbumLite))
            {
                if (malbum.GetIsBanned(_profileid.GuidData))
                    return true;
            }

            foreach (var perf in album.MainPerformers)
            {
                if (IsBanned(perf))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Performers use the same lookup order: the library object, a library lookup by id, then
        /// the service performer. Anything else is treated as not banned.
        /// </summary>
        bool IsBanned(PerformerLite performer)
        {
            LibraryPerformer libperf;
            if (null != (libperf = performer as LibraryPerformer))
            {
                if (libperf.GetIsBanned(_profileid.GuidData))
                    return true;
            }
            else if (null != (libperf = _library.GetPerformerById(performer.PerformerId, true, false)))
            {
                if (libperf.GetIsBanned(_profileid.GuidData))
                    return true;
            }
            else
            {
                var mperformer = performer as MetadataPerformerLite;
                if (mperformer != null)
                {
                    if (mperformer.GetIsBanned(_profileid.GuidData))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A copy is banned by its own flag, by any folder up to the library root for library
        /// tracks, by the service track's flag, or through its album and the album's performers.
        /// </summary>
        bool IsBanned(TrackLite track)
        {
            if (track is LibraryTrack lt1)
            {
                // If user banned the track, kill the radio item
                if (lt1.GetIsBanned(_profileid.GuidData))
                    return true;
            }

            if (track is LibraryTrack lt2)
            {
                // If the user banned the folder, kill the radio item
                for (LibraryFolder f = lt2.Folder; f != null; f = f.Parent)
                {
                    if (f.GetIsBanned(_profileid.GuidData))
                        return true;
                }
            }

            if (track is MetadataTrackLite mt2)
            {
                if (mt2.GetIsBanned(_profileid.GuidData))
                {

                    Base.Log.WriteWarning("Meta track is banned!");
                    return true;
                }
            }

            if (IsBanned(track.Album))
                return true;

            return false;
        }

        /// <summary>
        /// Opens a fresh service session and fills the queue with its first items, returning
        /// Success only when at least one item is queued. ReInit also calls it; any previous
        /// session is ended first, and items already queued stay queued.
        /// </summary>
        public async Task<InitStatus> Init()
        {
            try
            {
                // If there's an existing session, we should try to 
                // clean it up - but don't block on the response
                CleanupSession();

                // If we're service playing, ensure the service is 
                // running the client requests a swim

                {
                    // Polls at most 20 times at 500 ms each, about 10 seconds in total; the loop
                    // ends at once when no service reports LoginSucceeded.
                    const int Retries = 20;
                    int Retry = Retries;
                    while (Retry > 0)
                    {
                        var re = _library.State.Tidal;
                        var q = _library.State.Qobuz;
                        var k = _library.State.KKBox;
                        if (!(re != null && re.LoginStatus == LoginStatus.LoginSucceeded) &&
                            !(q != null && q.LoginStatus == LoginStatus.LoginSucceeded) &&
                            !(k != null && k.LoginStatus == LoginStatus.LoginSucceeded))
                            break;

                        await Task.Delay(500);

                        --Retry;
                    }
                }

                // Every collection of the recommendation context is offered to the service.
                var services = new List<string>();

                foreach (var x in _library.State.Metadata.RecommendationContext.Collections)
                    services.Add(x);

                var (status, seed) = ComputeSeed();

                // A seed that maps to nothing ends Init here without contacting the service.
                if (status != InitStatus.Success)
                    return status;

                // Preplay is asked for only while it has not been done. With PreplayTrackFromSeed
                // set and no preplay yet, Begin is asked for 10 preplay candidates and no regular
                // items; otherwise it is asked for 25 regular items and no preplay.
                var unflushed = (_spec.PreplayTrackFromSeed && !_did_preplay) ? PreplayBatchSize : 0;
                // rq_count is fixed here, so if the local preplay below succeeds, both counts are
                // zero and Begin only opens the session. Regular items then come from Continue in
                // EnsureItems.
                var rq_count = (unflushed == 0) ? BatchSize : 0;

                if (unflushed > 0)
                {
                    // If there's a valid track not banned on an album, don't process the radio's tracks at all
                    if (_swim_type == "album" || _swim_type == "track")
                    {
                        Log.WriteTrace("trying to satisfy preplay for " + _swim_type + " radio");
                        // The first choice is a library track from the seed album or track that
                        // passes CanPickLocal.
                        var obj = RadioUtils.GetPreplayTrack(_spec, _library, _profileid, x => CanPickLocal(x));
                        if (obj != null)
                        {
                            Log.WriteTrace("    => got preplay track from library");
                            _items.Enqueue(MakeLibraryPreplayItem(obj));
                            unflushed = 0;
                        }
                        else if (_swim_type == "album")
                        {
                            Base.Result<IList<TrackLite>> r = null;
                            // Otherwise, for a service album, a random track of that album becomes
                            // the preplay item; an album id that is not service media yields no
                            // preplay here.
                            if (Zalsabex.Broker.Api.Utils.IsServiceMedia(TinySooid.GetType(_spec.AlbumIds[0])))
                            {
                                r = await _library.State.Metadata.GetAlbumTrackLitesAsync(TinySooid.Get(_spec.AlbumIds[0]), _library.State.Metadata.RecommendationContext);
                            }
                            if (r != null && r.IsSuccess)
                            {
                                var randomtrack = r.Value[Eldelin.Utils.Random.Next(r.Value.Count)];
                                _items.Enqueue(MakeNonLibraryPreplayItem(randomtrack, r.Value));
                                Log.WriteTrace("    => got preplay track from " + randomtrack.ContentSource);
                                unflushed = 0;
                            }
                        }
                        else if (_swim_type == "track")
                        {
                            // For a service track, the seed itself becomes the preplay item,
                            // provided its album listing contains it, so that its performance
                            // tracks can be gathered.
                            var seed_track = _library.GetTrackLite(_spec.TrackIds[0]);
                            if (seed_track != null)
                            {
                                Base.Result<IList<TrackLite>> r = null;
                                if (Zalsabex.Broker.Api.Utils.IsServiceMedia(TinySooid.GetType(seed_track.TrackId)))
                                {
                                    r = await _library.State.Metadata.GetAlbumTrackLitesAsync(TinySooid.Get(seed_track.Album.AlbumId), _library.State.Metadata.RecommendationContext);
                                }
                                if (r != null && r.IsSuccess && r.Value.Any(x => x.TrackId == seed_track.TrackId))
                                {
                                    // randomtrack only feeds the log line; the queued item is
                                    // built from seed_track.
                                    var randomtrack = r.Value[Eldelin.Utils.Random.Next(r.Value.Count)];
                                    _items.Enqueue(MakeNonLibraryPreplayItem(seed_track, r.Value));
                                    Log.WriteTrace("    => got preplay track from " + randomtrack.ContentSource);
                                    unflushed = 0;
                                }
                            }
                        }
                        if (unflushed > 0)
                        {
                            Log.WriteTrace("    => couldn't get preplay..let radiosvc handle it");
                        }
                    }
                }

                // Begin returns the session id, the regular items, the preplay candidates, an
                // optional description and a TTL in seconds.
                var r0 = await _proxy.Begin(
                    _profileid.GuidData.ToString(),
                    _library.State.Accounts.Account.UserId,
                    _library.State.BrokerId.ToString(),
                    services,
                    seed,
                    rq_count,
                    unflushed,
                    _library.LibraryApi.ContentPreferencesString,
                    _debug
                );
                var items = r0.Item2;
                var unplayed = r0.Item3;
                var desc = r0.Item4;
                var ttl0 = r0.Item5;

                // A missing service description is replaced by one built from the library and the
                // spec.
                if (desc != null)
                    _description = ParseDescription(desc);
                else
                    _description = RadioUtils.MakeDescription(_library, _spec);

                // LimitToSeed marks the description as artist-only play.
                if (_spec.LimitToSeed)
                    _description.IsPlayArtist = true;

                _session_id = r0.Item1;

                // ping timer to expire proxy sessions
                var pingcheck_period = TimeSpan.FromSeconds(30);
                // Captured copy of the id; the timer compares it with the live field so that a
                // timer from a replaced session stops itself.
                var session_id = _session_id;
                _pingTimer.TrySetTimer(() =>
                {
                    // Runs every 30 seconds. Returning true stops the timer; otherwise a Ping is
                    // posted once expiry is less than 30 seconds away. With a TTL of 120 s, the
                    // check fires on the first tick after more than 90 s have passed since the TTL
                    // was set.
                    return CallingThread.Current.AddPeriodicTimer(pingcheck_period, () =>
                    {
                        // stop timer if our session changed
                        if (_session_id != session_id || _isdisposed)
                            return true;

                        if (DateTime.UtcNow + pingcheck_period > _session_expiration_utc)
                            CallingThread.Current.Post(Ping);

                        return false;
                    });
                });
                // Sets the first expiry; until then the ping check compares against null and never
                // fires.
                UpdateTTL(ttl0);

                // First time we setup session, preplayed items must be > 0
                // and any unplayed requests should also be > 0

                // In the rare cases where the radio can't generate a valid item in the preplay
                // request, fallback to a Library sourced preplay

                await AddItems(unplayed, for_preplay: true);
                // Preplay candidates are processed first, so the chosen preplay item sits at the
                // head of the queue ahead of regular items.
                await AddItems(items);

                if (unflushed > 0)
                {
                    // The fallback applies only when preplay was still wanted, the service did
                    // send candidates, and nothing was queued. It tries a library preplay first,
                    // then a plain Continue batch.
                    if (unplayed.Count > 0)
                    {
                        if (_items.Count == 0)
                        {
                            Log.WriteTrace("Requested preplay but didn't get anything usable, ask for some real tracks");
                            var obj = RadioUtils.GetPreplayTrack(_spec, _library, _profileid, x => CanPickLocal(x));
                            if (obj != null)
                            {
                                _items.Enqueue(MakeLibraryPreplayItem(obj));
                            }
                            if (_items.Count == 0)
                            {
                                // go fetch a request
                                var r = await _proxy.Continue(_session_id, BatchSize);
                                var success = r.Item1;
                                IList<MLRadioItem> cqitems = r.Item2;
                                int? ttl = r.Item3;
                                if (success)
                                {
                                    UpdateTTL(ttl);
                                    await AddItems(cqitems);
                                }
                            }
                        }
                    }
                }

                // An empty queue here means neither the service items nor the preplay fallback
                // produced anything; items still queued from before a ReInit also count.
                if (_items.Count == 0)
                {
                    Log.WriteWarning("failed to init swim session: FailedSeedNotFound (1)");
                    return InitStatus.FailedSeedNotFound;
                }

                return InitStatus.Success;
            }
            catch (Exception e)
            {
                // Errors are classified by exception type or message text: network failures are
                // reported as FailedNetworkError, NotFound as a seed that was not found, and
                // everything else as unexpected.
                if (e is System.Net.WebException || e.Message == "NetworkError" || e.Message == "NetworkTimeout")
                {
                    Log.WriteWarning("failed to init swim session: FailedNetworkError");
                    return InitStatus.FailedNetworkError;
                }

                if (e.Message == "NotFound")
                {
                    Log.WriteWarning("failed to init swim session: FailedSeedNotFound (2)");
                    return InitStatus.FailedSeedNotFound;
                }

                Log.WriteWarning("failed to init swim: " + e.Message);
                return InitStatus.FailedUnexpectedError;
            }
        }

        /// <summary>
        /// A null TTL leaves the current expiry in place; a TTL of 300 sets the expiry to now plus
        /// five minutes.
        /// </summary>
        void UpdateTTL(int? ttl)
        {
            if (ttl.HasValue)
                _session_expiration_utc = DateTime.UtcNow + TimeSpan.FromSeconds(ttl.Value);
        }

        /// <summary>
        /// Reports no log support, although GetLog below still builds a log when called.
        /// </summary>
        bool ISwimSession.SupportsGetLog => false;

        /// <summary>
        /// Builds a text report from the service's session info (profile, seed, server log, scored
        /// pool, picked list and derepeater items), followed by this session's own log, and
        /// delivers it on the caller's context.
        /// </summary>
        void ISwimSession.GetLog(ResultCallback<string> cb_log)
        {
            Post(async clientcx =>
            {
                // Snapshot of the client log taken before the await, so lines logged during
                // GetInfo are left out.
                var clientlog = _logsb.ToString();
                var log = new StringBuilder();
                var r = await _proxy.GetInfo(_session_id);
                var success = r.Item1;
                JDictionary info = r.Item2;
                // If GetInfo fails, only the client log is returned.
                if (success)
                {
                    var profile_id = info.GetString("profile_id");
                    var broker_id = info.GetString("broker_id");
                    var user_id = info.GetOptString("user_id");
                    var verbose = info.GetString("verbose");
                    var seed = JSON.JsonEncode(info.GetObject("seed"));
                    var glog = info.GetString("log");
                    var state = info.GetObject("state");
                    var pool = state.GetObject("pool");
                    var pool_items = pool.GetList("pool");
                    var picked_items = pool.GetList("picked");
                    var dereptr = state.GetObject("derepeater");
                    var dereptr_items = dereptr.GetList("items");

                    log.Append($"Profile: {profile_id}\n");
                    log.Append($"Broker:  {broker_id}\n");
                    log.Append($"User:    {user_id}\n");
                    log.Append($"Verbose: {verbose}\n");
                    log.Append($"Seed:    {seed}\n");
                    log.Append("\n\n");

                    log.Append($"\nLog:\n\n{glog}\n\n");

                    log.Append("Pool:\n\n");
                    foreach (var item in pool_items)
                    {
                        var _seed = string.Join(", ", (item.GetObject("track") as JDictionary).Select(kv => $"{kv.Key}={kv.Value}"));
                        var audit = string.Join(", ", (item.GetObject("audit") as JDictionary).Select(kv => $"{kv.Key}={kv.Value}"));
                        var score = item.GetDouble("score");
                        // Columns are left-aligned to widths 60 and 30.
                        log.Append($"{_seed,-60} {audit,-30} score={score}\n");
                    }
                    log.Append('\n');

                    log.Append("Picked:\n\n");
                    foreach (var item in picked_items)
                    {
                        var _seed = string.Join(", ", (item.GetObject("track") as JDictionary).Select(kv => $"{kv.Key}={kv.Value}"));
                        var audit = string.Join(", ", (item.GetObject("audit") as JDictionary).Select(kv => $"{kv.Key}={kv.Value}"));
                        var score = item.GetDouble("score");
                        log.Append($"{_seed,-60} {audit,-30} score={score}\n");
                    }
                    log.Append('\n');

                    log.Append("Derepeater:\n\n");
                    foreach (var item in dereptr_items)
                    {
                        var _seed = string.Join(", ", (item as JDictionary).Select(kv => $"{kv.Key}={kv.Value}"));
                        log.Append($"{_seed}\n");
                    }

                    log.Append("\n\n");
                }
                log.Append("Client Log:\n\n");
                log.Append(clientlog);
                log.Append("\n\n");
                // The callback runs on the client's context, not on the session's.
                clientcx.Post(() => cb_log(log.ToString()));
            });
        }

        /// <summary>
        /// The type string given to the constructor; Init tries a seed preplay for album and track
        /// types.
        /// </summary>
        public string SwimType => _swim_type;

        public string SwimStatus => "online";

        public bool SupportsFeedback => true;

        /// <summary>
        /// Each ISwimSession call below only posts its work through Post, so all state changes
        /// happen inside those posted callbacks.
        /// </summary>
        void ISwimSession.Feedback(IList<long> trackids, string feedback)
        {
            Post(clientcx =>
            {
                _Feedback(trackids, feedback);
            });
        }

        void ISwimSession.ThumbsUp(IList<long> trackids, bool value)
        {
            Post(clientcx =>
            {
                _ThumbsUp(trackids, value);
            });
        }

        void ISwimSession.ThumbsDown(IList<long> trackids)
        {
            Post(clientcx =>
            {
                _ThumbsDown(trackids);
            });
        }

        void ISwimSession.PickAnother(IList<long> trackids)
        {
            Post(clientcx =>
            {
                _PickAnother(trackids);
            });
        }

        void ISwimSession.NotifyPicked(IList<long> trackids)
        {
            Post(clientcx =>
            {
                _NotifyPicked(trackids);
            });
        }

        /// <summary>
        /// The result callback is wrapped so that it runs back on the caller's context.
        /// </summary>
        void ISwimSession.GetNextItems(int nitems, IList<long> flushed_trackids, ResultCallback<IList<SwimSessionItem>> cb_result)
        {
            Post(clientcx =>
            {
                _GetNextItems(nitems, flushed_trackids, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// Result of Init; the catch block in Init maps exceptions onto the failure values.
        /// </summary>
        public enum InitStatus
        {
            Success,
            FailedNetworkError,
            FailedSeedNotFound,
            FailedUnexpectedError,
        }

        /// <summary>
        /// Sends one feedback verb for every served item that contains any of the given track ids,
        /// leaving out items without a RadioItem, such as locally built preplay items. Because the
        /// method is async void, callers never see its failures.
        /// </summary>
        async void _Feedback(IList<long> trackids, string feedback)
        {
            var items = TrackIdsToItems(trackids).Where(x => x.RadioItem != null).ToList();
            if (items.Count == 0)
            {
                return;
            }
            // Each pair couples the verb with one service item. A failed call restarts the
            // session.
            var r = await _proxy.Feedback(_session_id, items.Select(x => (feedback, x.RadioItem)).ToList());
            var success = r.Item1;
            int? ttl = r.Item2;
            if (success)
            {
                UpdateTTL(ttl);
            }
            else
            {
                await ReInit();
            }
        }

        /// <summary>
        /// The three wrappers differ only in the verb; ThumbsUp with false sends unthumbsup.
        /// </summary>
        void _PickAnother(IList<long> trackids) => _Feedback(trackids, "pickanother");

        void _ThumbsDown(IList<long> trackids) => _Feedback(trackids, "thumbsdown");

        void _ThumbsUp(IList<long> trackids, bool value) => _Feedback(trackids, value ? "thumbsup" : "unthumbsup");

        void _NotifyPicked(IList<long> trackids)
        {
        }

        /// <summary>
        /// Requests are queued so that they are answered in arrival order, even while an earlier
        /// one is awaiting the service.
        /// </summary>
        void _GetNextItems(int nitems, IList<long> flushed_trackids, ResultCallback<IList<SwimSessionItem>> cb_result)
        {
            // Store pending gets in a queue
            _get_q.Enqueue((nitems, flushed_trackids, cb_result));

            // Spin once, but never block others
            SpinGetQueue();
        }

        /// <summary>
        /// Pending GetNextItems requests, each holding the item count, the flushed track ids and
        /// the callback.
        /// </summary>
        Queue<(int, IList<long>, ResultCallback<IList<SwimSessionItem>>)> _get_q = new Queue<(int, IList<long>, ResultCallback<IList<SwimSessionItem>>)>();
        /// <summary>
        /// Held while one request is being processed.
        /// </summary>
        readonly InFlightLatch _get_inflight = new InFlightLatch();

        /// <summary>
        /// Processes one queued request at a time. If another call already holds the latch,
        /// TryEnter yields null and this call returns, leaving the holder to pick up the rest when
        /// it recurses at the end.
        /// </summary>
        async void SpinGetQueue()
        {
            if (_get_q.Count == 0)
                return;

            using (var hold1 = _get_inflight.TryEnter())
            {
                if (hold1 == null)
                    return;

                var (nitems, flushed_trackids, cb_result) = _get_q.Dequeue();

                try
                {
                    await _GetNextItems_One(nitems, flushed_trackids, cb_result);
                }
                catch (InvalidSessionException)
                {
                    // A lost session is reported as Canceled, and any other exception as
                    // UnexpectedError with its message; either way the queue keeps draining.
                    cb_result(new Result<IList<SwimSessionItem>>(Status.Canceled));
                }
                catch (Exception e)
                {
                    Log.WriteWarning("[music/mlradio] _GetNextItems Failed: {0}", e);

                    cb_result(new Result<IList<SwimSessionItem>>(Status.UnexpectedError, e.Message));
                }
            }
            // Runs after the using block has released the latch, so the next request can enter.
            SpinGetQueue();
        }
        /// <summary>
        /// True until the first request has been served.
        /// </summary>
        bool _first = true;
        /// <summary>
        /// Serves one request: it returns the flushed tracks, makes sure enough items are queued,
        /// hands out up to nitems items and records them as picked.
        /// </summary>
        async Task _GetNextItems_One(int nitems, IList<long> flushed_trackids, ResultCallback<IList<SwimSessionItem>> cb_result)
        {
            Log.WriteTrace("[music/mlradio] GetNextItem({0} / {1})", nitems, _items.Count);

            if (flushed_trackids.Count > 0)
                await FlushItems(flushed_trackids);

            bool again = false;

            // On the first request, if Init already queued enough (for example one preplay item
            // for nitems 1), the items are served at once and the refill to 15 happens after the
            // callback. Otherwise the queue is first filled to at least max(15, nitems), for
            // example 25 when nitems is 25.
            if (_first && nitems <= _items.Count)
            {
                again = true;
            }
            else
            {
                await EnsureItems(Math.Max(LowWaterMark, nitems));
            }
            _first = false;

            // Serving while preplay is still pending marks it done and persists that, so a
            // restored session skips preplay.
            if (_spec.PreplayTrackFromSeed && !_did_preplay)
            {
                _did_preplay = true;
                _SaveState();
            }

            var items = new List<SwimSessionItem>();
            // Fewer than nitems items, possibly none, are returned if the queue runs out.
            for (int i = 0; i < nitems && _items.Count > 0; ++i)
            {
                var item = _items.Dequeue();
                items.Add(MakeItem(item));
                // Kept so that later flushes and feedback can find the item by track id.
                _picked_items.Add(item);
            }
            Log.WriteTrace("[music/mlradio] returning {0} items for request of {1} items", items.Count, nitems);

            cb_result(items);

            if (again)
            {
                await EnsureItems(LowWaterMark);
            }
        }

        /// <summary>
        /// Gives back to the service every served item that has any of the flushed track ids; items
        /// without a RadioItem are left out of the call. On success they leave _picked_items; on
        /// failure the session restarts and they stay.
        /// </summary>
        async Task FlushItems(IList<long> trackids)
        {
            HashSet<Item> items = TrackIdsToItems(trackids).ToSet();

            var r = await _proxy.Return(_session_id, items.Select(x => x.RadioItem).Where(x => x != null).ToList());
            var success = r.Item1;
            int? ttl = r.Item2;
            if (success)
            {
                UpdateTTL(ttl);

                _picked_items.RemoveAll(x => items.Contains(x));
            }
            else
            {
                await ReInit();
            }
        }

        List<Item> TrackIdsToItems(IEnumerable<long> trackids)
        {
            // An item matches when any copy of any of its tracks has a listed id; the breaks make
            // sure it is added at most once.
            var set = trackids.ToSet();
            var items = new List<Item>();

            foreach (var item in _picked_items)
            {
                var bad_item = false;
                foreach (var tii in item.Tracks)
                {
                    foreach (var tl in tii.Tracks)
                    {
                        if (set.Contains(tl.TrackId))
                        {
                            items.Add(item);
                            bad_item = true;
                            break;
                        }
                    }
                    if (bad_item)
                        break;
                }
            }

            return items;
        }

        /// <summary>
        /// Requests Continue batches of 25 until the queue holds count items. It stops early on an
        /// empty batch or once 5 batches have added nothing; zerocount is never reset within the
        /// call, so those 5 batches need not be consecutive. A failed call restarts the session,
        /// and the loop then tries again.
        /// </summary>
        async Task EnsureItems(int count)
        {
            int zerocount = 0;

            while (_items.Count < count)
            {
                Log.WriteInfo("CONTINUE({0})", BatchSize);
                var r = await _proxy.Continue(_session_id, BatchSize);
                var success = r.Item1;
                IList<MLRadioItem> items = r.Item2;
                int? ttl = r.Item3;
                if (success)
                {
                    UpdateTTL(ttl);
                    var nadded = await AddItems(items);
                    if (nadded == 0)
                        ++zerocount;
                    if (zerocount == 5)
                        break; // 5 batches in a row with no items => just serve whatever we have

                    if (items.Count == 0)
                        break; // no more to get
                }
                else
                {
                    await ReInit();
                }
            }
        }

        /// <summary>
        /// Repeated calls log once and end the service session once, because CleanupSession clears
        /// the id on the first call.
        /// </summary>
        public void Dispose()
        {
            _pingTimer.DisposeAndCancel();
            if (!_isdisposed)
            {
                _isdisposed = true;
                Log.WriteDebug("dispose session");
            }
            CleanupSession();
        }

        /// <summary>
        /// Ends the current session on the radio service without waiting for the answer, and
        /// forgets it here, so the next service call begins a new one.
        /// </summary>
        void CleanupSession()
        {
            // Clearing the id before End also stops the ping timer on its next tick, because the
            // timer sees that the id changed.
            var session_id = _session_id;
            _session_id = null;
            if (session_id != null)
                _ = _proxy.End(session_id);
        }

        public MLRadioSession(
              Sooid zoneid,
              Library library,
              Sooid profileid,
              IMessage state,
              SwimMediaSpec spec,
              string swim_type,
              bool is_user_initiated
              )
        {
            // Each session's logger is tagged with mlradio and the next session number.
            Log = new Logger(null, "radiodebug", Bits.Gate(new[] { "zalsabex.broker.radiodebug" }), new[] { "mlradio", (++__sessionid).ToString() }, null, false);
            // Copies every log line into _logsb, with the exception text appended when one is
            // present.
            Log.Message += (level, msg, e) => _logsb.AppendFormatLine(e != null ? $"[{level}] {msg}: {e}" : $"[{level}] {msg}");
            _debug = Log.IsDebugEnabled;
            Log.WriteDebug("created session\n{0}", spec.ToString(library));
            _swim_type = swim_type;
            _is_user_initiated = is_user_initiated;
            _profileid = profileid;
            _library = library;
            _spec = spec;
            _zoneid = zoneid;
            _proxy = new SwimProxy();

            // Restored state carries only DidPreplay, and a null value counts as false.
            if (state is TransportDb.SwimState swim_state)
            {
                _did_preplay = swim_state.DidPreplay == true;
            }
            else
            {
                _thumbsup = new HashSet<long>();
                _thumbsdown = new HashSet<long>();
                _did_preplay = false;
            }
        }

        /// <summary>
        /// Keeps the service session alive. On failure the session is forgotten through
        /// CleanupSession; otherwise the expiry moves forward. Being async void, it runs detached
        /// from the timer that posted it.
        /// </summary>
        async void Ping()
        {
            var r = await _proxy.Ping(_session_id);
            var success = r.Item1;
            int? ttl = r.Item2;
            if (!success)
            {
                // session lost
                CleanupSession();
            }
            else
            {
                UpdateTTL(ttl);
            }
        }


        protected override MLRadioSession Copy()
        {
            // MemberwiseClone is shallow, so the copy shares the queues, lists, proxy and logger
            // with this instance.
            return (MLRadioSession)MemberwiseClone();
        }

        /// <summary>
        /// Runs Init again after a failed service call; Init ends the old session before opening a
        /// new one.
        /// </summary>
        async Task ReInit()
        {
            Log.WriteTrace("reinitializing because session was lost");
            await Init();
        }

        internal void OnChanged()
        {
            // Raises Changed with this session as the argument.
            FireEvent(ChangedEvent, x => x(this));
        }

        SwimDescription ISwimSession.Description => Read(self => self._description);
    }
}
