/*
 * Reads and writes several broker API types as a tagged binary stream. Each Serialize writes a
 * flex-int tag and then the value for every property that isn't null, zero or false, and ends with
 * tag 0. Each Populate reads tags until it reads 0, maps each tag through the props table to a
 * local id, and skips ids it doesn't know. DeleteTrackResult nests a DeleteTrackPreview, which in
 * turn nests TidalRemoveFavorite and QobuzRemoveFavorite lists, all through the context's
 * GetObject and PutObject. HomeResult works differently: Create returns a proxy bound to an object
 * id, refreshes of that proxy raise Changed, and disposing the proxy sends method 608, which the
 * adapter's Call turns back into Dispose on the receiving side.
 */
using System;
using System.IO;

using Zalsabex.Broker.Remoting;
using Api = Eldelin.Broker.Api;
using Concurrency = Eldelin.Concurrency;

/// <summary>
/// Adapter for HomeResult as a reference type. Unlike the value adapters below, it keeps no plain
/// object of its own and forwards reads to the proxy it creates.
/// </summary>
public class Eldelin_Broker_Api_HomeResult_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_HomeResult_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// The oid is stored in the proxy so that later calls, such as the 608 sent by Dispose, reach
    /// the same remote object. Every object later handed to Populate must be such a proxy, or the
    /// cast there throws.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_HomeResult_Proxy(_cx, oid);
    }

    /// <summary>
    /// Both the first fill and each refresh pass through here; the proxy decides what to do from
    /// the initial flag.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var tmp = (Eldelin_Broker_Api_HomeResult_Proxy)obj;
        tmp.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Tags 1 to 4 match the local ids in the proxy's Populate. A null list is left out entirely.
    /// For example, with only Styles set, the stream is tag 4, the Styles object, then 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var tmp = (Api.HomeResult)obj;
        if (tmp.Composers != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(tmp.Composers, stream, false);
        }
        if (tmp.MainPerformers != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(tmp.MainPerformers, stream, false);
        }
        if (tmp.RecentlyImportedAlbums != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(tmp.RecentlyImportedAlbums, stream, false);
        }
        if (tmp.Styles != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(tmp.Styles, stream, false);
        }
        // The terminating 0 stops every Populate loop, so 0 can never serve as a property tag.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    /// <summary>
    /// Only method 608 is handled: it casts to IDisposable and disposes, which fits the proxy's
    /// Dispose sending 608. Any other id throws MissingMethodException, and cb_result is never
    /// invoked on either path.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var h = (Api.HomeResult)obj;
        switch(methodid) {
            case 608:
                ((IDisposable)h).Dispose();
                return;
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Value adapter: Create ignores the oid and returns a fresh DeleteTrackResult that Populate then
/// fills.
/// </summary>
public class Eldelin_Broker_Api_DeleteTrackResult_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DeleteTrackResult_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Api.DeleteTrackResult();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var tmp = (Api.DeleteTrackResult)obj;
        int tid;
        // Each tag read indexes props, so props needs an entry for every tag the sender can write.
        // The switch goes by the mapped LocalId, not by the raw tag.
        while((tid=RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[tid];
            switch(p.LocalId) {
                case 1: tmp.PreviewTrack = (Api.DeleteTrackPreview)_cx.GetObject(r, ref pos); break;
                case 2: tmp.Status = (Zalsabex.Broker.Api.DeleteStatus)RemotingUtils.ReadInteger(r, ref pos); break;
                // Skipping a tag it doesn't recognise through its mapping consumes that value's
                // bytes, which keeps the following tags aligned.
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream) {
        var tmp = (Api.DeleteTrackResult)obj;
        if (tmp.PreviewTrack != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(tmp.PreviewTrack, stream, false);
        }
        // A Status of 0 isn't written, so the reader keeps the default value of the fresh object
        // from Create.
        if (tmp.Status != 0) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger((int)tmp.Status, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) { cb_result(Base.Status.NotSupported); }
}

/// <summary>
/// Adapter for QobuzRemoveFavorite. Its wire layout (1 Type, 2 ArtistName, 3 AlbumTitle) is
/// identical to TidalRemoveFavorite's.
/// </summary>
public class Eldelin_Broker_Api_QobuzRemoveFavorite_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_QobuzRemoveFavorite_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Api.QobuzRemoveFavorite();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var tmp = (Api.QobuzRemoveFavorite)obj;
        int tid;
        while((tid=RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[tid];
            switch(p.LocalId) {
                case 1: tmp.Type = (Api.QobuzRemoveFavoriteType)RemotingUtils.ReadInteger(r, ref pos); break;
                case 2: tmp.ArtistName = RemotingUtils.ReadString(r, ref pos); break;
                case 3: tmp.AlbumTitle = RemotingUtils.ReadString(r, ref pos); break;
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream) {
        var tmp = (Api.QobuzRemoveFavorite)obj;
        // A Type of 0 and null strings are left out. An empty string is not null, so it is still
        // written.
        if (tmp.Type != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)tmp.Type, stream);
        }
        if (tmp.ArtistName != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(tmp.ArtistName, stream);
        }
        if (tmp.AlbumTitle != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(tmp.AlbumTitle, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) { cb_result(Base.Status.NotSupported); }
}

/// <summary>
/// Same tags and rules as the Qobuz adapter; only the target types differ.
/// </summary>
public class Eldelin_Broker_Api_TidalRemoveFavorite_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_TidalRemoveFavorite_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Api.TidalRemoveFavorite();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var tmp = (Api.TidalRemoveFavorite)obj;
        int tid;
        while((tid=RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[tid];
            switch(p.LocalId) {
                case 1: tmp.Type = (Api.TidalRemoveFavoriteType)RemotingUtils.ReadInteger(r, ref pos); break;
                case 2: tmp.ArtistName = RemotingUtils.ReadString(r, ref pos); break;
                case 3: tmp.AlbumTitle = RemotingUtils.ReadString(r, ref pos); break;
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream) {
        var tmp = (Api.TidalRemoveFavorite)obj;
        if (tmp.Type != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)tmp.Type, stream);
        }
        if (tmp.ArtistName != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(tmp.ArtistName, stream);
        }
        if (tmp.AlbumTitle != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(tmp.AlbumTitle, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) { cb_result(Base.Status.NotSupported); }
}

/// <summary>
/// Adapter for DeleteTrackPreview, the only type here with list properties (tags 5, 6, 8 and 9).
/// </summary>
public class Eldelin_Broker_Api_DeleteTrackPreview_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DeleteTrackPreview_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Api.DeleteTrackPreview();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var tmp = (Api.DeleteTrackPreview)obj;
        int tid;
        while((tid=RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[tid];
            switch(p.LocalId) {
                case 1: tmp.Action = (Zalsabex.Broker.Api.DeleteAction)RemotingUtils.ReadInteger(r, ref pos); break;
                case 2: tmp.Track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos); break;
                case 3: tmp.Format = RemotingUtils.ReadString(r, ref pos); break;
                case 4: tmp.UserVisiblePath = RemotingUtils.ReadString(r, ref pos); break;
                case 5: {
                    // The first integer pairs with the length prefix that Serialize reserves.
                    // Populate reads the elements one by one, so it discards that prefix, but it
                    // must still consume it to reach the count.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var len=RemotingUtils.ReadInteger(r, ref pos);
                    // The count sets the list capacity. A negative count makes the List
                    // constructor throw ArgumentOutOfRangeException. Example: tag 5, prefix, 2,
                    // "a", "b" yields ["a", "b"].
                    tmp.DeezerPlaylists = new System.Collections.Generic.List<string>(len);
                    for(var i=0; i<len; i++) {
                        var item = RemotingUtils.ReadString(r, ref pos);
                        tmp.DeezerPlaylists.Add(item);
                    }
                    break;
                }
                case 6: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var len=RemotingUtils.ReadInteger(r, ref pos);
                    tmp.DeezerAlbums = new System.Collections.Generic.List<string>(len);
                    for(var i=0; i<len; i++) {
                        var item = RemotingUtils.ReadString(r, ref pos);
                        tmp.DeezerAlbums.Add(item);
                    }
                    break;
                }
                // The flag is only ever sent when it is true, because Serialize leaves out false.
                case 7: tmp.DeezerUnstar = RemotingUtils.ReadBoolean(r, ref pos); break;
                case 8: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var len=RemotingUtils.ReadInteger(r, ref pos);
                    tmp.TidalRemoveFavorites = new System.Collections.Generic.List<Api.TidalRemoveFavorite>(len);
                    for(var i=0; i<len; i++) {
                        // Each element is read through the context, so it is decoded by the
                        // TidalRemoveFavorite adapter registered for its type.
                        var item = (Api.TidalRemoveFavorite)_cx.GetObject(r, ref pos);
                        tmp.TidalRemoveFavorites.Add(item);
                    }
                    break;
                }
                case 9: {
                    RemotingUtils.ReadInteger(r, ref pos);
                    var len=RemotingUtils.ReadInteger(r, ref pos);
                    tmp.QobuzRemoveFavorites = new System.Collections.Generic.List<Api.QobuzRemoveFavorite>(len);
                    for(var i=0; i<len; i++) {
                        var item = (Api.QobuzRemoveFavorite)_cx.GetObject(r, ref pos);
                        tmp.QobuzRemoveFavorites.Add(item);
                    }
                    break;
                }
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream) {
        var tmp = (Api.DeleteTrackPreview)obj;
        // Writes fields in the order of their tags. Action 0, a null Track and null strings are
        // left out and read back as defaults.
        if (tmp.Action != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)tmp.Action, stream);
        }
        if (tmp.Track != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(tmp.Track, stream, false);
        }
        if (tmp.Format != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(tmp.Format, stream);
        }
        if (tmp.UserVisiblePath != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(tmp.UserVisiblePath, stream);
        }
        if (tmp.DeezerPlaylists != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            // BeginLengthPrefix returns a stream position. EndLengthPrefix uses it after the
            // elements are written, so the prefix covers the count and all elements. Each list
            // block declares its own pos.
            int pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(tmp.DeezerPlaylists.Count, stream);
            foreach(var item in tmp.DeezerPlaylists)
                RemotingUtils.WriteString(item, stream);
            RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if (tmp.DeezerAlbums != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            int pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(tmp.DeezerAlbums.Count, stream);
            foreach(var item in tmp.DeezerAlbums)
                RemotingUtils.WriteString(item, stream);
            RemotingUtils.EndLengthPrefix(stream, pos);
        }
        // Writes tag 7 only for true, so the value written here is always true.
        if (tmp.DeezerUnstar) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(tmp.DeezerUnstar, stream);
        }
        // An empty list still writes its tag, a prefix and a count of 0 and reads back as an empty
        // list. A null list writes nothing, and the reader leaves that property unset.
        if (tmp.TidalRemoveFavorites != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            int pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(tmp.TidalRemoveFavorites.Count, stream);
            foreach(var item in tmp.TidalRemoveFavorites)
                _cx.PutObject(item, stream, false);
            RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if (tmp.QobuzRemoveFavorites != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            int pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(tmp.QobuzRemoveFavorites.Count, stream);
            foreach(var item in tmp.QobuzRemoveFavorites)
                _cx.PutObject(item, stream, false);
            RemotingUtils.EndLengthPrefix(stream, pos);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) { cb_result(Base.Status.NotSupported); }
}

public class Eldelin_Broker_Api_HomeResult_Proxy : Concurrency.SharedObject<Eldelin_Broker_Api_HomeResult_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Api.HomeResult, IDisposable {
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    internal Eldelin_Broker_Api_HomeResult_Proxy(IRemotingContext cx, long oid) {
        _cx = cx; _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is shallow: the copy shares _cx, _oid and the same DataList instances as the
    /// original.
    /// </summary>
    protected override Eldelin_Broker_Api_HomeResult_Proxy Copy() {
        var n = (Eldelin_Broker_Api_HomeResult_Proxy)MemberwiseClone();
        return n;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// These stay null until Populate sets them, and they stay null if the sender left their tag
    /// out.
    /// </summary>
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedPerformer> _backing__Eldelin_Broker_Api_HomeResult_composers;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedPerformer> _backing__Eldelin_Broker_Api_HomeResult_mainperformers;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedAlbum> _backing__Eldelin_Broker_Api_HomeResult_recentlyimportedalbums;
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedStyle> _backing__Eldelin_Broker_Api_HomeResult_styles;

    /// <summary>
    /// Clearing all four fields before a refresh means any list missing from the new data reads as
    /// null, not as its previous value.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_HomeResult_composers = null;
        _backing__Eldelin_Broker_Api_HomeResult_mainperformers = null;
        _backing__Eldelin_Broker_Api_HomeResult_recentlyimportedalbums = null;
        _backing__Eldelin_Broker_Api_HomeResult_styles = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // On a refresh, WriteBarrier(false) is called and the fields are cleared before any new
        // value is written. The first fill skips both, and it skips the Changed event too.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int tid;
        while((tid=RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // As in the value adapters, the tag is mapped through props and unknown ids are
            // skipped so later fields stay aligned.
            PropertyMapping p = props[tid];
            switch(p.LocalId) {
                case 1: _backing__Eldelin_Broker_Api_HomeResult_composers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedPerformer>)_cx.GetObject(r, ref pos); break;
                case 2: _backing__Eldelin_Broker_Api_HomeResult_mainperformers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedPerformer>)_cx.GetObject(r, ref pos); break;
                case 3: _backing__Eldelin_Broker_Api_HomeResult_recentlyimportedalbums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedAlbum>)_cx.GetObject(r, ref pos); break;
                case 4: _backing__Eldelin_Broker_Api_HomeResult_styles = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedStyle>)_cx.GetObject(r, ref pos); break;
                default: p.Skip(r, ref pos); break;
            }
        }
        // Changed fires only after the loop has written every field, so handlers see the complete
        // refreshed state and not a partly cleared one.
        if (!initial)
            FireEvent(Eldelin_Broker_Api_HomeResult_ChangedEvent,                  (h) => {
                    h((Api.HomeResult)this); }
             );
    }
    /// <summary>
    /// HomeResult declares no remote events, so any event id reaching this proxy throws
    /// MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new MissingEventException("unknown event id: " + eid);
    }

    /// <summary>
    /// The Event object is static and shared by all proxy instances. It is the key the base's
    /// AddHandler, RemoveHandler and FireEvent calls use for Changed.
    /// </summary>
    private static Concurrency.Event<Action<Api.HomeResult>> Eldelin_Broker_Api_HomeResult_ChangedEvent = new Concurrency.Event<Action<Api.HomeResult>>();
    event Action<Api.HomeResult> Api.HomeResult.Changed {
        add { AddHandler(Eldelin_Broker_Api_HomeResult_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_HomeResult_ChangedEvent, value); }
    }

    /// <summary>
    /// Dispose posts the remote call through the base's Post and does not return its result. The
    /// request stream has nothing written to it, so method 608 is sent with a zero-length argument
    /// array. The local fields are not cleared.
    /// </summary>
    void IDisposable.Dispose() {
        Post(                clientcx => {
                using (var request = new MemoryStream()) {
                    _cx.CallMethod(_oid, 608, request.ToArray());
                }
            }
        );
    }

    /// <summary>
    /// Each getter returns its backing field through Read, so it returns null until a Populate has
    /// set that list or after a refresh that left it out.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedPerformer> Api.HomeResult.Composers {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HomeResult_composers); }
    }
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedPerformer> Api.HomeResult.MainPerformers {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HomeResult_mainperformers); }
    }
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedAlbum> Api.HomeResult.RecentlyImportedAlbums {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HomeResult_recentlyimportedalbums); }
    }
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedStyle> Api.HomeResult.Styles {
        get { return Read(self => self._backing__Eldelin_Broker_Api_HomeResult_styles); }
    }
}
