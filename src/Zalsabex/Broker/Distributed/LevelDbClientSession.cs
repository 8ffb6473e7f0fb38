/*
 * Stores and fetches byte arrays in a LevelDB database keyed by a long object id, opening the
 * database on construction and closing it on Dispose.
 */
using System;
using LevelDb;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Distributed;

internal class LevelDbClientSession : IClientSession, IDisposable
{
  private readonly LevelDb.Database _db;

  public LevelDbClientSession (string dbpath)
  {
    _db = new LevelDb.Database (dbpath);
  }

  public bool TryGetObject (long oid, out byte[] data)
  {
    // The key is the id's eight bytes in this machine's byte order, so PutObject and TryGetObject
    // must encode it the same way.
    byte[] key = BitConverter.GetBytes (oid);

    return _db.TryGetValue (key, out data);
  }

  public void PutObject (long oid, byte[] data)
  {
    byte[] key = BitConverter.GetBytes (oid);

    _db.Put (key, data);
  }

  public void Dispose ()
  {
    _db.Dispose ();
  }
}
