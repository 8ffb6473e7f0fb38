/*
 * SortEnv carries the settings that decide how library albums, tracks, performers, composers,
 * works, performances and folder items are ordered: language, name order, album date preference,
 * profile, hidden items, various-artists handling and a random seed. The constructor builds an
 * ascending and a reversed fallback ordering for each entity type, and the Get…FallbackOrdering
 * methods pick one by direction. Compiled mutation-aware comparers are built on first use. When a
 * Library is set, they are shared through a per-library cache keyed by the settings that shape
 * them. Equality and hashing let equal settings be recognised, and the culture for string
 * comparison is resolved lazily from Language.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Zalsabex;
using Zalsabex.Broker.Api;
using Sooid = System.Sooid;
using Base;
using System.Collections.Immutable;
using Zalsabex.Core;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    public sealed class SortEnv
    {
        /// <summary>
        /// Weak table keyed by Library, so a library's comparer cache goes away when the library is
        /// collected. Inside it, envs whose FallbackKey is equal share one CompiledFallbacks.
        /// </summary>
        private static readonly ConditionalWeakTable<Library, ConcurrentDictionary<FallbackKey, CompiledFallbacks>> _fallbackCache = new();

        /// <summary>
        /// Caches the comma-joined form of LanguagePreferences. The list is init-only, so the join
        /// is computed once per instance.
        /// </summary>
        private string _languagepreferenceskey;
        private string _language;
        private CultureInfo _cultureInfo;
        /// <summary>
        /// Object-initializer values such as Language are assigned only after this body runs. The
        /// ordering objects built here are therefore created before those settings are set, and
        /// they receive a reference to this instance rather than a copy of its values.
        /// </summary>
        public SortEnv()
        {
            ProfileId = Profile.DummyProfileId;
            Language = null;
            OrderByLastFirstName = false;
            OrderComposersByLastFirstName = true;
            SortAsComposer = false;
            AlbumDatePreference = AlbumDatePreference.Default;
            IncludeHidden = false;
            VariousArtistsSortKey = null;
            LanguagePreferences = null;
            TrackFallbackOrdering = new TrackFallbackOrdering(this);
            TrackFallbackOrderingReversed = TrackFallbackOrdering.Reverse();
            AlbumFallbackOrdering = new AlbumFallbackOrdering(this);
            AlbumFallbackOrderingReversed = AlbumFallbackOrdering.Reverse();
            WorkFallbackOrdering = new WorkFallbackOrdering(this);
            WorkFallbackOrderingReversed = WorkFallbackOrdering.Reverse();
            PerformanceFallbackOrdering = new PerformanceFallbackOrdering(this);
            PerformanceFallbackOrderingReversed = PerformanceFallbackOrdering.Reverse();
            PerformerFallbackOrdering = new PerformerFallbackOrdering(this);
            PerformerFallbackOrderingReversed = PerformerFallbackOrdering.Reverse();
            ComposerFallbackOrdering = new ComposerFallbackOrdering(this);
            ComposerFallbackOrderingReversed = ComposerFallbackOrdering.Reverse();
            FolderItemFallbackOrdering = new FolderItemFallbackOrdering(this);
            FolderItemFallbackOrderingReversed = FolderItemFallbackOrdering.Reverse();
        }
        public Library Library { get; set; }
        public IList<string> LanguagePreferences { get; init; }
        /// <summary>
        /// Null when there are no preferences. Otherwise the entries joined by commas, e.g.
        /// ["en","fr"] gives "en,fr". This string stands in for the list in FallbackKey and
        /// GetHashCode.
        /// </summary>
        public string LanguagePreferencesKey { get { return LanguagePreferences == null ? null : _languagepreferenceskey ??= string.Join(",", LanguagePreferences); } }
        public bool OrderByLastFirstName { get; init; }
        public bool OrderComposersByLastFirstName { get; init; }
        public bool SortAsComposer { get; set; }
        public bool IncludeHidden { get; init; }
        public AlbumDatePreference AlbumDatePreference { get; init; }
        public System.Sooid ProfileId { get; init; }
        public Guid ProfileIdGuid { get { return ProfileId.GuidData; } }
        public string VariousArtistsSortKey { get; init; }
        public bool OrderVariousArtistsByAlbumTitle { get; init; }        
        public int RandomSeed { get; init; }

        public string Language { get { return _language; } init { _language = value; } }
        /// <summary>
        /// Resolved on first access and kept in _cultureInfo, so the log message is written at most
        /// once per instance. An unknown culture name is logged and replaced by the current
        /// culture, and a null Language logs a warning and uses the current culture too.
        /// </summary>
        public CultureInfo LanguageCultureInfo
        {
            get
            {
                if (_cultureInfo == null)
                {
                    if (_language != null)
                    {
                        try
                        {
                            _cultureInfo = CultureInfo.GetCultureInfo(_language);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteException("Failed to get culture info for language " + _language, ex);
                            _cultureInfo = CultureInfo.CurrentCulture;
                        }
                    }
                    else
                    {
                        Log.WriteWarning("null SortEnv language. Defaulting to current culture.");
                        _cultureInfo = CultureInfo.CurrentCulture;
                    }
                }
                return _cultureInfo;
            }
        }

        /// <summary>
        /// Non-random sorts always get seed 0. A random sort keeps a nonzero seed, and a zero seed
        /// is replaced by a fresh value from Random.Shared in [1, int.MaxValue). For example,
        /// (true, 42) gives 42, (false, 42) gives 0, and (true, 0) gives some positive number.
        /// </summary>
        public static int NormalizeSeed(bool isRandom, int seed) => isRandom ? (seed == 0 ? Random.Shared.Next(1, int.MaxValue) : seed) : 0;
        /// <summary>
        /// A null seed counts as 0, so a random sort with no seed gets a freshly drawn one.
        /// </summary>
        public static int NormalizeSeed(bool isRandom, int? seed) => NormalizeSeed(isRandom, seed ?? 0);

        /// <summary>
        /// Library and SortAsComposer are not compared, so a clone from WithSortAsComposer equals
        /// its source. The null-equality test comes before SequenceEqual, so SequenceEqual runs
        /// only when both lists are non-null.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o is not SortEnv other) return false;
            return other.Language == Language &&
                   other.OrderByLastFirstName == OrderByLastFirstName &&
                   other.OrderComposersByLastFirstName == OrderComposersByLastFirstName &&
                   other.AlbumDatePreference == AlbumDatePreference &&
                   other.ProfileId == ProfileId &&
                   other.IncludeHidden == IncludeHidden &&
                   other.VariousArtistsSortKey == VariousArtistsSortKey &&
                   other.OrderVariousArtistsByAlbumTitle == OrderVariousArtistsByAlbumTitle &&
                   (other.LanguagePreferences == null) == (LanguagePreferences == null) &&
                   other.RandomSeed == RandomSeed &&
                   (other.LanguagePreferences == null || other.LanguagePreferences.SequenceEqual(LanguagePreferences));
        }
        /// <summary>
        /// These comparer properties are assigned only in the constructor.
        /// </summary>
        public IComparer<ISortableWork> WorkFallbackOrdering { get; private set; }
        public IComparer<ISortableWork> WorkFallbackOrderingReversed { get; private set; }
        public IComparer<ISortablePerformance> PerformanceFallbackOrdering { get; private set; }
        public IComparer<ISortablePerformance> PerformanceFallbackOrderingReversed { get; private set; }
        public IComparer<ISortablePerformer> PerformerFallbackOrdering { get; private set; }
        public IComparer<ISortablePerformer> PerformerFallbackOrderingReversed { get; private set; }
        public IComparer<ISortablePerformer> ComposerFallbackOrdering { get; private set; }
        public IComparer<ISortablePerformer> ComposerFallbackOrderingReversed { get; private set; }
        public IComparer<ISortableTrack> TrackFallbackOrdering { get; private set; }
        public IComparer<ISortableTrack> TrackFallbackOrderingReversed { get; private set; }
        public IComparer<ISortableAlbum> AlbumFallbackOrdering { get; private set; }
        public IComparer<ISortableAlbum> AlbumFallbackOrderingReversed { get; private set; }
        public IComparer<FolderItem> FolderItemFallbackOrdering { get; private set; }
        public IComparer<FolderItem> FolderItemFallbackOrderingReversed { get; private set; }

        public IComparer<ISortableTrack> GetTrackFallbackOrdering(bool asc)
        {
            return asc ? TrackFallbackOrdering : TrackFallbackOrderingReversed;
        }

        public IComparer<ISortableAlbum> GetAlbumFallbackOrdering(bool asc)
        {
            return asc ? AlbumFallbackOrdering : AlbumFallbackOrderingReversed;
        }

        public IComparer<ISortablePerformer> GetPerformerFallbackOrdering(bool asc)
        {
            return asc ? PerformerFallbackOrdering : PerformerFallbackOrderingReversed;
        }

        public IComparer<ISortablePerformer> GetComposerFallbackOrdering(bool asc)
        {
            return asc ? ComposerFallbackOrdering : ComposerFallbackOrderingReversed;
        }

        public IComparer<ISortableWork> GetWorkFallbackOrdering(bool asc)
        {
            return asc ? WorkFallbackOrdering : WorkFallbackOrderingReversed;
        }

        public IComparer<ISortablePerformance> GetPerformanceFallbackOrdering(bool asc)
        {
            return asc ? PerformanceFallbackOrdering : PerformanceFallbackOrderingReversed;
        }

        public IComparer<FolderItem> GetFolderItemFallbackOrdering(bool asc)
        {
            return asc ? FolderItemFallbackOrdering : FolderItemFallbackOrderingReversed;
        }


        /// <summary>
        /// Snapshot of the settings that shape the compiled comparers, taken when the key is
        /// constructed. ProfileId, RandomSeed and SortAsComposer are not part of it, so envs that
        /// differ only in those share one cache entry.
        /// </summary>
        internal readonly struct FallbackKey(SortEnv env) : IEquatable<FallbackKey>
        {
            private readonly string _language = env.Language;
            private readonly string _languagePreferencesKey = env.LanguagePreferencesKey;
            private readonly bool _orderByLastFirstName = env.OrderByLastFirstName;
            private readonly bool _orderComposersByLastFirstName = env.OrderComposersByLastFirstName;
            private readonly bool _orderVariousArtistsByAlbumTitle = env.OrderVariousArtistsByAlbumTitle;
            private readonly bool _includeHidden = env.IncludeHidden;
            private readonly AlbumDatePreference _albumDatePreference = env.AlbumDatePreference;
            private readonly string _variousArtistsSortKey = env.VariousArtistsSortKey;

            /// <summary>
            /// Language preferences are compared through their joined key string rather than as
            /// lists.
            /// </summary>
            public bool Equals(FallbackKey o) =>
                _language == o._language &&
                _languagePreferencesKey == o._languagePreferencesKey &&
                _orderByLastFirstName == o._orderByLastFirstName &&
                _orderComposersByLastFirstName == o._orderComposersByLastFirstName &&
                _orderVariousArtistsByAlbumTitle == o._orderVariousArtistsByAlbumTitle &&
                _includeHidden == o._includeHidden &&
                _albumDatePreference == o._albumDatePreference &&
                _variousArtistsSortKey == o._variousArtistsSortKey;
            public override bool Equals(object o) => o is FallbackKey k && Equals(k);
            public override int GetHashCode()
            {
                var hash = new HashCode();
                hash.Add(_language);
                hash.Add(_languagePreferencesKey);
                hash.Add(_orderByLastFirstName);
                hash.Add(_orderComposersByLastFirstName);
                hash.Add(_orderVariousArtistsByAlbumTitle);
                hash.Add(_includeHidden);
                hash.Add(_albumDatePreference);
                hash.Add(_variousArtistsSortKey);
                return hash.ToHashCode();
            }
        }

        /// <summary>
        /// Holds one compiled comparer per sortable entity type. When a Library is set, one
        /// instance is shared by every env with an equal FallbackKey for that library.
        /// </summary>
        private sealed class CompiledFallbacks
        {
            public Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortableAlbum> Album;
            public Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortableTrack> Track;
            public Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortablePerformer> Performer;
            public Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortablePerformer> Composer;
            public Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortableWork> Work;
            public Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortablePerformance> Performance;
        }

        /// <summary>
        /// Per-instance cache of the resolved comparers. MemberwiseClone copies this reference, so
        /// a clone made after resolution reuses the same set.
        /// </summary>
        private CompiledFallbacks _fallbacks;

        private CompiledFallbacks Fallbacks => _fallbacks ??= ResolveFallbacks();

        internal Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortableAlbum> AlbumFallbackComparer => Fallbacks.Album;
        internal Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortableTrack> TrackFallbackComparer => Fallbacks.Track;
        internal Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortablePerformer> PerformerFallbackComparer => Fallbacks.Performer;
        internal Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortablePerformer> ComposerFallbackComparer => Fallbacks.Composer;
        internal Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortableWork> WorkFallbackComparer => Fallbacks.Work;
        internal Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortablePerformance> PerformanceFallbackComparer => Fallbacks.Performance;

        /// <summary>
        /// Without a Library, each env builds its own comparers and nothing is shared. With one,
        /// GetOrAdd passes this env as state to a static factory. Under a race the factory may run
        /// more than once, but only one stored result is returned. The comparers capture the env
        /// that built them, so a later env with an equal key reads every setting outside
        /// FallbackKey from that first env.
        /// </summary>
        private CompiledFallbacks ResolveFallbacks()
        {
            if (Library == null) return BuildFallbackComparers();
            var perLibrary = _fallbackCache.GetValue(Library, static _ => new ConcurrentDictionary<FallbackKey, CompiledFallbacks>());
            return perLibrary.GetOrAdd(new FallbackKey(this), static (_, env) => env.BuildFallbackComparers(), this);
        }

        /// <summary>
        /// Packs a date as yyyymmdd. Year 2021, month 3, day 7 becomes 20210307, so integer order
        /// follows calendar order as long as month and day stay below 100.
        /// </summary>
        internal static int NullDateToInt(NullDateValue d) => d.Year * 10000 + d.Month * 100 + d.Day;

        /// <summary>
        /// Albums are ordered by performed-by sort key using title comparison with nulls last, then
        /// by the year of the album date, then by localized sort key using plain culture
        /// comparison, and finally by AlbumId as the last tie-breaker. The descending flag applies
        /// to every key, and BuildFallbackComparers uses the default ascending form.
        /// </summary>
        internal Zalsabex.Core.OrderedCache.MutationAwareComparer<ISortableAlbum> BuildAlbumFallback(bool descending = false)
        {
            var env = this;
            return Zalsabex.Core.OrderedCache.ComparerBuilderFactory<ISortableAlbum>.For<LibraryAlbum>()
                .ThenByString(album => album.GetPerformedBySortKey(env), env.LanguageTitleStringCompare, descending: descending, nullLast: true)
                .ThenBy(album => album.GetDate(env).HasValue ? (int?)album.GetDate(env).Year : (int?)null, descending, !descending)
                .ThenByString(album => album.GetLocalizedSortKey(env), env.LanguageStringCompare, descending: descending, nullLast: true)
                .ThenBy<long>(album => album.AlbumId, descending: descending)
                .Compile();
        }

        /// <summary>
        /// Shallow copy. The cached culture, joined preferences key, _fallbacks and the ordering
        /// objects are shared with the source, and those ordering objects still reference the
        /// source env, not the clone.
        /// </summary>
        internal SortEnv WithSortAsComposer(bool value)
        {
            var e = (SortEnv)MemberwiseClone();
            e.SortAsComposer = value;
            return e;
        }

        /// <summary>
        /// Album, track and performance keys read settings from this env. Performer keys use a
        /// clone with SortAsComposer false, while composer and work keys use clones with it true,
        /// so each key lookup sees the composer flag it needs.
        /// </summary>
        private CompiledFallbacks BuildFallbackComparers()
        {
            var env = this;
            var performerEnv = WithSortAsComposer(false);
            var composerEnv = WithSortAsComposer(true);
            var workEnv = WithSortAsComposer(true);

            var albumComp = BuildAlbumFallback();

            // Tracks are ordered first by their album using the album comparer, so they group in
            // album order. Within an album they go by media number, track number and SortKey, with
            // TrackId last.
            var trackComp = Zalsabex.Core.OrderedCache.ComparerBuilderFactory<ISortableTrack>.For<LibraryTrack>()
                .ThenByNested(track => track.Album, albumComp)
                .ThenBy<int>(track => track.MediaNumber)
                .ThenBy<int>(track => track.TrackNumber)
                .ThenBy<string>(track => track.SortKey)
                .ThenBy<long>(track => track.TrackId)
                .Compile();

            // Performers are ordered by performer sort key (title comparison, nulls last), with
            // PerformerId as the tie-breaker.
            var performerComp = Zalsabex.Core.OrderedCache.ComparerBuilderFactory<ISortablePerformer>.For<LibraryPerformer>()
                .ThenByString(p => p.GetPerformerSortKey(performerEnv), performerEnv.LanguageTitleStringCompare, nullLast: true)
                .ThenBy<long>(p => p.PerformerId)
                .Compile();

            var composerComp = Zalsabex.Core.OrderedCache.ComparerBuilderFactory<ISortablePerformer>.For<LibraryPerformer>()
                .ThenByString(p => p.GetComposerSortKey(composerEnv), composerEnv.LanguageTitleStringCompare, nullLast: true)
                .ThenBy<long>(p => p.PerformerId)
                .Compile();

            // Works are ordered by composers key, then title key, then performance count in
            // descending order, with a null count taken as 0, so more-performed works come first.
            // WorkId breaks any remaining tie.
            var workComp = Zalsabex.Core.OrderedCache.ComparerBuilderFactory<ISortableWork>.For<LibraryWork>()
                .ThenByString(w => w.GetComposersSortKey(workEnv), workEnv.LanguageTitleStringCompare, nullLast: true)
                .ThenByString(w => w.SortKey, workEnv.LanguageTitleStringCompare, nullLast: true)
                .ThenBy(w => w.GetPerformanceCount(workEnv) ?? 0, descending: true)
                .ThenBy<long>(w => w.WorkId)
                .Compile();

            // A performance's date is packed with NullDateToInt, and a missing date becomes null.
            // PerformanceId then orders performances that share a date.
            var performanceComp = Zalsabex.Core.OrderedCache.ComparerBuilderFactory<ISortablePerformance>.For<LibraryPerformance>()
                .ThenBy(p => p.GetDate(env).HasValue ? NullDateToInt(p.GetDate(env)) : (int?)null, false, true)
                .ThenBy<long>(p => p.PerformanceId)
                .Compile();

            var fallbacks = new CompiledFallbacks
            {
                Album = albumComp,
                Track = trackComp,
                Performer = performerComp,
                Composer = composerComp,
                Work = workComp,
                Performance = performanceComp,
            };

            return fallbacks;
        }

        /// <summary>
        /// Hashes the same fields that Equals compares. The preferences list enters through its
        /// joined key, so sequence-equal lists hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(Language);
            hash.Add(OrderByLastFirstName);
            hash.Add(OrderComposersByLastFirstName);
            hash.Add(AlbumDatePreference);
            hash.Add(ProfileId);
            hash.Add(IncludeHidden);
            hash.Add(VariousArtistsSortKey);
            hash.Add(OrderVariousArtistsByAlbumTitle);
            hash.Add(LanguagePreferencesKey);
            hash.Add(RandomSeed);
            return hash.ToHashCode();
        }

        public override string ToString()
        {
            return $"Lang={Language}, LastFirst={OrderByLastFirstName}, ComposerLastFirst={OrderComposersByLastFirstName}, AlbumDate={AlbumDatePreference}, Profile={ProfileId}, Hidden={IncludeHidden}, VA={VariousArtistsSortKey}, VAByTitle={OrderVariousArtistsByAlbumTitle}, Seed={RandomSeed}";
        }

        /// <summary>
        /// Culture-aware comparison in the resolved language culture. CompareOptions.None keeps
        /// case and accents significant.
        /// </summary>
        public int LanguageStringCompare(string x, string y)
        {
            return string.Compare(x, y, LanguageCultureInfo, CompareOptions.None);
        }
        /// <summary>
        /// Delegates to TitleStringComparer with the same resolved culture. The title-based
        /// fallback keys above use this method.
        /// </summary>
        public int LanguageTitleStringCompare(string x, string y)
        {
            return TitleStringComparer.Instance.LanguageCompare(x, y, LanguageCultureInfo);
        }
    }
}
