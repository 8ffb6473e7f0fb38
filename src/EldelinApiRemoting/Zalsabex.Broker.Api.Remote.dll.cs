/*
 * Connects a set of broker API types to the remoting layer, with one ITypeAdapter per concrete
 * type: either a DataList of some item type, or a HistogramBrowserItem over PerformerLite or
 * WorkLite. Create builds a proxy bound to the shared IRemotingContext and an object id, and
 * Populate hands incoming bytes to that proxy, which reads from the buffer and moves the caller's
 * position forward. Serialize writes a live object to a stream. List adapters write an element
 * count, then pass each element back to the context. The histogram item adapters write tagged
 * fields that end with tag 0. Bind and Unbind do nothing, and Call has no method cases, so every
 * remote call on these types throws.
 */
using System.Linq;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;
using MusicDb;
using Zalsabex.Broker;
using Base;

#pragma warning disable 612, 618
/// <summary>
/// Adapter for DataList of WorkTracksGroup. The other list adapters below have the same shape and
/// differ only in their element and proxy types.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkTracksGroup___Adapter : ITypeAdapter
{
    /// <summary>
    /// Set once in the constructor and shared by every proxy that Create builds; Serialize also
    /// uses it to write each list element.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkTracksGroup___Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// The oid goes to the proxy unchanged, and nothing is looked up or cached here, so each call
    /// returns a new proxy object.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkTracksGroup___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException if obj is not this adapter's proxy type. Because
        // pos is passed by ref, whatever bytes the proxy consumes move the caller's position, and
        // the next read starts after them.
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkTracksGroup___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkTracksGroup___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkTracksGroup> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkTracksGroup>)obj;
        // The count goes first so a reader knows how many elements follow. For example, a list of
        // three groups is written as 3 followed by three objects, and an empty list is written as
        // just 0. Count is read before enumeration starts, so the list must not change while this
        // runs, or the count and the elements written would disagree.
        RemotingUtils.WriteInteger( h.Count, stream );
        // Each element is written through the context's PutObject, so its encoding is decided
        // there and not by this adapter.
        foreach ( Zalsabex.Broker.Api.WorkTracksGroup p in h )
            _cx.PutObject( p, stream, false );
    }

    /// <summary>
    /// Binding and unbinding an object of this type has no side effect in this adapter.
    /// </summary>
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // The switch has only a default branch, so any methodid, 0 included, throws
        // MissingMethodException with the id in its message, and cb_result is never invoked.
        switch (methodid)
        {
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Same list adapter pattern for DataList of AlbumBrowserItem.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumBrowserItem___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumBrowserItem___Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Returns a new AlbumBrowserItem list proxy for the given oid, with no reuse of earlier
    /// proxies.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumBrowserItem___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumBrowserItem___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumBrowserItem___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumBrowserItem> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumBrowserItem>)obj;
        // Element count first, then each item through the context. An empty list is written as 0
        // alone.
        RemotingUtils.WriteInteger( h.Count, stream );
        foreach ( Zalsabex.Broker.Api.AlbumBrowserItem p in h )
            _cx.PutObject( p, stream, false );
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        switch (methodid)
        {
            // No method ids are handled, so every call throws.
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Same list adapter pattern for DataList of PerformerAlbumsGroup.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerAlbumsGroup___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerAlbumsGroup___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerAlbumsGroup___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerAlbumsGroup___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerAlbumsGroup___Proxy)obj;
        // Delegates decoding to the proxy, and the shared pos moves by however much the proxy
        // reads.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerAlbumsGroup> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerAlbumsGroup>)obj;
        // Count, then one PutObject per group, in enumeration order. The reader sees the elements
        // in that same order.
        RemotingUtils.WriteInteger( h.Count, stream );
        foreach ( Zalsabex.Broker.Api.PerformerAlbumsGroup p in h )
            _cx.PutObject( p, stream, false );
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        switch (methodid)
        {
            // Every methodid reaches this default and throws MissingMethodException.
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// List adapter whose elements are HistogramBrowserItem over PerformerLite. The list itself is
/// encoded like the other lists: a count, then each item through the context.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite_____Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>>)obj;
        // For example, two histogram items are written as 2 followed by two objects.
        RemotingUtils.WriteInteger( h.Count, stream );
        foreach ( Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite> p in h )
            _cx.PutObject( p, stream, false );
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        switch (methodid)
        {
            // No remote methods exist for this list type, so any id throws.
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Adapter for a single HistogramBrowserItem over PerformerLite. Unlike the list adapters, it
/// writes the item's own fields directly as tag and value pairs.
/// </summary>
public class Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___Proxy h = (Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite> h = (Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>)obj;
        // Each field is written as a tag followed by its value, and only when it differs from its
        // default: Value not null, Count not 0, IsLoaded true, LoadState not Unloaded, SortKey
        // not null. A reader must treat a missing tag as that default. For example, an item with a
        // Value and Count 12, where every other field is at its default, is written as tag 1, the
        // value, tag 2, 12, then tag 0. The tag numbers 1 to 5 identify the fields, so changing
        // them breaks every reader that matches on them.
        if( h.Value != null) { RemotingUtils.WriteFlexInt( 1, stream ); _cx.PutObject( h.Value, stream, false ); }
        // Only 0 is skipped, so a negative Count is still written after tag 2.
        if( h.Count != 0) { RemotingUtils.WriteFlexInt( 2, stream ); RemotingUtils.WriteInteger( h.Count, stream ); }
        // Because IsLoaded is written only when true, the boolean that follows tag 3 in the output
        // is true every time.
        if( h.IsLoaded) { RemotingUtils.WriteFlexInt( 3, stream ); RemotingUtils.WriteBoolean( h.IsLoaded, stream ); }
        // The enum is sent as its int value. Reordering or renumbering BrowserItemLoadState changes
        // what the other side decodes.
        if( h.LoadState != BrowserItemLoadState.Unloaded) { RemotingUtils.WriteFlexInt( 4, stream ); RemotingUtils.WriteInteger( (int) h.LoadState, stream ); }
        // Only null is omitted. An empty SortKey is not null, so it is still written under tag 5.
        if( h.SortKey != null) { RemotingUtils.WriteFlexInt( 5, stream ); RemotingUtils.WriteString( h.SortKey, stream ); }
        // Tag 0 ends the item. An item whose fields are all at their defaults is written as this
        // single 0.
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // The cast runs before the switch, so an obj of the wrong type throws InvalidCastException
        // instead of MissingMethodException.
        Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite> h = (Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.PerformerLite>)obj;
        switch (methodid)
        {
            // No method ids are handled, so every call on a histogram item throws.
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// List adapter whose elements are HistogramBrowserItem over WorkLite, with the same
/// count-then-elements layout as the other lists.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite_____Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite>> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite>>)obj;
        // Writes the count, then each item through the context. An empty list is written as 0
        // alone.
        RemotingUtils.WriteInteger( h.Count, stream );
        foreach ( Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite> p in h )
            _cx.PutObject( p, stream, false );
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        switch (methodid)
        {
            // Any methodid throws MissingMethodException here.
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Adapter for a single HistogramBrowserItem over WorkLite. It writes the same tags 1 to 5 in the
/// same order as the PerformerLite item adapter, so both item kinds share one field layout.
/// </summary>
public class Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___Proxy h = (Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite> h = (Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite>)obj;
        // Tag 1 carries the WorkLite value through the context and is left out when Value is null.
        if( h.Value != null) { RemotingUtils.WriteFlexInt( 1, stream ); _cx.PutObject( h.Value, stream, false ); }
        // Tag 2 carries Count and is left out only when Count is 0.
        if( h.Count != 0) { RemotingUtils.WriteFlexInt( 2, stream ); RemotingUtils.WriteInteger( h.Count, stream ); }
        // Tag 3 appears only when IsLoaded is true.
        if( h.IsLoaded) { RemotingUtils.WriteFlexInt( 3, stream ); RemotingUtils.WriteBoolean( h.IsLoaded, stream ); }
        // Tag 4 carries LoadState as its int value and is left out when the state is Unloaded.
        if( h.LoadState != BrowserItemLoadState.Unloaded) { RemotingUtils.WriteFlexInt( 4, stream ); RemotingUtils.WriteInteger( (int) h.LoadState, stream ); }
        // Tag 5 carries SortKey and is left out only when it is null.
        if( h.SortKey != null) { RemotingUtils.WriteFlexInt( 5, stream ); RemotingUtils.WriteString( h.SortKey, stream ); }
        // The terminating tag. For example, an item with just Count 4 is written as 2, 4, 0.
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // As with the PerformerLite item, a wrong obj type fails at this cast before any method id
        // is checked.
        Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite> h = (Zalsabex.Broker.Api.HistogramBrowserItem<Zalsabex.Broker.Api.WorkLite>)obj;
        switch (methodid)
        {
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Same list adapter pattern for DataList of ShowBrowserItem.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ShowBrowserItem___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ShowBrowserItem___Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Each call creates a separate proxy tied to the shared context and the given oid.
    /// </summary>
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ShowBrowserItem___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ShowBrowserItem___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ShowBrowserItem___Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ShowBrowserItem> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ShowBrowserItem>)obj;
        // Count, then each show item through the context, in enumeration order.
        RemotingUtils.WriteInteger( h.Count, stream );
        foreach ( Zalsabex.Broker.Api.ShowBrowserItem p in h )
            _cx.PutObject( p, stream, false );
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        switch (methodid)
        {
            // No methods exist for this type, so any id throws.
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

/// <summary>
/// Same list adapter pattern for DataList of PerformerShowsGroup.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerShowsGroup___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerShowsGroup___Adapter(IRemotingContext cx) { _cx = cx; }
    public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerShowsGroup___Proxy(_cx, oid); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerShowsGroup___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerShowsGroup___Proxy)obj;
        // The proxy reads its properties from r, starting at pos, and moves pos past the bytes it
        // consumed.
        h.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerShowsGroup> h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerShowsGroup>)obj;
        // Count first, then one PutObject per group. A list with five groups is written as 5
        // followed by five objects.
        RemotingUtils.WriteInteger( h.Count, stream );
        foreach ( Zalsabex.Broker.Api.PerformerShowsGroup p in h )
            _cx.PutObject( p, stream, false );
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // The switch has only a default branch, so MissingMethodException is thrown for every id
        // and cb_result is never called.
        switch (methodid)
        {
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

#pragma warning restore 612, 618
