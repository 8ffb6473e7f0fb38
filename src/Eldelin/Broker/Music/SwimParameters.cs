/*
 * Describes what a swim is seeded from and with which options, and classifies genres for it.
 * SwimParameters carries a priority, a user-initiated flag and a SwimMediaSpec. The spec holds
 * seed id lists, filter flags and optional serialized query criteria. ComputeSwimType maps the
 * seeds to a type string, the Perform*Query methods deserialize criteria and cache the resulting
 * library focus on the spec, and ToString(Library) resolves every seed against a library for a
 * readable dump. RadioGenreHelper answers membership checks against fixed genre sets.
 */
using Base;
using Messaging;
using Eldelin.Broker.Api;
using Eldelin.Broker.Metadata;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// A list of tracks that also carries an IsPreplayTrack flag, which defaults to false. The
    /// single-track constructor wraps its argument, even a null one, in a one-element list.
    /// </summary>
    public class SwimSessionItem : List<TrackLite>
    {
        public SwimSessionItem(IEnumerable<TrackLite> ts) :
        base(ts) { }

        public SwimSessionItem(TrackLite t) :
        base(new List<TrackLite> { t }) { }

        public SwimSessionItem() { }

        public bool IsPreplayTrack { get; set; }
    }

    /// <summary>
    /// Options for one swim request; the constructor does not create Media, so it stays null until
    /// assigned.
    /// </summary>
    public sealed class SwimParameters
    {
        public SwimPriority Priority { get; set; }

        public bool IsUserInitiated { get; set; }

        public SwimMediaSpec Media { get; set; }

        public SwimParameters()
        {
        }
    }

    public sealed class SwimMediaSpec
    {
        /// <summary>
        /// Every list starts empty rather than null, so the counts in IsSingleObjectRadio and
        /// ComputeSwimType and the loops in ToString work on a fresh spec. Setting any list
        /// property to null makes them throw.
        /// </summary>
        public SwimMediaSpec()
        {
            TrackIds = new List<Int64>();
            AlbumIds = new List<Int64>();
            ComposerIds = new List<Int64>();
            PerformerIds = new List<Int64>();
            Genres = new List<string>();
            Labels = new List<string>();
            Tags = new List<Sooid>();
            Playlists = new List<Sooid>();
            WorkIds = new List<Int64>();
            PerformanceIds = new List<Int64>();
        }

        /// <summary>
        /// MemberwiseClone copies references only: the clone shares every id list, criteria byte
        /// array and cached focus list with the original, so adding an id through one instance
        /// changes both.
        /// </summary>
        public SwimMediaSpec ShallowClone()
        {
            return (SwimMediaSpec)MemberwiseClone();
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. Auto swim beats everything,
        /// followed by single performer, composer, album, track and work seeds. Performance is the
        /// one case that does not need a single-object seed. For example, one PerformerId with no
        /// criteria and LimitToSeed true gives "artistonly". One PerformerId plus one Genre sums to
        /// 2 seeds, so every single-object test fails, there is no performance id, and the result
        /// is null.
        /// </summary>
        public string ComputeSwimType()
        {
            Debug.WriteInfo($"ComputeSwimType(LimitToSeed={LimitToSeed}, PerformerIds.Count={PerformerIds.Count}, ComposerIds.Count={ComposerIds.Count})");

            if (IsAutoSwim)
                return "queue";
            if (IsSingleObjectRadio && PerformerIds.Count == 1)
                return LimitToSeed ? "artistonly"
                                   : "artist";
            if (IsSingleObjectRadio && ComposerIds.Count == 1)
                return LimitToSeed ? "composeronly"
                                   : "composer";
            if (IsSingleObjectRadio && AlbumIds.Count == 1)
                return "album";
            if (IsSingleObjectRadio && TrackIds.Count == 1)
                return "track";
            if (IsSingleObjectRadio && WorkIds.Count == 1)
                return "work";
            if (PerformanceIds.Count >= 1)
                return "performance";
            if (IsSingleObjectRadio && Genres.Count == 1)
                return "genre";

            return null;
        }

        /// <summary>
        /// True when exactly one id or name exists across all ten seed lists and no criteria blob
        /// is set. For example, one TrackId alone is true, but one TrackId with TrackCriteria set
        /// is false. Tags, Labels and Playlists count toward the sum although ComputeSwimType has
        /// no type for them, so a lone tag seed yields null.
        /// </summary>
        public bool IsSingleObjectRadio
        {
            get
            {
                return (TrackIds.Count +
                        AlbumIds.Count +
                        ComposerIds.Count +
                        PerformerIds.Count +
                        Genres.Count +
                        Labels.Count +
                        Tags.Count +
                        Playlists.Count +
                        WorkIds.Count +
                        PerformanceIds.Count) == 1 &&
                        AlbumCriteria == null &&
                        TrackCriteria == null &&
                        PerformerCriteria == null &&
                        ComposerCriteria == null &&
                        WorkCriteria == null;
            }
        }

        public Sooid ProfileId { get; set; }
        public IList<Int64> TrackIds { get; set; }
        public IList<Int64> AlbumIds { get; set; }
        public IList<Int64> ComposerIds { get; set; }
        public IList<Int64> PerformerIds { get; set; }
        public IList<string> Genres { get; set; }
        public IList<string> Labels { get; set; }
        public IList<Sooid> Tags { get; set; }
        public IList<Sooid> Playlists { get; set; }
        public IList<Int64> WorkIds { get; set; }
        public IList<Int64> PerformanceIds { get; set; }

        public bool LimitToSeed { get; set; }
        public bool LimitToLibrary { get; set; }
        public bool PreplayTrackFromSeed { get; set; }

        /// <summary>
        /// Serialized query criteria. Any non-null one turns IsSingleObjectRadio off, and each is
        /// decoded by its matching Perform*Query method and by ToString.
        /// </summary>
        public byte[] AlbumCriteria { get; set; }
        public byte[] TrackCriteria { get; set; }
        public byte[] PerformerCriteria { get; set; }
        public byte[] ComposerCriteria { get; set; }
        public byte[] WorkCriteria { get; set; }

        public bool IncludeHidden { get; set; }
        public bool FilterExplicit { get; set; }

        public bool IsAutoSwim { get; set; }

        /// <summary>
        /// Cached focus results, filled lazily by the Perform*Query methods; they stay null until
        /// the first query and are reused after it.
        /// </summary>
        internal IList<LibraryAlbum> _albumfocus;
        internal IList<LibraryTrack> _trackfocus;
        internal IList<LibraryPerformer> _performerfocus;
        internal IList<LibraryPerformer> _composerfocus;
        internal IList<LibraryWork> _workfocus;

        /// <summary>
        /// Runs the album query only while no result is cached. Later calls return the cached list
        /// even when given a different library or profile id, and a ShallowClone carries that cache
        /// along. If Perform returns null, the query runs again on the next call. The track,
        /// performer, composer and work queries below follow the same pattern.
        /// </summary>
        internal IList<LibraryAlbum> PerformAlbumQuery(Library library, Sooid profileid)
        {
            if (null == _albumfocus)
            {
                PT.Start("perform album query");
                var albumQueryCriteria = AlbumQueryCriteriaSerializer.Deserialize(library, AlbumCriteria);
                _albumfocus = new LibraryAlbumFocusQuery(library, profileid, albumQueryCriteria).Perform();
                PT.End();
            }

            return _albumfocus;
        }

        internal IList<LibraryTrack> PerformTrackQuery(Library library, Sooid profileid)
        {
            if (null == _trackfocus)
            {
                PT.Start("perform track query");
                var trackQueryCriteria = TrackQueryCriteriaSerializer.Deserialize(library, TrackCriteria);
                _trackfocus = new LibraryTrackFocusQuery(library, profileid, trackQueryCriteria).Perform();
                PT.End();
            }

            return _trackfocus;
        }

        internal IList<LibraryPerformer> PerformPerformerQuery(Library library, Sooid profileid)
        {
            if (null == _performerfocus)
            {
                PT.Start("perform performer query");
                var performerQueryCriteria = PerformerQueryCriteriaSerializer.Deserialize(library, PerformerCriteria);
                _performerfocus = new LibraryPerformerFocusQuery(library, profileid, performerQueryCriteria).Perform();
                PT.End();
            }

            return _performerfocus;
        }

        /// <summary>
        /// Composer criteria go through the performer serializer and the performer focus query, so
        /// composers come back as LibraryPerformer. The result is cached separately from the
        /// performer query.
        /// </summary>
        internal IList<LibraryPerformer> PerformComposerQuery(Library library, Sooid profileid)
        {
            if (null == _composerfocus)
            {
                PT.Start("perform composer query");
                var composerQueryCriteria = PerformerQueryCriteriaSerializer.Deserialize(library, ComposerCriteria);
                _composerfocus = new LibraryPerformerFocusQuery(library, profileid, composerQueryCriteria).Perform();
                PT.End();
            }

            return _composerfocus;
        }

        internal IList<LibraryWork> PerformWorkQuery(Library library, Sooid profileid)
        {
            if (null == _workfocus)
            {
                PT.Start("perform work query");
                var workQueryCriteria = WorkQueryCriteriaSerializer.Deserialize(library, WorkCriteria);
                _workfocus = new LibraryWorkFocusQuery(library, profileid, workQueryCriteria).Perform();
                PT.End();
            }

            return _workfocus;
        }

        /// <summary>
        /// Resolves each seed against the library and writes one line per entry found. Ids or names
        /// that the library cannot resolve are skipped without a note, so the dump can list fewer
        /// entries than the spec holds. Criteria are deserialized afresh here and neither read from
        /// nor written to the focus cache.
        /// </summary>
        public string ToString(Library library)
        {
            SwimMediaSpec spec = this;

            if (null == library)
                return "SwimMediaSpec[no library]";

            var sb = new StringBuilder();

            sb.AppendFormatLine("SwimMediaSpec:");
            sb.AppendFormatLine("  LimitToSeed = " + LimitToSeed);
            sb.AppendFormatLine("  PreplayTrackFromSeed = " + PreplayTrackFromSeed);

            foreach (string genrename in spec.Genres)
            {
                LibraryGenre b = library.GetGenre(genrename);
                if (null != b)
                    sb.AppendFormatLine("  Genre: " + b.Name);
            }

            foreach (string labelname in spec.Labels)
            {
                LibraryLabel b = library.GetLabel(labelname);
                if (null != b)
                    sb.AppendFormatLine("  Label: " + b.Name);
            }

            foreach (Int64 trackid in spec.TrackIds)
            {
                TrackLite track = library.GetTrackLite(trackid);
                if (null != track)
                    sb.AppendFormatLine("  Track: " + track);
            }

            foreach (Int64 albumid in spec.AlbumIds)
            {
                LibraryAlbum album = library.GetAlbumById(albumid, true, false);
                if (null != album)
                    sb.AppendFormatLine("  Album: " + album);
            }

            foreach (Int64 composerid in spec.ComposerIds)
            {
                LibraryPerformer composer = library.GetPerformerById(composerid, true, false);
                if (null != composer)
                    sb.AppendFormatLine("  Composer: " + composer);
            }

            foreach (Int64 performerid in spec.PerformerIds)
            {
                LibraryPerformer performer = library.GetPerformerById(performerid, true, false);
                if (null != performer)
                    sb.AppendFormatLine("  Performer: " + performer);
            }

            foreach (Int64 workid in spec.WorkIds)
            {
                LibraryWork work = library.GetWorkById(workid, true, false);
                if (null != work)
                    sb.AppendFormatLine("  Work: " + work);
            }

            foreach (Int64 performanceid in spec.PerformanceIds)
            {
                LibraryPerformance performance = library.GetPerformanceById(performanceid, true);
                if (null != performance)
                    sb.AppendFormatLine("  Performance: " + performance);
            }

            foreach (Sooid id in spec.Tags)
            {
                LibraryTag tag = library.GetTag(id);
                if (null != tag)
                    sb.AppendFormatLine("  Tag: " + tag.Name);
            }

            foreach (Sooid id in spec.Playlists)
            {
                var playlist = library.PlaylistManager.GetPlaylistById(id);
                if (null != playlist)
                    sb.AppendFormatLine("  Playlist: " + playlist.Name);
            }

            // Album criteria are shown through the generic binary message decoder, while the other
            // criteria go through their own serializer and ToPrettyString.
            if (spec.AlbumCriteria != null)
                sb.AppendFormatLine("  AlbumCriteria: {0}", PELRAVIAMessageHelper.DecodeBinaryMessage(spec.AlbumCriteria));
            if (spec.TrackCriteria != null)
                sb.AppendFormatLine("  TrackCriteria: {0}", TrackQueryCriteriaSerializer.Deserialize(library,
                                                                                                     spec.TrackCriteria).ToPrettyString());
            if (spec.PerformerCriteria != null)
                sb.AppendFormatLine("  PerformerCriteria: {0}", PerformerQueryCriteriaSerializer.Deserialize(library,
                                                                                                             spec.PerformerCriteria).ToPrettyString());
            if (spec.ComposerCriteria != null)
                sb.AppendFormatLine("  ComposerCriteria: {0}", PerformerQueryCriteriaSerializer.Deserialize(library,
                                                                                                            spec.ComposerCriteria).ToPrettyString());
            if (spec.WorkCriteria != null)
                sb.AppendFormatLine("  WorkCriteria: {0}", WorkQueryCriteriaSerializer.Deserialize(library,
                                                                                                    spec.WorkCriteria).ToPrettyString());

            return sb.ToString();
        }
    }

    /// <summary>
    /// Fixed genre sets built once in the static constructor. Lookups use the default string
    /// comparer, so matching is exact and case-sensitive: "Pop" is a broad genre but "pop" is not.
    /// </summary>
    internal static class RadioGenreHelper
    {
        #region Fields

        private static HashSet<string> _broad;
        private static HashSet<string> _holiday;

        #endregion Fields

        #region Constructors

        static RadioGenreHelper()
        {
            _broad = new HashSet<string>();
            _broad.Add("International");
            _broad.Add("Adult Alternative");
            _broad.Add("Adult Alternative Pop/Rock");
            _broad.Add("Adult Contemporary");
            _broad.Add("Adult Contemporary R&B");
            _broad.Add("Alternative Pop/Rock");
            _broad.Add("Disco");
            _broad.Add("EDM");
            _broad.Add("Electro");
            _broad.Add("Experimental");
            _broad.Add("Funk");
            _broad.Add("Indie Pop");
            _broad.Add("Indie Rock");
            _broad.Add("Pop");
            _broad.Add("Pop/Rock");
            _broad.Add("Punk");
            _broad.Add("Rap");
            _broad.Add("Keyboard");
            _broad.Add("Club/Dance");

            _holiday = new HashSet<string>();
            _holiday.Add("Holiday");
            _holiday.Add("Carols");
            _holiday.Add("Christmas");
            _holiday.Add("Easter");
            _holiday.Add("Halloween");
            _holiday.Add("Holidays");
            _holiday.Add("Thanksgiving");
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// True for exactly "Classical" or any holiday genre such as "Christmas"; a null name gives
        /// false.
        /// </summary>
        public static bool IsDirectOnlyGenre(string s)
        {
            return s == "Classical" || IsHoliday(s);
        }

        /// <summary>
        /// Checks the same set as IsBroadGenre, so the two always give the same answer.
        /// </summary>
        public static bool IsStratifiedGenre(string s)
        {
            return _broad.Contains(s);
        }

        public static bool IsBroadGenre(string s)
        {
            return _broad.Contains(s);
        }

        public static bool IsHoliday(string s)
        {
            return _holiday.Contains(s);
        }

        /// <summary>
        /// Returns true at the first holiday entry; an empty sequence gives false.
        /// </summary>
        public static bool IsHoliday(IEnumerable<string> e)
        {
            foreach (var path in e)
                if (IsHoliday(path))
                    return true;
            return false;
        }

        #endregion Methods
    }
}
