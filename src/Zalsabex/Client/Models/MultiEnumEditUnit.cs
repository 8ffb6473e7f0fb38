/*
 * Enum editor for any value type; allsame and the optional start value go to Init.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MultiEnumEditUnit<T> : MultiEditValUnit<T> where T : struct
    {
        public MultiEnumEditUnit(bool allsame, T e) { Init(allsame, e); }
        public MultiEnumEditUnit(bool allsame) { Init(allsame); }
    }
}
