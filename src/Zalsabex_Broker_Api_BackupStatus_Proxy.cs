/*
 * Keeps a client-side mirror of a remote BackupStatus object and exposes it through the
 * BackupStatus interface. Populate decodes a property stream into the private backing fields. The
 * property getters then return those cached values through Read, without any remote call.
 * NotifyEvent turns incoming event messages into Done notifications. Cancel and BreakDelay send
 * method calls back to the remote object, which is identified by the context and object id given
 * at construction.
 */
using System;
using System.IO;
using Zalsabex.Concurrency;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using BackupStatus = Zalsabex.Broker.Api.BackupStatus;

/// <summary>
/// Every property getter serves the cached backing fields below; only Cancel and BreakDelay contact
/// the remote side.
/// </summary>
public class Zalsabex_Broker_Api_BackupStatus_Proxy : SharedObject<Zalsabex_Broker_Api_BackupStatus_Proxy, RemotingThread>, IReferenceTypeProxy, BackupStatus {
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// The backing fields are written only by Reset and Populate; a field left out of an update
    /// stays at its default.
    /// </summary>
    string _backing__Zalsabex_Broker_Api_BackupStatus_progressstate;
    int? _backing__Zalsabex_Broker_Api_BackupStatus_progresspercent;
    DateTime? _backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulbackuptime;
    DateTime? _backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulautobackuptime;
    DateTime? _backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuptime;
    DateTime? _backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulbackuptimeutc;
    DateTime? _backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulautobackuptimeutc;
    DateTime? _backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuptimeutc;
    string _backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuperror;
    bool _backing__Zalsabex_Broker_Api_BackupStatus_retentionstalled;

    internal Zalsabex_Broker_Api_BackupStatus_Proxy(IRemotingContext cx, long oid)
    {
        this._cx = cx;
        this._oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone keeps the same _cx and _oid and refers to
    /// the same remote object. The strings are immutable and the nullable fields are value types,
    /// so a later change to one copy's fields does not show in the other.
    /// </summary>
    protected override Zalsabex_Broker_Api_BackupStatus_Proxy Copy()
    {
        var clone__ = (Zalsabex_Broker_Api_BackupStatus_Proxy) this.MemberwiseClone();
        return clone__;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get{return this._cx;}
    }

    long IReferenceTypeProxy.ObjectId
    {
        get{return this._oid;}
    }

    /// <summary>
    /// One Event object per event kind is held statically and shared by every instance. AddHandler,
    /// RemoveHandler and FireEvent each receive it together with this instance.
    /// </summary>
    static Zalsabex.Concurrency.Event<Action<BackupStatus,String>> Zalsabex_Broker_Api_BackupStatus_DoneEvent = new Zalsabex.Concurrency.Event<Action<BackupStatus,String>>();
    static Zalsabex.Concurrency.Event<Action<BackupStatus>> Zalsabex_Broker_Api_BackupStatus_ChangedEvent = new Zalsabex.Concurrency.Event<Action<BackupStatus>>();

    /// <summary>
    /// Clears every field so that a property missing from the next update reads as null or false
    /// rather than keeping its previous value.
    /// </summary>
    internal void Reset()
    {
        this._backing__Zalsabex_Broker_Api_BackupStatus_progressstate = default(string);
        this._backing__Zalsabex_Broker_Api_BackupStatus_progresspercent = default(int?);
        this._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulbackuptime = default(DateTime?);
        this._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulautobackuptime = default(DateTime?);
        this._backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuptime = default(DateTime?);
        this._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulbackuptimeutc = default(DateTime?);
        this._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulautobackuptimeutc = default(DateTime?);
        this._backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuptimeutc = default(DateTime?);
        this._backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuperror = default(string);
        this._backing__Zalsabex_Broker_Api_BackupStatus_retentionstalled = default(bool);
    }

    /// <summary>
    /// The stream holds pairs of a property index and a value, ended by index 0. Each index selects
    /// an entry in props, whose LocalId picks the field. For example, an index whose mapping has
    /// LocalId 2, then an optional integer, then 0 updates only ProgressPercent. On a non-initial
    /// update every other field goes back to its default.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // WriteBarrier and Reset run only for updates. The initial fill starts from the fields as
        // construction left them.
        if (! initial) {
            this.WriteBarrier(false);
            this.Reset();
        }
        
        var pid = 0;
        // Index 0 is reserved as the terminator. An index outside props makes the array access
        // throw partway through the read.
        while ((pid = RemotingUtils.ReadFlexInt(r,ref pos)) != 0) {
            var p = props[pid];
            switch (p.LocalId) {
            case 1:
                this._backing__Zalsabex_Broker_Api_BackupStatus_progressstate = RemotingUtils.ReadString(r,ref pos);
                break;
            
            case 2:
                this._backing__Zalsabex_Broker_Api_BackupStatus_progresspercent = RemotingUtils.ReadOptionalInteger(r,ref pos);
                break;
            
            case 3:
                this._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulbackuptime = RemotingUtils.ReadOptionalDateTime(r,ref pos);
                break;
            
            case 4:
                this._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulautobackuptime = RemotingUtils.ReadOptionalDateTime(r,ref pos);
                break;
            
            case 5:
                this._backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuptime = RemotingUtils.ReadOptionalDateTime(r,ref pos);
                break;
            
            case 6:
                this._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulbackuptimeutc = RemotingUtils.ReadOptionalDateTime(r,ref pos);
                break;
            
            case 7:
                this._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulautobackuptimeutc = RemotingUtils.ReadOptionalDateTime(r,ref pos);
                break;
            
            case 8:
                this._backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuptimeutc = RemotingUtils.ReadOptionalDateTime(r,ref pos);
                break;
            
            case 9:
                this._backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuperror = RemotingUtils.ReadString(r,ref pos);
                break;
            
            case 10:
                this._backing__Zalsabex_Broker_Api_BackupStatus_retentionstalled = RemotingUtils.ReadBoolean(r,ref pos);
                break;
            
            // LocalIds this class does not handle are passed over with the mapping's own Skip, so
            // pos stays lined up for the next property index.
            default:
                p.Skip(r,ref pos);
                break;
            }
        }
        
        // Changed fires only after the whole stream has been read, so handlers see the complete
        // new state. It does not fire for the initial fill.
        if (! initial) {
            this.FireEvent<Action<BackupStatus>>(Zalsabex_Broker_Api_BackupStatus_ChangedEvent, h => h((BackupStatus) this));
        }
    }

    /// <summary>
    /// Event id 48 carries one string argument, which is read and passed to Done handlers along
    /// with this proxy. Any other id throws before anything more is read from r.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid) {
        case 48:
            var arg2 = RemotingUtils.ReadString(r,ref pos);
            this.FireEvent<Action<BackupStatus,String>>(Zalsabex_Broker_Api_BackupStatus_DoneEvent, h => h((BackupStatus) this, arg2));
            break;
        
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// Subscriptions go into the shared static Done event, keyed through this instance.
    /// </summary>
    event Action<BackupStatus,String> BackupStatus.Done
    {
        add{this.AddHandler<Action<BackupStatus,String>>(Zalsabex_Broker_Api_BackupStatus_DoneEvent, value);}
        remove{this.RemoveHandler<Action<BackupStatus,String>>(Zalsabex_Broker_Api_BackupStatus_DoneEvent, value);}
    }

    event Action<BackupStatus> BackupStatus.Changed
    {
        add{this.AddHandler<Action<BackupStatus>>(Zalsabex_Broker_Api_BackupStatus_ChangedEvent, value);}
        remove{this.RemoveHandler<Action<BackupStatus>>(Zalsabex_Broker_Api_BackupStatus_ChangedEvent, value);}
    }

    /// <summary>
    /// The MemoryStream is never written, so ToArray yields a zero-length argument buffer for
    /// method id 202. The call is made inside the lambda handed to Post, whose clientcx parameter
    /// is unused.
    /// </summary>
    void BackupStatus.Cancel()
    {
        Post(clientcx => {
            using(var mem__ = new MemoryStream()) {
                _cx.CallMethod(_oid, 202, mem__.ToArray());
            }
        });
    }

    /// <summary>
    /// Same as Cancel, but with method id 203 and again an empty argument buffer.
    /// </summary>
    void BackupStatus.BreakDelay()
    {
        Post(clientcx => {
            using(var mem__ = new MemoryStream()) {
                _cx.CallMethod(_oid, 203, mem__.ToArray());
            }
        });
    }

    /// <summary>
    /// Each getter hands Read a lambda that selects one backing field from the instance it is
    /// given. The value is whatever the last Populate or Reset left there.
    /// </summary>
    string BackupStatus.ProgressState
    {
        get{return this.Read(self => self._backing__Zalsabex_Broker_Api_BackupStatus_progressstate);}
    }

    /// <summary>
    /// Null means the last update did not include a percentage or sent no value for it.
    /// </summary>
    int? BackupStatus.ProgressPercent
    {
        get{return this.Read(self => self._backing__Zalsabex_Broker_Api_BackupStatus_progresspercent);}
    }

    DateTime? BackupStatus.LastSuccessfulBackupTime
    {
        get{return this.Read(self => self._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulbackuptime);}
    }

    DateTime? BackupStatus.LastSuccessfulAutoBackupTime
    {
        get{return this.Read(self => self._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulautobackuptime);}
    }

    DateTime? BackupStatus.LastFailedBackupTime
    {
        get{return this.Read(self => self._backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuptime);}
    }

    DateTime? BackupStatus.LastSuccessfulBackupTimeUtc
    {
        get{return this.Read(self => self._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulbackuptimeutc);}
    }

    DateTime? BackupStatus.LastSuccessfulAutoBackupTimeUtc
    {
        get{return this.Read(self => self._backing__Zalsabex_Broker_Api_BackupStatus_lastsuccessfulautobackuptimeutc);}
    }

    DateTime? BackupStatus.LastFailedBackupTimeUtc
    {
        get{return this.Read(self => self._backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuptimeutc);}
    }

    string BackupStatus.LastFailedBackupError
    {
        get{return this.Read(self => self._backing__Zalsabex_Broker_Api_BackupStatus_lastfailedbackuperror);}
    }

    /// <summary>
    /// Reads false both when the remote value is false and when the last update omitted this
    /// property.
    /// </summary>
    bool BackupStatus.RetentionStalled
    {
        get{return this.Read(self => self._backing__Zalsabex_Broker_Api_BackupStatus_retentionstalled);}
    }
}
