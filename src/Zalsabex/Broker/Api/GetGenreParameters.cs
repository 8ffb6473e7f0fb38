/*
 * Parameter object holding only IncludeHidden, which is false unless set.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class GetGenreParameters
    {
        public bool IncludeHidden { get; set; }
    }
}
