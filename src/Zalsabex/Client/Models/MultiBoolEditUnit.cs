/*
 * Bool editor whose allsame flag and optional start value go straight to Init.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MultiBoolEditUnit : MultiEditValUnit<bool>
    {
        public MultiBoolEditUnit(bool allsame, bool e) { Init(allsame, e); }
        public MultiBoolEditUnit(bool allsame) { Init(allsame); }
    }
}
