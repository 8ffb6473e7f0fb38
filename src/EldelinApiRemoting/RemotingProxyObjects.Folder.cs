/*
 * Keeps local mirrors of two kinds of remote object, folders and skipped file entries, each named
 * by a remoting context and an object id. Populate receives a byte record of tagged values and
 * decodes them into private backing fields. The interface properties hand those fields back
 * through SharedObject's Read. A later, non-initial Populate first calls WriteBarrier and clears
 * every field, so each record replaces the whole state rather than patching it; the folder mirror
 * then raises its Changed event. Neither mirror accepts remote events, and any event id throws.
 */
using System;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

// ------------- Generated source begins

public class Eldelin_Broker_Api_Folder_Proxy : SharedObject<Eldelin_Broker_Api_Folder_Proxy, RemotingThread>, IReferenceTypeProxy, Folder,FolderBase,FolderItem {
    /// <summary>
    /// The context and the object id name the remote object this proxy mirrors. They are set once
    /// and exposed only through IReferenceTypeProxy.
    /// </summary>
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Each backing field holds the last decoded value for one property and stays at its default
    /// until a record carries its tag.
    /// </summary>
    Zalsabex.Broker.Api.Folder _backing__Eldelin_Broker_Api_Folder_parent;
    Zalsabex.Broker.Api.ProfileData<System.Boolean> _backing__Eldelin_Broker_Api_Folder_isfavorite;
    Zalsabex.Broker.Api.ProfileData<System.Boolean> _backing__Eldelin_Broker_Api_Folder_isbanned;
    Zalsabex.Broker.Api.Image _backing__Eldelin_Broker_Api_Folder_image;
    Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_FolderBase_broker;
    Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_FolderBase_source;
    System.String _backing__Eldelin_Broker_Api_FolderItem_pathname;
    System.Nullable<System.Int64> _backing__Eldelin_Broker_Api_FolderItem_filesize;
    System.Nullable<System.Int32> _backing__Eldelin_Broker_Api_FolderItem_trackcount;
    System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_FolderItem_modificationtime;
    System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_FolderItem_addedtime;
    Zalsabex.Broker.Api.ContentLocation _backing__Eldelin_Broker_Api_FolderItem_contentlocation;

    /// <summary>
    /// Leaves every backing field at its default; values arrive only through Populate.
    /// </summary>
    internal Eldelin_Broker_Api_Folder_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: the clone shares the referenced Parent, Image, Broker
    /// and ContentLocation objects, while the nullable values and the enum-like Source are copied
    /// by value.
    /// </summary>
    protected override Eldelin_Broker_Api_Folder_Proxy Copy() {
        var that = (Eldelin_Broker_Api_Folder_Proxy) MemberwiseClone();
        return that;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Returns every backing field to its default, so a property that an update record leaves out
    /// reads as empty afterwards. For example, a record carrying only the path name leaves
    /// FileSize, TrackCount and both times null and Parent unset.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_Folder_parent = default(Zalsabex.Broker.Api.Folder);
        _backing__Eldelin_Broker_Api_Folder_isfavorite = default(Zalsabex.Broker.Api.ProfileData<System.Boolean>);
        _backing__Eldelin_Broker_Api_Folder_isbanned = default(Zalsabex.Broker.Api.ProfileData<System.Boolean>);
        _backing__Eldelin_Broker_Api_Folder_image = default(Zalsabex.Broker.Api.Image);
        _backing__Eldelin_Broker_Api_FolderBase_broker = default(Zalsabex.Broker.Api.Broker);
        _backing__Eldelin_Broker_Api_FolderBase_source = default(Zalsabex.Broker.Api.MediaSource);
        _backing__Eldelin_Broker_Api_FolderItem_pathname = default(System.String);
        _backing__Eldelin_Broker_Api_FolderItem_filesize = default(System.Nullable<System.Int64>);
        _backing__Eldelin_Broker_Api_FolderItem_trackcount = default(System.Nullable<System.Int32>);
        _backing__Eldelin_Broker_Api_FolderItem_modificationtime = default(System.Nullable<System.DateTime>);
        _backing__Eldelin_Broker_Api_FolderItem_addedtime = default(System.Nullable<System.DateTime>);
        _backing__Eldelin_Broker_Api_FolderItem_contentlocation = default(Zalsabex.Broker.Api.ContentLocation);
    }

    /// <summary>
    /// Tags as the Folder adapter writes them: Parent 1, IsFavorite 2, IsBanned 3, Image 4, the
    /// FolderBase fields 5-6, the FolderItem fields 7-12; 0 ends the record.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // An update (initial false) calls WriteBarrier before Reset and the field writes below. A
        // first fill skips both, because the fields are still at their defaults.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        // Each entry is a flex-int tag followed by its value, and tag 0 ends the record. Every
        // reader must consume exactly its own value so that pos lands on the next tag; one
        // over-read or under-read corrupts the rest of the record.
        for (int id; (id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            // The wire tag indexes props, and the mapping's LocalId chooses the field, so wire
            // numbers need not match the case numbers. A tag at or beyond props.Length throws
            // IndexOutOfRangeException.
            var pm = props[id];
            // Because the switch is on LocalId, entries may arrive in any order, and a repeated
            // tag simply overwrites the earlier value.
            switch (pm.LocalId) {
                // Object references are resolved by the context's GetObject and then cast to the
                // field's interface type. A value of the wrong type throws InvalidCastException.
                case 1: _backing__Eldelin_Broker_Api_Folder_parent = (Zalsabex.Broker.Api.Folder) _cx.GetObject(r, ref pos); break; //Eldelin.Broker.Api.Folder#parent
                // The ProfileData values come behind a length prefix: it is read and dropped
                // before the custom reader runs.
                case 2: RemotingUtils.ReadInteger(r, ref pos); _backing__Eldelin_Broker_Api_Folder_isfavorite = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<System.Boolean>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos); break; //Eldelin.Broker.Api.Folder#isfavorite
                case 3: RemotingUtils.ReadInteger(r, ref pos); _backing__Eldelin_Broker_Api_Folder_isbanned = ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<System.Boolean>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).Read(r, ref pos); break; //Eldelin.Broker.Api.Folder#isbanned
                case 4: _backing__Eldelin_Broker_Api_Folder_image = (Zalsabex.Broker.Api.Image) _cx.GetObject(r, ref pos); break; //Eldelin.Broker.Api.Folder#image
                case 5: _backing__Eldelin_Broker_Api_FolderBase_broker = (Zalsabex.Broker.Api.Broker) _cx.GetObject(r, ref pos); break; //Eldelin.Broker.Api.FolderBase#broker
                // Source travels as a plain integer and is cast to MediaSource without any range
                // check.
                case 6: _backing__Eldelin_Broker_Api_FolderBase_source = (Zalsabex.Broker.Api.MediaSource) RemotingUtils.ReadInteger(r, ref pos); break; //Eldelin.Broker.Api.FolderBase#source
                case 7: _backing__Eldelin_Broker_Api_FolderItem_pathname = RemotingUtils.ReadString(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#pathname
                case 8: _backing__Eldelin_Broker_Api_FolderItem_filesize = RemotingUtils.ReadOptionalLong(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#filesize
                case 9: _backing__Eldelin_Broker_Api_FolderItem_trackcount = RemotingUtils.ReadOptionalInteger(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#trackcount
                case 10: _backing__Eldelin_Broker_Api_FolderItem_modificationtime = RemotingUtils.ReadOptionalDateTime(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#modificationtime
                case 11: _backing__Eldelin_Broker_Api_FolderItem_addedtime = RemotingUtils.ReadOptionalDateTime(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#addedtime
                case 12: _backing__Eldelin_Broker_Api_FolderItem_contentlocation = (Zalsabex.Broker.Api.ContentLocation) _cx.GetObject(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#contentlocation
                // Unknown local ids are skipped by their mapping, so the entries after them still
                // decode.
                default: pm.Skip(r, ref pos); break;
            }
        }
        // Changed fires only after the whole record has been decoded, so handlers see the complete
        // new state. It never fires on the first fill.
        if (!initial) {
            FireEvent(Eldelin_Broker_Api_Folder_ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// Folders define no remote events, so every event id is rejected with MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
            default: throw new MissingEventException("unknown event id: "+eid);
        }
    }


    // Eldelin.Broker.Api.Folder

    static Event<Action<Folder>> Eldelin_Broker_Api_Folder_ChangedEvent = new Event<Action<Folder>>();
    /// <summary>
    /// AddHandler and RemoveHandler are called on this proxy with the static Event object that all
    /// folder proxies share.
    /// </summary>
    event Action<Folder> Folder.Changed {
        add { AddHandler(Eldelin_Broker_Api_Folder_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_Folder_ChangedEvent, value); }
    }
    /// <summary>
    /// Like every getter here, this reads the backing field through SharedObject's Read with a
    /// selector instead of touching the field directly.
    /// </summary>
    Zalsabex.Broker.Api.Folder Folder.Parent {
        get { return Read(x => x._backing__Eldelin_Broker_Api_Folder_parent); }
    }
    Zalsabex.Broker.Api.ProfileData<System.Boolean> Folder.IsFavorite {
        get { return Read(x => x._backing__Eldelin_Broker_Api_Folder_isfavorite); }
    }
    Zalsabex.Broker.Api.ProfileData<System.Boolean> Folder.IsBanned {
        get { return Read(x => x._backing__Eldelin_Broker_Api_Folder_isbanned); }
    }
    Zalsabex.Broker.Api.Image Folder.Image {
        get { return Read(x => x._backing__Eldelin_Broker_Api_Folder_image); }
    }

    // Eldelin.Broker.Api.FolderBase
    Zalsabex.Broker.Api.Broker FolderBase.Broker {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderBase_broker); }
    }
    Zalsabex.Broker.Api.MediaSource FolderBase.Source {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderBase_source); }
    }

    // Eldelin.Broker.Api.FolderItem
    string FolderItem.PathName {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_pathname); }
    }
    System.Nullable<System.Int64> FolderItem.FileSize {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_filesize); }
    }
    System.Nullable<System.Int32> FolderItem.TrackCount {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_trackcount); }
    }
    System.Nullable<System.DateTime> FolderItem.ModificationTime {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_modificationtime); }
    }
    System.Nullable<System.DateTime> FolderItem.AddedTime {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_addedtime); }
    }
    Zalsabex.Broker.Api.ContentLocation FolderItem.ContentLocation {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_contentlocation); }
    }
}

/// <summary>
/// Mirrors a skipped file entry: the same FolderItem fields as a folder plus Reason, filled by the
/// same tag-driven decoding but without parent, image, broker or source.
/// </summary>
public class Eldelin_Broker_Api_SkippedFileFolderItem_Proxy : SharedObject<Eldelin_Broker_Api_SkippedFileFolderItem_Proxy, RemotingThread>, IReferenceTypeProxy, SkippedFileFolderItem,FolderItem {
    readonly IRemotingContext _cx;
    readonly long _oid;
    System.String _backing__Eldelin_Broker_Api_SkippedFileFolderItem_reason;
    System.String _backing__Eldelin_Broker_Api_FolderItem_pathname;
    System.Nullable<System.Int64> _backing__Eldelin_Broker_Api_FolderItem_filesize;
    System.Nullable<System.Int32> _backing__Eldelin_Broker_Api_FolderItem_trackcount;
    System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_FolderItem_modificationtime;
    System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_FolderItem_addedtime;
    Zalsabex.Broker.Api.ContentLocation _backing__Eldelin_Broker_Api_FolderItem_contentlocation;

    internal Eldelin_Broker_Api_SkippedFileFolderItem_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_SkippedFileFolderItem_Proxy Copy() {
        var that = (Eldelin_Broker_Api_SkippedFileFolderItem_Proxy) MemberwiseClone();
        return that;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Clears Reason and all FolderItem fields, so an update record fully replaces the previous
    /// state. A Reason missing from the record reads as null afterwards.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_SkippedFileFolderItem_reason = default(System.String);
        _backing__Eldelin_Broker_Api_FolderItem_pathname = default(System.String);
        _backing__Eldelin_Broker_Api_FolderItem_filesize = default(System.Nullable<System.Int64>);
        _backing__Eldelin_Broker_Api_FolderItem_trackcount = default(System.Nullable<System.Int32>);
        _backing__Eldelin_Broker_Api_FolderItem_modificationtime = default(System.Nullable<System.DateTime>);
        _backing__Eldelin_Broker_Api_FolderItem_addedtime = default(System.Nullable<System.DateTime>);
        _backing__Eldelin_Broker_Api_FolderItem_contentlocation = default(Zalsabex.Broker.Api.ContentLocation);
    }

    /// <summary>
    /// Tags as the SkippedFileFolderItem adapter writes them: Reason 1, the FolderItem fields 2-7;
    /// 0 ends the record. The type has no Changed event, so updates only replace the values.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        // This loop works like the folder proxy's: read tags until 0, map each through props to a
        // LocalId, and skip unknown ids so the record stays aligned.
        for (int id; (id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            var pm = props[id];
            switch (pm.LocalId) {
                case 1: _backing__Eldelin_Broker_Api_SkippedFileFolderItem_reason = RemotingUtils.ReadString(r, ref pos); break; //Eldelin.Broker.Api.SkippedFileFolderItem#reason
                case 2: _backing__Eldelin_Broker_Api_FolderItem_pathname = RemotingUtils.ReadString(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#pathname
                case 3: _backing__Eldelin_Broker_Api_FolderItem_filesize = RemotingUtils.ReadOptionalLong(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#filesize
                case 4: _backing__Eldelin_Broker_Api_FolderItem_trackcount = RemotingUtils.ReadOptionalInteger(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#trackcount
                case 5: _backing__Eldelin_Broker_Api_FolderItem_modificationtime = RemotingUtils.ReadOptionalDateTime(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#modificationtime
                case 6: _backing__Eldelin_Broker_Api_FolderItem_addedtime = RemotingUtils.ReadOptionalDateTime(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#addedtime
                case 7: _backing__Eldelin_Broker_Api_FolderItem_contentlocation = (Zalsabex.Broker.Api.ContentLocation) _cx.GetObject(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#contentlocation
                default: pm.Skip(r, ref pos); break;
            }
        }
    }

    /// <summary>
    /// Every event id throws, because this type declares no events.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
            default: throw new MissingEventException("unknown event id: "+eid);
        }
    }


    // Eldelin.Broker.Api.SkippedFileFolderItem
    string SkippedFileFolderItem.Reason {
        get { return Read(x => x._backing__Eldelin_Broker_Api_SkippedFileFolderItem_reason); }
    }

    // Eldelin.Broker.Api.FolderItem
    string FolderItem.PathName {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_pathname); }
    }
    System.Nullable<System.Int64> FolderItem.FileSize {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_filesize); }
    }
    System.Nullable<System.Int32> FolderItem.TrackCount {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_trackcount); }
    }
    System.Nullable<System.DateTime> FolderItem.ModificationTime {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_modificationtime); }
    }
    System.Nullable<System.DateTime> FolderItem.AddedTime {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_addedtime); }
    }
    Zalsabex.Broker.Api.ContentLocation FolderItem.ContentLocation {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_contentlocation); }
    }
}
