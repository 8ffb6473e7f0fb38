/*
 * Provides runtime collection helpers: a dictionary that evicts its oldest-inserted keys once it
 * grows too large, data-source wrappers, a two-element key/value tuple and an exception type.
 * ZendazoDataSourceWithType exposes each item of an inner data source as a lazily read value
 * tagged with a type and an optional section. ZendazoCombinedIDataSources presents the items of
 * every data source held by an outer source as one flat list. Both wrappers hook the inner
 * source's Changed event only while they have subscribers of their own, and they rebuild their
 * state before re-raising it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zendazo.Runtime
{
  /// <summary>
  /// Keeps insertion order in a queue beside the dictionary, so eviction removes keys in the order
  /// they were first added; reads and overwrites of an existing key do not move it.
  /// </summary>
  public class SizeLimitedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
  {
    int _maxSize;
    int _reducedSize;

    /// <summary>
    /// Holds each live key exactly once, because Add throws on duplicates and the indexer enqueues
    /// only new keys; Count relies on this.
    /// </summary>
    Queue<TKey> _lastUsedKey = new Queue<TKey>();
    Dictionary<TKey, TValue> _underlyingDictionary = new Dictionary<TKey, TValue>();


    /// <summary>
    /// If reducedsize is larger than maxsize, it falls back to half of maxsize, e.g. (10, 20)
    /// becomes (10, 5).
    /// </summary>
    public SizeLimitedDictionary(int maxsize, int reducedsize)
    {
      if (reducedsize > maxsize)
      {
        reducedsize = maxsize / 2;
      }
      _maxSize = maxsize;
      _reducedSize = reducedsize;
    }

    /// <summary>
    /// Trims only after the limit is exceeded, then drops the oldest keys down to the reduced size,
    /// e.g. with max 10 and reduced 5, the 11th key evicts the six oldest, leaving 5.
    /// </summary>
    private void CheckSizeAndReduceToMaxSize()
    {
      if (_lastUsedKey.Count > _maxSize)
      {
        while (_lastUsedKey.Count > _reducedSize)
        {
          TKey key = _lastUsedKey.Dequeue();
          _underlyingDictionary.Remove(key);
        }
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return false;
      }
    }

    public bool ContainsKey(TKey k)
    {
      return _underlyingDictionary.ContainsKey(k);
    }

    public bool ContainsValue(TValue v)
    {
      return _underlyingDictionary.ContainsValue(v);
    }

    public bool IsFixedSize
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Copies the queue without every entry equal to k, which costs time proportional to the number
    /// of keys on each removal.
    /// </summary>
    private void RebuildKeyQueueWithoutKey(TKey k)
    {
      var tempqueue = new Queue<TKey>();
      while (_lastUsedKey.Count > 0)
      {
        TKey t = _lastUsedKey.Dequeue();
        if (EqualityComparer<TKey>.Default.Equals(k, t) == false)
        {
          tempqueue.Enqueue(t);
        }
      }
      _lastUsedKey = tempqueue;
    }

    public bool Remove(TKey key)
    {
      bool removed = _underlyingDictionary.Remove(key);
      if (removed)
      {
        RebuildKeyQueueWithoutKey(key);
      }
      return removed;
    }

    public bool Remove(KeyValuePair<TKey, TValue> kvp)
    {
      // Short-circuits so the stored value is compared only when the key exists, and the entry is
      // removed only if both key and value match.
      bool removed = (_underlyingDictionary.ContainsKey(kvp.Key) && EqualityComparer<TValue>.Default.Equals(_underlyingDictionary[kvp.Key], kvp.Value) && _underlyingDictionary.Remove(kvp.Key));
      if (removed)
      {
        RebuildKeyQueueWithoutKey(kvp.Key);
      }
      return removed;
    }

    public void Clear()
    {
      _underlyingDictionary.Clear();
      _lastUsedKey.Clear();
    }

    public void Add(TKey key, TValue value)
    {
      _underlyingDictionary.Add(key, value);
      _lastUsedKey.Enqueue(key);
      CheckSizeAndReduceToMaxSize();
    }

    public void Add(KeyValuePair<TKey, TValue> kvp)
    {
      Add(kvp.Key, kvp.Value);
    }

    public bool Contains(KeyValuePair<TKey, TValue> kvp)
    {
      return _underlyingDictionary.Contains(kvp);
    }

    public void CopyTo(KeyValuePair<TKey, TValue>[] arr, int index)
    {
      ((ICollection<KeyValuePair<TKey, TValue>>)_underlyingDictionary).CopyTo(arr, index);
    }

    public bool TryGetValue(TKey key, out TValue val)
    {
      return _underlyingDictionary.TryGetValue(key, out val);
    }

    public TValue this[TKey key]
    {
      get
      {
        return (_underlyingDictionary[key]);
      }
      set
      {
        // Enqueues only keys not already present, so overwriting a value keeps the key's original
        // place in eviction order.
        if (!(_underlyingDictionary.ContainsKey(key)))
        {
          _lastUsedKey.Enqueue(key);
        }
        _underlyingDictionary[key] = value;
        CheckSizeAndReduceToMaxSize();
      }
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
      return (IEnumerator<KeyValuePair<TKey, TValue>>)_underlyingDictionary.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return (IEnumerator)_underlyingDictionary.GetEnumerator();
    }

    public ICollection<TKey> Keys
    {
      get
      {
        return _underlyingDictionary.Keys;
      }
    }

    public ICollection<TValue> Values
    {
      get
      {
        return _underlyingDictionary.Values;
      }
    }

    public bool IsSynchronized
    {
      get
      {
        return false;
      }
    }


    public int Count
    {
      get
      {
        // Matches the dictionary's count because every add, remove and eviction updates both
        // collections together.
        return _lastUsedKey.Count;
      }
    }
  }

  public class ZendazoDataSourceWithType : ScriptObject, IDataSource
  {
    /// <summary>
    /// Wraps one position of the parent's source; the item is fetched on first access and then
    /// cached, though a null item is re-read on every access.
    /// </summary>
    public class TypedValueImp : TypedValue
    {
      readonly ZendazoDataSourceWithType _parent;
      readonly int _index;

      /// <summary>
      /// Caches the item until the wrapper itself is discarded by Update.
      /// </summary>
      object _cachedobject;
      public TypedValueImp(ZendazoDataSourceWithType parent, int index)
      {
        _parent = parent;
        _index = index;
      }
      public object Value
      {
        get
        {
          if (_cachedobject != null)
          {
            return _cachedobject;
          }
          return (_cachedobject = _parent._datasource[_index]);
        }
      }
      public string Type
      {
        get
        {
          return (_parent._type);
        }
      }
      public string Section
      {
        get
        {
          return (_parent._section);
        }
      }
    }
    readonly string _type;
    readonly string _section;
    readonly IDataSource _datasource;

    /// <summary>
    /// Holds one wrapper per item, rebuilt whenever the item count changes, which also drops each
    /// wrapper's cached value.
    /// </summary>
    readonly List<TypedValueImp> _wrappers = new List<TypedValueImp>();

    bool _didinit;

    public ZendazoDataSourceWithType(string type, IDataSource datasource)
    {
      _type = type;
      _section = null;
      _datasource = datasource ?? new EmptyDataSource();
    }

    public ZendazoDataSourceWithType(string type, string section, IDataSource datasource)
    {
      _type = type;
      _section = section;
      _datasource = datasource ?? new EmptyDataSource();
    }
    public int Count
    {
      get
      {
        return (_datasource.Count);
      }
    }
    public object this[int index]
    {
      get
      {
        // Rebuilds on first access or when the count differs, so an item that changes without a
        // change in count still returns the old cached wrapper until a Changed notification
        // triggers Update.
        if (!_didinit || _wrappers.Count != _datasource.Count)
        {
          Update();
        }
        // An out-of-range index returns null instead of throwing.
        if (index < 0 || index >= _datasource.Count)
        {
          return null;
        }
        return (_wrappers[index]);
      }
    }

    void Update()
    {
      _didinit = true;
      _wrappers.Clear();
      for (int c = 0; c < _datasource.Count; c++)
      {
        _wrappers.Add(new TypedValueImp(this, c));
      }
    }

    /// <summary>
    /// Rebuilds wrappers before notifying, so listeners read fresh values.
    /// </summary>
    void ev_datasource_changed(IDataSource a)
    {
      Update();
      OnChanged();
    }

    void Subscribe()
    {
      _datasource.Changed += ev_datasource_changed;
      Update();
    }

    void Unsubscribe()
    {
      _datasource.Changed -= ev_datasource_changed;
    }

    event DataSourceChangedDelegate ChangedInternal;

    public event DataSourceChangedDelegate Changed
    {
      // The first subscriber hooks the inner source and refreshes the wrappers; later subscribers
      // only join the event.
      add
      {
        if (ChangedInternal == null)
        {
          Subscribe();
        }
        ChangedInternal += value;
      }
      remove
      {
        // Removing from an empty event does nothing, so the inner source is never unhooked twice.
        if (ChangedInternal == null) { return; }
        ChangedInternal -= value;
        if (ChangedInternal == null)
        {
          Unsubscribe();
        }
      }
    }
    void OnChanged()
    {
      ChangedInternal?.Invoke(this);
    }
  }

  public class ZendazoCombinedIDataSources : ScriptObject, IDataSource
  {
    readonly IDataSource _datasource;

    /// <summary>
    /// May hold the same source more than once if the outer source repeats it, and its items then
    /// appear once per occurrence.
    /// </summary>
    readonly List<IDataSource> _children = new List<IDataSource>();
    int _count;
    bool _is_subscribed;

    public ZendazoCombinedIDataSources(IDataSource datasource)
    {
      _datasource = datasource;
      // Runs before any subscriber exists, so the OnChanged call in Update notifies nobody here.
      Update();
    }

    void Subscribe()
    {
      // Refreshes while _is_subscribed is still false, so Update hooks no children and the loop
      // below hooks each distinct child once.
      Update();
      _datasource.Changed += ev_datasource_changed;
      foreach (var s in _children.Distinct<IDataSource>(ReferenceEqualityComparer.Instance))
      {
        s.Changed += ev_datasource_changed;
      }
      _is_subscribed = true;
    }

    void Unsubscribe()
    {
      _datasource.Changed -= ev_datasource_changed;
      foreach (var s in _children.Distinct<IDataSource>(ReferenceEqualityComparer.Instance))
      {
        s.Changed -= ev_datasource_changed;
      }
      _is_subscribed = false;
    }

    void ev_datasource_changed(IDataSource a)
    {
      Update();
    }

    /// <summary>
    /// Diffs child sets by reference: a child kept from before is removed from old_children, a new
    /// one is hooked when subscribed, and whatever stays in old_children is unhooked afterwards.
    /// Elements that are not data sources are skipped.
    /// </summary>
    void Update()
    {
      var old_children = new HashSet<IDataSource>(_children, ReferenceEqualityComparer.Instance);
      var new_children = new HashSet<IDataSource>(ReferenceEqualityComparer.Instance);
      _count = 0;
      _children.Clear();
      for (int c = 0; c < _datasource.Count; c++)
      {
        if (_datasource[c] is IDataSource d)
        {
          _children.Add(d);
          // Sums child counts now, so Count and the indexer use the sizes seen at this point.
          _count += d.Count;
          if (new_children.Add(d) && _is_subscribed && !old_children.Remove(d))
          {
            d.Changed += ev_datasource_changed;
          }
        }
      }
      if (_is_subscribed)
      {
        foreach (var old in old_children)
        {
          old.Changed -= ev_datasource_changed;
        }
      }
      OnChanged();
    }

    public int Count
    {
      get
      {
        return _count;
      }
    }

    public object this[int index]
    {
      get
      {
        if (index < 0 || index >= _count) { return null; }
        // Walks children, subtracting each count, e.g. counts 3 and 4 with index 5 give 5-3=2, the
        // second child's item 2.
        foreach (var ch in _children)
        {
          if (index < ch.Count)
          {
            return ch[index];
          }
          index -= ch.Count;
        }
        // Reached only if the children now hold fewer items than the _count summed at the last
        // Update.
        throw new ArgumentException();
      }
    }

    event DataSourceChangedDelegate ChangedInternal;

    public event DataSourceChangedDelegate Changed
    {
      add
      {
        if (ChangedInternal == null)
        {
          Subscribe();
        }
        ChangedInternal += value;
      }
      remove
      {
        if (ChangedInternal == null) { return; }
        ChangedInternal -= value;
        if (ChangedInternal == null)
        {
          Unsubscribe();
        }
      }
    }
    void OnChanged()
    {
      ChangedInternal?.Invoke(this);
    }
  }

  /// <summary>
  /// Stores the key at position 0 and the value at position 1 of a two-element tuple.
  /// </summary>
  public class ZendazoKeyValuePair : ZendazoTuple
  {
    public ZendazoKeyValuePair(Value key, Value val)
      : base(new Value[] { key, val }
    ) { }
    public Value property_key => subscript_get(0);
    public Value property_val => subscript_get(1);
  }

  public class ReadonlyObjectException : Exception
  {
    public ReadonlyObjectException(string s)
      : base(s) { }
  }
}
