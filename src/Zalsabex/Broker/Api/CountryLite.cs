/*
 * Lightweight country record with a display name, a sort key and a Changed event.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface CountryLite
    {
        string Name { get; }
        string SortKey { get; }
        event Action<CountryLite> Changed;
    }
}
