using Zalsabex.Broker;
using System;
using System.Linq;
using System.Collections.Generic;

using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Eldelin.Msg.Metadata;

using Zalsabex.Broker.Api;


namespace Eldelin.Broker.Api
{
// THIS FILE IS MACHINE GENERATED.  DO NOT EDIT



public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDProduct___Proxy
:
SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDProduct___Proxy, RemotingThread>,
IReferenceTypeProxy
,Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDProduct>
{

private readonly IRemotingContext _cx;
private readonly long _oid;
private List<Zalsabex.Broker.Api.OHDProduct> _backing = new List<Zalsabex.Broker.Api.OHDProduct>();



internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDProduct___Proxy(IRemotingContext cx, long oid)
{
_cx = cx;
_oid = oid;
}


protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDProduct___Proxy Copy()
{
var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDProduct___Proxy)MemberwiseClone();
_backing = new List<Zalsabex.Broker.Api.OHDProduct>(_backing);
return copy;
}



#region IReferenceTypeProxy
IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
long IReferenceTypeProxy.ObjectId { get { return _oid; } }

internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
{
var __Items = RemotingUtils.ReadInteger(r, ref pos);
var al = new List<Zalsabex.Broker.Api.OHDProduct>(__Items);
for (int k = 0; k < __Items; ++k)
{
var _obj = (Zalsabex.Broker.Api.OHDProduct)_cx.GetObject(r, ref pos);
al.Add(_obj);
}

if (initial)
{
// no event when transfering new object from server
_backing = al;
}
else
{
WriteBarrier(false);
_backing = al;
FireEvent(ChangedEvent, h=>h(this));
}

}


void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
{
switch (eid)
{
default: throw new MissingEventException("unknown event id: "+eid);
}
}
#endregion


#region IDataSource
event System.DataSourceChangedDelegate System.IDataSource.Changed
{
add { AddHandler(ChangedEvent, value); }
remove { RemoveHandler(ChangedEvent, value); }
}

public bool IsLoading { get { return false; } }
#endregion


#region IList<OHDProduct> methods
public void Insert(int index, Zalsabex.Broker.Api.OHDProduct item) { throw new NotSupportedException(); }
public void RemoveAt(int index) { throw new NotSupportedException(); }
public void Add(Zalsabex.Broker.Api.OHDProduct item) { throw new NotSupportedException(); }
public void Clear() { throw new NotSupportedException(); }
public bool Remove(Zalsabex.Broker.Api.OHDProduct item) { throw new NotSupportedException(); }
public void CopyTo(Zalsabex.Broker.Api.OHDProduct[] array, int arrayIndex)
{ Read(self=> self._backing).CopyTo(array, arrayIndex);}
public int Count { get { return Read(self=> self._backing.Count); } }
public bool IsReadOnly { get { return true; } }
public int IndexOf(Zalsabex.Broker.Api.OHDProduct item)
{ return Read(self=> self._backing.IndexOf(item));}
[System.Runtime.CompilerServices.IndexerName("Item")]
public Zalsabex.Broker.Api.OHDProduct this[int index]
{
get { return Read(self=> self._backing[index]); }
set { throw new NotSupportedException(); }
}
public bool Contains(Zalsabex.Broker.Api.OHDProduct item)
{ return Read(self=> self._backing.Contains(item));}
#endregion

#region IEnumerable<Zalsabex.Broker.Api.OHDProduct> methods
public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.OHDProduct> GetEnumerator()
{ return Read(self=> self._backing).GetEnumerator(); }
System.Collections.IEnumerator
System.Collections.IEnumerable.GetEnumerator()
{ return Read(self=> self._backing).GetEnumerator(); }
object System.IDataSource.this[int index]
{ get { return Read(self=> self._backing)[index]; } }
#endregion

static Eldelin.Concurrency.Event<DataSourceChangedDelegate> ChangedEvent =
new Eldelin.Concurrency.Event<DataSourceChangedDelegate>();

public int property_count { get { return Count; } }
public object subscript_get(int idx)
{
return Read(self =>
{
if (idx<0 || idx>=self._backing.Count) return null;
return self._backing[idx];
});
}


}





public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDPreset___Proxy
:
SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDPreset___Proxy, RemotingThread>,
IReferenceTypeProxy
,Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OHDPreset>
{

private readonly IRemotingContext _cx;
private readonly long _oid;
private List<Zalsabex.Broker.Api.OHDPreset> _backing = new List<Zalsabex.Broker.Api.OHDPreset>();



internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDPreset___Proxy(IRemotingContext cx, long oid)
{
_cx = cx;
_oid = oid;
}


protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDPreset___Proxy Copy()
{
var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_OHDPreset___Proxy)MemberwiseClone();
_backing = new List<Zalsabex.Broker.Api.OHDPreset>(_backing);
return copy;
}



#region IReferenceTypeProxy
IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
long IReferenceTypeProxy.ObjectId { get { return _oid; } }

internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
{
var __Items = RemotingUtils.ReadInteger(r, ref pos);
var al = new List<Zalsabex.Broker.Api.OHDPreset>(__Items);
for (int k = 0; k < __Items; ++k)
{
var _obj = (Zalsabex.Broker.Api.OHDPreset)_cx.GetObject(r, ref pos);
al.Add(_obj);
}

if (initial)
{
// no event when transfering new object from server
_backing = al;
}
else
{
WriteBarrier(false);
_backing = al;
FireEvent(ChangedEvent, h=>h(this));
}

}


void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
{
switch (eid)
{
default: throw new MissingEventException("unknown event id: "+eid);
}
}
#endregion


#region IDataSource
event System.DataSourceChangedDelegate System.IDataSource.Changed
{
add { AddHandler(ChangedEvent, value); }
remove { RemoveHandler(ChangedEvent, value); }
}

public bool IsLoading { get { return false; } }
#endregion


#region IList<OHDPreset> methods
public void Insert(int index, Zalsabex.Broker.Api.OHDPreset item) { throw new NotSupportedException(); }
public void RemoveAt(int index) { throw new NotSupportedException(); }
public void Add(Zalsabex.Broker.Api.OHDPreset item) { throw new NotSupportedException(); }
public void Clear() { throw new NotSupportedException(); }
public bool Remove(Zalsabex.Broker.Api.OHDPreset item) { throw new NotSupportedException(); }
public void CopyTo(Zalsabex.Broker.Api.OHDPreset[] array, int arrayIndex)
{ Read(self=> self._backing).CopyTo(array, arrayIndex);}
public int Count { get { return Read(self=> self._backing.Count); } }
public bool IsReadOnly { get { return true; } }
public int IndexOf(Zalsabex.Broker.Api.OHDPreset item)
{ return Read(self=> self._backing.IndexOf(item));}
[System.Runtime.CompilerServices.IndexerName("Item")]
public Zalsabex.Broker.Api.OHDPreset this[int index]
{
get { return Read(self=> self._backing[index]); }
set { throw new NotSupportedException(); }
}
public bool Contains(Zalsabex.Broker.Api.OHDPreset item)
{ return Read(self=> self._backing.Contains(item));}
#endregion

#region IEnumerable<Zalsabex.Broker.Api.OHDPreset> methods
public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.OHDPreset> GetEnumerator()
{ return Read(self=> self._backing).GetEnumerator(); }
System.Collections.IEnumerator
System.Collections.IEnumerable.GetEnumerator()
{ return Read(self=> self._backing).GetEnumerator(); }
object System.IDataSource.this[int index]
{ get { return Read(self=> self._backing)[index]; } }
#endregion

static Eldelin.Concurrency.Event<DataSourceChangedDelegate> ChangedEvent =
new Eldelin.Concurrency.Event<DataSourceChangedDelegate>();

public int property_count { get { return Count; } }
public object subscript_get(int idx)
{
return Read(self =>
{
if (idx<0 || idx>=self._backing.Count) return null;
return self._backing[idx];
});
}


}
}// Eldelin.Broker.Api
