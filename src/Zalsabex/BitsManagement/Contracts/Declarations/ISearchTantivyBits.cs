using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Tantivy search engine tuning.
/// </summary>
[BitGroup("zalsabex.broker.search.tantivy")]
public interface ISearchTantivyBits : ITypedBitGroup
{
    // The fraction of deleted documents at or above which a Tantivy segment is rewritten,
    // reclaiming its tombstones. The merge happens in the maintenance pass
    // that runs when indexing settles. Compaction is mainly a tail-latency measure: the heaviest
    // queries iterate the most dead postings. Lower values give a tighter tail, at a little more
    // background merge churn. Read when the search adapter is built, so a change takes effect at
    // the next library load.
    [Bit("The fraction of deleted documents at or above which a Tantivy segment is merged to reclaim its tombstones. The merge happens in the maintenance pass that runs when indexing settles. Compaction mainly helps tail latency, because the heaviest queries iterate the most dead postings. A lower value gives a tighter tail for a little more background merge churn. The value is read when the search adapter is built, so a change takes effect at the next library load.")]
    [Clamp<double>(0.01, 1.0)]
    public double CompactDeadRatio => 0.15;
}
