/*
 * Two read-only list proxies, one for AlbumReleaseInThePast and one for FeaturedAlbum, are built
 * the same way and differ only in element type. Each mirrors a list on the remote side, which is
 * named by a remoting context and an object id. Populate decodes a count-prefixed run of objects
 * from a byte buffer and swaps in a new backing list. On a later, non-initial update it calls
 * WriteBarrier before the swap and then raises the IDataSource Changed event. Every read of the
 * backing list goes through the SharedObject Read helper, and every mutating member throws
 * NotSupportedException.
 */
#pragma warning disable 108, 168, 612, 618, 1574

using System;

namespace Eldelin
{
    namespace Broker
    {
        namespace Api
        {
            using System.Collections.Generic;
            using global::Eldelin.Concurrency;
            using global::Eldelin.Broker;
            using global::Zalsabex.Broker;
            using global::Zalsabex.Broker.Remoting;
            /// <summary>
            /// Proxy for a remote list of AlbumReleaseInThePast values. Readers see whichever
            /// backing list Populate last installed.
            /// </summary>
            public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy, RemotingThread>, IReferenceTypeProxy, global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.AlbumReleaseInThePast>, IList<global::Zalsabex.Broker.Api.AlbumReleaseInThePast>, ICollection<global::Zalsabex.Broker.Api.AlbumReleaseInThePast>, IEnumerable<global::Zalsabex.Broker.Api.AlbumReleaseInThePast>, global::System.Collections.IEnumerable, global::System.IDataSource
            {
                /// <summary>
                /// Because this field is static, one Event instance is shared by every proxy of
                /// this class. It is the key passed to AddHandler, RemoveHandler and FireEvent.
                /// </summary>
                private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
                private readonly IRemotingContext _cx;
                private readonly long _oid;
                /// <summary>
                /// Starts empty, so Count is 0 and enumeration yields nothing until the first
                /// Populate. Populate replaces this list with a new one and never adds to it in
                /// place.
                /// </summary>
                private List<global::Zalsabex.Broker.Api.AlbumReleaseInThePast> _backing = new List<global::Zalsabex.Broker.Api.AlbumReleaseInThePast>();
                /// <summary>
                /// Internal, so instances come from code in this assembly that knows the context
                /// and remote id; the list content arrives later through Populate.
                /// </summary>
                internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy(IRemotingContext cx, long oid)
                {
                    _cx = cx;
                    _oid = oid;
                }
                /// <summary>
                /// Override used by the SharedObject base; it starts from a member-wise clone, so
                /// the clone holds the same context and object id.
                /// </summary>
                protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy Copy()
                {
                    Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy h = ((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy) (base.MemberwiseClone()));
                    _backing = new List<global::Zalsabex.Broker.Api.AlbumReleaseInThePast>(_backing);
                    return h;
                }
                /// <summary>
                /// Exposes the constructor's context so remoting code can tell which connection
                /// owns this proxy.
                /// </summary>
                IRemotingContext IReferenceTypeProxy.Context
                {
                    get
                    {
                        return _cx;
                    }
                }
                /// <summary>
                /// Exposes the remote object id given to the constructor; it is readonly and cannot
                /// change for the life of the proxy.
                /// </summary>
                long IReferenceTypeProxy.ObjectId
                {
                    get
                    {
                        return _oid;
                    }
                }
                /// <summary>
                /// The buffer layout read here is one integer count, then that many encoded
                /// objects, each decoded by the context. For example, a count of 3 makes three
                /// GetObject calls, each advancing pos past one object, and yields a three-element
                /// list. A count of 0 installs an empty list. Because pos is passed by ref, the
                /// caller's position ends just after the last element.
                /// </summary>
                internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
                {
                    int count = RemotingUtils.ReadInteger(r, ref pos);
                    List<global::Zalsabex.Broker.Api.AlbumReleaseInThePast> list = new List<global::Zalsabex.Broker.Api.AlbumReleaseInThePast>(count);
                    for (int i = 0; i < count; i++)
                    {
                        // The cast throws InvalidCastException if the context decodes an object of
                        // another type. In that case _backing keeps its old list, because the swap
                        // comes only after the whole loop.
                        global::Zalsabex.Broker.Api.AlbumReleaseInThePast item = ((global::Zalsabex.Broker.Api.AlbumReleaseInThePast) (_cx.GetObject(r, ref pos)));
                        list.Add(item);
                    }
                    // The initial fill swaps the list without calling WriteBarrier or raising
                    // Changed.
                    if (initial)
                    {
                        _backing = list;
                    }
                    else
                    {
                        // For updates, WriteBarrier(false) runs before the swap, and subscribers
                        // are notified only after the new list is in place. A handler reading
                        // Count therefore sees the new contents.
                        WriteBarrier(false);
                        _backing = list;
                        FireEvent(ChangedEvent, FireChanged);
                    }
                }
                /// <summary>
                /// This proxy defines no remote events, so every event id, whatever its value, ends
                /// in MissingEventException.
                /// </summary>
                void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
                {
                    throw new MissingEventException(("unknown event id: " + eid));
                }
                /// <summary>
                /// Handlers are stored through the base-class AddHandler and RemoveHandler under
                /// the static ChangedEvent key. They are called via FireChanged when a non-initial
                /// Populate runs.
                /// </summary>
                event DataSourceChangedDelegate global::System.IDataSource.Changed
                {
                    add
                    {
                        AddHandler(ChangedEvent, value);
                    }
                    remove
                    {
                        RemoveHandler(ChangedEvent, value);
                    }
                }
                /// <summary>
                /// Always false: the list is never reported as loading.
                /// </summary>
                public bool IsLoading
                {
                    get
                    {
                        return false;
                    }
                }
                /// <summary>
                /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw, matching
                /// IsReadOnly returning true.
                /// </summary>
                public void Insert(int index, global::Zalsabex.Broker.Api.AlbumReleaseInThePast item)
                {
                    throw new NotSupportedException();
                }
                public void RemoveAt(int index)
                {
                    throw new NotSupportedException();
                }
                public void Add(global::Zalsabex.Broker.Api.AlbumReleaseInThePast item)
                {
                    throw new NotSupportedException();
                }
                public void Clear()
                {
                    throw new NotSupportedException();
                }
                public bool Remove(global::Zalsabex.Broker.Api.AlbumReleaseInThePast item)
                {
                    throw new NotSupportedException();
                }
                public void CopyTo(global::Zalsabex.Broker.Api.AlbumReleaseInThePast[] array, int arrayIndex)
                {
                    // Read hands back the list object itself, and the copy runs on it outside the
                    // Read call. The usual List.CopyTo argument checks apply, such as a too-small
                    // array or a negative index.
                    Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy self) => (self._backing))).CopyTo(array, arrayIndex);
                }
                public int Count
                {
                    get
                    {
                        return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy self) => (self._backing.Count)));
                    }
                }
                public bool IsReadOnly
                {
                    get
                    {
                        return true;
                    }
                }
                public int IndexOf(global::Zalsabex.Broker.Api.AlbumReleaseInThePast item)
                {
                    // The lookup uses List.IndexOf, so it returns -1 when the item is absent.
                    return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy self) => (self._backing.IndexOf(item))));
                }
                public global::Zalsabex.Broker.Api.AlbumReleaseInThePast this[int index]
                {
                    get
                    {
                        // No bounds check here, so an index outside 0..Count-1 throws
                        // ArgumentOutOfRangeException from List.
                        return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy self) => (self._backing[index])));
                    }
                    set
                    {
                        throw new NotSupportedException();
                    }
                }
                public bool Contains(global::Zalsabex.Broker.Api.AlbumReleaseInThePast item)
                {
                    return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy self) => (self._backing.Contains(item))));
                }
                public IEnumerator<global::Zalsabex.Broker.Api.AlbumReleaseInThePast> GetEnumerator()
                {
                    // The enumerator is taken over the list that was current when Read ran. A
                    // later Populate installs a new list, so an enumeration already in progress
                    // keeps walking the old one.
                    return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy self) => (self._backing))).GetEnumerator();
                }
                global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
                {
                    return ((global::System.Collections.IEnumerable) Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy self) => (self._backing)))).GetEnumerator();
                }
                /// <summary>
                /// Passes the proxy itself as the IDataSource argument to each handler during
                /// FireEvent.
                /// </summary>
                private void FireChanged(DataSourceChangedDelegate h) => h((global::System.IDataSource) this);
                object global::System.IDataSource.this[int index]
                {
                    get
                    {
                        // Unlike subscript_get, this indexer does no range check, so a bad index
                        // throws instead of returning null.
                        return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy self) => (self._backing)))[index];
                    }
                }
                /// <summary>
                /// Same value as Count, read through the same Read call.
                /// </summary>
                public int property_count
                {
                    get
                    {
                        return Count;
                    }
                }
                /// <summary>
                /// A bounds-tolerant lookup. With two elements, idx 1 returns the second element,
                /// while idx 2 or idx -1 returns null instead of throwing. The check and the access
                /// happen inside one Read lambda, so both use the same list.
                /// </summary>
                public object subscript_get(int idx)
                {
                    return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumReleaseInThePast___Proxy self) => {
                        if (idx < 0 || !(idx < self._backing.Count))
                            return null;
                        else
                            return (object) self._backing[idx];
                    }));
                }
            }
            /// <summary>
            /// Proxy for a remote list of FeaturedAlbum values, with the same layout and rules as
            /// the AlbumReleaseInThePast proxy above.
            /// </summary>
            public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy, RemotingThread>, IReferenceTypeProxy, global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.FeaturedAlbum>, IList<global::Zalsabex.Broker.Api.FeaturedAlbum>, ICollection<global::Zalsabex.Broker.Api.FeaturedAlbum>, IEnumerable<global::Zalsabex.Broker.Api.FeaturedAlbum>, global::System.Collections.IEnumerable, global::System.IDataSource
            {
                /// <summary>
                /// A single static Event shared by all FeaturedAlbum proxies; it is the key for
                /// handler registration and firing.
                /// </summary>
                private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
                private readonly IRemotingContext _cx;
                private readonly long _oid;
                /// <summary>
                /// Empty until the first Populate; afterwards it is replaced wholesale and never
                /// mutated in place.
                /// </summary>
                private List<global::Zalsabex.Broker.Api.FeaturedAlbum> _backing = new List<global::Zalsabex.Broker.Api.FeaturedAlbum>();
                internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy(IRemotingContext cx, long oid)
                {
                    _cx = cx;
                    _oid = oid;
                }
                protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy Copy()
                {
                    Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy h = ((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy) (base.MemberwiseClone()));
                    _backing = new List<global::Zalsabex.Broker.Api.FeaturedAlbum>(_backing);
                    return h;
                }
                IRemotingContext IReferenceTypeProxy.Context
                {
                    get
                    {
                        return _cx;
                    }
                }
                long IReferenceTypeProxy.ObjectId
                {
                    get
                    {
                        return _oid;
                    }
                }
                /// <summary>
                /// Reads one integer count and then that many objects through _cx.GetObject,
                /// advancing pos each time. For example, count 2 gives a two-element list, and
                /// count 0 gives an empty one.
                /// </summary>
                internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
                {
                    int count = RemotingUtils.ReadInteger(r, ref pos);
                    List<global::Zalsabex.Broker.Api.FeaturedAlbum> list = new List<global::Zalsabex.Broker.Api.FeaturedAlbum>(count);
                    for (int i = 0; i < count; i++)
                    {
                        // A decoded object that is not a FeaturedAlbum throws InvalidCastException
                        // before any swap, so the previous list stays installed.
                        global::Zalsabex.Broker.Api.FeaturedAlbum item = ((global::Zalsabex.Broker.Api.FeaturedAlbum) (_cx.GetObject(r, ref pos)));
                        list.Add(item);
                    }
                    if (initial)
                    {
                        _backing = list;
                    }
                    else
                    {
                        // Non-initial updates call the barrier, swap the list and then notify. The
                        // initial fill does only the swap, so it raises no event.
                        WriteBarrier(false);
                        _backing = list;
                        FireEvent(ChangedEvent, FireChanged);
                    }
                }
                void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
                {
                    // No event ids are handled here, so any notification fails with
                    // MissingEventException.
                    throw new MissingEventException(("unknown event id: " + eid));
                }
                event DataSourceChangedDelegate global::System.IDataSource.Changed
                {
                    add
                    {
                        AddHandler(ChangedEvent, value);
                    }
                    remove
                    {
                        RemoveHandler(ChangedEvent, value);
                    }
                }
                public bool IsLoading
                {
                    get
                    {
                        return false;
                    }
                }
                /// <summary>
                /// All mutating members throw NotSupportedException; the list changes only through
                /// Populate.
                /// </summary>
                public void Insert(int index, global::Zalsabex.Broker.Api.FeaturedAlbum item)
                {
                    throw new NotSupportedException();
                }
                public void RemoveAt(int index)
                {
                    throw new NotSupportedException();
                }
                public void Add(global::Zalsabex.Broker.Api.FeaturedAlbum item)
                {
                    throw new NotSupportedException();
                }
                public void Clear()
                {
                    throw new NotSupportedException();
                }
                public bool Remove(global::Zalsabex.Broker.Api.FeaturedAlbum item)
                {
                    throw new NotSupportedException();
                }
                public void CopyTo(global::Zalsabex.Broker.Api.FeaturedAlbum[] array, int arrayIndex)
                {
                    // Copies from the list returned by Read, so a concurrent Populate cannot
                    // change the list partway through the copy.
                    Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy self) => (self._backing))).CopyTo(array, arrayIndex);
                }
                public int Count
                {
                    get
                    {
                        return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy self) => (self._backing.Count)));
                    }
                }
                public bool IsReadOnly
                {
                    get
                    {
                        return true;
                    }
                }
                public int IndexOf(global::Zalsabex.Broker.Api.FeaturedAlbum item)
                {
                    return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy self) => (self._backing.IndexOf(item))));
                }
                public global::Zalsabex.Broker.Api.FeaturedAlbum this[int index]
                {
                    get
                    {
                        // Throws ArgumentOutOfRangeException for an index outside 0..Count-1; use
                        // subscript_get for a null result instead.
                        return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy self) => (self._backing[index])));
                    }
                    set
                    {
                        throw new NotSupportedException();
                    }
                }
                public bool Contains(global::Zalsabex.Broker.Api.FeaturedAlbum item)
                {
                    return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy self) => (self._backing.Contains(item))));
                }
                public IEnumerator<global::Zalsabex.Broker.Api.FeaturedAlbum> GetEnumerator()
                {
                    // Enumerates the list instance current at the time of the call, unaffected by
                    // later Populate swaps.
                    return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy self) => (self._backing))).GetEnumerator();
                }
                global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
                {
                    return ((global::System.Collections.IEnumerable) Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy self) => (self._backing)))).GetEnumerator();
                }
                private void FireChanged(DataSourceChangedDelegate h) => h((global::System.IDataSource) this);
                object global::System.IDataSource.this[int index]
                {
                    get
                    {
                        // No range check here, unlike subscript_get.
                        return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy self) => (self._backing)))[index];
                    }
                }
                public int property_count
                {
                    get
                    {
                        return Count;
                    }
                }
                public object subscript_get(int idx)
                {
                    return Read(((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedAlbum___Proxy self) => {
                        // Returns null for a negative index or one at or past Count. For example,
                        // with Count 0, every idx gives null.
                        if (idx < 0 || !(idx < self._backing.Count))
                            return null;
                        else
                            return (object) self._backing[idx];
                    }));
                }
            }
        }
    }
}
