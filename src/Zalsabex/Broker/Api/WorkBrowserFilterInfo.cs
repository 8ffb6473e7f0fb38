/*
 * Filter summary for a work browser: library and favorite flag counts, plus histograms of periods,
 * instrumentations, forms and catalog numbering systems.
 */
namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface WorkBrowserFilterInfo {
    bool IsInLibrary { get; }
    int IsInLibraryCount { get; }
    int IsNotInLibraryCount { get; }
    int IsFavoriteCount { get; }
    int IsNotFavoriteCount { get; }

    /// <summary>
    /// Each HistogramItem pairs a value with its occurrence count among the browsed works.
    /// </summary>
    DataList<HistogramItem<string>> Periods { get; }
    DataList<HistogramItem<string>> Instrumentations { get; }
    DataList<HistogramItem<string>> Forms { get; }
    DataList<HistogramItem<string>> CatalogNumberingSystems { get; }
}

}
