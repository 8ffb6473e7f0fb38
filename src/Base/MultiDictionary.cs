using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Base;

/// <summary>
/// A dictionary that holds any number of values per key, such as the tags of a file (one key may
/// carry several values). Enumerating it gives one group per key, in the order keys were first
/// added; each group holds that key's values in the order they were added.
/// </summary>
public class MultiDictionary<K, V> : IEnumerable<IGrouping<K, V>>
{
    static readonly IList<V> NoValues = System.Array.Empty<V>();

    readonly Dictionary<K, Group> _dict;
    readonly List<K> _order = new List<K>();

    public MultiDictionary()
    {
        _dict = new Dictionary<K, Group>();
    }

    public MultiDictionary(IEnumerable<IGrouping<K, V>> other) : this()
    {
        foreach (var g in other)
            foreach (var v in g)
                Add(g.Key, v);
    }

    /// <summary>
    /// Number of keys.
    /// </summary>
    public int Count => _dict.Count;

    /// <summary>
    /// Number of values under all keys together.
    /// </summary>
    public int ValueCount => _dict.Values.Sum(g => g.Values.Count);

    public IEnumerable<K> Keys => _order;

    /// <summary>
    /// The values of key; none for a key that is not there.
    /// </summary>
    public IList<V> this[K key] => GetValues(key);

    public void Add(K key, V value)
    {
        if (!_dict.TryGetValue(key, out var g))
        {
            g = new Group(key);
            _dict.Add(key, g);
            _order.Add(key);
        }
        g.Values.Add(value);
    }

    public bool ContainsKey(K key) => _dict.ContainsKey(key);

    public void Clear()
    {
        _dict.Clear();
        _order.Clear();
    }

    /// <summary>
    /// Gives back spare capacity once under 90% of it is in use.
    /// </summary>
    public void TrimExcessIfNeeded()
    {
        if (_dict.Count < 0.9 * _dict.EnsureCapacity(0))
        {
            _dict.TrimExcess();
            _order.TrimExcess();
        }
    }

    public IList<V> GetValues(K key) => _dict.TryGetValue(key, out var g) ? g.Values : NoValues;

    /// <summary>
    /// The distinct values of key.
    /// </summary>
    public ISet<V> GetValueSet(K key) => new HashSet<V>(GetValues(key));

    /// <summary>
    /// The first value of key, or the default when the key is not there.
    /// </summary>
    public V First(K key) => _dict.TryGetValue(key, out var g) ? g.Values[0] : default;

    public bool TryGetValue(K key, out V value)
    {
        if (_dict.TryGetValue(key, out var g))
        {
            value = g.Values[0];
            return true;
        }
        value = default;
        return false;
    }

    /// <summary>
    /// The key then holds value alone.
    /// </summary>
    public void Replace(K key, V value)
    {
        Remove(key);
        Add(key, value);
    }

    /// <summary>
    /// Removes the key and all its values.
    /// </summary>
    public bool Remove(K key)
    {
        if (!_dict.Remove(key))
            return false;
        _order.Remove(key);
        return true;
    }

    /// <summary>
    /// Removes one value from the key; the key goes when its last value does.
    /// </summary>
    public bool Remove(K key, V value)
    {
        if (!_dict.TryGetValue(key, out var g) || !g.Values.Remove(value))
            return false;
        if (g.Values.Count == 0)
            Remove(key);
        return true;
    }

    public IEnumerator<IGrouping<K, V>> GetEnumerator() => _order.Select(k => (IGrouping<K, V>) _dict[k]).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    sealed class Group : IGrouping<K, V>
    {
        public Group(K key) { Key = key; }

        public K Key { get; }

        public readonly List<V> Values = new List<V>();

        public IEnumerator<V> GetEnumerator() => Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
