/*
 * Adapters that let a remoting context build, fill, serialize and dispatch calls on DataList
 * values, one adapter per element type. Create makes a proxy that holds the shared context and an
 * object id, and Populate hands incoming property bytes to that proxy. Serialize writes a list as
 * a count followed by each element, so a reader always learns the length before the items. Bind
 * and Unbind do nothing, and Call rejects every method id. The alias above makes the unqualified
 * MissingMethodException refer to the remoting library's type rather than the System one.
 */
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Eldelin.Broker.Api;

/// <summary>
/// Adapter for lists of AlbumLite. Every other adapter below has the same five members and differs
/// only in its proxy type and element type.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLite___Adapter: ITypeAdapter {
	/// <summary>
	/// Context given to each proxy that Create makes, and used by Serialize to write each element;
	/// it is set once in the constructor and never replaced.
	/// </summary>
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLite___Adapter(IRemotingContext cx) { _cx = cx; }
	/// <summary>
	/// Returns a new proxy on every call, even for an oid already seen, so any reuse of proxies for
	/// the same id has to happen in the caller.
	/// </summary>
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLite___Proxy(_cx, oid); }
	/// <summary>
	/// The cast throws InvalidCastException unless obj is this adapter's proxy type. Because pos is
	/// passed by ref, any position change the proxy makes while reading r is seen by the caller,
	/// which can then read whatever follows.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLite___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// Worked example: a list of three albums writes the integer 3 and then calls PutObject three
	/// times in list order; an empty list writes only 0. A null obj passes the cast but throws
	/// NullReferenceException at Count, before anything is written.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	/// <summary>
	/// Both hooks are empty, so binding or unbinding a list keeps no state in this adapter.
	/// </summary>
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	/// <summary>
	/// Lists expose no remote methods here: every id, including 0 and negative values, throws, and
	/// cb_result is never called.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of TrackLite, built the same way as the AlbumLite one.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLite___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLite___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLite___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLite___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// The count must be written before the items, because a reader gets the length only from that
	/// leading integer; writing the items first would break that layout.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	/// <summary>
	/// Throws for every methodid, so a caller that tries a method on a TrackLite list gets an
	/// exception and no result.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of WorkLite.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkLite___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkLite___Adapter(IRemotingContext cx) { _cx = cx; }
	/// <summary>
	/// The proxy takes the adapter's own context, so proxies and serialization for this list type
	/// go through the same context.
	/// </summary>
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkLite___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkLite___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// Serialize casts to the concrete list type, while Populate works on the proxy. A proxy passed
	/// here would fail the cast unless it is also that list type.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkLite>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of Tag.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Tag___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Tag___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Tag___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Tag___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// Each element goes through the context's PutObject, so how a Tag is encoded is decided there
	/// and not in this adapter.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Tag>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	/// <summary>
	/// Any call on a Tag list throws, whatever its id.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of TopSearchResult.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TopSearchResult___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TopSearchResult___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TopSearchResult___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TopSearchResult___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// A two-item list writes the integer 2 and then the two results in enumeration order, which is
	/// the order a reader receives them in.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TopSearchResult>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of AlbumLiteVersions.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLiteVersions___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLiteVersions___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLiteVersions___Proxy(_cx, oid); }
	/// <summary>
	/// The proxy fills itself from props and r; initial goes through unchanged, so whether this is
	/// a first fill is up to the proxy.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLiteVersions___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// Same count-then-items layout as the other object lists; a null list throws at Count before
	/// any bytes reach the stream.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLiteVersions>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of TrackLiteVersions.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLiteVersions___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLiteVersions___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLiteVersions___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TrackLiteVersions___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLiteVersions>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	/// <summary>
	/// No method ids are accepted for this list type.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of ZenvenexSong.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexSong___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexSong___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexSong___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexSong___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// The same count-then-items layout applies to ZenvenexSong lists.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexSong>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	/// <summary>
	/// No binding work is needed, so this and Unbind are empty.
	/// </summary>
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of ZenvenexVenue.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexVenue___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexVenue___Adapter(IRemotingContext cx) { _cx = cx; }
	/// <summary>
	/// Each call makes a separate proxy for the given oid.
	/// </summary>
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexVenue___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ZenvenexVenue___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// The same count-then-items layout applies to ZenvenexVenue lists.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ZenvenexVenue>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	/// <summary>
	/// Every methodid leads to the exception, so no call on a venue list ever returns a result.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of TagLite.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TagLite___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TagLite___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TagLite___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_TagLite___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// The count comes from the list's Count before enumeration starts, so it matches the number of
	/// elements written only if the list does not change during the loop.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TagLite>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of GenreLite.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GenreLite___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GenreLite___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GenreLite___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_GenreLite___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// Elements are written one by one with PutObject, in the same order as the other object-list
	/// adapters.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.GenreLite>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of Credit.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Credit___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Credit___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Credit___Proxy(_cx, oid); }
	/// <summary>
	/// Passing a non-proxy object, or a proxy for another element type, makes the cast throw before
	/// anything is read from r.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Credit___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of Image.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Image___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Image___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Image___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Image___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// A list with one image writes the integer 1 and then that single image through the context.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Image>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of CatalogNumber.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CatalogNumber___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CatalogNumber___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CatalogNumber___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CatalogNumber___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// Same layout again: a leading integer count, then each element through the context.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.CatalogNumber>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of Track, as distinct from the TrackLite adapter.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Track___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Track___Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Track___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Track___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// The cast needs a Track list; a TrackLite list here throws InvalidCastException.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Track>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { _cx.PutObject(item, stream, false); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
/// <summary>
/// Adapter for lists of long. It differs from the others only in Serialize, where elements are
/// written as raw numbers.
/// </summary>
public class Eldelin_Broker_Api_DataList__long___Adapter: ITypeAdapter {
	readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_DataList__long___Adapter(IRemotingContext cx) { _cx = cx; }
	/// <summary>
	/// The proxy for long lists is made the same way, from the context and the oid.
	/// </summary>
	public object Create(long oid) { return new Eldelin_Broker_Api_DataList__long___Proxy(_cx, oid); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) { var h = (Eldelin_Broker_Api_DataList__long___Proxy)obj; h.Populate(props, initial, r, ref pos); }
	/// <summary>
	/// Each element is written with WriteLong instead of PutObject, so no element goes through the
	/// context. Example: [5, 7] writes the count 2, then 5, then 7.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) { var h = (Zalsabex.Broker.Api.DataList<long>)obj; RemotingUtils.WriteInteger(h.Count, stream); foreach (var item in h) { RemotingUtils.WriteLong(item, stream); } }
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	/// <summary>
	/// Long lists expose no methods either, so every methodid throws.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) { throw new MissingMethodException("unknown method id: " + methodid); }
}
