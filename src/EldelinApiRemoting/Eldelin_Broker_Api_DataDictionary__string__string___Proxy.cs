/*
 * Mirrors a remote string-to-string dictionary as a read-only local view. Populate decodes a
 * count-prefixed run of key/value strings from a byte buffer into a new dictionary and swaps it in
 * whole. After the first load, that swap is preceded by WriteBarrier(false) and followed by the
 * Changed event. Reads go through the base class's Read and return copies (lists, arrays or
 * scalars), so callers never hold the live backing dictionary. Operations that would change
 * contents throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.Linq;

public class Eldelin_Broker_Api_DataDictionary__string__string___Proxy: SharedObject<Eldelin_Broker_Api_DataDictionary__string__string___Proxy,RemotingThread>, IReferenceTypeProxy, DataDictionary<string,string>
{
	readonly IRemotingContext _cx;
	readonly long _oid;
	Dictionary<string,string> _backing = new Dictionary<string,string>();

	internal Eldelin_Broker_Api_DataDictionary__string__string___Proxy(IRemotingContext cx,long oid) { _cx = cx; _oid = oid; }

	protected override Eldelin_Broker_Api_DataDictionary__string__string___Proxy Copy() {
		var c = (Eldelin_Broker_Api_DataDictionary__string__string___Proxy)MemberwiseClone();
		_backing = new Dictionary<string,string>(_backing);
		return c;
	}
	IRemotingContext IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	/// <summary>
	/// Reads at pos an integer count, then that many key/value string pairs. pos ends just past the
	/// last value so the caller can keep decoding. For example, count 2 then "a","1","b","2" gives
	/// {a=1, b=2}. A count of zero or less yields an empty dictionary. A repeated key makes
	/// Dictionary.Add throw before _backing is touched.
	/// </summary>
	internal void Populate(PropertyMapping[] props,bool initial,byte[] r,ref int pos) {
		var n0 = new Dictionary<string,string>();
		int c0 = RemotingUtils.ReadInteger(r,ref pos);
		for(int i0=0;i0<c0;++i0) {
			string k = RemotingUtils.ReadString(r,ref pos);
			string v = RemotingUtils.ReadString(r,ref pos);
			n0.Add(k,v);
		}
		// The first load assigns directly with no barrier and no event. Later loads notify Changed
		// subscribers only after the new contents are in place.
		if( initial ) { _backing = n0; }
		else {
			WriteBarrier(false);
			_backing = n0;
			FireEvent(ChangedEvent,(h)=>h(this));
		}
	}

	/// <summary>
	/// Static, so one Event object serves every proxy instance; the handler invoked by FireEvent
	/// receives the instance that changed.
	/// </summary>
	static Event<Action<DataDictionary<string,string>>> ChangedEvent = new Event<Action<DataDictionary<string,string>>>();

	/// <summary>
	/// No event ids are handled, so any id throws MissingEventException.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos) {
		switch(eid) {
			default: throw new MissingEventException("unknown event id: "+(eid.ToString()));
		}
	}

	public event Action<DataDictionary<string,string>> Changed {
		add { AddHandler(ChangedEvent,value); }
		remove { RemoveHandler(ChangedEvent,value); }
	}

	public bool IsLoading { get { return false; } }


	public void Add(string k,string v) { throw new NotSupportedException(); }

	public bool Remove(string key) { throw new NotSupportedException(); }

	public void Add(KeyValuePair<string,string> item) { throw new NotSupportedException(); }
	public ICollection<string> Keys { get { return Read(self=>self._backing.Keys.ToList()); } }
	public ICollection<string> Values { get { return Read(self=>self._backing.Values.ToList()); } }
	public int Count { get { return Read(self=>self._backing.Count); } }
	public bool ContainsKey(string key) { return Read(self=>self._backing.ContainsKey(key)); }

	public bool Contains(KeyValuePair<string,string> item) { return Read(self=>self._backing.Contains(item)); }

	public void CopyTo(System.Collections.Generic.KeyValuePair<string,string>[] array,int arrayIndex) {
		var n0 = Read((self)=>self._backing.ToArray());
		n0.CopyTo(array,arrayIndex);
	}

	/// <summary>
	/// A lambda cannot capture an out parameter, so the result lands in a local and is copied to
	/// value after Read returns. value is null when the key is absent.
	/// </summary>
	public bool TryGetValue(string key,out string value) {
		string outval = null;
		bool n0 = Read((self)=>self._backing.TryGetValue(key,out outval));
		value = outval;
		return n0;
	}

	public bool IsReadOnly { get { return false; } }

	public bool Remove(KeyValuePair<string,string> item) { throw new NotSupportedException(); }

	public void Clear() { throw new NotSupportedException(); }

	/// <summary>
	/// The getter throws KeyNotFoundException for a missing key, as Dictionary's indexer does.
	/// </summary>
	public string this[string k] { get { return Read(self=>self._backing[k]); } set { throw new NotSupportedException(); } }

	bool System.Collections.IDictionary.IsFixedSize { get { return false; } }

	object System.Collections.IDictionary.this[object k] { get { return this[(string)k]; } set { this[(string)k] = (string)value; } }

	System.Collections.ICollection System.Collections.IDictionary.Keys { get { return Read(self=>self._backing.Keys.ToList()); } }
	System.Collections.ICollection System.Collections.IDictionary.Values { get { return Read(self=>self._backing.Values.ToList()); } }
	void System.Collections.IDictionary.Add(object k,object v) { Add((string)k,(string)v); }
	void System.Collections.IDictionary.Remove(object k) { Remove((string)k); }
	bool System.Collections.IDictionary.Contains(object k) { return ContainsKey((string)k); }

	object System.Collections.ICollection.SyncRoot { get { return this; } }

	bool System.Collections.ICollection.IsSynchronized { get { return false; } }

	void System.Collections.ICollection.CopyTo(System.Array array,int arrayIndex) {
		var n0 = Read((self)=>self._backing.ToArray());
		n0.CopyTo(array,arrayIndex);
	}

	/// <summary>
	/// Copies the snapshot from the generic enumerator into a Hashtable to obtain an
	/// IDictionaryEnumerator. Entry order then follows the Hashtable, not the backing dictionary.
	/// </summary>
	System.Collections.IDictionaryEnumerator System.Collections.IDictionary.GetEnumerator() {
		var t = new System.Collections.Hashtable();
		foreach(var x in this) t.Add(x.Key,x.Value);
		return ((System.Collections.IDictionary)t).GetEnumerator();
	}

	IEnumerator<System.Collections.Generic.KeyValuePair<string,string>> System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string,string>>.GetEnumerator() {
		var n0 = Read(self=>self._backing.ToList());
		return n0.GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
		var n0 = Read(self=>self._backing.ToList());
		return ((System.Collections.IEnumerable)n0).GetEnumerator();
	}
	/// <summary>
	/// Forwards to the explicit generic implementation, so enumeration runs over a list snapshot
	/// taken at call time, unaffected by later Populate calls.
	/// </summary>
	public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string,string>> GetEnumerator() {
		return ((System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string,string>>)this).GetEnumerator();
	}
}
