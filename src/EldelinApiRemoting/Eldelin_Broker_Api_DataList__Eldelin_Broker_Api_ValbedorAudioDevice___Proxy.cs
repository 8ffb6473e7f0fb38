/*
 * Presents a remote list of ValbedorAudioDevice as a read-only DataList. Populate decodes a count
 * and that many objects from a byte buffer, builds a new list and swaps it into _backing. After
 * the first fill it also raises Changed. Readers fetch _backing through Read, and every mutator
 * throws NotSupportedException.
 */
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Read-only proxy for a remote list of ValbedorAudioDevice. Every edit throws
/// NotSupportedException, and the contents change only when Populate receives a newer list.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ValbedorAudioDevice___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ValbedorAudioDevice___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<ValbedorAudioDevice>
{
    private readonly IRemotingContext _cx;

    private readonly long _oid;

    /// <summary>
    /// Populate replaces this list as a whole and this class never edits it in place, so a list
    /// already handed to a reader stays unchanged.
    /// </summary>
    private List<ValbedorAudioDevice> _backing = new List<ValbedorAudioDevice>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ValbedorAudioDevice___Proxy(
        IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ValbedorAudioDevice___Proxy Copy()
    {
        // MemberwiseClone makes a shallow copy, so the clone shares _cx and _oid with this
        // instance.
        var that = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ValbedorAudioDevice___Proxy)MemberwiseClone();
        _backing = new List<ValbedorAudioDevice>(_backing);
        return that;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Populate(PropertyMapping[] props, bool initial,
                           byte[] r, ref int pos)
    {
        // Wire layout is an integer count followed by that many encoded objects; a count of 2
        // means two GetObject calls, each moving pos past one object.
        int count = RemotingUtils.ReadInteger(r, ref pos);
        var list  = new List<ValbedorAudioDevice>(count);
        for ( int i = 0; i < count; i++ ) {
            var item = (ValbedorAudioDevice)_cx.GetObject(r, ref pos);
            list.Add(item);
        }
        // The list is complete before it is assigned, so _backing never holds a half-filled list.
        // The initial fill swaps it in without WriteBarrier or an event.
        if ( initial ) {
            _backing = list;
        } else {
            // Later updates call WriteBarrier before the swap and fire Changed only after it, so
            // handlers see the new contents.
            WriteBarrier(false);
            _backing = list;
            FireEvent(ChangedEvent, h => h(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // This list defines no events, so any event id is rejected.
        throw new MissingEventException("unknown event id: " + eid);
    }

    #region Client Methods

    event DataSourceChangedDelegate IDataSource.Changed
    {
        add { AddHandler<DataSourceChangedDelegate>(ChangedEvent, value); }
        remove { RemoveHandler<DataSourceChangedDelegate>(ChangedEvent, value); }
    }

    public bool IsLoading { get { return false; } }

    public void Insert(int index, ValbedorAudioDevice item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(ValbedorAudioDevice item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(ValbedorAudioDevice item)
    {
        throw new NotSupportedException();
    }

    public void CopyTo(ValbedorAudioDevice[] array, int arrayIndex)
    {
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count { get { return Read(self => self._backing.Count); } }

    public bool IsReadOnly { get { return true; } }

    public int IndexOf(ValbedorAudioDevice item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public ValbedorAudioDevice this[int index]
    {
        get { return Read(self => self._backing[index]); }
        set { throw new NotSupportedException(); }
    }

    public bool Contains(ValbedorAudioDevice item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public IEnumerator<ValbedorAudioDevice> GetEnumerator()
    {
        // Enumerates the list that is current at this call; a later Populate assigns a different
        // list and leaves this one alone.
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    object IDataSource.this[int index]
    {
        // Unlike subscript_get, an out-of-range index here throws from List instead of returning
        // null.
        get { return Read(self => self._backing)[index]; }
    }

    #endregion

    /// <summary>
    /// A single static Event key used by the Changed add and remove accessors and by Populate's
    /// FireEvent.
    /// </summary>
    private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

    public int property_count { get { return Count; } }

    public object subscript_get(int idx)
    {
        return Read(self =>
        {
            // With 3 items, idx 3 or -1 returns null instead of throwing.
            if ( idx < 0 || idx >= self._backing.Count ) return null;
            else return self._backing[idx];
        });
    }
}
