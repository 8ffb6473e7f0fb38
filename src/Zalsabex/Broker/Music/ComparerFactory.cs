/*
 * Maps an ordering choice and a requested direction to a comparer, for works, performances,
 * albums, performers, tracks and folder items. It also supplies adapters that let those comparers
 * sort other item types. Each Create method first asks its matching Get…IsAscending method to turn
 * the direction into a boolean, then switches on the ordering to pick a comparer class and gives
 * it the shared SortEnv and that boolean. The folder-item comparers put folders first and
 * non-track files last, order within a group by their own key, and fall back to a comparer
 * obtained from SortEnv. The adapter classes forward Compare to a wrapped comparer and take their
 * Equals and GetHashCode from it.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Holds no state. Every Create method builds a new comparer on each call, so callers own what
    /// they get back and nothing is shared between calls.
    /// </summary>
    public static class ComparerFactory
    {
        /// <summary>
        /// The direction is resolved before the switch. An ordering that GetWorkComparerIsAscending
        /// does not list therefore throws ArgumentException there, before any comparer is
        /// constructed.
        /// </summary>
        public static Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortableWork> CreateWorkComparer(SortEnv env, Zalsabex.Broker.Api.WorkOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction, string system)
        {
            bool isAscending = GetWorkComparerIsAscending(ordering, direction);
            // The comparer is held as a plain IComparer and cast to the provider interface on
            // return. That cast is checked only at run time, so every ordering class created here
            // must implement IMutationAwareComparerProvider<ISortableWork>, or the call throws
            // InvalidCastException.
            global::System.Collections.Generic.IComparer<ISortableWork> comparer;
            switch (ordering)
            {
                case Zalsabex.Broker.Api.WorkOrdering.Title:
                    comparer = new WorkTitleOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.Composer:
                    comparer = new WorkComposerOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.Instrumentation:
                    comparer = new WorkInstrumentationOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.Form:
                    comparer = new WorkFormOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.CompositionDate:
                    comparer = new WorkCompositionDateOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.Period:
                    comparer = new WorkPeriodOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.PerformanceCount:
                    comparer = new WorkPerformanceCountOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.CatalogNumber:
                    // CatalogNumber is the only work ordering built with the extra system string.
                    // The other work orderings never receive it.
                    comparer = new WorkCatalogNumberOrdering(env, isAscending, system);
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.MostPopular:
                    comparer = new WorkMostPopularOrdering(env, isAscending);
                    break;
                default:
                    throw new ArgumentException("ordering");
            }
            return (Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortableWork>)comparer;
        }

        /// <summary>
        /// Two rules are in use. Text and date orderings test direction != Descending, so any
        /// direction value other than Descending counts as ascending. PerformanceCount and
        /// MostPopular test direction == Ascending, so only an explicit Ascending is ascending. For
        /// a direction value that is neither of those two, Title yields true while PerformanceCount
        /// yields false.
        /// </summary>
        public static bool GetWorkComparerIsAscending(Zalsabex.Broker.Api.WorkOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending;
            switch (ordering)
            {
                case Zalsabex.Broker.Api.WorkOrdering.Title:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.Composer:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.Instrumentation:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.Form:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.CompositionDate:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.Period:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.PerformanceCount:
                    // Counts and popularity use the Ascending test. They are treated as descending
                    // unless Ascending is asked for explicitly.
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.MostPopular:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.WorkOrdering.CatalogNumber:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                default:
                    throw new ArgumentException("ordering");
            }
            return isAscending;
        }

        /// <summary>
        /// Follows the same pattern as the work factory. The direction is resolved first, so an
        /// unknown ordering throws in GetPerformanceComparerIsAscending before the switch runs.
        /// </summary>
        public static Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortablePerformance> CreatePerformanceComparer(SortEnv env, Zalsabex.Broker.Api.PerformanceOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending = GetPerformanceComparerIsAscending(ordering, direction);
            // The comparer is cast to the provider interface on return, and that cast is checked
            // only at run time. Each performance ordering class must therefore implement
            // IMutationAwareComparerProvider<ISortablePerformance>.
            global::System.Collections.Generic.IComparer<ISortablePerformance> comparer;
            switch (ordering)
            {
                case Zalsabex.Broker.Api.PerformanceOrdering.Date:
                    comparer = new PerformanceDateOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.PerformanceOrdering.Album:
                    comparer = new PerformanceAlbumOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.PerformanceOrdering.Ensemble:
                    comparer = new PerformanceEnsembleOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.PerformanceOrdering.Location:
                    comparer = new PerformanceLocationOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.PerformanceOrdering.Conductor:
                    comparer = new PerformanceConductorOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.PerformanceOrdering.MostPopular:
                    comparer = new PerformanceMostPopularOrdering(env, isAscending);
                    break;
                default:
                    throw new ArgumentException("ordering");
            }
            return (Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortablePerformance>)comparer;
        }


        /// <summary>
        /// Every performance ordering except MostPopular is ascending for any non-Descending
        /// direction. MostPopular is ascending only when Ascending is given explicitly. Unknown
        /// orderings throw ArgumentException, which also stops CreatePerformanceComparer from
        /// building anything.
        /// </summary>
        public static bool GetPerformanceComparerIsAscending(Zalsabex.Broker.Api.PerformanceOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending;
            switch (ordering)
            {
                case Zalsabex.Broker.Api.PerformanceOrdering.Date:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.PerformanceOrdering.Album:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.PerformanceOrdering.Ensemble:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.PerformanceOrdering.Location:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.PerformanceOrdering.Conductor:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.PerformanceOrdering.MostPopular:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                default:
                    throw new ArgumentException("ordering");
            }
            return isAscending;
        }

        /// <summary>
        /// Unlike the work, performance and performer factories, this never throws for an unknown
        /// ordering. The direction comes from the default branch of GetAlbumComparerIsAscending,
        /// and the comparer comes from the default branch below. The result is typed as the
        /// provider interface, so the compiler checks each ordering class and no run-time cast is
        /// needed.
        /// </summary>
        public static Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortableAlbum> CreateAlbumComparer(SortEnv env, Zalsabex.Broker.Api.AlbumOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending = GetAlbumComparerIsAscending(ordering, direction);
            Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortableAlbum> result;
            switch (ordering)
            {
                case Zalsabex.Broker.Api.AlbumOrdering.ImportDate:
                    result = new AlbumImportDateOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.Date:
                    result = new AlbumDateOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.MostPlayed:
                    result = new AlbumMostPlayedOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.Title:
                    result = new AlbumTitleOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.MainPerformerName:
                    result = new AlbumMainPerformerOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.MostPopular:
                    result = new AlbumMostPopularOrdering(env, isAscending);
                    break;
                // Random has no case of its own in GetAlbumComparerIsAscending and takes the
                // default branch there, where any non-Descending direction is ascending.
                case Zalsabex.Broker.Api.AlbumOrdering.Random:
                    result = new AlbumHashCodeOrdering(env, isAscending);
                    break;
                // Any ordering not listed falls back to main-performer-name order, with the
                // direction computed by the non-Descending rule.
                default:
                    result = new AlbumMainPerformerOrdering(env, isAscending);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Unknown orderings, including Random, fall to the default branch. That branch treats
        /// any non-Descending direction as ascending instead of throwing.
        /// </summary>
        public static bool GetAlbumComparerIsAscending(Zalsabex.Broker.Api.AlbumOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending;
            switch (ordering)
            {
                // ImportDate, MostPlayed and MostPopular are descending unless Ascending is given
                // explicitly. Date, Title and MainPerformerName are ascending for any direction
                // except Descending.
                case Zalsabex.Broker.Api.AlbumOrdering.ImportDate:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.Date:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.MostPlayed:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.MostPopular:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.Title:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.MainPerformerName:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                default:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
            }
            return isAscending;
        }

        /// <summary>
        /// The two Composer orderings build composer comparers over the same ISortablePerformer
        /// type as the performer orderings, so one factory serves both. Unknown orderings throw in
        /// GetPerformerComparerIsAscending before the switch.
        /// </summary>
        public static Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortablePerformer> CreatePerformerComparer(SortEnv env, Zalsabex.Broker.Api.PerformerOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending = GetPerformerComparerIsAscending(ordering, direction);
            // As in the work factory, the cast on return is checked only at run time. Each class
            // here must implement IMutationAwareComparerProvider<ISortablePerformer>.
            global::System.Collections.Generic.IComparer<ISortablePerformer> comparer;
            switch (ordering)
            {
                case Zalsabex.Broker.Api.PerformerOrdering.Name:
                    comparer = new PerformerNameOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.MainAlbumCount:
                    comparer = new PerformerMainAlbumCountOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.InterestingWorkCount:
                    comparer = new PerformerWorkCountOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.MostPlayed:
                    comparer = new PerformerMostPlayedOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.PerformerMostPopular:
                    comparer = new PerformerMostPopularOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.ComposerMostPlayed:
                    comparer = new ComposerMostPlayedOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.ComposerMostPopular:
                    comparer = new ComposerMostPopularOrdering(env, isAscending);
                    break;
                default:
                    throw new ArgumentException("ordering");
            }
            return (Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortablePerformer>)comparer;
        }

        /// <summary>
        /// Only Name is ascending for any direction other than Descending. Every count and
        /// popularity ordering needs an explicit Ascending. Any ordering not listed throws
        /// ArgumentException.
        /// </summary>
        public static bool GetPerformerComparerIsAscending(Zalsabex.Broker.Api.PerformerOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending;
            switch (ordering)
            {
                case Zalsabex.Broker.Api.PerformerOrdering.Name:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.MainAlbumCount:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.InterestingWorkCount:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.MostPlayed:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.PerformerMostPopular:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.ComposerMostPlayed:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.PerformerOrdering.ComposerMostPopular:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                default:
                    throw new ArgumentException("ordering");
            }
            return isAscending;
        }

        /// <summary>
        /// Unknown orderings, including Random, fall to the default branch, which treats any
        /// non-Descending direction as ascending. Recency, play count, loudness range, format and
        /// popularity default to descending.
        /// </summary>
        public static bool GetTrackComparerIsAscending(Zalsabex.Broker.Api.TrackOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending;
            switch (ordering)
            {
                case Zalsabex.Broker.Api.TrackOrdering.ImportDate:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.Date:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.PlayCount:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.LastPlayed:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.AlbumPerformedBy:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.AlbumTitle:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.TrackTitle:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.TrackLength:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.Path:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.LoudnessRange:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.TrackMainPerformer:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.TrackComposer:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.Format:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.TrackNumber:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.MostPopular:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                default:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
            }
            return isAscending;
        }

        /// <summary>
        /// Resolves the direction with the track rules, then picks the comparer. An unknown
        /// ordering gets TrackAlbumPerformedByOrdering instead of an exception. Date builds
        /// TrackAlbumDateOrdering, the same class used by the AlbumOrdering overload's Date case
        /// and by the folder-item Date case.
        /// </summary>
        public static Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortableTrack> CreateTrackComparer(SortEnv env, Zalsabex.Broker.Api.TrackOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending = GetTrackComparerIsAscending(ordering, direction);
            Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortableTrack> result;
            switch (ordering)
            {
                case Zalsabex.Broker.Api.TrackOrdering.ImportDate:
                    result = new TrackImportDateOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.Date:
                    result = new TrackAlbumDateOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.AlbumPerformedBy:
                    result = new TrackAlbumPerformedByOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.AlbumTitle:
                    result = new TrackAlbumTitleOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.TrackTitle:
                    result = new TrackTitleOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.TrackLength:
                    result = new TrackLengthOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.PlayCount:
                    result = new TrackMostPlayedOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.LastPlayed:
                    result = new TrackLastPlayOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.Path:
                    result = new TrackPathOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.LoudnessRange:
                    result = new TrackLoudnessRangeOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.Format:
                    result = new TrackFormatOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.TrackMainPerformer:
                    result = new TrackMainPerformerOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.TrackComposer:
                    result = new TrackComposerOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.TrackNumber:
                    result = new TrackNumberOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.MostPopular:
                    result = new TrackMostPopularOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.TrackOrdering.Random:
                    result = new TrackHashCodeOrdering(env, isAscending);
                    break;
                default:
                    result = new TrackAlbumPerformedByOrdering(env, isAscending);
                    break;
            }
            return result;
        }

        /// <summary>
        /// This overload orders tracks by an album field. It takes its direction from
        /// GetAlbumComparerIsAscending, so for the same AlbumOrdering and direction a track list
        /// gets the same ascending flag as an album list. For example, MostPlayed is descending
        /// unless Ascending is explicit. Unknown values fall back to the album's main performer.
        /// </summary>
        public static Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortableTrack> CreateTrackComparer(SortEnv env, Zalsabex.Broker.Api.AlbumOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending = GetAlbumComparerIsAscending(ordering, direction);
            Zalsabex.Core.OrderedCache.IMutationAwareComparerProvider<ISortableTrack> result;
            switch (ordering)
            {
                case Zalsabex.Broker.Api.AlbumOrdering.MainPerformerName:
                    result = new TrackAlbumMainPerformerOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.ImportDate:
                    result = new TrackAlbumImportDateOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.Date:
                    result = new TrackAlbumDateOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.MostPlayed:
                    result = new TrackAlbumMostPlayedOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.Title:
                    result = new TrackAlbumTitleOrdering(env, isAscending);
                    break;
                case Zalsabex.Broker.Api.AlbumOrdering.MostPopular:
                    result = new TrackAlbumMostPopularOrdering(env, isAscending);
                    break;
                // Random reuses the plain track hash-code ordering, since it has no album field
                // to order by.
                case Zalsabex.Broker.Api.AlbumOrdering.Random:
                    result = new TrackHashCodeOrdering(env, isAscending);
                    break;
                default:
                    result = new TrackAlbumMainPerformerOrdering(env, isAscending);
                    break;
            }
            return result;
        }

        /// <summary>
        /// DateAdded, DateModified, LastPlayed and PlayCount need an explicit Ascending. The rest,
        /// including Size and TrackNumber, are ascending for any other direction. Unlike the album
        /// and track rules, an unknown ordering throws ArgumentException here.
        /// </summary>
        public static bool GetFolderItemComparerIsAscending(Zalsabex.Broker.Api.FolderItemOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending;
            switch (ordering)
            {
                case Zalsabex.Broker.Api.FolderItemOrdering.Name:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.TrackLength:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.AlbumPerformedBy:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.AlbumTitle:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.Format:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.Date:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.DateAdded:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.DateModified:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.TrackMainPerformer:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.TrackComposer:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.LastPlayed:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.Size:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.PlayCount:
                    isAscending = direction == Zalsabex.Broker.Api.OrderingDirection.Ascending;
                    break;
                case Zalsabex.Broker.Api.FolderItemOrdering.TrackNumber:
                    isAscending = direction != Zalsabex.Broker.Api.OrderingDirection.Descending;
                    break;
                default:
                    throw new ArgumentException("ordering");
            }
            return isAscending;
        }

        /// <summary>
        /// Name, DateAdded, DateModified and Size use comparers that read the folder item directly.
        /// Every other case wraps a track comparer in FolderItemTrackOrderingAdapter. In those
        /// cases the resolved direction goes into the track comparer, and the adapter's asc
        /// argument is always passed as true.
        /// </summary>
        public static global::System.Collections.Generic.IComparer<Zalsabex.Broker.Api.FolderItem> CreateFolderItemComparer(SortEnv env, Zalsabex.Broker.Api.FolderItemOrdering ordering, Zalsabex.Broker.Api.OrderingDirection direction)
        {
            bool isAscending = GetFolderItemComparerIsAscending(ordering, direction);
            switch (ordering)
            {
                case Zalsabex.Broker.Api.FolderItemOrdering.Name:
                    // Name is the only case that never looks at a track or date field. It is just
                    // the folder grouping followed by the path-name fallback.
                    return new FolderItemPathNameOrdering(env, isAscending);
                case Zalsabex.Broker.Api.FolderItemOrdering.AlbumPerformedBy:
                    return new FolderItemTrackOrderingAdapter(env, new TrackAlbumPerformedByOrdering(env, isAscending), true);
                case Zalsabex.Broker.Api.FolderItemOrdering.AlbumTitle:
                    return new FolderItemTrackOrderingAdapter(env, new TrackAlbumTitleOrdering(env, isAscending), true);
                case Zalsabex.Broker.Api.FolderItemOrdering.Format:
                    return new FolderItemTrackOrderingAdapter(env, new TrackFormatOrdering(env, isAscending), true);
                case Zalsabex.Broker.Api.FolderItemOrdering.Date:
                    return new FolderItemTrackOrderingAdapter(env, new TrackAlbumDateOrdering(env, isAscending), true);
                case Zalsabex.Broker.Api.FolderItemOrdering.DateAdded:
                    return new FolderItemDateAddedOrdering(env, isAscending);
                case Zalsabex.Broker.Api.FolderItemOrdering.DateModified:
                    return new FolderItemDateModifiedOrdering(env, isAscending);
                case Zalsabex.Broker.Api.FolderItemOrdering.TrackLength:
                    return new FolderItemTrackOrderingAdapter(env, new TrackLengthOrdering(env, isAscending), true);
                case Zalsabex.Broker.Api.FolderItemOrdering.LastPlayed:
                    return new FolderItemTrackOrderingAdapter(env, new TrackLastPlayOrdering(env, isAscending), true);
                case Zalsabex.Broker.Api.FolderItemOrdering.Size:
                    // Size reads FileSize from the folder item itself. Two non-track files are
                    // therefore still ordered by size within their group. In the adapter cases,
                    // track data is used only when both items are tracks.
                    return new FolderItemFileSizeOrdering(env, isAscending);
                case Zalsabex.Broker.Api.FolderItemOrdering.TrackMainPerformer:
                    return new FolderItemTrackOrderingAdapter(env, new TrackMainPerformerOrdering(env, isAscending), true);
                case Zalsabex.Broker.Api.FolderItemOrdering.TrackComposer:
                    return new FolderItemTrackOrderingAdapter(env, new TrackComposerOrdering(env, isAscending), true);
                case Zalsabex.Broker.Api.FolderItemOrdering.PlayCount:
                    return new FolderItemTrackOrderingAdapter(env, new TrackMostPlayedOrdering(env, isAscending), true);
                case Zalsabex.Broker.Api.FolderItemOrdering.TrackNumber:
                    return new FolderItemTrackOrderingAdapter(env, new TrackNumberOrdering(env, isAscending), true);
                default:
                    return new FolderItemPathNameOrdering(env, isAscending);
            }
        }
    }
    /// <summary>
    /// Orders folder items by a sort key derived from PathName with KeyNameHelper.DefaultSortKey,
    /// compared through SortEnv.LanguageTitleStringCompare. Ties are broken by hash code, so
    /// distinct items compare equal only when their hash codes also match. The class holds no
    /// direction of its own.
    /// </summary>
    internal class FolderItemFallbackOrdering : System.Collections.Generic.IComparer<Zalsabex.Broker.Api.FolderItem>
    {
        private readonly SortEnv _env;

        /// <summary>
        /// Stores DefaultSortKey per path name so repeated Compare calls during one sort compute
        /// each key once. Entries stay for the lifetime of this instance and are never removed.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, string> _sortKeyCache = new System.Collections.Generic.Dictionary<string, string>();

        public FolderItemFallbackOrdering(SortEnv env)
        {
            _env = env;
        }

        private string GetSortKey(string pathName)
        {
            // Null path names skip the cache because Dictionary does not accept a null key. A null
            // key is passed to the string comparison as is.
            if (pathName == null)
            {
                return null;
            }
            if (!_sortKeyCache.TryGetValue(pathName, out string key))
            {
                key = Zalsabex.KeyNameHelper.DefaultSortKey(pathName, false);
                _sortKeyCache[pathName] = key;
            }
            return key;
        }

        public int Compare(Zalsabex.Broker.Api.FolderItem x, Zalsabex.Broker.Api.FolderItem y)
        {
            // Two paths whose keys compare equal under the language-aware title comparison fall
            // through to the hash-code tie-break below.
            int result = _env.LanguageTitleStringCompare(GetSortKey(x.PathName), GetSortKey(y.PathName));
            if (result == 0)
            {
                // Comparing GetHashCode values gives the same answer for the same two objects on
                // repeated calls in one run. It is not tied to any visible field, and equal hash
                // codes still return 0.
                result = x.GetHashCode().CompareTo(y.GetHashCode());
            }
            return result;
        }
    }
    /// <summary>
    /// Groups first, then name. A folder sorts before any non-folder, and a non-track file sorts
    /// after anything that is not one, in either direction. Only within a group does the requested
    /// direction apply, through the fallback comparer SortEnv returns for it.
    /// </summary>
    internal class FolderItemPathNameOrdering :IComparer<Zalsabex.Broker.Api.FolderItem>
    {
        private readonly SortEnv _env;

        private readonly bool _asc;

        public FolderItemPathNameOrdering(SortEnv env, bool asc)
        {
            _env = env;
            _asc = asc;
        }

        public int Compare(Zalsabex.Broker.Api.FolderItem x, Zalsabex.Broker.Api.FolderItem y)
        {
            // Examples: folder vs track returns -1; track vs non-track file returns -1; non-track
            // file vs folder returns 1 from the folder test, before the file tests are reached.
            if (x.IsFolder() && !y.IsFolder())
            {
                return -1;
            }
            if (!x.IsFolder() && y.IsFolder())
            {
                return 1;
            }
            if (x.IsNonTrackFile() && !y.IsNonTrackFile())
            {
                return 1;
            }
            if (!x.IsNonTrackFile() && y.IsNonTrackFile())
            {
                return -1;
            }

            // _asc plays no part in the grouping above. It only chooses which fallback comparer
            // SortEnv hands back.
            System.Collections.Generic.IComparer<Zalsabex.Broker.Api.FolderItem> fallbackComp =_env.GetFolderItemFallbackOrdering(_asc);
            return fallbackComp.Compare(x, y);
        }
    }
    /// <summary>
    /// Applies the same grouping as the name ordering, then compares FileSize. Items with a size
    /// come before items without one in both directions. The name fallback decides only when
    /// neither item has a size.
    /// </summary>
    internal class FolderItemFileSizeOrdering : IComparer<Zalsabex.Broker.Api.FolderItem>
    {
        private readonly SortEnv _env;

        private readonly bool _asc;

        public FolderItemFileSizeOrdering(SortEnv env, bool asc)
        {
            _env = env;
            _asc = asc;
        }

        public int Compare(Zalsabex.Broker.Api.FolderItem x, Zalsabex.Broker.Api.FolderItem y)
        {
            if (x.IsFolder() && !y.IsFolder())
            {
                return -1;
            }
            if (!x.IsFolder() && y.IsFolder())
            {
                return 1;
            }
            if (x.IsNonTrackFile() && !y.IsNonTrackFile())
            {
                return 1;
            }
            if (!x.IsNonTrackFile() && y.IsNonTrackFile())
            {
                return -1;
            }
            // Both sizes present: compare them and negate for descending. For example, sizes 100
            // and 200 give -1 when ascending and 1 when descending.
            if (x.FileSize.HasValue)
            {
                if (y.FileSize.HasValue)
                {
                    int num = x.FileSize.Value.CompareTo(y.FileSize.Value);
                    if (!_asc)
                    {
                        return -num;
                    }
                    return num;
                }
            }
            // Reached when at most one side has a size. The side with no size always goes last,
            // and this result is not flipped by _asc.
            if (x.FileSize.HasValue)
            {
                return -1;
            }
            if (y.FileSize.HasValue)
            {
                return 1;
            }
            // Neither item has a size, so the pair is ordered by the fallback for the same
            // direction.
            System.Collections.Generic.IComparer<Zalsabex.Broker.Api.FolderItem> fallbackComp = _env.GetFolderItemFallbackOrdering(_asc);
            return fallbackComp.Compare(x, y);
        }
    }
    /// <summary>
    /// Same shape as the file-size ordering, but keyed on ModificationTime.
    /// </summary>
    internal class FolderItemDateModifiedOrdering : IComparer<Zalsabex.Broker.Api.FolderItem>
    {
        private readonly SortEnv _env;

        private readonly bool _asc;

        public FolderItemDateModifiedOrdering(SortEnv env, bool asc)
        {
            _env = env;
            _asc = asc;
        }

        public int Compare(Zalsabex.Broker.Api.FolderItem x, Zalsabex.Broker.Api.FolderItem y)
        {
            if (x.IsFolder() && !y.IsFolder())
            {
                return -1;
            }
            if (!x.IsFolder() && y.IsFolder())
            {
                return 1;
            }
            if (x.IsNonTrackFile() && !y.IsNonTrackFile())
            {
                return 1;
            }
            if (!x.IsNonTrackFile() && y.IsNonTrackFile())
            {
                return -1;
            }
            if (x.ModificationTime.HasValue)
            {
                if (y.ModificationTime.HasValue)
                {
                    // If x was modified earlier than y, CompareTo is negative. That value is kept
                    // for ascending and negated for descending, so the later item comes first when
                    // descending.
                    int num = x.ModificationTime.Value.CompareTo(y.ModificationTime.Value);
                    if (!_asc)
                    {
                        return -num;
                    }
                    return num;
                }
            }
            // An item without a modification time goes after a dated one, whichever direction was
            // requested.
            if (x.ModificationTime.HasValue)
            {
                return -1;
            }
            if (y.ModificationTime.HasValue)
            {
                return 1;
            }
            System.Collections.Generic.IComparer<Zalsabex.Broker.Api.FolderItem> fallbackComp = _env.GetFolderItemFallbackOrdering(_asc);
            return fallbackComp.Compare(x, y);
        }
    }
    /// <summary>
    /// Lets a track comparer sort folder items. It applies the same folder-first, non-track-last
    /// grouping, hands pairs of tracks to the wrapped comparer, and sends every other pair to the
    /// fallback.
    /// </summary>
    internal class FolderItemTrackOrderingAdapter : IComparer<Zalsabex.Broker.Api.FolderItem>
    {
        private readonly IComparer<ISortableTrack> _comp;

        private readonly SortEnv _env;

        /// <summary>
        /// asc is accepted but not stored. Direction comes only from the wrapped comparer, which
        /// the factory builds with the resolved direction.
        /// </summary>
        public FolderItemTrackOrderingAdapter(SortEnv env, IComparer<ISortableTrack> comp, bool asc = true)
        {
            _comp = comp;
            _env = env;
        }

        public int Compare(Zalsabex.Broker.Api.FolderItem x, Zalsabex.Broker.Api.FolderItem y)
        {
            if (x.IsFolder() && !y.IsFolder())
            {
                return -1;
            }
            if (!x.IsFolder() && y.IsFolder())
            {
                return 1;
            }
            if (x.IsNonTrackFile() && !y.IsNonTrackFile())
            {
                return 1;
            }
            if (!x.IsNonTrackFile() && y.IsNonTrackFile())
            {
                return -1;
            }
            if (x.IsTrack() && y.IsTrack())
            {
                // The cast through object is checked only at run time. Any FolderItem for which
                // IsTrack returns true must also implement ISortableTrack, or InvalidCastException
                // is thrown.
                return _comp.Compare((ISortableTrack)(object)x, (ISortableTrack)(object)y);
            }
            // Pairs that are not both tracks, such as two folders or two non-track files, use the
            // fallback requested with true, whatever direction the wrapped comparer was built
            // with.
            System.Collections.Generic.IComparer<Zalsabex.Broker.Api.FolderItem> fallbackComp = _env.GetFolderItemFallbackOrdering(true);
            return fallbackComp.Compare(x, y);
        }

        /// <summary>
        /// Equality and hash code come from the wrapped comparer, so two adapters over equal
        /// comparers are equal and hash alike. If the wrapped comparer does not override Equals,
        /// only adapters sharing one comparer instance are equal.
        /// </summary>
        public override bool Equals(object o)
        {
            FolderItemTrackOrderingAdapter folderItemTrackOrderingAdapter = o as FolderItemTrackOrderingAdapter;
            if (folderItemTrackOrderingAdapter == null)
            {
                return false;
            }
            return folderItemTrackOrderingAdapter._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }
    }
    /// <summary>
    /// Keyed on AddedTime, with the same grouping, missing-value placement and fallback as the
    /// modified-time ordering.
    /// </summary>
    internal class FolderItemDateAddedOrdering : IComparer<Zalsabex.Broker.Api.FolderItem>
    {
        private readonly SortEnv _env;

        private readonly bool _asc;

        public FolderItemDateAddedOrdering(SortEnv env, bool asc)
        {
            _env = env;
            _asc = asc;
        }

        public int Compare(Zalsabex.Broker.Api.FolderItem x, Zalsabex.Broker.Api.FolderItem y)
        {
            if (x.IsFolder() && !y.IsFolder())
            {
                return -1;
            }
            if (!x.IsFolder() && y.IsFolder())
            {
                return 1;
            }
            if (x.IsNonTrackFile() && !y.IsNonTrackFile())
            {
                return 1;
            }
            if (!x.IsNonTrackFile() && y.IsNonTrackFile())
            {
                return -1;
            }
            if (x.AddedTime.HasValue)
            {
                if (y.AddedTime.HasValue)
                {
                    int num = x.AddedTime.Value.CompareTo(y.AddedTime.Value);
                    if (!_asc)
                    {
                        return -num;
                    }
                    return num;
                }
            }
            // Exactly one side has an AddedTime. The dated item comes first in both directions.
            if (x.AddedTime.HasValue)
            {
                return -1;
            }
            if (y.AddedTime.HasValue)
            {
                return 1;
            }
            System.Collections.Generic.IComparer<Zalsabex.Broker.Api.FolderItem> fallbackComp = _env.GetFolderItemFallbackOrdering(_asc);
            return fallbackComp.Compare(x, y);
        }
    }
    /// <summary>
    /// Lets a performer comparer sort PerformerLite values by casting each argument through object.
    /// The casts are checked at run time, so each PerformerLite passed in must implement
    /// ISortablePerformer.
    /// </summary>
    internal class PerformerLiteComparerAdapter : IComparer<Zalsabex.Broker.Api.PerformerLite>
    {
        private readonly IComparer<ISortablePerformer> _comp;

        public PerformerLiteComparerAdapter(IComparer<ISortablePerformer> comp)
        {
            _comp = comp;
        }

        public int Compare(Zalsabex.Broker.Api.PerformerLite x, Zalsabex.Broker.Api.PerformerLite y)
        {
            return _comp.Compare((ISortablePerformer)(object)x, (ISortablePerformer)(object)y);
        }

        /// <summary>
        /// Equal exactly when the wrapped comparers are equal. This matches GetHashCode below, so
        /// equal adapters always hash alike.
        /// </summary>
        public override bool Equals(object o)
        {
            PerformerLiteComparerAdapter performerLiteComparerAdapter = o as PerformerLiteComparerAdapter;
            if (performerLiteComparerAdapter == null)
            {
                return false;
            }
            return performerLiteComparerAdapter._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }
    }
    /// <summary>
    /// Arguments are passed straight through without a cast. That compiles only because
    /// LibraryPerformer is assignable to ISortablePerformer, so the conversion is checked by the
    /// compiler rather than at run time.
    /// </summary>
    internal class LibraryPerformerComparerAdapter : IComparer<LibraryPerformer>
    {
        private readonly IComparer<ISortablePerformer> _comp;

        public LibraryPerformerComparerAdapter(IComparer<ISortablePerformer> comp)
        {
            _comp = comp;
        }

        public int Compare(LibraryPerformer x, LibraryPerformer y)
        {
            return _comp.Compare(x, y);
        }

        public override bool Equals(object o)
        {
            LibraryPerformerComparerAdapter libraryPerformerComparerAdapter = o as LibraryPerformerComparerAdapter;
            if (libraryPerformerComparerAdapter == null)
            {
                return false;
            }
            return libraryPerformerComparerAdapter._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }
    }
    /// <summary>
    /// The same run-time-cast adapter as for PerformerLite, applied to work comparers over WorkLite
    /// values.
    /// </summary>
    internal class WorkLiteComparerAdapter : IComparer<Zalsabex.Broker.Api.WorkLite>
    {
        private readonly IComparer<ISortableWork> _comp;

        public WorkLiteComparerAdapter(IComparer<ISortableWork> comp)
        {
            _comp = comp;
        }

        public int Compare(Zalsabex.Broker.Api.WorkLite x, Zalsabex.Broker.Api.WorkLite y)
        {
            return _comp.Compare((ISortableWork)(object)x, (ISortableWork)(object)y);
        }

        public override bool Equals(object o)
        {
            WorkLiteComparerAdapter workLiteComparerAdapter = o as WorkLiteComparerAdapter;
            if (workLiteComparerAdapter == null)
            {
                return false;
            }
            return workLiteComparerAdapter._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }
    }
    /// <summary>
    /// Compares the LibraryPerformance property of each details object, not the object itself. A
    /// null details argument throws NullReferenceException before the wrapped comparer runs.
    /// </summary>
    internal class LibraryPerformanceDetailsComparerAdapter : IComparer<LibraryPerformanceDetails>
    {

        private readonly IComparer<ISortablePerformance> _comp;

        public LibraryPerformanceDetailsComparerAdapter(IComparer<ISortablePerformance> comp)
        {
            _comp = comp;
        }

        public int Compare(LibraryPerformanceDetails x, LibraryPerformanceDetails y)
        {
            return _comp.Compare(x.LibraryPerformance, y.LibraryPerformance);
        }

        public override bool Equals(object o)
        {
            LibraryPerformanceDetailsComparerAdapter libraryPerformanceDetailsComparerAdapter = o as LibraryPerformanceDetailsComparerAdapter;
            if (libraryPerformanceDetailsComparerAdapter == null)
            {
                return false;
            }
            return libraryPerformanceDetailsComparerAdapter._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }
    }
    /// <summary>
    /// Like the LibraryPerformer adapter, it passes LibraryWork arguments without a cast, since
    /// LibraryWork is assignable to ISortableWork.
    /// </summary>
    internal class LibraryWorkComparerAdapter : IComparer<LibraryWork>
    {

        private readonly IComparer<ISortableWork> _comp;

        public LibraryWorkComparerAdapter(IComparer<ISortableWork> comp)
        {
            _comp = comp;
        }

        public int Compare(LibraryWork x, LibraryWork y)
        {
            return _comp.Compare(x, y);
        }

        public override bool Equals(object o)
        {
            LibraryWorkComparerAdapter libraryWorkComparerAdapter = o as LibraryWorkComparerAdapter;
            if (libraryWorkComparerAdapter == null)
            {
                return false;
            }
            return libraryWorkComparerAdapter._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }
    }
    /// <summary>
    /// Casts each Performance through object to ISortablePerformance. The cast is checked only at
    /// run time, so the instances must implement that interface.
    /// </summary>
    internal class PerformanceComparerAdapter : IComparer<Zalsabex.Broker.Api.Performance>
    {
        private readonly IComparer<ISortablePerformance> _comp;

        public PerformanceComparerAdapter(IComparer<ISortablePerformance> comp)
        {
            _comp = comp;
        }

        public int Compare(Zalsabex.Broker.Api.Performance x, Zalsabex.Broker.Api.Performance y)
        {
            return _comp.Compare((ISortablePerformance)(object)x, (ISortablePerformance)(object)y);
        }

        public override bool Equals(object o)
        {
            PerformanceComparerAdapter performanceComparerAdapter = o as PerformanceComparerAdapter;
            if (performanceComparerAdapter == null)
            {
                return false;
            }
            return performanceComparerAdapter._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }
    }
    /// <summary>
    /// Casts each AlbumLite through object to ISortableAlbum at run time. Equals and GetHashCode
    /// follow the wrapped album comparer, as in the other adapters.
    /// </summary>
    internal class AlbumLiteComparerAdapter : IComparer<Zalsabex.Broker.Api.AlbumLite>
    {

        private readonly IComparer<ISortableAlbum> _comp;

        public AlbumLiteComparerAdapter(IComparer<ISortableAlbum> comp)
        {
            _comp = comp;
        }

        public int Compare(Zalsabex.Broker.Api.AlbumLite x, Zalsabex.Broker.Api.AlbumLite y)
        {
            return _comp.Compare((ISortableAlbum)(object)x, (ISortableAlbum)(object)y);
        }

        public override bool Equals(object o)
        {
            AlbumLiteComparerAdapter albumLiteComparerAdapter = o as AlbumLiteComparerAdapter;
            if (albumLiteComparerAdapter == null)
            {
                return false;
            }
            return albumLiteComparerAdapter._comp.Equals(_comp);
        }

        public override int GetHashCode()
        {
            return _comp.GetHashCode();
        }
    }
}
