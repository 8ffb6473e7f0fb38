/*
 * Lightweight credit role with a name, a sort key and the CreditType it belongs to.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface CreditRoleLite
    {
        string Name { get; }
        string SortKey { get; }
        CreditType Type { get; }
        event Action<CreditRoleLite> Changed;
    }
}
