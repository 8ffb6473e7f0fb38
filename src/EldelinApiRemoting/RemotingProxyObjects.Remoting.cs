/*
 * Client-side proxies mirror the properties of objects held by a remote side, each bound to one
 * remoting context and a numeric object id. Populate takes a byte buffer and a position and walks
 * a zero-terminated run of wire property ids. It maps each id through a PropertyMapping table to a
 * local slot and stores the decoded value in a backing field. Interface getters only read those
 * fields through the shared-object Read helper and do no decoding of their own. On a non-initial
 * update every field is cleared first, and the AuxFile proxy then raises its Changed event.
 */
using System;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

// ------------- Generated source begins

public class Eldelin_Broker_Api_FolderBase_Proxy : SharedObject<Eldelin_Broker_Api_FolderBase_Proxy, RemotingThread>, IReferenceTypeProxy, FolderBase {
    /// <summary>
    /// _cx and _oid are set once in the constructor and returned through IReferenceTypeProxy.
    /// </summary>
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// Backing fields hold the values the last Populate decoded and stay at their defaults until a
    /// property arrives.
    /// </summary>
    Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_FolderBase_broker;
    Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_FolderBase_source;

    internal Eldelin_Broker_Api_FolderBase_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    /* Although we don't use the deriving proxy type, we have to override and pretend
     * it was here; otherwise the base type uses the wrong type. */

    protected override Eldelin_Broker_Api_FolderBase_Proxy Copy() {
        // MemberwiseClone gives a shallow copy: the clone shares _cx and referenced objects such
        // as the Broker, while value fields are copied.
        var that = (Eldelin_Broker_Api_FolderBase_Proxy) MemberwiseClone();
        return that;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Reset() {
        // Reset returns every backing field to its default. After a non-initial Populate, any
        // property the update omits therefore reads as null or zero rather than keeping its
        // previous value.
        _backing__Eldelin_Broker_Api_FolderBase_broker = default(Zalsabex.Broker.Api.Broker);
        _backing__Eldelin_Broker_Api_FolderBase_source = default(Zalsabex.Broker.Api.MediaSource);
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        if (!initial) {
            // WriteBarrier(false) runs before Reset, so it comes before any field changes in this
            // update. On an initial fill neither call is made and fields are written directly.
            WriteBarrier(false);
            Reset();
        }
        // Each id is a flex-encoded integer and 0 ends the list, so a buffer holding only 0 writes
        // no field. pos advances past every value read, leaving it just after this object's data.
        for (int id; (id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            // The wire id indexes props and is not the local slot itself. For example, if id 3
            // arrives and props[3].LocalId is 2, the case 2 branch reads source. An id at or
            // beyond props.Length throws IndexOutOfRangeException.
            var pm = props[id];
            switch (pm.LocalId) {
                case 1: _backing__Eldelin_Broker_Api_FolderBase_broker = (Zalsabex.Broker.Api.Broker) _cx.GetObject(r, ref pos); break; //Eldelin.Broker.Api.FolderBase#broker
                // The source arrives as an integer and is cast straight to MediaSource.
                case 2: _backing__Eldelin_Broker_Api_FolderBase_source = (Zalsabex.Broker.Api.MediaSource) RemotingUtils.ReadInteger(r, ref pos); break; //Eldelin.Broker.Api.FolderBase#source
                // Unrecognized local ids are consumed by the mapping's Skip, so pos still lands on
                // the next id.
                default: pm.Skip(r, ref pos); break;
            }
        }
        if (!initial) {
        }
    }

    /// <summary>
    /// No case handles any id, so every event id reaching this proxy throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
            default: throw new MissingEventException("unknown event id: "+eid);
        }
    }


    // Eldelin.Broker.Api.FolderBase

    Zalsabex.Broker.Api.Broker FolderBase.Broker {
        // Getters return only what the last Populate stored, read through the shared-object Read
        // helper.
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderBase_broker); }
    }
    Zalsabex.Broker.Api.MediaSource FolderBase.Source {
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderBase_source); }
    }
}
/// <summary>
/// One proxy implements AuxFile, AuxFileBase and FolderItem together, with a separate backing field
/// for each interface property and local ids 1 through 17 spanning all three.
/// </summary>
public class Eldelin_Broker_Api_AuxFile_Proxy : SharedObject<Eldelin_Broker_Api_AuxFile_Proxy, RemotingThread>, IReferenceTypeProxy, AuxFile,AuxFileBase,FolderItem {
    readonly IRemotingContext _cx;
    readonly long _oid;
    System.String _backing__Eldelin_Broker_Api_AuxFile_type;
    System.Nullable<System.Int64> _backing__Eldelin_Broker_Api_AuxFile_filekey;
    System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_AuxFile_creationtime;
    Zalsabex.Broker.Api.AuxFileImageProperties _backing__Eldelin_Broker_Api_AuxFile_imageproperties;
    Zalsabex.Broker.Api.AuxFileDocumentProperties _backing__Eldelin_Broker_Api_AuxFile_documentproperties;
    System.String _backing__Eldelin_Broker_Api_AuxFile_url;
    System.String _backing__Eldelin_Broker_Api_AuxFile_title;
    System.String _backing__Eldelin_Broker_Api_AuxFile_subtitle;
    /// <summary>
    /// auxfileid is a plain long, so after Reset it reads 0 rather than null, unlike the nullable
    /// fields around it.
    /// </summary>
    System.Int64 _backing__Eldelin_Broker_Api_AuxFileBase_auxfileid;
    Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_AuxFileBase_broker;
    Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_AuxFileBase_source;
    System.String _backing__Eldelin_Broker_Api_FolderItem_pathname;
    System.Nullable<System.Int64> _backing__Eldelin_Broker_Api_FolderItem_filesize;
    System.Nullable<System.Int32> _backing__Eldelin_Broker_Api_FolderItem_trackcount;
    System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_FolderItem_modificationtime;
    System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_FolderItem_addedtime;
    Zalsabex.Broker.Api.ContentLocation _backing__Eldelin_Broker_Api_FolderItem_contentlocation;

    internal Eldelin_Broker_Api_AuxFile_Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    /* Although we don't use the deriving proxy type, we have to override and pretend
     * it was here; otherwise the base type uses the wrong type. */

    protected override Eldelin_Broker_Api_AuxFile_Proxy Copy() {
        // As in the folder proxy, the clone is shallow: strings and nullable values are copied,
        // and object-valued fields such as the properties objects are shared.
        var that = (Eldelin_Broker_Api_AuxFile_Proxy) MemberwiseClone();
        return that;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Reset() {
        _backing__Eldelin_Broker_Api_AuxFile_type = default(System.String);
        _backing__Eldelin_Broker_Api_AuxFile_filekey = default(System.Nullable<System.Int64>);
        _backing__Eldelin_Broker_Api_AuxFile_creationtime = default(System.Nullable<System.DateTime>);
        _backing__Eldelin_Broker_Api_AuxFile_imageproperties = default(Zalsabex.Broker.Api.AuxFileImageProperties);
        _backing__Eldelin_Broker_Api_AuxFile_documentproperties = default(Zalsabex.Broker.Api.AuxFileDocumentProperties);
        _backing__Eldelin_Broker_Api_AuxFile_url = default(System.String);
        _backing__Eldelin_Broker_Api_AuxFile_title = default(System.String);
        _backing__Eldelin_Broker_Api_AuxFile_subtitle = default(System.String);
        _backing__Eldelin_Broker_Api_AuxFileBase_auxfileid = default(System.Int64);
        _backing__Eldelin_Broker_Api_AuxFileBase_broker = default(Zalsabex.Broker.Api.Broker);
        _backing__Eldelin_Broker_Api_AuxFileBase_source = default(Zalsabex.Broker.Api.MediaSource);
        _backing__Eldelin_Broker_Api_FolderItem_pathname = default(System.String);
        _backing__Eldelin_Broker_Api_FolderItem_filesize = default(System.Nullable<System.Int64>);
        _backing__Eldelin_Broker_Api_FolderItem_trackcount = default(System.Nullable<System.Int32>);
        _backing__Eldelin_Broker_Api_FolderItem_modificationtime = default(System.Nullable<System.DateTime>);
        _backing__Eldelin_Broker_Api_FolderItem_addedtime = default(System.Nullable<System.DateTime>);
        _backing__Eldelin_Broker_Api_FolderItem_contentlocation = default(Zalsabex.Broker.Api.ContentLocation);
    }

    /// <summary>
    /// The decode loop matches the folder proxy's, except that non-initial updates end by firing
    /// Changed.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        for (int id; (id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            var pm = props[id];
            switch (pm.LocalId) {
                case 1: _backing__Eldelin_Broker_Api_AuxFile_type = RemotingUtils.ReadString(r, ref pos); break; //Eldelin.Broker.Api.AuxFile#type
                case 2: _backing__Eldelin_Broker_Api_AuxFile_filekey = RemotingUtils.ReadOptionalLong(r, ref pos); break; //Eldelin.Broker.Api.AuxFile#filekey
                case 3: _backing__Eldelin_Broker_Api_AuxFile_creationtime = RemotingUtils.ReadOptionalDateTime(r, ref pos); break; //Eldelin.Broker.Api.AuxFile#creationtime
                // Nested objects come from the context's GetObject and are cast to the property's
                // type, so an object of another type throws InvalidCastException.
                case 4: _backing__Eldelin_Broker_Api_AuxFile_imageproperties = (Zalsabex.Broker.Api.AuxFileImageProperties) _cx.GetObject(r, ref pos); break; //Eldelin.Broker.Api.AuxFile#imageproperties
                case 5: _backing__Eldelin_Broker_Api_AuxFile_documentproperties = (Zalsabex.Broker.Api.AuxFileDocumentProperties) _cx.GetObject(r, ref pos); break; //Eldelin.Broker.Api.AuxFile#documentproperties
                case 6: _backing__Eldelin_Broker_Api_AuxFile_url = RemotingUtils.ReadString(r, ref pos); break; //Eldelin.Broker.Api.AuxFile#url
                case 7: _backing__Eldelin_Broker_Api_AuxFile_title = RemotingUtils.ReadString(r, ref pos); break; //Eldelin.Broker.Api.AuxFile#title
                case 8: _backing__Eldelin_Broker_Api_AuxFile_subtitle = RemotingUtils.ReadString(r, ref pos); break; //Eldelin.Broker.Api.AuxFile#subtitle
                case 9: _backing__Eldelin_Broker_Api_AuxFileBase_auxfileid = RemotingUtils.ReadLong(r, ref pos); break; //Eldelin.Broker.Api.AuxFileBase#auxfileid
                case 10: _backing__Eldelin_Broker_Api_AuxFileBase_broker = (Zalsabex.Broker.Api.Broker) _cx.GetObject(r, ref pos); break; //Eldelin.Broker.Api.AuxFileBase#broker
                case 11: _backing__Eldelin_Broker_Api_AuxFileBase_source = (Zalsabex.Broker.Api.MediaSource) RemotingUtils.ReadInteger(r, ref pos); break; //Eldelin.Broker.Api.AuxFileBase#source
                case 12: _backing__Eldelin_Broker_Api_FolderItem_pathname = RemotingUtils.ReadString(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#pathname
                case 13: _backing__Eldelin_Broker_Api_FolderItem_filesize = RemotingUtils.ReadOptionalLong(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#filesize
                // Track count uses the optional-integer reader, so a missing value becomes null
                // rather than 0.
                case 14: _backing__Eldelin_Broker_Api_FolderItem_trackcount = RemotingUtils.ReadOptionalInteger(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#trackcount
                case 15: _backing__Eldelin_Broker_Api_FolderItem_modificationtime = RemotingUtils.ReadOptionalDateTime(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#modificationtime
                case 16: _backing__Eldelin_Broker_Api_FolderItem_addedtime = RemotingUtils.ReadOptionalDateTime(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#addedtime
                case 17: _backing__Eldelin_Broker_Api_FolderItem_contentlocation = (Zalsabex.Broker.Api.ContentLocation) _cx.GetObject(r, ref pos); break; //Eldelin.Broker.Api.FolderItem#contentlocation
                // Local ids outside 1 to 17 are skipped without touching any field.
                default: pm.Skip(r, ref pos); break;
            }
        }
        if (!initial) {
            // Changed fires only on non-initial updates and only after the whole property list is
            // read, so handlers see the complete new state. The lambda passes this proxy as the
            // AuxFile argument.
            FireEvent(Eldelin_Broker_Api_AuxFile_ChangedEvent, h => h(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
            // Changed is raised from Populate rather than through this method, so any event id
            // arriving here throws MissingEventException.
            default: throw new MissingEventException("unknown event id: "+eid);
        }
    }


    // Eldelin.Broker.Api.AuxFile

    static Event<Action<AuxFile>> Eldelin_Broker_Api_AuxFile_ChangedEvent = new Event<Action<AuxFile>>();
    event Action<AuxFile> AuxFile.Changed {
        // Handlers are added and removed through the SharedObject helpers against one static Event
        // instance that every AuxFile proxy uses as its key.
        add { AddHandler(Eldelin_Broker_Api_AuxFile_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_AuxFile_ChangedEvent, value); }
    }
    string AuxFile.Type {
        get { return Read(x => x._backing__Eldelin_Broker_Api_AuxFile_type); }
    }
    System.Nullable<System.Int64> AuxFile.FileKey {
        get { return Read(x => x._backing__Eldelin_Broker_Api_AuxFile_filekey); }
    }
    System.Nullable<System.DateTime> AuxFile.CreationTime {
        get { return Read(x => x._backing__Eldelin_Broker_Api_AuxFile_creationtime); }
    }
    Zalsabex.Broker.Api.AuxFileImageProperties AuxFile.ImageProperties {
        get { return Read(x => x._backing__Eldelin_Broker_Api_AuxFile_imageproperties); }
    }
    Zalsabex.Broker.Api.AuxFileDocumentProperties AuxFile.DocumentProperties {
        get { return Read(x => x._backing__Eldelin_Broker_Api_AuxFile_documentproperties); }
    }
    string AuxFile.Url {
        get { return Read(x => x._backing__Eldelin_Broker_Api_AuxFile_url); }
    }
    string AuxFile.Title {
        get { return Read(x => x._backing__Eldelin_Broker_Api_AuxFile_title); }
    }
    string AuxFile.Subtitle {
        get { return Read(x => x._backing__Eldelin_Broker_Api_AuxFile_subtitle); }
    }

    // Eldelin.Broker.Api.AuxFileBase
    long AuxFileBase.AuxFileId {
        // AuxFileId has no nullable form, so before a value arrives, or after a reset that omitted
        // it, it reads 0.
        get { return Read(x => x._backing__Eldelin_Broker_Api_AuxFileBase_auxfileid); }
    }
    Zalsabex.Broker.Api.Broker AuxFileBase.Broker {
        get { return Read(x => x._backing__Eldelin_Broker_Api_AuxFileBase_broker); }
    }
    Zalsabex.Broker.Api.MediaSource AuxFileBase.Source {
        get { return Read(x => x._backing__Eldelin_Broker_Api_AuxFileBase_source); }
    }

    // Eldelin.Broker.Api.FolderItem
    string FolderItem.PathName {
        // FolderItem getters read fields filled by local ids 12 to 17; they are cleared like the
        // rest on each non-initial update.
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
        // ContentLocation, like the other object-valued properties, holds whatever GetObject
        // returned during the last Populate, or null after a reset that left it out.
        get { return Read(x => x._backing__Eldelin_Broker_Api_FolderItem_contentlocation); }
    }
}
