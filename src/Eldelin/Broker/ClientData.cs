/*
 * Keeps a persistent string key/value store for clients in a LevelDB database under the data
 * directory. Each entry lives in _dict with a timestamp and a sync-pending flag, and is stored
 * under a key made of a record-type byte plus the key string. After every load or change, _Rebuild
 * copies the non-null values into the shared dictionary exposed as Data and raises Changed. Init
 * with a database must run before any Put, because writes go straight to _db. Deleting stores a
 * null value, so the key stays in the database but leaves Data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eldelin.Concurrency;
using Base;
using Sooid = System.Sooid;
using Eldelin.Broker.Api;

namespace Eldelin.Broker
{
    public class ClientData : SharedObject<ClientData, MiscThread>, Eldelin.Broker.Api.ClientData, IDisposable
    {
        private string _dbpath;
        private LevelDb.Database _db;

        private readonly Dictionary<string, ValueData> _dict = new Dictionary<string, ValueData>();
        private readonly SharedDictionary<string, string, MiscThread> _clientdict = new SharedDictionary<string, string, MiscThread>();

        internal Dictionary<string, ValueData> InternalData => _dict;

        private const int CLIENTDATA_RECORD_V0 = 1;

        static Event<Action<Eldelin.Broker.Api.ClientData>> ChangedEvent = new Event<Action<Eldelin.Broker.Api.ClientData>>();

        /// <summary>
        /// A null Value marks a deleted entry; it stays in _dict and the database but is left out
        /// of Data.
        /// </summary>
        internal class ValueData
        {
            public DateTime Timestamp;
            public bool SyncPending;
            public string Value;
        }

        protected override ClientData Copy()
        {
            return (ClientData)MemberwiseClone();
        }

        public void PreBackup()
        {
            if (_db != null) _db.BeginTemporaryClose();
        }

        public void PostBackup()
        {
            if (_db != null) _db.EndTemporaryClose();
        }

        /// <summary>
        /// Field order is timestamp, sync flag, optional string, the same order _UnpackValue reads
        /// back; changing one without the other breaks loading.
        /// </summary>
        private ByteBuffer _MakeValue(DateTime timestamp, bool syncpending = false, string value = null)
        {
            using (var o = new ByteBufferStream())
            {
                BinaryHelper.WriteDateTime(timestamp, o);
                BinaryHelper.WriteBoolean(syncpending, o);
                BinaryHelper.WriteOptionalString(value, o);
                return o.Buffer.Retain();
            }
        }

        /// <summary>
        /// Every key starts with the one record-type byte, which is the prefix CreateDb scans for.
        /// </summary>
        private byte[] _MakeKey(string key)
        {
            using (var o = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)CLIENTDATA_RECORD_V0, o);
                BinaryHelper.WriteString(key, o);
                return o.ToArray();
            }
        }

        /// <summary>
        /// Rejects any key whose first byte is not the current record type.
        /// </summary>
        private void _UnpackKey(byte[] bs, out string key)
        {
            var i = 0;

            var it = BinaryHelper.ReadByte(bs, ref i);
            if (it != CLIENTDATA_RECORD_V0)
                throw new InvalidOperationException(String.Format("clientdata: unexpected record type {0}", it));

            key = BinaryHelper.ReadString(bs, ref i);
        }

        private void _UnpackValue(byte[] bs, out DateTime timestamp, out bool syncpending, out string value)
        {
            var i = 0;
            timestamp = BinaryHelper.ReadDateTime(bs, ref i);
            syncpending = BinaryHelper.ReadBoolean(bs, ref i);
            value = BinaryHelper.ReadOptionalString(bs, ref i);
        }

        /// <summary>
        /// Re-initializing first empties both dictionaries, closes the old database and fires
        /// Changed, so listeners see an empty store; a null db leaves the store closed. With the
        /// purgeclientdata switch the database directory is deleted before opening, and a failed
        /// delete is ignored.
        /// </summary>
        public void Init(Database db)
        {
            if (_db != null)
            {
                this.WriteBarrier();
                _dict.Clear();
                _clientdict.Clear();
                _db.Dispose();
                _db = null;
                _dbpath = null;
                OnChanged();
            }

            if (db != null)
            {
                _dbpath = Path.Combine(db.DataDirectory, "clientdata.db");
                Debug.WriteInfo("[clientdata] initializing with " + _dbpath);
                if (Zalsabex.CommandLine.Get("purgeclientdata") != null)
                {
                    try
                    {
                        new DirectoryInfo(_dbpath).Delete(true);
                    }
                    catch
                    {
                        // ignore
                    }
                }

                CreateDb();
            }
        }

        /// <summary>
        /// Loads every record with the record-type prefix into _dict, overwriting any same key,
        /// then rebuilds Data once; the error handler hooked here recreates the store on a database
        /// error.
        /// </summary>
        public void CreateDb()
        {
            _db = new LevelDb.Database(_dbpath);
            _db.Error += ev_db_error;

            foreach (var e in _db.LoadPrefixedBy(new byte[] { CLIENTDATA_RECORD_V0 }, 0))
            {
                string key;
                _UnpackKey(e.Key, out key);

                DateTime timestamp;
                bool syncpending;
                string value;
                _UnpackValue(e.Value.Data, out timestamp, out syncpending, out value);
                _dict[key] = new ValueData { Timestamp = timestamp, SyncPending = syncpending, Value = value };
            }

            _Rebuild();
        }

        // Eldelin.Broker.Api.ClientData

        public DataDictionary<string, string> Data => _clientdict;

        /// <summary>
        /// The write is queued through Post rather than applied inline, stamped with local time and
        /// marked sync-pending.
        /// </summary>
        public void Put(string key, string value)
        {
            Post(delegate (ClientContext clientcx)
            {
                _Put(key, new ValueData { Timestamp = RealTime.Now, SyncPending = true, Value = value });
                _Rebuild();
            });
        }

        /// <summary>
        /// Data is rebuilt from scratch on every change, so the cost grows with the number of
        /// entries.
        /// </summary>
        private void _Rebuild()
        {
            this.WriteBarrier();

            _clientdict.Clear();
            foreach (var entry in _dict)
            {
                if (entry.Value.Value != null) _clientdict[entry.Key] = entry.Value.Value;
            }

            OnChanged();
        }

        /// <summary>
        /// Memory and disk are updated together: the entry goes into _dict and its serialized
        /// record into the database.
        /// </summary>
        private void _Put(string key, ValueData value)
        {
            var now = RealTime.Now;
            _dict[key] = value;
            _db.Put(_MakeKey(key), _MakeValue(value.Timestamp, value.SyncPending, value.Value));
            _Rebuild();
        }

        /// <summary>
        /// Deletion goes through Put with a null value, so it is also queued and marked
        /// sync-pending.
        /// </summary>
        public void Delete(string key)
        {
            Put(key, null);
        }

        event Action<Eldelin.Broker.Api.ClientData> Eldelin.Broker.Api.ClientData.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
        void OnChanged()
        {
            this.WriteBarrier();
            FireEvent(ChangedEvent, h => h(this));
        }

        // IDisposable

        public void Dispose()
        {
            _db.Dispose();
        }

        // ev_

        void ev_db_error(LevelDb.Database db, Exception e)
        {
            // The on-disk store is deleted and recreated empty; _dict is not cleared here, so its
            // entries stay in memory.
            Log.WriteWarning("[broker_client_data] Clearing cache due to error: " + e.Message);

            _db.Dispose();
            Directory.Delete(_dbpath, true);
            CreateDb();
        }
    }
}
