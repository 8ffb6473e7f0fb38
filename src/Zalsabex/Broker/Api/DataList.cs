/*
 * List of T that is also an IDataSource, with an IsLoading flag callers can check.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System.Collections;
    using System.Collections.Generic;
    [ByRef]
    public interface DataList<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, IDataSource
    {
        bool IsLoading { get; }
        int Count { get; }
        T this[int i] { get; }
    }
}
