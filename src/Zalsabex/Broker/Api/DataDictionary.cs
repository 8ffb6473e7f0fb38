/*
 * Dictionary contract that combines the generic and non-generic collection interfaces and adds
 * IsLoading and Changed.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    [ByRef]
    public interface DataDictionary<K, V> : IDictionary<K, V>, ICollection<KeyValuePair<K, V>>, IEnumerable<KeyValuePair<K, V>>, IEnumerable, IDictionary, ICollection
    {
        bool IsLoading { get; }
        event Action<DataDictionary<K, V>> Changed;
        /// <summary>
        /// Redeclared, as Count is, to settle the ambiguity between the same-named members
        /// inherited from the generic and non-generic bases.
        /// </summary>
        IEnumerator<KeyValuePair<K, V>> GetEnumerator();
        int Count { get; }
    }
}
