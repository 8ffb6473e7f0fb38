/*
 * A client-side proxy for a remote query, addressed by a remoting context and an object id.
 * Populate fills the list: it reads a property block holding the item count, then reads that many
 * objects and swaps in a fresh list. Count, the indexer and enumeration read that list through the
 * shared-object Read helper. NotifyEvent raises the element-added and element-removed
 * notifications as events, and a non-initial repopulation raises Changed. Index lookups and alpha
 * navigation are asynchronous: each serializes its arguments, calls a numbered remote method, and
 * posts the decoded result or the failure back to the caller's context.
 */
using System;
using Zalsabex.FileSystem;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Base;
using System;
using Zalsabex.Broker.Remoting;
using static Zalsabex.AppEnvironment;
using Zalsabex.Concurrency;
using Zalsabex.Metadata;

namespace Zalsabex.Broker.Api;

internal sealed class RemoteQueryProxy<T, THREAD>: SharedObject<RemoteQueryProxy<T, THREAD>, THREAD>, IReferenceTypeProxy, Query<T> {

    /// <summary>
    /// _cx and _oid identify the remote object; they are exposed through IReferenceTypeProxy and
    /// are the target of every CallMethod below.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    internal RemoteQueryProxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so a copy shares _cx, _oid and whichever list object
    /// _backing_list holds at that moment.
    /// </summary>
    protected override RemoteQueryProxy<T, THREAD> Copy() {
        return (RemoteQueryProxy<T, THREAD>)MemberwiseClone();
    }

    IRemotingContext IReferenceTypeProxy.Context {
        get {
            return _cx;
        }
    }

    long IReferenceTypeProxy.ObjectId {
        get {
            return _oid;
        }
    }

    // Backing structure (plain T list) is replaced atomically by the receive thread, so readers see a consistent
    // snapshot without needing to copy it.
    private List<T> _backing_list = new List<T>();

    /// <summary>
    /// Property ids are read as flex ints until a zero terminator, and each is mapped through
    /// props. Only local id 1, the item count, is accepted; any other id throws. For example, a
    /// block giving count 3 is followed by three objects, each read with GetObject and cast to T.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // WriteBarrier is called only for later updates; the initial fill skips it and, further
        // down, raises no Changed event.
        if (!initial) WriteBarrier(false);
        // If the block carries no count property, count stays 0 and the new list is empty.
        int count = 0;
        List<T> backing_list = new List<T>();
        int encoded_pid;
        while ((encoded_pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // decode pid
            PropertyMapping pm = props[encoded_pid];
            if (pm.LocalId == 1) {
                count = RemotingUtils.ReadInteger(r, ref pos);
            }
            else {
                throw new RemotingException("unknown property id: " + pm.LocalId);
            }
        }
        for (int i=0; i<count; i++) {
            // A failed cast throws partway through, which leaves the old list in place because the
            // swap happens only after this loop.
            T item = (T)_cx.GetObject(r, ref pos);
            backing_list.Add(item);
        }
        // The full barrier makes the filled list visible before its reference is published, so a
        // reader never sees a partly filled list.
        Thread.MemoryBarrier();
        _backing_list = backing_list;
        if (!initial)
            FireEvent<Action<Query<T>>>(ChangedEvent, h=>h(this));
    }

    /// <summary>
    /// Event ids 10001 and 10002 each carry one object, the element that was added or removed, and
    /// any other id throws. These events leave _backing_list unchanged; only Populate replaces it.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
            case 10001: { // element_added
                var arg_arg2 = (T)_cx.GetObject(r, ref pos);
                FireEvent<Action<Query<T>,T>>(ElementAddedEvent, h=>h(this,arg_arg2));
            } break;
            case 10002: { // element_removed
                var arg_arg2 = (T)_cx.GetObject(r, ref pos);
                FireEvent<Action<Query<T>,T>>(ElementRemovedEvent, h=>h(this,arg_arg2));
            } break;
            default:
                throw new RemotingException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// The Event descriptors are static, so one is shared by every instance of a given closed
    /// generic type; AddHandler, RemoveHandler and FireEvent are given them to say which event is
    /// meant.
    /// </summary>
    private static Event<Action<Query<T>,T>> ElementAddedEvent = new Event<Action<Query<T>,T>>();
    event Action<Query<T>,T> Query<T>.ElementAdded {
        add {
            AddHandler(ElementAddedEvent, value);
        }
        remove {
            RemoveHandler(ElementAddedEvent, value);
        }
    }

    private static Event<Action<Query<T>,T>> ElementRemovedEvent = new Event<Action<Query<T>,T>>();
    event Action<Query<T>,T> Query<T>.ElementRemoved {
        add {
            AddHandler(ElementRemovedEvent, value);
        }
        remove {
            RemoveHandler(ElementRemovedEvent, value);
        }
    }

    private static Event<Action<Query<T>>> ChangedEvent = new Event<Action<Query<T>>>();
    event Action<Query<T>> Query<T>.Changed {
        add {
            AddHandler(ChangedEvent, value);
        }
        remove {
            RemoveHandler(ChangedEvent, value);
        }
    }

    public int Count {
        get {
            // Each call reads whichever list is current, so two calls can see different snapshots
            // if Populate runs in between.
            return Read(self => self._backing_list.Count);
        }
    }

    public IEnumerator<T> GetEnumerator() {
        // The enumerator walks the list that was current when this was called. Populate always
        // builds a new list and never mutates the old one, so a later update does not disturb an
        // enumeration in progress.
        var snapshot = Read(self => self._backing_list);
        return snapshot.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return ((IEnumerable<T>)this).GetEnumerator();
    }

    /// <summary>
    /// Remote method 10001 takes one int and returns one int index. The callback is invoked through
    /// clientcx.Post, so it runs in the caller's context rather than inside the CallMethod reply.
    /// </summary>
    void Query<T>.NumericIndexOf(int value, Base.ResultCallback<int> index) {
        SharedObject<RemoteQueryProxy<T, THREAD>, THREAD>.Post(clientcx =>
        {
            using (var ms = new MemoryStream())
            {
                RemotingUtils.WriteInteger(value, ms);
                _cx.CallMethod(_oid, 10001, ms.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        int pos = 0; byte[] r = result.Value; int ret = RemotingUtils.ReadInteger(r, ref pos);
                        clientcx.Post(() => index(new Result<int>(ret)));
                    }
                    else
                    {
                        // Casting to Result carries the failure into a Result<int> that holds no
                        // value.
                        clientcx.Post(() => index(new Result<int>((Result)result)));
                    }
                });
            }
        });
    }

    public T this[int index] {
        get {
            // The index is not checked here; an out-of-range index throws from List<T>.
            return Read(self => self._backing_list[index]);
        }
        set {
            // The list is read-only on the client, so assigning always throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Method 10006 sends the prefix as a count of lists, then each list as its length followed by
    /// its chars. For example, [[a],[b,c]] is written as 2, 1, a, 2, b, c. The reply is a length
    /// followed by that many char-and-count pairs.
    /// </summary>
    void Query<T>.AlphaNavNextChars(IList<IList<char>> prefix, Base.ResultCallback<IList<HistogramItem<char>>> cb_result) {
        SharedObject<RemoteQueryProxy<T, THREAD>, THREAD>.Post(clientcx =>
        {
            using (var ms = new MemoryStream())
            {
                RemotingUtils.WriteInteger(prefix.Count, ms);
                foreach (IList<char> e in prefix) { RemotingUtils.WriteInteger(e.Count, ms); foreach (char _v in e) RemotingUtils.WriteChar(_v, ms); }
                _cx.CallMethod(_oid, 10006, ms.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        int pos = 0; byte[] r = result.Value; int ret_len = RemotingUtils.ReadInteger(r, ref pos);
                        var ret = new List<HistogramItem<char>>();
                        // Initializer order matters: Value is read before Count, and both advance
                        // pos.
                        for (int i = 0; i < ret_len; i++) { ret.Add(new HistogramItem<char> { Value = RemotingUtils.ReadChar(r, ref pos), Count = RemotingUtils.ReadInteger(r, ref pos)}); }
                        clientcx.Post(() => cb_result(new Result<IList<HistogramItem<char>>>(ret)));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<IList<HistogramItem<char>>>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses the same prefix encoding as AlphaNavNextChars, but calls method 10005 and decodes a
    /// single int index.
    /// </summary>
    void Query<T>.AlphaNavIndexOf(IList<IList<char>> prefix, Base.ResultCallback<int> index) {
        SharedObject<RemoteQueryProxy<T, THREAD>, THREAD>.Post(clientcx =>
        {
            using (var ms = new MemoryStream())
            {
                RemotingUtils.WriteInteger(prefix.Count, ms);
                foreach (IList<char> e in prefix) { RemotingUtils.WriteInteger(e.Count, ms); foreach (char _v in e) RemotingUtils.WriteChar(_v, ms); }
                _cx.CallMethod(_oid, 10005, ms.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        int pos = 0; byte[] r = result.Value; int ret = RemotingUtils.ReadInteger(r, ref pos);
                        clientcx.Post(() => index(new Result<int>(ret)));
                    }
                    else
                    {
                        clientcx.Post(() => index(new Result<int>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Method 10002 sends the string and then the mode as an int, and returns one int.
    /// </summary>
    void Query<T>.AlphaIndexOf(string value, AlphaIndexOfMode mode, Base.ResultCallback<int> index) {
        SharedObject<RemoteQueryProxy<T, THREAD>, THREAD>.Post(clientcx =>
        {
            using (var ms = new MemoryStream())
            {
                RemotingUtils.WriteString(value, ms);
                RemotingUtils.WriteInteger((int)mode, ms);
                _cx.CallMethod(_oid, 10002, ms.ToArray(), result =>
                {
                    if (result.IsSuccess) {
                        int pos = 0; byte[] r = result.Value; int ret = RemotingUtils.ReadInteger(r, ref pos);
                        clientcx.Post(() => index(new Result<int>(ret)));
                    }
                    else {
                        clientcx.Post(() => index(new Result<int>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Dispose only queues remote method 10003 with empty arguments and no callback, so its
    /// completion or failure is never reported; the local list is left as is.
    /// </summary>
    void IDisposable.Dispose()
    {
        SharedObject<RemoteQueryProxy<T, THREAD>, THREAD>.Post(clientcx =>
        {
            _cx.CallMethod(_oid, 10003, RemotingUtils.EmptyBytes);
        });
    }
}
