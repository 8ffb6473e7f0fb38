/*
 * Client-side proxy for a remote backups object. It keeps a local snapshot of four properties,
 * which Populate decodes from a byte buffer and which the getters return through Read. Each
 * interface method is sent as a remote call, named by the stored object id and a fixed numeric
 * method id, and its arguments are serialized into a MemoryStream inside a Post-ed action. Replies
 * are decoded in local functions and handed to the caller's callback through clientcx.Post.
 * Updates after the first fill clear the snapshot, refill it and then raise Changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

/// <summary>
/// The base class is parameterized by this type and RemotingThread, and Copy is its override; the
/// interface members are all implemented explicitly, so they are reached only through
/// Zalsabex.Broker.Api.Backups or IReferenceTypeProxy.
/// </summary>
public class Eldelin_Broker_Api_Backups_Proxy : SharedObject<Eldelin_Broker_Api_Backups_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Backups
{
    /// <summary>
    /// _cx and _oid identify the remote peer and object; every CallMethod below passes _oid, and
    /// they are exposed read-only through IReferenceTypeProxy.
    /// </summary>
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// The four backing fields are the cached property snapshot: only Populate assigns them and
    /// only Reset clears them, so the getters never make a remote call.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AutomaticBackupDestination> _backing__Eldelin_Broker_Api_Backups_automaticbackups;
    Zalsabex.Broker.Api.ImmediateBackupDestination _backing__Eldelin_Broker_Api_Backups_immediatebackup;
    Zalsabex.Broker.Api.RestoreStatus _backing__Eldelin_Broker_Api_Backups_restoreprogress;
    bool _backing__Eldelin_Broker_Api_Backups_isrestorebackup2supported;

    internal Eldelin_Broker_Api_Backups_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    #region SharedObject implementation
    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares _cx and the same cached list and status
    /// objects rather than duplicates of them.
    /// </summary>
    protected override Eldelin_Broker_Api_Backups_Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_Backups_Proxy)MemberwiseClone();
        return copy;
    }
    #endregion SharedObject implementation

    #region Interface implementations
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    #endregion Interface implementations

    #region Property management
    /// <summary>
    /// Clearing every field means that a later Populate which omits a property leaves it null or
    /// false rather than keeping its old value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Backups_automaticbackups = null;
        _backing__Eldelin_Broker_Api_Backups_immediatebackup = null;
        _backing__Eldelin_Broker_Api_Backups_restoreprogress = null;
        _backing__Eldelin_Broker_Api_Backups_isrestorebackup2supported = default(bool);
    }

    /// <summary>
    /// The buffer holds (flex-int property id, value) pairs ending with id 0, and pos advances past
    /// everything read. For example, the ids 2 then 0 set only the immediate backup field, and
    /// after Reset the other three stay cleared.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial) {
            // On an update the barrier runs first and the fields are then cleared, so the new
            // buffer replaces the whole snapshot instead of merging into it.
            WriteBarrier(false);
            Reset();
        }

        int id;
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The wire id indexes props directly, and the mapping's LocalId, not the wire id,
            // selects the field; an id past the end of props throws.
            var p = props[id];
            switch (p.LocalId) {
            case 1:
                _backing__Eldelin_Broker_Api_Backups_automaticbackups = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AutomaticBackupDestination>)_cx.GetObject(r, ref pos);
                break;
            case 2:
                _backing__Eldelin_Broker_Api_Backups_immediatebackup = (Zalsabex.Broker.Api.ImmediateBackupDestination)_cx.GetObject(r, ref pos);
                break;
            case 3:
                _backing__Eldelin_Broker_Api_Backups_restoreprogress = (Zalsabex.Broker.Api.RestoreStatus)_cx.GetObject(r, ref pos);
                break;
            case 4:
                _backing__Eldelin_Broker_Api_Backups_isrestorebackup2supported = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            // Values for unrecognized properties are skipped by their mapping so that pos stays
            // aligned for the ids that follow.
            default:
                p.Skip(r, ref pos);
                break;
            }
        }

        // Changed is raised only for updates, never for the initial fill, and only after every
        // field has been assigned.
        if (!initial) {
            FireEvent(Eldelin_Broker_Api_Backups_ChangedEvent, h => h(this));
        }
    }
    #endregion Property management

    #region Event management
    /// <summary>
    /// No event ids are handled, so any notification throws MissingEventException with the id in
    /// its message.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
    #endregion Event management

    #region Method implementations

    /// <summary>
    /// Handlers are kept in the static event object, keyed per event, and are invoked by FireEvent
    /// in Populate.
    /// </summary>
    event Action<Zalsabex.Broker.Api.Backups> Zalsabex.Broker.Api.Backups.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_Backups_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_Backups_ChangedEvent, value); }
    }

    /// <summary>
    /// Serializes config, calls remote method 178 and decodes one object from offset 0 of the
    /// reply. A failure is converted to a failed Result of the same type. The callback is always
    /// posted to clientcx rather than run inline; with a null callback the call is still sent and
    /// the result is dropped.
    /// </summary>
    void Zalsabex.Broker.Api.Backups.AddAutomaticBackupDestination(Zalsabex.Broker.Api.AutomaticBackupDestinationConfig config, ResultCallback<Zalsabex.Broker.Api.AutomaticBackupDestination> cb_result)
    {
        Post(clientcx => {
            using (var ms_cb_0 = new MemoryStream()) {
                _cx.PutObject(config, ms_cb_0);
                // ToArray copies the stream's contents, so disposing the stream when the using
                // block ends does not affect the bytes handed to CallMethod.
                _cx.CallMethod(_oid, 178, ms_cb_0.ToArray(), Process_AddAutomaticBackupDestination);
            }
            void Process_AddAutomaticBackupDestination(Result<byte[]> result)
            {
                if (result.IsSuccess) {
                    var r_cb_0 = 0;
                    var retbuf_cb_0 = result.Value;
                    var ret = (Zalsabex.Broker.Api.AutomaticBackupDestination)_cx.GetObject(retbuf_cb_0, ref r_cb_0);
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.AutomaticBackupDestination>(ret)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.AutomaticBackupDestination>((Result)result)));
                }
            }
        });
    }

    void Zalsabex.Broker.Api.Backups.RemoveAutomaticBackupDestination(Zalsabex.Broker.Api.AutomaticBackupDestination destination, ResultCallback cb_result)
    {
        Post(clientcx => {
            using (var ms_cb_0 = new MemoryStream()) {
                _cx.PutObject(destination, ms_cb_0);
                // Only success or failure comes back here, so the reply is wrapped as a plain
                // Result without being decoded.
                _cx.CallMethod(_oid, 179, ms_cb_0.ToArray(), result => { if (cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result))); });
            }
        });
    }

    void Zalsabex.Broker.Api.Backups.EditAutomaticBackupDestination(Zalsabex.Broker.Api.AutomaticBackupDestination destination, Zalsabex.Broker.Api.AutomaticBackupDestinationEditConfig config, ResultCallback cb_result)
    {
        Post(clientcx => {
            using (var ms_cb_0 = new MemoryStream()) {
                _cx.PutObject(destination, ms_cb_0);
                // Destination is written before config, and the payload is just the two objects in
                // that order.
                _cx.PutObject(config, ms_cb_0);
                _cx.CallMethod(_oid, 180, ms_cb_0.ToArray(), result => { if (cb_result != null) clientcx.Post(() => cb_result(new Result((Result)result))); });
            }
        });
    }

    /// <summary>
    /// No callback is taken, so neither success nor failure of method 181 reaches the caller.
    /// </summary>
    void Zalsabex.Broker.Api.Backups.StartAutomaticBackupNow(Zalsabex.Broker.Api.AutomaticBackupDestination dest)
    {
        Post(clientcx => {
            using (var ms_cb_0 = new MemoryStream()) {
                _cx.PutObject(dest, ms_cb_0);
                _cx.CallMethod(_oid, 181, ms_cb_0.ToArray());
            }
        });
    }

    /// <summary>
    /// Like StartAutomaticBackupNow, this sends only the serialized location and gets no result.
    /// </summary>
    void Zalsabex.Broker.Api.Backups.StartImmediateBackupNow(Zalsabex.Broker.Api.FileSystemEntry Location)
    {
        Post(clientcx => {
            using (var ms_cb_0 = new MemoryStream()) {
                _cx.PutObject(Location, ms_cb_0);
                _cx.CallMethod(_oid, 182, ms_cb_0.ToArray());
            }
        });
    }

    void Zalsabex.Broker.Api.Backups.GetRestoreItems(Zalsabex.Broker.Api.FileSystemEntry location, ResultCallback<IList<Zalsabex.Broker.Api.RestoreItem>> cb_result)
    {
        Post(clientcx => {
            using (var ms_cb_0 = new MemoryStream()) {
                _cx.PutObject(location, ms_cb_0);
                _cx.CallMethod(_oid, 183, ms_cb_0.ToArray(), Process_GetRestoreItems);
            }
            void Process_GetRestoreItems(Result<byte[]> result)
            {
                if (result.IsSuccess) {
                    var r_cb_0 = 0;
                    var retbuf_cb_0 = result.Value;
                    // The reply starts with an integer that is read and discarded, then a count,
                    // then that many objects; for example the integers x and 3 are followed by
                    // three RestoreItem objects.
                    RemotingUtils.ReadInteger(retbuf_cb_0, ref r_cb_0);
                    var count_cb_0 = RemotingUtils.ReadInteger(retbuf_cb_0, ref r_cb_0);
                    // The count is used as the list's initial capacity, and the list is filled in
                    // wire order.
                    IList<Zalsabex.Broker.Api.RestoreItem> retlist_cb_0 = new List<Zalsabex.Broker.Api.RestoreItem>(count_cb_0);
                    for (int i_cb_0 = 0; i_cb_0 < count_cb_0; ++i_cb_0) {
                        var ret = (Zalsabex.Broker.Api.RestoreItem)_cx.GetObject(retbuf_cb_0, ref r_cb_0);
                        retlist_cb_0.Add(ret);
                    }
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.RestoreItem>>(retlist_cb_0)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.RestoreItem>>((Result)result)));
                }
            }
        });
    }

    void Zalsabex.Broker.Api.Backups.RestoreBackup(Zalsabex.Broker.Api.FileSystemEntry location, string machineid, string backupname, ResultCallback<Zalsabex.Broker.Api.BackupStatus> cb_result)
    {
        Post(clientcx => {
            using (var ms_cb_0 = new MemoryStream()) {
                _cx.PutObject(location, ms_cb_0);
                // Strings follow the location object in the order machine id, then backup name.
                RemotingUtils.WriteString(machineid, ms_cb_0);
                RemotingUtils.WriteString(backupname, ms_cb_0);
                _cx.CallMethod(_oid, 184, ms_cb_0.ToArray(), Process_RestoreBackup);
            }
            void Process_RestoreBackup(Result<byte[]> result)
            {
                if (result.IsSuccess) {
                    var r_cb_0 = 0;
                    var retbuf_cb_0 = result.Value;
                    var ret = (Zalsabex.Broker.Api.BackupStatus)_cx.GetObject(retbuf_cb_0, ref r_cb_0);
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.BackupStatus>(ret)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.BackupStatus>((Result)result)));
                }
            }
        });
    }

    /// <summary>
    /// The same payload as RestoreBackup is sent to method 185 with no callback, and the cached
    /// IsRestoreBackup2Supported flag is not consulted before sending.
    /// </summary>
    void Zalsabex.Broker.Api.Backups.RestoreBackup2(Zalsabex.Broker.Api.FileSystemEntry location, string machineid, string backupname)
    {
        Post(clientcx => {
            using (var ms_cb_0 = new MemoryStream()) {
                _cx.PutObject(location, ms_cb_0);
                RemotingUtils.WriteString(machineid, ms_cb_0);
                RemotingUtils.WriteString(backupname, ms_cb_0);
                _cx.CallMethod(_oid, 185, ms_cb_0.ToArray());
            }
        });
    }

    void Zalsabex.Broker.Api.Backups.ClearRestoreProgress()
    {
        Post(clientcx => {
            using (var ms_cb_0 = new MemoryStream()) {
                // The stream stays empty, so method 186 receives a zero-length payload.
                _cx.CallMethod(_oid, 186, ms_cb_0.ToArray());
            }
        });
    }

    /// <summary>
    /// The payload layout matches RestoreBackup, but it targets method 187; the reply is decoded as
    /// one BackupStatus.
    /// </summary>
    void Zalsabex.Broker.Api.Backups.RemoveBackup(Zalsabex.Broker.Api.FileSystemEntry location, string machineid, string backupname, ResultCallback<Zalsabex.Broker.Api.BackupStatus> cb_result)
    {
        Post(clientcx => {
            using (var ms_cb_0 = new MemoryStream()) {
                _cx.PutObject(location, ms_cb_0);
                RemotingUtils.WriteString(machineid, ms_cb_0);
                RemotingUtils.WriteString(backupname, ms_cb_0);
                _cx.CallMethod(_oid, 187, ms_cb_0.ToArray(), Process_RemoveBackup);
            }
            void Process_RemoveBackup(Result<byte[]> result)
            {
                if (result.IsSuccess) {
                    var r_cb_0 = 0;
                    var retbuf_cb_0 = result.Value;
                    var ret = (Zalsabex.Broker.Api.BackupStatus)_cx.GetObject(retbuf_cb_0, ref r_cb_0);
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.BackupStatus>(ret)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.BackupStatus>((Result)result)));
                }
            }
        });
    }
    #endregion Method implementations

    #region Properties
    /// <summary>
    /// Each getter returns the cached value through the base class's Read, so it is null or false
    /// until Populate has supplied that property.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AutomaticBackupDestination> Zalsabex.Broker.Api.Backups.AutomaticBackups { get { return Read(self => self._backing__Eldelin_Broker_Api_Backups_automaticbackups); } }
    Zalsabex.Broker.Api.ImmediateBackupDestination Zalsabex.Broker.Api.Backups.ImmediateBackup { get { return Read(self => self._backing__Eldelin_Broker_Api_Backups_immediatebackup); } }
    Zalsabex.Broker.Api.RestoreStatus Zalsabex.Broker.Api.Backups.RestoreProgress { get { return Read(self => self._backing__Eldelin_Broker_Api_Backups_restoreprogress); } }
    bool Zalsabex.Broker.Api.Backups.IsRestoreBackup2Supported { get { return Read(self => self._backing__Eldelin_Broker_Api_Backups_isrestorebackup2supported); } }
    #endregion Properties

    #region Events and event sources
    /// <summary>
    /// The field is static, so one event object serves every proxy instance, and the handlers
    /// receive the specific proxy as their argument.
    /// </summary>
    static Event<Action<Zalsabex.Broker.Api.Backups>> Eldelin_Broker_Api_Backups_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Backups>>();
    #endregion Events and event sources
}
