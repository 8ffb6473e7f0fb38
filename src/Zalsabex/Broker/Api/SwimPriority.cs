using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Four priority values: Now, Add, Change and AutoSwim.
    /// </summary>
    public enum SwimPriority
    {
        Now,
        Add,
        Change,
        AutoSwim,
    }
}
