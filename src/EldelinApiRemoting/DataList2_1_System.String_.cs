/*
 * Two read-only list proxies mirror a remote list object, one holding strings and one holding
 * BackgroundOperation objects, and each is tied to a remoting context and an object id. Contents
 * arrive only through Populate, which decodes a count and then that many items from a byte buffer,
 * and swaps in the whole list at once. Updates after the first one also fire the Changed event.
 * All reads go through Read on the shared-object base, and every mutating IList member throws
 * NotSupportedException. subscript_get returns null for a bad index instead of throwing, and
 * property_count returns the item count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_DataList__string___Proxy : SharedObject<Eldelin_Broker_Api_DataList__string___Proxy,RemotingThread>,IReferenceTypeProxy,Zalsabex.Broker.Api.DataList<string>,IList<string>,IDataSource{
	readonly IRemotingContext _cx;
	readonly long _oid;
	/// <summary>
	/// Populate replaces this list as a whole rather than editing it. It starts empty, so reads
	/// made before the first Populate see zero items.
	/// </summary>
	List<string> _backing=new List<string>();
	internal Eldelin_Broker_Api_DataList__string___Proxy(IRemotingContext cx,long oid){
		_cx=cx;
		_oid=oid;
	}
	protected override Eldelin_Broker_Api_DataList__string___Proxy Copy(){
		var h=(Eldelin_Broker_Api_DataList__string___Proxy)MemberwiseClone();
		_backing=new List<string>(_backing);
		return h;
	}
	IRemotingContext IReferenceTypeProxy.Context{get{return _cx;}}
	long IReferenceTypeProxy.ObjectId{get{return _oid;}}
	/// <summary>
	/// The buffer holds a count followed by that many strings. For example, a count of 2 means two
	/// ReadString calls. pos is passed by ref, so the caller resumes right after the list. A
	/// negative count makes the List constructor throw ArgumentOutOfRangeException. props is not
	/// consulted.
	/// </summary>
	internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref int pos){
		var n=RemotingUtils.ReadInteger(r,ref pos);
		var list=new List<string>(n);
		for(var i=0;i<n;i++){
			var h=RemotingUtils.ReadString(r,ref pos);
			list.Add(h);
		}
		// The initial load fires no Changed event. Later loads call WriteBarrier, swap the list,
		// and then notify each handler with this proxy.
		if(initial)_backing=list;
		else{
			WriteBarrier(false);
			_backing=list;
			FireEvent(ChangedEvent,h=>h(this));
		}
	}
	/// <summary>
	/// A list defines no event ids, so any id throws.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos){
		throw new MissingEventException("unknown event id: "+eid);
	}
	/// <summary>
	/// This field is static, so one Event instance serves all proxies of this type. Handlers are
	/// still added per instance through AddHandler.
	/// </summary>
	static Event<DataSourceChangedDelegate>        ChangedEvent=new Event<DataSourceChangedDelegate>();
	event DataSourceChangedDelegate IDataSource.Changed{
		add    {     AddHandler(ChangedEvent,value);   }
		remove {  RemoveHandler(ChangedEvent,value);   }
	}
	public bool IsLoading{get{return false;}}

	// --------------------
	//  IList<String> impl
	// --------------------
#pragma warning disable 809
	public void  Insert(int index,string item){throw new NotSupportedException();}
	/// <summary>
	/// Like Insert, every mutating member throws, so the contents change only through Populate,
	/// which matches IsReadOnly being true.
	/// </summary>
	public void  RemoveAt(int index)           {throw new NotSupportedException();}
	public void  Add(string item)              {throw new NotSupportedException();}
	public void  Clear()                       {throw new NotSupportedException();}
	public bool  Remove(string item)           {throw new NotSupportedException();}
#pragma warning restore 809

	public  void CopyTo(string[] array,int arrayIndex){
		Read(self=>self._backing).CopyTo(array,arrayIndex);
	}
	public int Count{
		get{
			return Read(
				self=>self._backing.Count
			);
		}
	}
	public bool IsReadOnly{get{return true;}}
	public int IndexOf(string item){
		return Read(
			self=>self._backing.IndexOf(item)
		);
	}
	public string this[int index] {
		get {
			return Read(
				self=>self._backing[index]
			);
		}
		set  {
			throw new NotSupportedException();
		}
	}
	public bool Contains(string item){
		return Read(
			self=>self._backing.Contains(item)
		);
	}
	/// <summary>
	/// Populate swaps in a new list instead of editing the old one, so an enumerator already
	/// obtained keeps walking the list it started on.
	/// </summary>
	public IEnumerator<string> GetEnumerator(){
		return Read(self=>self._backing).GetEnumerator();
	}
	IEnumerator IEnumerable.GetEnumerator(){
		return Read(self=>self._backing).GetEnumerator();
	}
	/// <summary>
	/// Unlike subscript_get, an out-of-range index here throws from the List indexer.
	/// </summary>
	object IDataSource.this[int index]{
		get{
			return Read(self=>self._backing)[index];
		}
	}

	/// <summary>
	/// Reads Count, so it takes the same Read path.
	/// </summary>
	public int property_count{
		get{
			return this.Count;
		}
	}
	/// <summary>
	/// Returns null for any index outside 0..Count-1. For example, with three items both idx 3 and
	/// idx -1 give null rather than an exception.
	/// </summary>
	public object subscript_get(int idx){
		return Read(delegate(Eldelin_Broker_Api_DataList__string___Proxy self){
			if(idx<0 || idx>=self._backing.Count)return null;
				else               return (object)self._backing[idx];
		});
	}
}

/// <summary>
/// Has the same layout as the string proxy, but its items are object references that the remoting
/// context resolves while decoding.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BackgroundOperation___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BackgroundOperation___Proxy,RemotingThread>,IReferenceTypeProxy,Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BackgroundOperation>,IList<Zalsabex.Broker.Api.BackgroundOperation>,IDataSource{ 
	readonly IRemotingContext _cx;
	readonly long _oid;
	List<Zalsabex.Broker.Api.BackgroundOperation> _backing=new List<Zalsabex.Broker.Api.BackgroundOperation>();
	internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BackgroundOperation___Proxy(IRemotingContext cx,long oid){
		_cx=cx;
		_oid=oid;
	}
	protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BackgroundOperation___Proxy Copy(){
		var h=(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BackgroundOperation___Proxy)MemberwiseClone();
		_backing=new List<Zalsabex.Broker.Api.BackgroundOperation>(_backing);
		return h;
	}
	IRemotingContext IReferenceTypeProxy.Context{get{return _cx;}}
	long IReferenceTypeProxy.ObjectId{get{return _oid;}}
	internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref int pos){
		var n=RemotingUtils.ReadInteger(r,ref pos);
		var list=new List<Zalsabex.Broker.Api.BackgroundOperation>(n);
		for(var i=0;i<n;i++){
			// The context decodes each item from the same buffer and cursor, and the result is
			// then cast. An object of another type throws InvalidCastException, while a null
			// passes the cast unchanged.
			var h=(Zalsabex.Broker.Api.BackgroundOperation)_cx.GetObject(r,ref pos);
			list.Add(h);
		}
		// As in the string list, only loads after the first one pass through WriteBarrier and
		// raise Changed.
		if(initial)_backing=list;
		else{
			WriteBarrier(false);
			_backing=list;
			FireEvent(ChangedEvent,h=>h(this));
		}
	}
	void IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos){
		throw new MissingEventException("unknown event id: "+eid);
	}
	static Event<DataSourceChangedDelegate>        ChangedEvent=new Event<DataSourceChangedDelegate>();
	event DataSourceChangedDelegate IDataSource.Changed{
		add    {     AddHandler(ChangedEvent,value);   }
		remove {  RemoveHandler(ChangedEvent,value);   }
	}
	public bool IsLoading{get{return false;}}

	// --------------------
	//  IList<BackgroundOperation> impl
	// --------------------
#pragma warning disable 809
	public void  Insert(int index,Zalsabex.Broker.Api.BackgroundOperation item){throw new NotSupportedException();}
	/// <summary>
	/// Every mutating member throws, because the contents change only through Populate.
	/// </summary>
	public void  RemoveAt(int index)                                           {throw new NotSupportedException();}
	public void  Add(Zalsabex.Broker.Api.BackgroundOperation item)              {throw new NotSupportedException();}
	public void  Clear()                                                       {throw new NotSupportedException();}
	public bool  Remove(Zalsabex.Broker.Api.BackgroundOperation item)           {throw new NotSupportedException();}
#pragma warning restore 809

	public  void CopyTo(Zalsabex.Broker.Api.BackgroundOperation[] array,int arrayIndex){
		Read(self=>self._backing).CopyTo(array,arrayIndex);
	}
	public int Count{
		get{
			return Read(
				self=>self._backing.Count
			);
		}
	}
	public bool IsReadOnly{get{return true;}}
	public int IndexOf(Zalsabex.Broker.Api.BackgroundOperation item){
		return Read(
			self=>self._backing.IndexOf(item)
		);
	}
	public Zalsabex.Broker.Api.BackgroundOperation this[int index] {
		get {
			return Read(
				self=>self._backing[index]
			);
		}
		set  {
			throw new NotSupportedException();
		}
	}
	public bool Contains(Zalsabex.Broker.Api.BackgroundOperation item){
		return Read(
			self=>self._backing.Contains(item)
		);
	}
	/// <summary>
	/// Populate replaces the list rather than editing it, so an enumerator in progress is
	/// unaffected by later updates.
	/// </summary>
	public IEnumerator<Zalsabex.Broker.Api.BackgroundOperation> GetEnumerator(){
		return Read(self=>self._backing).GetEnumerator();
	}
	IEnumerator IEnumerable.GetEnumerator(){
		return Read(self=>self._backing).GetEnumerator();
	}
	/// <summary>
	/// An out-of-range index throws here, whereas subscript_get returns null.
	/// </summary>
	object IDataSource.this[int index]{
		get{
			return Read(self=>self._backing)[index];
		}
	}

	public int property_count{
		get{
			return this.Count;
		}
	}
	/// <summary>
	/// Any idx below 0 or at or above Count yields null. For example, with an empty list every
	/// index gives null.
	/// </summary>
	public object subscript_get(int idx){
		return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BackgroundOperation___Proxy self){
			if(idx<0 || idx>=self._backing.Count)return null;
				else               return (object)self._backing[idx];
		});
	}
}
