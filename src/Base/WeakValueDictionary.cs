using System;
using System.Collections.Generic;

namespace Base;

/// <summary>
/// A dictionary that holds its values weakly, as a cache of objects that live elsewhere: a value
/// the rest of the program no longer holds can be collected, and then its key reads as missing.
/// Compact forgets the dead entries. Safe to use from several threads.
/// </summary>
public class WeakValueDictionary<K, V> where V : class
{
    readonly Dictionary<K, WeakReference<V>> _dict = new Dictionary<K, WeakReference<V>>();

    public V this[K key]
    {
        get => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException();
        set
        {
            lock (_dict)
                _dict[key] = new WeakReference<V>(value);
        }
    }

    public bool TryGetValue(K key, out V value)
    {
        lock (_dict)
        {
            if (_dict.TryGetValue(key, out var w) && w.TryGetTarget(out value))
                return true;
        }
        value = null;
        return false;
    }

    /// <summary>
    /// The values not yet collected (a snapshot).
    /// </summary>
    public IList<V> Values
    {
        get
        {
            var ret = new List<V>();
            lock (_dict)
            {
                foreach (var w in _dict.Values)
                    if (w.TryGetTarget(out var v))
                        ret.Add(v);
            }
            return ret;
        }
    }

    public bool Remove(K key)
    {
        lock (_dict)
            return _dict.Remove(key);
    }

    public void Clear()
    {
        lock (_dict)
            _dict.Clear();
    }

    /// <summary>
    /// Drops the entries whose value has been collected.
    /// </summary>
    public void Compact()
    {
        lock (_dict)
        {
            var dead = new List<K>();
            foreach (var kv in _dict)
                if (!kv.Value.TryGetTarget(out _))
                    dead.Add(kv.Key);
            foreach (var k in dead)
                _dict.Remove(k);
        }
    }
}
