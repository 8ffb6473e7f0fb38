/*
 * Keeps client key/value settings in memory and in a LevelDB store under the data directory. Each
 * record holds a timestamp, a sync-pending flag and an optional value. Writes queued through Put
 * update the private map and the store, then rebuild the exported Data dictionary, which holds
 * only non-null values, and fire Changed. Init must supply a database before Put is used, because
 * _Put writes to _db. On a store error a gate decides whether to delete the directory and reopen
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using LevelDb;
using Zalsabex.Concurrency;
using Zalsabex.Logging;

namespace Zalsabex.Broker;

public class ClientData : SharedObject<ClientData, MiscThread>, Api.ClientData, IDisposable
{
    /// <summary>
    /// Holds the full record set, including deleted entries whose Value is null; _clientdict is the
    /// filtered view exposed as Data.
    /// </summary>
    private readonly Dictionary<string, ValueData> _dict = new Dictionary<string, ValueData>();
    private readonly SharedDictionary<string, string, MiscThread> _clientdict = new SharedDictionary<string, string, MiscThread>();

    private string _dbpath;
    private LevelDb.Database _db;

    internal Dictionary<string, ValueData> InternalData => _dict;
    /// <summary>
    /// This leading key byte tags the record layout: CreateDb loads only keys with this prefix, and
    /// _UnpackKey rejects any other.
    /// </summary>
    private const int CLIENTDATA_RECORD_V0 = 1;
    private const int CacheClearIntervalMs = 300000;

    protected override ClientData Copy()
    {
        // A shallow copy, so the clone shares the same dictionaries and database handle.
        return (ClientData)MemberwiseClone();
    }

    public void PreBackup()
    {
        // Lets a backup read the store files while the handle is closed; PostBackup must follow to
        // reopen it.
        _db?.BeginTemporaryClose();
    }

    public void PostBackup()
    {
        _db?.EndTemporaryClose();
    }

    /// <summary>
    /// The value layout is the timestamp, then the sync flag, then the string or its absence, which
    /// is the order _UnpackValue reads.
    /// </summary>
    ByteBuffer _MakeValue(DateTime timestamp, bool syncpending = false, string value = null)
    {
        using var bs = new ByteBufferStream();

        BinaryHelper.WriteDateTime(timestamp, bs);
        BinaryHelper.WriteBoolean(syncpending, bs);
        BinaryHelper.WriteOptionalString(value, bs);

        return bs.Buffer.Retain();
    }

    byte[] _MakeKey(string key)
    {
        using var ms = new MemoryStream();

        BinaryHelper.WriteByte(CLIENTDATA_RECORD_V0, ms);
        BinaryHelper.WriteString(key, ms);

        return ms.ToArray();
    }

    void _UnpackKey(byte[] bs, out string key)
    {
        int pos = 0;

        int recordtype = BinaryHelper.ReadByte(bs, ref pos);

        if (recordtype != CLIENTDATA_RECORD_V0)
            throw new InvalidOperationException($"clientdata: unexpected record type {recordtype}");

        key = BinaryHelper.ReadString(bs, ref pos);
    }

    void _UnpackValue(byte[] bs, out DateTime timestamp, out bool syncpending, out string value)
    {
        int pos = 0;

        timestamp = BinaryHelper.ReadDateTime(bs, ref pos);
        syncpending = BinaryHelper.ReadBoolean(bs, ref pos);
        value = BinaryHelper.ReadOptionalString(bs, ref pos);
    }


    public void Init(Database db)
    {
        // Re-initialization tears down the previous store first, clearing both maps and notifying
        // listeners so they drop the old values.
        if (_db != null)
        {
            WriteBarrier();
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
            Eldelin.Debug.WriteInfo("[clientdata] initializing with " + _dbpath);
            // With the purgeclientdata flag the store directory is removed before opening; a
            // missing directory or a failed delete is ignored.
            if (Zalsabex.CommandLine.Get("purgeclientdata") != null)
            {
                try
                {
                    new DirectoryInfo(_dbpath).Delete(true);
                }
                catch
                {
                }
            }
            CreateDb();
        }
    }

    private readonly RebuildGate _rebuildgate = new RebuildGate("broker_client_data", CacheClearIntervalMs, false, "Client settings changed before the disk is fixed and Zalsabex restarts are not saved");
    public void CreateDb()
    {
        _db = new LevelDb.Database(_dbpath);
        _db.Error += ev_db_error;

        foreach (var kvp in _db.LoadPrefixedBy(new[] { (byte)CLIENTDATA_RECORD_V0 }))
        {
            string     k;
            DateTime   ts;
            bool       sp;
            string     v;

            _UnpackKey(kvp.Key, out k);
            _UnpackValue(kvp.Value.Data, out ts, out sp, out v);

            _dict[k] = new ValueData
                       {
                           Timestamp = ts,
                           SyncPending = sp,
                           Value = v
                       };
        }

        _Rebuild(); // because _dict isn't the exported dictionary
    }

    public Api.DataDictionary<string, string> Data => _clientdict;

    public void Put(string key, string value)
    {
        // The write is queued through Post rather than applied inline, and it is stamped with the
        // current time and marked as pending sync.
        Post(_ =>
             {
                 var utcNow = RealTime.Now;

                 _Put(key,
                     new ValueData
                     {
                         Timestamp = utcNow,
                         SyncPending = true,
                         Value = value
                     });

                 _Rebuild();
             });
    }
    private void _Rebuild()
    {
        WriteBarrier();
        _clientdict.Clear();
        foreach (var kvp in _dict)
        {
            if (kvp.Value.Value != null)
            {
                _clientdict[kvp.Key] = kvp.Value.Value;
            }
        }
        OnChanged();
    }

    private void _Put(string key, ValueData value)
    {
        _dict[key] = value;
        _db.Put(_MakeKey(key), _MakeValue(value.Timestamp, value.SyncPending, value.Value));

        _Rebuild();
    }

    public void Delete(string key)
    {
        // Deletion stores a record with a null value. Delete("x") writes the current time,
        // SyncPending true and Value null, so "x" stays in InternalData but _Rebuild leaves it out
        // of Data.
        Put(key, null);
    }

    private static Event<Action<Api.ClientData>> ChangedEvent = new Event<Action<Api.ClientData>>();

    event Action<Api.ClientData> Api.ClientData.Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }

    private void OnChanged()
    {
        WriteBarrier();
        FireEvent(ChangedEvent, h => h(this));
    }

    public void Dispose()
    {
        _db.Dispose();
    }

    private void ev_db_error(LevelDb.Database db, System.Exception e)
    {
        // Any gate answer other than Rebuild leaves the faulted store as it is.
        if (_rebuildgate.Decide(db, _db, e) != FaultResponse.Rebuild)
            return;

        try
        {
            _db.Dispose();

            // CreateDb then opens a fresh, empty store at the same path.
            Directory.Delete(_dbpath, true);

            CreateDb();
        }
        catch (System.Exception ex)
        {
            Base.Log.WriteError("[broker_client_data] could not clear the cache: " + ex.Message + " -- the cache is unusable until restart");
        }
    }

    internal class ValueData
    {
        public DateTime Timestamp;
        public string Value;
        public bool SyncPending;
    }
}
