/*
 * Integer editor whose allsame flag and optional start value go to Init.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MultiIntEditUnit : MultiEditValUnit<int>
    {
        public MultiIntEditUnit(bool allsame, int e) { Init(allsame, e); }
        public MultiIntEditUnit(bool allsame) { Init(allsame); }
    }
}
