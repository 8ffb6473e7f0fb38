/*
 * Orders tags by Name, CreatedTime or ModifiedTime.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    public enum TagOrdering
    {
        Name,
        CreatedTime,
        ModifiedTime,
    }
}
