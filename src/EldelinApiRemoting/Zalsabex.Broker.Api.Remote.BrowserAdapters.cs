/*
 * Each adapter here lets the remoting layer handle one broker API type. It creates client proxies
 * from an object id and hands incoming property bytes to those proxies. It writes a live object's
 * set properties as tagged fields, and it turns an incoming method id plus argument bytes into a
 * call on the real object. The real object is cast from `obj` in `Serialize` and `Call`, while
 * `Populate` casts `obj` to the matching proxy type, so callers must pass the right side's
 * instance to each method. Nested objects are written through the shared remoting context rather
 * than inline.
 */
using Eldelin.Broker.Api;
/// <summary>
/// Adapter for `BrowserItem`. It exposes three scalar properties and accepts no remote method ids.
/// </summary>
public class Eldelin_Broker_Api_BrowserItem_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Shared remoting context. It is passed to every proxy this adapter creates and is kept for
    /// the adapter's lifetime.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_BrowserItem_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx=cx;
    }
    /// <summary>
    /// Builds a proxy bound to this adapter's context and the given object id. No property values
    /// are read here; they arrive later through `Populate`.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_BrowserItem_Proxy(_cx, oid);
    }
    /// <summary>
    /// Casts to the proxy type and lets the proxy read its own properties from `r`. The proxy
    /// advances `pos` past what it consumed, so later reads in the same buffer start after this
    /// object's data.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_BrowserItem_Proxy)obj;
        p.Populate( props, initial, r, ref pos);
    }
    /// <summary>
    /// Writes each property as a flex-int tag followed by its value, skipping properties at their
    /// default, then ends with tag 0. For example, a loaded item with `LoadState` 0 and a `SortKey`
    /// of "a" produces tag 1 and true, then tag 3 and "a", then 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var p = (Zalsabex.Broker.Api.BrowserItem)obj;
        // `IsLoaded` is written only when true, so tag 1 always carries true. A reader that sees
        // no tag 1 keeps false.
        if  (p.IsLoaded)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(p.IsLoaded, stream);
        }
        // The enum-like `LoadState` is sent as a plain int, and its zero value is omitted in the
        // same way.
        if  (p.LoadState != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)p.LoadState, stream);
        }
        if  (p.SortKey != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(p.SortKey, stream);
        }
        // Tag 0 closes the property list and is written even when every property was skipped, so
        // an empty object serializes as a single 0.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }
    /// <summary>
    /// Nothing is attached when an object is bound, and `Unbind` below likewise does nothing.
    /// </summary>
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// No case matches here, so every method id reaches the default and throws
    /// `MissingMethodException` before `cb_result` is called.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var p = (Zalsabex.Broker.Api.BrowserItem)obj;
        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
} // class Eldelin_Broker_Api_BrowserItem_Adapter
/// <summary>
/// Adapter for `PerformerShowsBrowser`. Its one property is a nested groups object, and its only
/// remote method is `Discard`.
/// </summary>
public class Eldelin_Broker_Api_PerformerShowsBrowser_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_PerformerShowsBrowser_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx=cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PerformerShowsBrowser_Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_PerformerShowsBrowser_Proxy)obj;
        p.Populate( props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var p = (Zalsabex.Broker.Api.PerformerShowsBrowser)obj;
        // Tag numbers restart at 1 in each adapter, so tag 1 here means `Groups`, not `IsLoaded`.
        // The nested object is written through the context with `false` as the last argument
        // rather than being serialized inline.
        if  (p.Groups != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
            _cx.PutObject (p.Groups, stream, false);
        }
        // The terminator is needed even when `Groups` is null; a null browser serializes as just
        // 0.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// Dispatches by numeric method id. Each id used in this file appears in exactly one adapter,
    /// so an id can be matched to its type.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var p = (Zalsabex.Broker.Api.PerformerShowsBrowser)obj;
        switch (methodid)
        {
            // `Discard` takes no argument bytes, so `pos` is not moved, and this branch finishes
            // without calling `cb_result`.
            case (1152):
                p.Discard ();
                break;
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
} // class Eldelin_Broker_Api_PerformerShowsBrowser_Adapter
/// <summary>
/// Adapter for `PerformerShowsGroup`. It is a pageable group with an optional year and a nested
/// items object, and it supports `Load` and `Discard`.
/// </summary>
public class Eldelin_Broker_Api_PerformerShowsGroup_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_PerformerShowsGroup_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx=cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PerformerShowsGroup_Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_PerformerShowsGroup_Proxy)obj;
        p.Populate( props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var p = (Zalsabex.Broker.Api.PerformerShowsGroup)obj;
        // `Year` is nullable: a null year writes nothing, while a present year is written with tag
        // 1 through `WriteOptionalInteger`.
        if  (p.Year != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(p.Year, stream);
        }
        if  (p.Items != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
            // Items go out under tag 2 via the context, as with other nested objects.
            _cx.PutObject (p.Items, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// `Load` is asynchronous: the result reaches the caller only through `cb_result` when the real
    /// object finishes.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var p = (Zalsabex.Broker.Api.PerformerShowsGroup)obj;
        switch (methodid)
        {
            case (1150):
            {
                // Arguments are read in order, skip then take, each advancing `pos`; the sender
                // must write them in the same order. For example, skip 20 and take 10 asks for the
                // page starting after the first 20 entries.
                var skip = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                var take = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // Success carries no payload and is reported as `EmptyBytes`. A failed result is
                // wrapped unchanged in a byte-array result, so its failure details pass through to
                // the caller.
                p.Load(skip, take, (Base.Result result) => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } );
                break;
            }
            // Discarding ignores `r` and gives no callback.
            case (1151):
                p.Discard ();
                break;
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
} // class Eldelin_Broker_Api_PerformerShowsGroup_Adapter
/// <summary>
/// Adapter for `WorkHistogramBrowser`. It has a single nested items property and is pageable
/// through `Load` with a skip/take pair.
/// </summary>
public class Eldelin_Broker_Api_WorkHistogramBrowser_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_WorkHistogramBrowser_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx=cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_WorkHistogramBrowser_Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_WorkHistogramBrowser_Proxy)obj;
        p.Populate( props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var p = (Zalsabex.Broker.Api.WorkHistogramBrowser)obj;
        if  (p.Items != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
            // With `Items` null only the 0 terminator is written.
            _cx.PutObject (p.Items, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var p = (Zalsabex.Broker.Api.WorkHistogramBrowser)obj;
        switch (methodid)
        {
            // Reads two integers, skip then take; the buffer must hold both or reading fails
            // before `Load` is called.
            case (1148):
            {
                var skip = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                var take = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // The success and failure results are converted exactly as in the other `Load`
                // branches, with `EmptyBytes` on success.
                p.Load(skip, take, (Base.Result result) => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } );
                break;
            }
            // Paired with 1148; `Discard` is the only other method this type accepts.
            case (1149):
                p.Discard ();
                break;
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
} // class Eldelin_Broker_Api_WorkHistogramBrowser_Adapter
/// <summary>
/// Adapter for `PerformerHistogramBrowser`, which has the same shape as the work histogram adapter
/// but its own type and method ids.
/// </summary>
public class Eldelin_Broker_Api_PerformerHistogramBrowser_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_PerformerHistogramBrowser_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx=cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PerformerHistogramBrowser_Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_PerformerHistogramBrowser_Proxy)obj;
        p.Populate( props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var p = (Zalsabex.Broker.Api.PerformerHistogramBrowser)obj;
        if  (p.Items != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
            // The nested items object is written under tag 1 through the context.
            _cx.PutObject (p.Items, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var p = (Zalsabex.Broker.Api.PerformerHistogramBrowser)obj;
        switch (methodid)
        {
            // Load: skip and take are read in order from `r`, then the result is forwarded to
            // `cb_result` once the load completes.
            case (1146):
            {
                var skip = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                var take = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                p.Load(skip, take, (Base.Result result) => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } );
                break;
            }
            // Discard takes no arguments and does not call `cb_result`.
            case (1147):
                p.Discard ();
                break;
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
} // class Eldelin_Broker_Api_PerformerHistogramBrowser_Adapter
/// <summary>
/// Adapter for `PerformerAlbumsBrowser`. It holds filter info and groups, both nested objects, and
/// accepts only `Discard` remotely.
/// </summary>
public class Eldelin_Broker_Api_PerformerAlbumsBrowser_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_PerformerAlbumsBrowser_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx=cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PerformerAlbumsBrowser_Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_PerformerAlbumsBrowser_Proxy)obj;
        p.Populate( props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var p = (Zalsabex.Broker.Api.PerformerAlbumsBrowser)obj;
        // Filter info goes first under tag 1, then groups under tag 2; either is skipped when
        // null.
        if  (p.FilterInfo != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
            _cx.PutObject (p.FilterInfo, stream, false);
        }
        if  (p.Groups != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
            _cx.PutObject (p.Groups, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var p = (Zalsabex.Broker.Api.PerformerAlbumsBrowser)obj;
        switch (methodid)
        {
            // No `Load` case exists for this type, so any id other than 1145 throws.
            case (1145):
                p.Discard ();
                break;
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
} // class Eldelin_Broker_Api_PerformerAlbumsBrowser_Adapter
/// <summary>
/// Adapter for `PerformerAlbumsGroup`. It has two string properties plus nested items, and it
/// supports `Load` and `Discard`.
/// </summary>
public class Eldelin_Broker_Api_PerformerAlbumsGroup_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_PerformerAlbumsGroup_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx=cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_PerformerAlbumsGroup_Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_PerformerAlbumsGroup_Proxy)obj;
        p.Populate( props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var p = (Zalsabex.Broker.Api.PerformerAlbumsGroup)obj;
        // Strings are skipped only when null, so an empty string is still written with its tag.
        // For example, `Type` "x", `CollaboratorName` null and items present give tags 1, 3 and 0.
        if  (p.Type != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(p.Type, stream);
        }
        if  (p.CollaboratorName != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(p.CollaboratorName, stream);
        }
        if  (p.Items != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (3, stream);
            // Items take tag 3 here because two string tags come before them.
            _cx.PutObject (p.Items, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var p = (Zalsabex.Broker.Api.PerformerAlbumsGroup)obj;
        switch (methodid)
        {
            // Reads skip then take and starts `Load`. The reply is empty on success, and on
            // failure the original result is passed back.
            case (1143):
            {
                var skip = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                var take = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                p.Load(skip, take, (Base.Result result) => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } );
                break;
            }
            // `Discard` reads nothing from `r` and sends no reply.
            case (1144):
                p.Discard ();
                break;
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
} // class Eldelin_Broker_Api_PerformerAlbumsGroup_Adapter
/// <summary>
/// Adapter for `WorkAlbumsBrowser`. It carries filter info and an items object, and it can page
/// through `Load`.
/// </summary>
public class Eldelin_Broker_Api_WorkAlbumsBrowser_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_WorkAlbumsBrowser_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx=cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_WorkAlbumsBrowser_Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_WorkAlbumsBrowser_Proxy)obj;
        p.Populate( props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var p = (Zalsabex.Broker.Api.WorkAlbumsBrowser)obj;
        // Both properties are nested objects written through the context under tags 1 and 2.
        if  (p.FilterInfo != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
            _cx.PutObject (p.FilterInfo, stream, false);
        }
        if  (p.Items != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
            _cx.PutObject (p.Items, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var p = (Zalsabex.Broker.Api.WorkAlbumsBrowser)obj;
        switch (methodid)
        {
            // Method 1141 pages this browser: skip and take are decoded in that order, then `Load`
            // runs asynchronously and reports through `cb_result`.
            case (1141):
            {
                var skip = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                var take = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                p.Load(skip, take, (Base.Result result) => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } } );
                break;
            }
            // Releases the browser; `pos` stays where it was.
            case (1142):
                p.Discard ();
                break;
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
} // class Eldelin_Broker_Api_WorkAlbumsBrowser_Adapter
/// <summary>
/// Adapter for `WorkTracksBrowser`. It holds filter info and groups, and accepts `Discard` as its
/// only remote call.
/// </summary>
public class Eldelin_Broker_Api_WorkTracksBrowser_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_WorkTracksBrowser_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx=cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_WorkTracksBrowser_Proxy(_cx, oid);
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var p = (Eldelin_Broker_Api_WorkTracksBrowser_Proxy)obj;
        p.Populate( props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var p = (Zalsabex.Broker.Api.WorkTracksBrowser)obj;
        // Tag 1 is filter info and tag 2 is groups, each written only when non-null, followed by
        // the 0 terminator.
        if  (p.FilterInfo != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (1, stream);
            _cx.PutObject (p.FilterInfo, stream, false);
        }
        if  (p.Groups != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (2, stream);
            _cx.PutObject (p.Groups, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt (0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var p = (Zalsabex.Broker.Api.WorkTracksBrowser)obj;
        switch (methodid)
        {
            // Method 1140 discards the browser without arguments; every other id, including `Load`
            // ids of other adapters, throws.
            case (1140):
                p.Discard ();
                break;
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
        }
    }
} // class Eldelin_Broker_Api_WorkTracksBrowser_Adapter
