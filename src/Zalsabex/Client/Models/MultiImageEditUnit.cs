/*
 * Image editor whose allsame flag and optional start value go to Init.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class MultiImageEditUnit : MultiEditRefUnit<Image>
    {
        public MultiImageEditUnit(bool allsame, Image e) { Init(allsame, e); }
        public MultiImageEditUnit(bool allsame) { Init(allsame); }
    }
}
