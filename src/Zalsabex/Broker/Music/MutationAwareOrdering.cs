/*
 * Defines the sort orders for tracks, performers, composers, performances and works. Each subclass
 * builds a MutationAwareComparer with ComparerBuilderFactory inside its constructor call and hands
 * it, with env and direction, to the base class. The base answers Compare by delegating to that
 * compiled comparer, and bases equality and hashing on concrete type, env and direction, so
 * orderings can stand in for one another as keys. Most chains end in a fallback comparer taken
 * from SortEnv that settles ties once the chosen keys are equal. Album-based track orders compare
 * album fields first, then an album fallback built for the same direction, then the track
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Base for mutation-aware orderings. Holds the env / asc / hash and the
    /// compiled <see cref="MutationAwareComparer{T}"/> built via
    /// <see cref="ComparerBuilderFactory{TProperty}"/>.
    /// </summary>
    internal abstract class MutationAwareOrdering<T> : IMutationAwareComparerProvider<T>, IComparer<T>
    {
        /// <summary>
        /// Env, direction and compiled comparer are set once in the constructor and never
        /// reassigned, which keeps the cached hash and Equals consistent for the object's lifetime.
        /// </summary>
        protected readonly SortEnv _env;
        protected readonly bool _asc;
        protected readonly MutationAwareComparer<T> _compiled;
        /// <summary>
        /// Computed once in the constructor rather than on each call.
        /// </summary>
        private readonly int _hashCode;

        /// <summary>
        /// Subclasses must build the compiled comparer from env and asc only; Equals ignores the
        /// comparer, so any other input would let unequal comparers count as equal.
        /// </summary>
        protected MutationAwareOrdering(SortEnv env, bool asc, MutationAwareComparer<T> compiled)
        {
            _env = env;
            _asc = asc;
            _compiled = compiled;
            // The hash mixes the env, the direction and the concrete type name, matching Equals,
            // so two orderings of different kinds with the same env and direction get different
            // hashes.
            _hashCode = HashCode.Combine(env, asc, GetType().Name);
        }

        /// <summary>
        /// Exposes the comparer built by the subclass, so callers can use it directly instead of
        /// going through Compare.
        /// </summary>
        public MutationAwareComparer<T> CompiledComparer => _compiled;

        /// <summary>
        /// No logic of its own: the result comes entirely from the chain built by the subclass.
        /// </summary>
        public int Compare(T x, T y) => _compiled.Compare(x, y);

        /// <summary>
        /// Sealed so that subclasses cannot break the pairing of Equals and GetHashCode that lets
        /// orderings be used as cache keys.
        /// </summary>
        public sealed override int GetHashCode() => _hashCode;

        /// <summary>
        /// Because GetType() is compared, a TrackTitleOrdering and a TrackLengthOrdering with the
        /// same env and direction are unequal, while two TrackTitleOrdering instances built
        /// separately from equal envs are equal.
        /// </summary>
        public sealed override bool Equals(object? other)
        {
            var o = other as MutationAwareOrdering<T>;
            // Equality ignores the compiled comparer and uses only type, env and direction. This
            // holds because each subclass builds its comparer from env and asc alone.
            return o is not null && o.GetType() == GetType() && o._env.Equals(_env) && o._asc == _asc;
        }
    }

    /// <summary>
    /// Single-key orders like this one pass !asc as the descending flag, so asc = true asks the
    /// builder for ascending play counts; equal counts go to the env's track fallback comparer.
    /// </summary>
    internal class TrackMostPlayedOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackMostPlayedOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>(track => track.GetPlayCount(env), descending: !asc)
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }
    /// <summary>
    /// The album fallback is built with descending set to !asc, so the album tie-break chain itself
    /// flips with the direction, while the track fallback that follows receives no direction.
    /// </summary>
    internal class TrackAlbumPerformedByOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackAlbumPerformedByOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .ThenByNested(track => track.Album, env.BuildAlbumFallback(descending: !asc))
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }

    /// <summary>
    /// GetQuality is called with both arguments false for every track, so the same quality value is
    /// compared whichever direction is chosen.
    /// </summary>
    internal class TrackFormatOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackFormatOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>(track => track.GetQuality(false, false), descending: !asc)
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }

    /// <summary>
    /// nullLast is passed as true whatever the direction, unlike the album-based orders below,
    /// where it is passed as !desc and flips with the direction.
    /// </summary>
    internal class TrackImportDateOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackImportDateOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .ThenBy(track => track.ImportDate, descending: !asc, nullLast: true)
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }
    /// <summary>
    /// Uses the title-aware compare on SortKey, whereas TrackFallbackOrdering compares SortKey with
    /// plain CompareTo, so keys that tie here can still be split by the fallback.
    /// </summary>
    internal class TrackTitleOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackTitleOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .ThenByString(track => track.SortKey, env.LanguageTitleStringCompare, descending: !asc, nullLast: true)
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }
    /// <summary>
    /// LengthMs is passed as a key with no null handling; ties in length go to the track fallback.
    /// </summary>
    internal class TrackLengthOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackLengthOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>(track => track.LengthMs, descending: !asc)
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }
    /// <summary>
    /// The key depends on env; since env takes part in equality, orderings with different envs are
    /// kept apart even though they share this type.
    /// </summary>
    internal class TrackLastPlayOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackLastPlayOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .ThenBy(track => track.GetLastPlay(env), descending: !asc, nullLast: true)
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }
    /// <summary>
    /// Tracks whose LoudnessRange is null are handed to the builder with nullLast set to true.
    /// </summary>
    internal class TrackLoudnessRangeOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackLoudnessRangeOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .ThenBy(track => track.LoudnessRange, descending: !asc, nullLast: true)
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }
    /// <summary>
    /// The path key uses the plain language compare rather than the title-aware one used for track
    /// titles.
    /// </summary>
    internal class TrackPathOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackPathOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .ThenByString(track => track.GetPathSortKey(env), env.LanguageStringCompare, descending: !asc, nullLast: true)
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }

    /// <summary>
    /// Packs media and track number into one key so media number dominates: media 2 track 5 gives
    /// 2000005, media 1 track 12 gives 1000012, so the second comes first ascending. This holds
    /// only while track numbers stay below 1000000.
    /// </summary>
    internal class TrackNumberOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackNumberOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>(track => track.MediaNumber * 1000000 + track.TrackNumber, descending: !asc)
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }

    /// <summary>
    /// The partial main-performer key is compared first and the full key only breaks its ties, both
    /// in the same direction.
    /// </summary>
    internal class TrackMainPerformerOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackMainPerformerOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .ThenByString(track => track.GetPartialMainPerformersSortKey(env), env.LanguageStringCompare, descending: !asc, nullLast: true)
                .ThenByString(track => track.GetMainPerformersSortKey(env), env.LanguageStringCompare, descending: !asc, nullLast: true)
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }

    /// <summary>
    /// Same two-step shape as the main-performer order, using the partial and then the full
    /// composers key.
    /// </summary>
    internal class TrackComposerOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackComposerOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .ThenByString(track => track.GetPartialComposersSortKey(env), env.LanguageStringCompare, descending: !asc, nullLast: true)
                .ThenByString(track => track.GetComposersSortKey(env), env.LanguageStringCompare, descending: !asc, nullLast: true)
                .Fallback(env.TrackFallbackComparer)
                .Compile())
        {
        }
    }

    internal class TrackAlbumMainPerformerOrdering : MutationAwareOrdering<ISortableTrack>
    {
        /// <summary>
        /// Build is static because it runs inside the base constructor call, before the instance
        /// exists, so it can use only its parameters.
        /// </summary>
        public TrackAlbumMainPerformerOrdering(SortEnv env, bool asc)
            : base(env, asc, Build(env, asc)) {}

        private static MutationAwareComparer<ISortableTrack> Build(SortEnv env, bool asc)
        {
            // One local flag feeds every step, so all album steps flip together when the direction
            // changes.
            var desc = !asc;

            // Album steps compare performed-by key, then release year; year is null for undated
            // albums, and nullLast is !desc, so ascending (desc false) puts undated albums last
            // and descending puts them first.
            return ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .Nest<ISortableAlbum>(
                    track => track.Album,
                    ab => ab
                        .ThenByString(a => a.GetPerformedBySortKey(env), env.LanguageStringCompare, descending: desc, nullLast: true)
                        .ThenBy(a => a.GetDate(env).HasValue ? a.GetDate(env).Year : (int?)null,  descending: desc, nullLast: !desc))
                .ThenByNested(track => track.Album, env.BuildAlbumFallback(descending: desc))
                .Fallback(env.TrackFallbackComparer)
                .Compile();
        }
    }
    internal class TrackAlbumImportDateOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackAlbumImportDateOrdering(SortEnv env, bool asc)
                : base(env, asc, Build(env, asc)) {}

        private static MutationAwareComparer<ISortableTrack> Build(SortEnv env, bool asc)
        {
            var desc = !asc;

            // Import date is compared on each track's album, not the track, so tracks inherit
            // their album's place; nullLast again follows !desc.
            return ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .Nest<ISortableAlbum>(
                    track => track.Album,
                    ab => ab.ThenBy(a => a.ImportDate, descending: desc, nullLast: !desc))
                .ThenByNested(track => track.Album, env.BuildAlbumFallback(descending: desc))
                .Fallback(env.TrackFallbackComparer)
                .Compile();
        }
    }

    internal class TrackAlbumDateOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackAlbumDateOrdering(SortEnv env, bool asc)
            : base(env, asc, Build(env, asc)) {}

        private static MutationAwareComparer<ISortableTrack> Build(SortEnv env, bool asc)
        {
            var desc = !asc;

            // NullDateToInt is applied only when the date has a value; an undated album gets null,
            // which the nullLast flag places.
            return ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .Nest<ISortableAlbum>(
                    track => track.Album,
                    ab => ab.ThenBy(a => a.GetDate(env).HasValue ? SortEnv.NullDateToInt(a.GetDate(env)) : (int?)null, descending: desc, nullLast: !desc))
                .ThenByNested(track => track.Album, env.BuildAlbumFallback(descending: desc))
                .Fallback(env.TrackFallbackComparer)
                .Compile();
        }
    }

    internal class TrackAlbumMostPlayedOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackAlbumMostPlayedOrdering(SortEnv env, bool asc)
            : base(env, asc, Build(env, asc)) {}

        private static MutationAwareComparer<ISortableTrack> Build(SortEnv env, bool asc)
        {
            var desc = !asc;

            // The album play count is the key; after it comes the album fallback for the same
            // direction, then the track fallback.
            return ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .Nest<ISortableAlbum>(
                    track => track.Album,
                    ab => ab.ThenBy(a => a.GetPlayCount(env), descending: desc))
                .ThenByNested(track => track.Album, env.BuildAlbumFallback(descending: desc))
                .Fallback(env.TrackFallbackComparer)
                .Compile();
        }
    }

    internal class TrackAlbumTitleOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackAlbumTitleOrdering(SortEnv env, bool asc)
            : base(env, asc, Build(env, asc)) {}

        private static MutationAwareComparer<ISortableTrack> Build(SortEnv env, bool asc)
        {
            var desc = !asc;

            // Unlike the other album-based orders, no album fallback step follows, so albums with
            // equal title keys go straight to the track fallback.
            return ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .Nest<ISortableAlbum>(
                    track => track.Album,
                    ab => ab.ThenByString(a => a.GetLocalizedSortKey(env), env.LanguageTitleStringCompare, descending: desc, nullLast: true))
                .Fallback(env.TrackFallbackComparer)
                .Compile();
        }
    }

    internal class TrackAlbumMostPopularOrdering : MutationAwareOrdering<ISortableTrack>
    {
        public TrackAlbumMostPopularOrdering(SortEnv env, bool asc)
            : base(env, asc, Build(env, asc)) {}

        private static MutationAwareComparer<ISortableTrack> Build(SortEnv env, bool asc)
        {
            var desc = !asc;

            // A null album popularity is taken as 0, so albums without a popularity rank together
            // with zero-popularity ones.
            return ComparerBuilderFactory<ISortableTrack>
                .For<LibraryTrack>()
                .Nest<ISortableAlbum>(
                    track => track.Album,
                    ab => ab.ThenBy(a => a.Popularity ?? 0d, descending: desc))
                .ThenByNested(track => track.Album, env.BuildAlbumFallback(descending: desc))
                .Fallback(env.TrackFallbackComparer)
                .Compile();
        }
    }

    internal class PerformerWorkCountOrdering : MutationAwareOrdering<ISortablePerformer>
    {
        /// <summary>
        /// A null work count is taken as 0 before comparing, so performers with no count sort
        /// alongside those with none counted.
        /// </summary>
        public PerformerWorkCountOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortablePerformer>
                .For<LibraryPerformer>(p => p.GetWorkCount(env) ?? 0, descending: !asc)
                .Fallback(env.PerformerFallbackComparer)
                .Compile()) {}
    }

    /// <summary>
    /// Same null-to-zero rule as the work count order, using the main-performer album count.
    /// </summary>
    internal class PerformerMainAlbumCountOrdering : MutationAwareOrdering<ISortablePerformer>
    {
        public PerformerMainAlbumCountOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortablePerformer>
                .For<LibraryPerformer>(p => p.GetMainPerformerAlbumCount(env) ?? 0, descending: !asc)
                .Fallback(env.PerformerFallbackComparer)
                .Compile()) {}
    }

    internal class PerformerNameOrdering : MutationAwareOrdering<ISortablePerformer>
    {
        /// <summary>
        /// Ends its own chain with PerformerId instead of taking the env's performer fallback
        /// comparer.
        /// </summary>
        public PerformerNameOrdering(SortEnv env, bool asc)
            : base(env, asc, Build(env, asc)) {}

        private static MutationAwareComparer<ISortablePerformer> Build(SortEnv env, bool asc)
        {
            var desc = !asc;

            // The language-aware comparison runs first and the title-aware comparison on the same
            // key only breaks its ties. There is no shared fallback; PerformerId, following the
            // requested direction, ends the chain.
            return ComparerBuilderFactory<ISortablePerformer>
                .For<LibraryPerformer>()
                .ThenByString(p => p.GetPerformerSortKey(env), env.LanguageStringCompare, descending: desc, nullLast: true)
                .ThenByString(p => p.GetPerformerSortKey(env), env.LanguageTitleStringCompare, descending: desc, nullLast: true)
                .ThenBy(p => p.PerformerId, descending: desc)
                .Compile();
        }
    }
    internal class PerformerMostPopularOrdering : MutationAwareOrdering<ISortablePerformer>
    {
        /// <summary>
        /// Reads PerformerPopularity, while the composer order below reads ComposerPopularity from
        /// the same LibraryPerformer type and uses the composer fallback.
        /// </summary>
        public PerformerMostPopularOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortablePerformer>
                .For<LibraryPerformer>(p => p.PerformerPopularity ?? 0d, descending: !asc)
                .Fallback(env.PerformerFallbackComparer)
                .Compile()) {}
    }
    internal class PerformerMostPlayedOrdering : MutationAwareOrdering<ISortablePerformer>
    {
        /// <summary>
        /// Seconds played is read through env, so the key follows the env's settings.
        /// </summary>
        public PerformerMostPlayedOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortablePerformer>
                .For<LibraryPerformer>(p => p.GetSecondsPlayed(env), descending: !asc)
                .Fallback(env.PerformerFallbackComparer)
                .Compile()) {}
    }
    internal class ComposerMostPopularOrdering : MutationAwareOrdering<ISortablePerformer>
    {
        /// <summary>
        /// Null popularity counts as 0; ties go to the composer fallback, which compares the
        /// composer sort key and then PerformerId.
        /// </summary>
        public ComposerMostPopularOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortablePerformer>
                .For<LibraryPerformer>(p => p.ComposerPopularity ?? 0d, descending: !asc)
                .Fallback(env.ComposerFallbackComparer)
                .Compile()) {}
    }
    internal class ComposerMostPlayedOrdering : MutationAwareOrdering<ISortablePerformer>
    {
        public ComposerMostPlayedOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortablePerformer>
                .For<LibraryPerformer>(p => p.GetComposerSecondsPlayed(env), descending: !asc)
                .Fallback(env.ComposerFallbackComparer)
                .Compile()) {}
    }
    internal class PerformanceMostPopularOrdering : MutationAwareOrdering<ISortablePerformance>
    {
        /// <summary>
        /// Null popularity counts as 0; ties go to the env's performance fallback comparer.
        /// </summary>
        public PerformanceMostPopularOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortablePerformance>
                .For<LibraryPerformance>(p => p.Popularity ?? 0d, descending: !asc)
                .Fallback(env.PerformanceFallbackComparer)
                .Compile()) {}
    }
    internal class WorkMostPopularOrdering : MutationAwareOrdering<ISortableWork>
    {
        /// <summary>
        /// Null popularity counts as 0; ties go to the work fallback, which compares composers key,
        /// title key, performance count and WorkId.
        /// </summary>
        public WorkMostPopularOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableWork>
                .For<LibraryWork>(w => w.Popularity ?? 0d, descending: !asc)
                .Fallback(env.WorkFallbackComparer)
                .Compile()) {}
    }
    internal class WorkTitleOrdering : MutationAwareOrdering<ISortableWork>
    {
        /// <summary>
        /// Title-aware compare on the work sort key, with the work fallback settling equal titles.
        /// </summary>
        public WorkTitleOrdering(SortEnv env, bool asc)
            : base(env, asc, ComparerBuilderFactory<ISortableWork>
                .For<LibraryWork>()
                .ThenByString(w => w.SortKey, env.LanguageTitleStringCompare, descending: !asc, nullLast: true)
                .Fallback(env.WorkFallbackComparer)
                .Compile()) {}
    }
    internal class WorkComposerOrdering : MutationAwareOrdering<ISortableWork>
    {
        /// <summary>
        /// Repeats the steps of WorkFallbackOrdering with the direction applied instead of calling
        /// a fallback.
        /// </summary>
        public WorkComposerOrdering(SortEnv env, bool asc)
            : base(env, asc, Build(env, asc)) {}

        private static MutationAwareComparer<ISortableWork> Build(SortEnv env, bool asc)
        {
            var desc = !asc;

            return ComparerBuilderFactory<ISortableWork>
                .For<LibraryWork>()
                .ThenByString(w => w.GetComposersSortKey(env), env.LanguageTitleStringCompare, descending: desc, nullLast: true)
                .ThenByString(w => w.SortKey, env.LanguageTitleStringCompare, descending: desc, nullLast: true)
                .ThenBy(w => w.GetPerformanceCount(env) ?? 0, descending: !desc)
                .ThenBy(w => w.WorkId, descending: desc)
                .Compile();
        }
    }
}
