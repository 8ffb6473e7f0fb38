/*
 * Caches a remote update service's state locally and forwards its commands to the remote object.
 * Populate decodes pushed snapshots into eight fields, resetting them first and raising Changed
 * afterwards except on the initial fill, and the getters return those cached fields through Read.
 * Each command posts a closure that calls a fixed remote method id on the object identified by
 * _oid through the context. Only GetChangeLog waits for a reply, which it hands back to the
 * caller's context through clientcx. CheckForUpdates, DownloadAndInstall,
 * DownloadAndInstallAndRelaunch and Relaunch send no arguments and ignore any result.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Updates = Zalsabex.Broker.Api.Updates;
using Api = Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_Updates_Proxy : SharedObject<Eldelin_Broker_Api_Updates_Proxy, RemotingThread>, IReferenceTypeProxy, Updates {
    static Event<Action<Updates>> ChangedEvent = new Event<Action<Updates>>();

    readonly IRemotingContext _cx;
    readonly long _oid;

    bool _issupported;
    bool _wasjustupdated;
    UpdateStatus _status;
    /// <summary>
    /// Nullable because the value is read with ReadOptionalInteger.
    /// </summary>
    int? _progress;
    bool _haschangelog;
    Api.Version _currentversion;
    Api.Version _availableversion;
    bool _isdisabled;

    internal Eldelin_Broker_Api_Updates_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the copy and this instance share the same Version
    /// objects.
    /// </summary>
    protected override Eldelin_Broker_Api_Updates_Proxy Copy() {
        return (Eldelin_Broker_Api_Updates_Proxy)MemberwiseClone();
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Reset() {
        _issupported = false;
        _wasjustupdated = false;
        _status = default(UpdateStatus);
        _progress = null;
        _haschangelog = false;
        _currentversion = null;
        _availableversion = null;
        _isdisabled = false;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // Clearing before decoding makes a partial update reset the properties it omits.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int k;
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[k];
            switch (p.LocalId) {
                case 1: _issupported = RemotingUtils.ReadBoolean(r, ref pos); break;
                case 2: _wasjustupdated = RemotingUtils.ReadBoolean(r, ref pos); break;
                // Status arrives as a plain integer and is cast straight to UpdateStatus.
                case 3: _status = (UpdateStatus)RemotingUtils.ReadInteger(r, ref pos); break;
                case 4: _progress = RemotingUtils.ReadOptionalInteger(r, ref pos); break;
                case 5: _haschangelog = RemotingUtils.ReadBoolean(r, ref pos); break;
                // Versions are resolved by the remoting context from an object reference in the
                // stream rather than read inline.
                case 6: _currentversion = (Api.Version)_cx.GetObject(r, ref pos); break;
                case 7: _availableversion = (Api.Version)_cx.GetObject(r, ref pos); break;
                case 8: _isdisabled = RemotingUtils.ReadBoolean(r, ref pos); break;
                // An unrecognised local id is skipped so that the keys after it still decode
                // correctly.
                default: p.Skip(r, ref pos); break;
            }
        }
        if (!initial) Fire_ChangedEvent();
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new MissingEventException("unknown event id: " + eid.ToString());
    }

    event Action<Updates> Updates.Changed {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }

    /// <summary>
    /// Calls remote method 32 and delivers either the decoded string or the failure to cb_result,
    /// posted back on the caller's context. If cb_result is null, the call still goes out and the
    /// outcome is dropped.
    /// </summary>
    void Updates.GetChangeLog(ResultCallback<string> cb_result) {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                // The argument payload is empty, and a successful reply holds a single string read
                // from offset 0.
                _cx.CallMethod(_oid, 32, ms.ToArray(), delegate(Result<byte[]> result) {
                    if (result.IsSuccess) {
                        int pos = 0; var r = result.Value;
                        string ret = RemotingUtils.ReadString(r, ref pos);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<string>(ret)));
                    } else {
                        // Passing the failed result through keeps the remote error information for
                        // the caller.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<string>(result)));
                    }
                } );
            }
        } );
    }

    /// <summary>
    /// Method id 33 is sent without arguments or a reply callback, so nothing reports back to the
    /// caller; ids 34 to 36 below follow the same pattern.
    /// </summary>
    void Updates.CheckForUpdates() {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                _cx.CallMethod(_oid, 33, ms.ToArray());
            }
        } );
    }

    void Updates.DownloadAndInstall() {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                _cx.CallMethod(_oid, 34, ms.ToArray());
            }
        } );
    }

    void Updates.DownloadAndInstallAndRelaunch() {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                _cx.CallMethod(_oid, 35, ms.ToArray());
            }
        } );
    }

    void Updates.Relaunch() {
        Post(clientcx => {
            using (var ms = new MemoryStream()) {
                _cx.CallMethod(_oid, 36, ms.ToArray());
            }
        } );
    }


    bool Updates.IsSupported { get { return Read(self => self._issupported); } }
    bool Updates.WasJustUpdated { get { return Read(self => self._wasjustupdated); } }
    UpdateStatus Updates.Status { get { return Read(self => self._status); } }
    int? Updates.Progress { get { return Read(self => self._progress); } }
    bool Updates.HasChangeLog { get { return Read(self => self._haschangelog); } }
    Api.Version Updates.CurrentVersion { get { return Read(self => self._currentversion); } }
    Api.Version Updates.AvailableVersion { get { return Read(self => self._availableversion); } }
    bool Updates.IsDisabled { get { return Read(self => self._isdisabled); } }

    
    void Fire_ChangedEvent() { 
        FireEvent(ChangedEvent, h => h(this));
    }
}
