////////////////////////////////////////////////////////////////////////////////
//
// This is a generated file. Do not edit.
//
// Zalsabex.Broker.Api.Remote.Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkLite___Proxy
//


using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;


public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkLite___Proxy :
    SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkLite___Proxy, RemotingThread>,
    IReferenceTypeProxy,
    DataList<WorkLite>, IList<WorkLite>, ICollection<WorkLite>, System.Collections.Generic.IEnumerable<WorkLite>, System.Collections.IEnumerable, IDataSource
{
    private readonly IRemotingContext _cx;
    private readonly long             _oid;
    private List<WorkLite> _backing = new List<WorkLite>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkLite___Proxy
        (IRemotingContext cx, long oid)
    {
        _cx  = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkLite___Proxy Copy ()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkLite___Proxy h =
        (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_WorkLite___Proxy)this.MemberwiseClone();
        //
        // Copy mutable members.
        //
        this._backing = new List<WorkLite>(this._backing);
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    internal void Populate (PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int n1345 = RemotingUtils.ReadInteger(r, ref pos);
        List<WorkLite> tmp1345 = new List<WorkLite>(n1345);
        for (int i = 0; i < n1345; ++i)
        {
                WorkLite v1345 = (WorkLite)_cx.GetObject(r, ref pos);
            tmp1345.Add(v1345);
        }
        if (initial)
        {
            _backing = tmp1345;
        }
        else
        {
            this.WriteBarrier(false);
            _backing = tmp1345;
            FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h.Invoke(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
    {
        throw new MissingEventException("unknown event id: " + eid);
    }

    private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler<DataSourceChangedDelegate>(ChangedEvent, value); } remove { RemoveHandler<DataSourceChangedDelegate>(ChangedEvent, value); } }

public System.Boolean IsLoading {
    get {
        return false;
    }
}
public void Insert(System.Int32 index, WorkLite item) {
    throw new NotSupportedException();
}

public void RemoveAt(System.Int32 index) {
    throw new NotSupportedException();
}

public void Add(WorkLite item) {
    throw new NotSupportedException();
}

public void Clear() {
    throw new NotSupportedException();
}

public System.Boolean Remove(WorkLite item) {
    throw new NotSupportedException();
}

public void CopyTo(WorkLite[] array, System.Int32 arrayIndex) {
    this.Read(self => self._backing).CopyTo(array, arrayIndex);
}

public System.Int32 Count {
    get {
        return this.Read(self => self._backing.Count);
    }
}

public System.Boolean IsReadOnly {
    get {
        return true;
    }
}

public System.Int32 IndexOf(WorkLite item) {
    return this.Read(self => self._backing.IndexOf(item));
}

public WorkLite this[System.Int32 index] {
    get {
        return this.Read(self => (self._backing[index]));
    }
    set {
        throw new NotSupportedException();
    }
}

public System.Boolean Contains(WorkLite item) {
    return this.Read(self => self._backing.Contains(item));
}

public IEnumerator<WorkLite> GetEnumerator() {
    return this.Read(self => self._backing).GetEnumerator();
}

System.Collections.IEnumerator IEnumerable.GetEnumerator() {
    return this.Read(self => self._backing).GetEnumerator();
}

object IDataSource.this[System.Int32 index] {
    get {
        return this.Read(self => (self._backing)[index]);
    }
}
    public int property_count { get { return Count; } }
    public object subscript_get(int idx) { return Read(self => (idx >= 0 && idx < self._backing.Count)? self._backing [idx] : null); }
}
