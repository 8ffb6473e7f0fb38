/*
 * Stores and fetches object bytes in a LevelDB database opened at a given path, keyed by the
 * object id.
 */
using System;
using LevelDb;
using Eldelin.Broker.Remoting;

namespace Eldelin.Broker.Distributed
{
    class LevelDbClientSession : IClientSession
    {
        readonly Database _db;
        public LevelDbClientSession(string dbpath)
        {
            _db = new Database(dbpath);
        }
        public bool TryGetObject(long oid, out byte[] data)
        {
            // The key is the id's 8 bytes in machine byte order; PutObject encodes keys the same
            // way, so lookups match stored entries.
            byte[] realKey = BitConverter.GetBytes(oid);
            return _db.TryGetValue(realKey, out data);
        }
        public void PutObject(long oid, byte[] data)
        {
            byte[] realKey = BitConverter.GetBytes(oid);
            _db.Put(realKey, data);
        }
        public void Dispose()
        {
            this._db.Dispose();
        }
    }
}
