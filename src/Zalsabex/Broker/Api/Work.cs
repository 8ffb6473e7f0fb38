/*
 * Full view of a work extending WorkLite with available sources, parts, source and external ids, a
 * callback-based performance query and events for deletion and source changes.
 */
using System.Runtime.CompilerServices;

namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface Work : WorkLite, FavoriteLite
{
    DataList<MediaSource> AvailableSources { get; }
    bool IsLoading { get; }
    DataList<Part> Parts { get; }
    bool IsAvailable { get; }
    DataList<long> SourceWorkIds { get; }
    System.Sooid? ExternalWorkId { get; }
    PersistentWorkId PersistentWorkId { get; }

    void GetPerformances(System.Sooid profileid,
                         MediaSource source,
                         GetPerformancesMode mode,
                         WorkPerformanceQueryCriteria criteria,
                         Base.ResultCallback<Query<Performance>> cb_result);

    /// <summary>
    /// Passes both the Work and a WorkBase, so handlers keep the identity after deletion.
    /// </summary>
    event System.Action<Work, WorkBase> Deleted;
    event System.Action<Work> AvailableSourcesChanged;
}
}
