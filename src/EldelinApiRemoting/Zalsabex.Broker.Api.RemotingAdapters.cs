/*
 * Adapts eight broker API types to the remoting layer, with one ITypeAdapter class per type. Each
 * adapter keeps the IRemotingContext it was built with. Create and Populate build proxy objects
 * from an object id and fill them from an incoming byte buffer. Serialize writes a local instance
 * to a stream, and Call runs an incoming method request against one. Serialize writes each
 * property as a FlexInt tag followed by its value, skips any property that is false, zero or null,
 * and always ends with tag 0. Call reads its arguments from the buffer at pos in a fixed order and
 * returns results through the callback when the call completes asynchronously.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Eldelin.Broker.Api;

/// <summary>
/// Serialized form: tag 1 holds IsCompletePerformance and tag 2 holds Items; the adapter accepts
/// method ids 1138 and 1139.
/// </summary>
public class Eldelin_Broker_Api_WorkTracksGroup_Adapter : ITypeAdapter
{
    /// <summary>
    /// Set once in the constructor; it is passed to every proxy made by Create and writes the
    /// nested objects in Serialize.
    /// </summary>
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_WorkTracksGroup_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// Returns a new proxy on every call, bound to this adapter's context and the given oid;
    /// nothing is cached here, so two calls with the same oid give two distinct proxies.
    /// </summary>
    public object Create(long oid)
    { return new Eldelin_Broker_Api_WorkTracksGroup_Proxy(_cx, oid); }
    /// <summary>
    /// obj must be this adapter's proxy type, such as one returned by Create, or the cast throws
    /// InvalidCastException; the proxy reads from r starting at pos, and pos moves past what it
    /// read.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_WorkTracksGroup_Proxy proxy = (Eldelin_Broker_Api_WorkTracksGroup_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// The cast is to the API type, not to the proxy. Tags are written in ascending order. Example:
    /// IsCompletePerformance true and Items null writes tag 1, the boolean true, then tag 0; false
    /// with null writes tag 0 alone.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        WorkTracksGroup h = (WorkTracksGroup)obj;
        // False is never written, so tag 1 appears only when the flag is true, and its value is
        // then always true.
        if (h.IsCompletePerformance) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(h.IsCompletePerformance, stream);
        }
        if (h.Items != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            // The nested object goes to the context, which writes it to the same stream right
            // after tag 2.
            _cx.PutObject(h.Items, stream, false);
        }
        // Tag 0 ends the property list and is written even when no property came before it.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    /// <summary>
    /// methodid alone selects the operation. Arguments are read from r at pos, which advances as
    /// each one is read.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        WorkTracksGroup h = (WorkTracksGroup)obj;
        switch((int)methodid)
        {
        case 1138: // Load
        {
            // skip is read before n, so the request buffer must hold the two integers in that
            // order.
            int skip = RemotingUtils.ReadInteger(r, ref pos);
            int n = RemotingUtils.ReadInteger(r, ref pos);
            // The reply waits until Load's callback runs. On success it carries
            // RemotingUtils.EmptyBytes as the payload; on failure the failing Result is wrapped
            // into a Result<byte[]>, so the error reaches the caller.
            h.Load(skip, n, delegate(Result result) {
                        if (result.IsSuccess) {
                            cb_result((new Result<byte[]>(RemotingUtils.EmptyBytes)));                        } else {
                            cb_result((new Result<byte[]>(result)));                        }
                    });
        } break;
        // Discard runs synchronously, and this case reads no arguments and doesn't call cb_result.
        case 1139: // Discard
            h.Discard();
            break;
        // Any id not listed above throws, including ids that the other adapters in this file
        // handle.
        default:
            throw new MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Serialized form: tag 1 holds FilterInfo and tag 2 holds Groups, both nested objects; the only
/// accepted method id is 1137.
/// </summary>
public class Eldelin_Broker_Api_PerformerTracksBrowser_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_PerformerTracksBrowser_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    { return new Eldelin_Broker_Api_PerformerTracksBrowser_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_PerformerTracksBrowser_Proxy proxy = (Eldelin_Broker_Api_PerformerTracksBrowser_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        PerformerTracksBrowser h = (PerformerTracksBrowser)obj;
        // Example: FilterInfo set and Groups null writes tag 1 and the nested FilterInfo, then tag
        // 0.
        if (h.FilterInfo != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.FilterInfo, stream, false);
        }
        if (h.Groups != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Groups, stream, false);
        }
        // The closing tag 0 is written whether or not either property was present.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        PerformerTracksBrowser h = (PerformerTracksBrowser)obj;
        // Only 1137 is handled. It reads no arguments, so pos is left as it was, and it doesn't
        // call cb_result.
        switch((int)methodid)
        {
        case 1137: // Discard
            h.Discard();
            break;
        default:
            throw new MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Same wire layout and call handling as the WorkTracksGroup adapter, with tag 1 for
/// IsCompletePerformance and tag 2 for Items, but the method ids are 1135 and 1136.
/// </summary>
public class Eldelin_Broker_Api_PerformerTracksGroup_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_PerformerTracksGroup_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    { return new Eldelin_Broker_Api_PerformerTracksGroup_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_PerformerTracksGroup_Proxy proxy = (Eldelin_Broker_Api_PerformerTracksGroup_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        PerformerTracksGroup h = (PerformerTracksGroup)obj;
        // The flag is written only when true; a false value gives no tag 1 at all.
        if (h.IsCompletePerformance) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(h.IsCompletePerformance, stream);
        }
        if (h.Items != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Items, stream, false);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        PerformerTracksGroup h = (PerformerTracksGroup)obj;
        switch((int)methodid)
        {
        case 1135: // Load
        {
            // Two integers are read from r, skip first and then n, each one advancing pos.
            int skip = RemotingUtils.ReadInteger(r, ref pos);
            int n = RemotingUtils.ReadInteger(r, ref pos);
            // The reply is deferred to Load's callback: EmptyBytes on success, or the failing
            // Result wrapped so its error is passed on.
            h.Load(skip, n, delegate(Result result) {
                        if (result.IsSuccess) {
                            cb_result((new Result<byte[]>(RemotingUtils.EmptyBytes)));                        } else {
                            cb_result((new Result<byte[]>(result)));                        }
                    });
        } break;
        // Discard is synchronous and produces no reply through cb_result.
        case 1136: // Discard
            h.Discard();
            break;
        default:
            throw new MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Serialized form: tag 1 holds FilterInfo and tag 2 holds Items, both nested objects; the method
/// ids are 1133 for Load and 1134 for Discard.
/// </summary>
public class Eldelin_Broker_Api_PerformerWorksBrowser_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_PerformerWorksBrowser_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    { return new Eldelin_Broker_Api_PerformerWorksBrowser_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_PerformerWorksBrowser_Proxy proxy = (Eldelin_Broker_Api_PerformerWorksBrowser_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        PerformerWorksBrowser h = (PerformerWorksBrowser)obj;
        if (h.FilterInfo != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.FilterInfo, stream, false);
        }
        if (h.Items != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Items, stream, false);
        }
        // Ends the property list with tag 0.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        PerformerWorksBrowser h = (PerformerWorksBrowser)obj;
        switch((int)methodid)
        {
        case 1133: // Load
        {
            // The argument order is skip, then n, read as integers at pos.
            int skip = RemotingUtils.ReadInteger(r, ref pos);
            int n = RemotingUtils.ReadInteger(r, ref pos);
            // cb_result is called once, from inside Load's callback: with EmptyBytes when
            // result.IsSuccess, otherwise with the wrapped failure.
            h.Load(skip, n, delegate(Result result) {
                        if (result.IsSuccess) {
                            cb_result((new Result<byte[]>(RemotingUtils.EmptyBytes)));                        } else {
                            cb_result((new Result<byte[]>(result)));                        }
                    });
        } break;
        // Runs synchronously and does not call cb_result.
        case 1134: // Discard
            h.Discard();
            break;
        default:
            throw new MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Serialized form has five tagged properties: Sources, Track, IsLoaded, LoadState and SortKey. The
/// type accepts no method calls.
/// </summary>
public class Eldelin_Broker_Api_TrackBrowserItem_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_TrackBrowserItem_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    { return new Eldelin_Broker_Api_TrackBrowserItem_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_TrackBrowserItem_Proxy proxy = (Eldelin_Broker_Api_TrackBrowserItem_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Example: Sources and Track null, IsLoaded true, LoadState 2, SortKey "b" writes tag 3 with
    /// true, tag 4 with 2, tag 5 with "b", then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        TrackBrowserItem h = (TrackBrowserItem)obj;
        if (h.Sources != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Sources, stream, false);
        }
        if (h.Track != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Track, stream, false);
        }
        // IsLoaded is written only when true.
        if (h.IsLoaded) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(h.IsLoaded, stream);
        }
        // LoadState is cast to int and written only when that value is non-zero.
        if (h.LoadState != 0) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger((int)h.LoadState, stream);
        }
        // SortKey is written as a string under tag 5 when it is not null.
        if (h.SortKey != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(h.SortKey, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        TrackBrowserItem h = (TrackBrowserItem)obj;
        // The switch has only a default case, so every methodid throws MissingMethodException and
        // cb_result is never called.
        switch((int)methodid)
        {
        default:
            throw new MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Serialized form has 26 tags: tag 1 is a boolean, tags 2 to 11 are integer counts, and tags 12 to
/// 26 are nested objects. The type accepts no method calls.
/// </summary>
public class Eldelin_Broker_Api_TrackBrowserFilterInfo_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_TrackBrowserFilterInfo_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    { return new Eldelin_Broker_Api_TrackBrowserFilterInfo_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_TrackBrowserFilterInfo_Proxy proxy = (Eldelin_Broker_Api_TrackBrowserFilterInfo_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        TrackBrowserFilterInfo h = (TrackBrowserFilterInfo)obj;
        // Like the other flags in this file, IsInLibrary is written only when true.
        if (h.IsInLibrary) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(h.IsInLibrary, stream);
        }
        // Each count in tags 2 to 11 is left out only when it is exactly zero; any other value,
        // negative ones included, is written as an integer.
        if (h.IsCompletePerformanceCount != 0) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger(h.IsCompletePerformanceCount, stream);
        }
        if (h.IsNotCompletePerformanceCount != 0) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(h.IsNotCompletePerformanceCount, stream);
        }
        if (h.IsInLibraryCount != 0) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger(h.IsInLibraryCount, stream);
        }
        if (h.IsNotInLibraryCount != 0) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(h.IsNotInLibraryCount, stream);
        }
        if (h.IsPlayedCount != 0) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(h.IsPlayedCount, stream);
        }
        if (h.IsNotPlayedCount != 0) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteInteger(h.IsNotPlayedCount, stream);
        }
        if (h.IsFavoriteCount != 0) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteInteger(h.IsFavoriteCount, stream);
        }
        if (h.IsNotFavoriteCount != 0) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteInteger(h.IsNotFavoriteCount, stream);
        }
        if (h.IsLiveCount != 0) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteInteger(h.IsLiveCount, stream);
        }
        if (h.IsNotLiveCount != 0) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteInteger(h.IsNotLiveCount, stream);
        }
        // Tags 12 to 26 each go through the context as nested objects, and each one is left out
        // when null.
        if (h.Qualities != null) {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(h.Qualities, stream, false);
        }
        if (h.Sources != null) {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(h.Sources, stream, false);
        }
        if (h.Genres != null) {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(h.Genres, stream, false);
        }
        if (h.GenreObjects != null) {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(h.GenreObjects, stream, false);
        }
        if (h.Roles != null) {
            RemotingUtils.WriteFlexInt(16, stream);
            _cx.PutObject(h.Roles, stream, false);
        }
        if (h.Labels != null) {
            RemotingUtils.WriteFlexInt(17, stream);
            _cx.PutObject(h.Labels, stream, false);
        }
        if (h.Works != null) {
            RemotingUtils.WriteFlexInt(18, stream);
            _cx.PutObject(h.Works, stream, false);
        }
        if (h.Composers != null) {
            RemotingUtils.WriteFlexInt(19, stream);
            _cx.PutObject(h.Composers, stream, false);
        }
        if (h.Conductors != null) {
            RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(h.Conductors, stream, false);
        }
        if (h.Producers != null) {
            RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(h.Producers, stream, false);
        }
        if (h.Ensembles != null) {
            RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(h.Ensembles, stream, false);
        }
        if (h.Performers != null) {
            RemotingUtils.WriteFlexInt(23, stream);
            _cx.PutObject(h.Performers, stream, false);
        }
        if (h.Periods != null) {
            RemotingUtils.WriteFlexInt(24, stream);
            _cx.PutObject(h.Periods, stream, false);
        }
        if (h.Instrumentations != null) {
            RemotingUtils.WriteFlexInt(25, stream);
            _cx.PutObject(h.Instrumentations, stream, false);
        }
        if (h.Forms != null) {
            RemotingUtils.WriteFlexInt(26, stream);
            _cx.PutObject(h.Forms, stream, false);
        }
        // Tag 0 is the terminator after all 26 optional entries. Example: only IsPlayedCount 4 set
        // writes tag 6 with 4, then tag 0.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        TrackBrowserFilterInfo h = (TrackBrowserFilterInfo)obj;
        // Only the default case exists, so any methodid throws MissingMethodException.
        switch((int)methodid)
        {
        default:
            throw new MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Same five-tag layout as the TrackBrowserItem adapter, except that tag 2 holds LibrarySources
/// instead of Track. The type accepts no method calls.
/// </summary>
public class Eldelin_Broker_Api_ShowBrowserItem_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_ShowBrowserItem_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    { return new Eldelin_Broker_Api_ShowBrowserItem_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_ShowBrowserItem_Proxy proxy = (Eldelin_Broker_Api_ShowBrowserItem_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        ShowBrowserItem h = (ShowBrowserItem)obj;
        if (h.Sources != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Sources, stream, false);
        }
        if (h.LibrarySources != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.LibrarySources, stream, false);
        }
        // IsLoaded is written under tag 3 only when true.
        if (h.IsLoaded) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(h.IsLoaded, stream);
        }
        // LoadState is written as an int under tag 4 only when it is non-zero.
        if (h.LoadState != 0) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger((int)h.LoadState, stream);
        }
        // SortKey under tag 5 is skipped when null.
        if (h.SortKey != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(h.SortKey, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        ShowBrowserItem h = (ShowBrowserItem)obj;
        // Every methodid reaches the default case and throws MissingMethodException.
        switch((int)methodid)
        {
        default:
            throw new MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}

/// <summary>
/// Same five-tag layout as the TrackBrowserItem adapter, except that tag 2 holds Album. The type
/// accepts no method calls.
/// </summary>
public class Eldelin_Broker_Api_AlbumBrowserItem_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_AlbumBrowserItem_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    { return new Eldelin_Broker_Api_AlbumBrowserItem_Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_AlbumBrowserItem_Proxy proxy = (Eldelin_Broker_Api_AlbumBrowserItem_Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        AlbumBrowserItem h = (AlbumBrowserItem)obj;
        if (h.Sources != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Sources, stream, false);
        }
        if (h.Album != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Album, stream, false);
        }
        if (h.IsLoaded) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(h.IsLoaded, stream);
        }
        // LoadState is cast to int and written only when non-zero, so a zero state produces no tag
        // 4.
        if (h.LoadState != 0) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger((int)h.LoadState, stream);
        }
        if (h.SortKey != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(h.SortKey, stream);
        }
        // Ends the list with tag 0, written even when every property was skipped.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        AlbumBrowserItem h = (AlbumBrowserItem)obj;
        // There are no method cases, so every call throws MissingMethodException.
        switch((int)methodid)
        {
        default:
            throw new MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
