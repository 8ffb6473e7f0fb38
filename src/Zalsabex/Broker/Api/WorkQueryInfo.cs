/*
 * Filter summary for a work query: filtered total plus histograms per facet, with text-filtered
 * lookups of composers, tags, forms and instrumentations that answer through callbacks. It is
 * IDisposable and signals updates through IChanged.
 */
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
[Remoting.ByRef]
public interface WorkQueryInfo : System.IDisposable, System.IChanged<WorkQueryInfo>
{
    int FilteredTotalCount { get; }
    DataList<HistogramItem<string>> Periods { get; }
    DataList<HistogramItem<int>> PerformanceCount { get; }
    DataList<HistogramItem<NullDate>> CompositionDate { get; }
    DataList<HistogramItem<Location>> Locations { get; }
    DataList<HistogramItem<PerformerLite>> Composers { get; }
    DataList<HistogramItem<TagLite>> Tags { get; }
    DataList<HistogramItem<string>> Forms { get; }
    DataList<HistogramItem<string>> Instrumentations { get; }

    /// <summary>
    /// textfilter narrows the returned histogram to matching entries; the four Get methods share
    /// this pattern.
    /// </summary>
    void GetComposers(string textfilter, Base.ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result);

    void GetTags(string textfilter, Base.ResultCallback<IList<HistogramItem<TagLite>>> cb_result);

    void GetForms(string textfilter, Base.ResultCallback<IList<HistogramItem<string>>> cb_result);

    void GetInstrumentations(string textfilter, Base.ResultCallback<IList<HistogramItem<string>>> cb_result);
}
}
