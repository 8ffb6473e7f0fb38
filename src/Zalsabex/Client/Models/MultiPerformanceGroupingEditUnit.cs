/*
 * Performance grouping editor; allsame and the optional start value go to Init with no extra
 * processing.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MultiPerformanceGroupingEditUnit : MultiEditRefUnit<PerformanceGrouping>
    {
        public MultiPerformanceGroupingEditUnit(bool allsame, PerformanceGrouping e) { Init(allsame, e); }
        public MultiPerformanceGroupingEditUnit(bool allsame) { Init(allsame); }
    }
}
