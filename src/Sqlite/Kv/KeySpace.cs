using System.Text;
using Base;
using Zalsabex.Kv;

namespace Sqlite.Kv;

/// <summary>
/// Each instance owns one single-byte prefix; every key it reads or writes is stored under that
/// byte, so two spaces on one Database never see each other's keys.
/// </summary>
public class KeySpace : IEnumerable<KeyValuePair<byte[], ByteBuffer>>, IKeySpace
{
  public KeySpace(Database db, byte prefix)
  {
    _prefix = prefix;
    _db = db;
    _prefixKey = [prefix];
  }


  public Transaction BeginTransaction() => new(_db, _prefix);
  IKvTransaction IKeySpace.BeginTransaction() => BeginTransaction();


  public void Put(string key, ByteBuffer val) => Put(Encoding.UTF8.GetBytes(key), val);
  public void Put(string key, byte[] val) => Put(Encoding.UTF8.GetBytes(key), ByteBuffer.Get(val));
  public void Put(byte[] key, string val) => Put(key, Encoding.UTF8.GetBytes(val));
  public void Put(string key, string val) => Put(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(val));
  public void Put(byte[] key, byte[] val) => Put(key, ByteBuffer.Get(val));

  public void Put(byte[] key, ByteBuffer val)
  {
    // The caller's key is rewritten with the space byte before reaching the database, so a key of
    // [0x05] in space 2 is stored as [0x02, 0x05].
    key = KeySpaceUtils.PrefixKey(_prefix, key);
    _db.Put(key, val);
  }


  /// <summary>
  /// Delete is idempotent.
  /// </summary>
  public void Delete(string key) => Delete(Encoding.UTF8.GetBytes(key));

  /// <summary>
  /// Delete is idempotent.
  /// </summary>
  public void Delete(byte[] key)
  {
    key = KeySpaceUtils.PrefixKey(_prefix, key);
    _db.Delete(key);
  }


  public bool TryGetValue(byte[] key, out string val)
  {
    // The buffer must be released on every path after a hit, including when decoding throws, hence
    // the finally.
    if (TryGetValue(key, out ByteBuffer buffer))
    {
      try
      {
        val = Encoding.UTF8.GetString(buffer.AsSpan());
        return true;
      }
      finally
      {
        buffer.Release();
      }
    }
    else
    {
      val = null;
      return false;
    }
  }

  public bool TryGetValue(string key, out string val)
  {
    if (TryGetValue(Encoding.UTF8.GetBytes(key), out ByteBuffer buffer))
    {
      try
      {
        val = Encoding.UTF8.GetString(buffer.AsSpan());
        return true;
      }
      finally
      {
        buffer.Release();
      }
    }
    else
    {
      val = null;
      return false;
    }
  }

  /// <summary>
  /// Get val for key if it exists. A copy is performed before releasing the underlying buffer.
  /// </summary>
  public bool TryGetValue(string key, out byte[] val)
  {
    if (TryGetValue(Encoding.UTF8.GetBytes(key), out ByteBuffer buffer))
    {
      try
      {
        val = buffer.ToArray();
        return true;
      }
      finally
      {
        buffer.Release();
      }
    }
    else
    {
      val = null;
      return false;
    }
  }

  /// <summary>
  /// Get val for key if it exists. A copy is performed before releasing the underlying buffer.
  /// </summary>
  public bool TryGetValue(byte[] key, out byte[] val)
  {
    if (TryGetValue(key, out ByteBuffer buffer))
    {
      try
      {
        // The copy has to happen before Release, because the returned array outlives the pooled
        // buffer.
        val = buffer.ToArray();
        return true;
      }
      finally
      {
        buffer.Release();
      }
    }
    else
    {
      val = null;
      return false;
    }
  }


  public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadPrefixedBy(byte[] prefix)
  {
    // An empty prefix becomes just the space byte, so this then loads the whole space.
    prefix = KeySpaceUtils.PrefixKey(_prefix, prefix);

    foreach (var kvt in _db.LoadPrefixedBy(prefix, 0))
    {
      // Stored keys carry the space byte; it is stripped so callers get keys as they passed them
      // in.
      yield return KeySpaceUtils.StripPrefix(_prefix, kvt);
    }
  }


  public bool Contains(byte[] key)
  {
    key = KeySpaceUtils.PrefixKey(_prefix, key);
    return _db.Contains(key);
  }

  public bool TryGetValue(byte[] key, out ByteBuffer val)
  {
    key = KeySpaceUtils.PrefixKey(_prefix, key);
    return _db.TryGetValue(key, out val);
  }


  /// <summary>
  /// Counts every stored key that starts with this space's byte.
  /// </summary>
  public int Count() => _db.CountPrefixedWith(_prefixKey);

  /// <summary>
  /// The ordering of keys is an implementation detail and should not be relied upon.
  /// </summary>
  public IEnumerable<byte[]> Keys
  {
    get
    {
      // The second argument is the number of leading key bytes to drop, here the one-byte space
      // prefix.
      foreach (var key in _db.KeysPrefixedWith(_prefixKey, _prefixKey.Length))
      {
        yield return key;
      }
    }
  }

  /// <summary>
  /// The ordering of keys is an implementation detail and should not be relied upon.
  /// </summary>
  public IEnumerable<byte[]> KeysPrefixedWith(byte[] prefix)
  {
    prefix = KeySpaceUtils.PrefixKey(_prefix, prefix);

    foreach (var key in _db.KeysPrefixedWith(prefix, 1))
    {
      yield return key;
    }
  }

  /// <summary>
  /// The ordering of keys is an implementation detail and should not be relied upon.
  /// </summary>
  public IEnumerable<byte[]> KeysInRange(byte[] start, byte[] end)
  {
    // Both bounds get the space byte, so the range never crosses into a neighbouring space.
    start = KeySpaceUtils.PrefixKey(_prefix, start);
    end = KeySpaceUtils.PrefixKey(_prefix, end);

    foreach (var key in _db.KeysInRange(start, end, 1))
    {
      yield return key;
    }
  }

  public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadFrom(byte[] from_key)
  {
    from_key = KeySpaceUtils.PrefixKey(_prefix, from_key);

    // The scan is given the prefixed start key and a skip length of 1, so it begins inside this
    // space.
    foreach (var pair in _db.LoadFrom(from_key, 1))
    {
      yield return pair;
    }
  }

  /// <summary>
  /// The ordering of keys is an implementation detail and should not be relied upon.
  /// </summary>
  public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadInRange(byte[] start, byte[] end)
  {
    start = KeySpaceUtils.PrefixKey(_prefix, start);
    end = KeySpaceUtils.PrefixKey(_prefix, end);

    foreach (var kvt in _db.LoadInRange(start, end, 1))
    {
      yield return kvt;
    }
  }


  /// <summary>
  /// The ordering of keys is an implementation detail and should not be relied upon.
  /// </summary>
  public IEnumerator<KeyValuePair<byte[], ByteBuffer>> GetEnumerator()
  {
    foreach (var kvt in _db.LoadPrefixedBy(_prefixKey, _prefixKey.Length))
    {
      yield return kvt;
    }
  }

  /// <summary>
  /// The ordering of keys is an implementation detail and should not be relied upon.
  /// </summary>
  System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
  {
    foreach (var kvt in _db.LoadPrefixedBy(_prefixKey, _prefixKey.Length))
    {
      yield return kvt;
    }
  }


  public void Write(WriteBatch batch)
  {
    // A batch built for another space carries keys under another prefix; applying it here would
    // write outside this space.
    if (batch._prefix != _prefix)
      throw new InvalidOperationException();

    _db.Write(batch);
  }

  public WriteBatch CreateWriteBatch() => new(_prefix);


  private Database _db; // Database backing these keys
  private byte _prefix; // Single byte prefix for this sub namespace
  /// <summary>
  /// Kept as a one-element array so prefix scans over the whole space need no allocation per call.
  /// </summary>
  private readonly byte[] _prefixKey; // _prefix, but formatted for use as a key
}
