/*
 * Provides track filter statistics: a library flag, paired yes/no counts for completeness,
 * library, played, favorite and live facets, histograms of qualities, sources, genres, roles,
 * labels and classical attributes, and histogram browsers for works and people.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface TrackBrowserFilterInfo
    {
        /// <summary>
        /// A single bool, unlike the counts that follow.
        /// </summary>
        bool IsInLibrary { get; }
        /// <summary>
        /// Counts come in Is/IsNot pairs, for example IsLiveCount 30 with IsNotLiveCount 70, so
        /// both sides of each facet carry a number.
        /// </summary>
        int IsCompletePerformanceCount { get; }
        int IsNotCompletePerformanceCount { get; }
        int IsInLibraryCount { get; }
        int IsNotInLibraryCount { get; }
        int IsPlayedCount { get; }
        int IsNotPlayedCount { get; }
        int IsFavoriteCount { get; }
        int IsNotFavoriteCount { get; }
        int IsLiveCount { get; }
        int IsNotLiveCount { get; }
        DataList<HistogramItem<string>> Qualities { get; }
        DataList<HistogramItem<MediaSource>> Sources { get; }
        DataList<HistogramItem<string>> Genres { get; }
        DataList<HistogramItem<GenreLite>> GenreObjects { get; }
        DataList<HistogramItem<string>> Roles { get; }
        DataList<HistogramItem<string>> Labels { get; }

        /// <summary>
        /// Works and people use histogram browser objects rather than plain DataLists like the
        /// other facets.
        /// </summary>
        WorkHistogramBrowser Works { get; }
        PerformerHistogramBrowser Composers { get; }
        PerformerHistogramBrowser Conductors { get; }
        PerformerHistogramBrowser Producers { get; }
        PerformerHistogramBrowser Ensembles { get; }
        PerformerHistogramBrowser Performers { get; }

        DataList<HistogramItem<string>> Periods { get; }
        DataList<HistogramItem<string>> Instrumentations { get; }
        DataList<HistogramItem<string>> Forms { get; }
    }
}
