/// <summary>
/// Client-side proxy for a remote query object, identified by the context `_cx` and the object id
/// `_oid`. It keeps a local mirror of three properties (count, selected count and sections), which
/// Populate decodes from a keyed property stream and the getters return through Read. Each
/// interface method posts work that writes its arguments into a buffer and calls `_cx.CallMethod`
/// with `_oid` and a fixed numeric method id; the reply is then wrapped in a Base.Result and
/// re-posted through the clientcx handed to the Post lambda. Incoming notifications arrive through
/// NotifyEvent, which decodes their arguments and raises the Page or DataChanged event with the
/// proxy as sender. Populate raises Changed itself after every non-initial update.
/// </summary>
public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___Proxy:
	Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___Proxy,Zalsabex.Broker.RemotingThread>,Zalsabex.Broker.Remoting.IReferenceTypeProxy,Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>,System.IDisposable
{
	/// <summary>
	/// Handler table for Page. Being static, one table object of each kind serves every instance of
	/// this proxy type. The event accessors hand it to AddHandler and RemoveHandler, and
	/// NotifyEvent hands it to FireEvent.
	/// </summary>
	static readonly Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>,int,System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___PageEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>,int,System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>>>>();
	static readonly Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>>>();
	static readonly Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___DataChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>>>();
	/// <summary>
	/// Set once by the constructor and exposed through IReferenceTypeProxy.Context. Every remote
	/// call, object decode and object encode in this class goes through it.
	/// </summary>
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	/// <summary>
	/// Set once by the constructor and exposed through IReferenceTypeProxy.ObjectId. It is the
	/// first argument of every CallMethod below, so it is what ties a call to one remote object.
	/// </summary>
	readonly long _oid;
	/// <summary>
	/// Mirrored value, written only by Populate (LocalId 1) and Reset, and read by the Count
	/// getter. It holds 0 until a populate supplies it.
	/// </summary>
	int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___count;
	int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___selectedcount;
	/// <summary>
	/// Mirrored sections list, written by Populate (LocalId 3) and set to null by Reset. It stays
	/// null until a populate includes it.
	/// </summary>
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___sections;

	/// <summary>
	/// Stores only the context and id. The three mirrored fields keep their defaults (0, 0, null)
	/// until Populate runs.
	/// </summary>
	internal Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx,long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone makes a shallow copy, so the clone shares the same context reference and the
	/// same sections list object rather than duplicating them.
	/// </summary>
	protected override Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___Proxy Copy()
	{
		var h = (Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___Proxy)this.MemberwiseClone();
		return h;
	}

	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
		get { return _cx; }
	}

	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
		get { return _oid; }
	}

	/// <summary>
	/// Clears the mirror so that a later Populate that omits a property leaves it at 0 or null
	/// instead of keeping the value from an earlier update.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___count = 0;
		_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___selectedcount = 0;
		_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___sections = null;
	}

	/// <summary>
	/// Decodes (key, value) pairs from r, starting at pos, until a key of 0 is read. The key
	/// indexes props, and the mapping's LocalId picks the field to fill. pos is passed by ref and
	/// ends just past the terminating 0. Example: keys mapping to LocalId 2 and then 0, on a
	/// non-initial call, leave selectedcount set, count at 0 and sections at null.
	/// </summary>
	internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,bool initial,byte[] r,ref int pos)
	{
		// On updates after the first, WriteBarrier(false) and Reset run before any field is
		// decoded. An initial populate skips both because the fields still hold their constructor
		// defaults.
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}

		int k;
		// A key of 0 ends the loop. A key that is not a valid index into props throws
		// IndexOutOfRangeException.
		while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
			switch (p.LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___selectedcount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 3:
					// The object is decoded by the context and then cast. A decoded object of
					// another type makes the cast throw InvalidCastException.
					_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___sections = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection>)_cx.GetObject(r, ref pos);
					break;
				default:
					// Mappings with no local field are skipped through their own Skip, which keeps
					// pos aligned for the next key.
					p.Skip(r, ref pos);
					break;
			}
		}

		// Changed is raised only after the whole stream is decoded, so handlers read the new
		// values through the getters. It is not raised on the initial populate.
		if (!initial) {
			FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___ChangedEvent, h => h((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>)this));
		}
	}

	/// <summary>
	/// eid selects the event, and r and pos hold its encoded arguments. Only ids 218 and 220 are
	/// handled.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid,byte[] r,ref int pos)
	{
		switch (eid) {
			case 218:
			{
				// The first integer becomes the int argument of Page. The second integer is read
				// and discarded only to move pos past it, the same shape GetSelected and
				// AlphaNavNextChars read before their list counts. The third is the element count
				// k, followed by k objects. Example: 3, x, 2 followed by two objects fires
				// Page(this, 3, [e0, e1]).
				var arg_arg2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
				Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r,ref pos);
				int k = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
				// k is also the list's initial capacity, so a negative count throws
				// ArgumentOutOfRangeException here.
				System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>> arg_arg3 = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>>(k);
				for (int i = 0; i < k; ++i) {
					var name = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>)_cx.GetObject(r, ref pos);
					arg_arg3.Add(name);
				}
				FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___PageEvent, h => h((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>)this,arg_arg2,arg_arg3));
				break;
			}
			case 220:
			{
				// DataChanged carries no payload, so nothing is read from r.
				FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___DataChangedEvent, h => h((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>)this));
				break;
			}
			default:
				// Any other id throws, with the id in the message, and leaves pos where it was.
				throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
		}
	}

	/// <summary>
	/// The explicit interface event accessors only register and unregister handlers in the static
	/// tables. The interface is the only way to reach them.
	/// </summary>
	event System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>,int,System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>>> Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.Page {
		add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___PageEvent,value); }
		remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___PageEvent,value); }
	}

	event System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>> Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.Changed {
		add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___ChangedEvent,value); }
		remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___ChangedEvent,value); }
	}

	event System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>> Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.DataChanged {
		add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___DataChangedEvent,value); }
		remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___DataChangedEvent,value); }
	}

	/// <summary>
	/// Sends pagen under method id 1153. The call is made even when cb_result is null; only the
	/// reply is then dropped. A reply, success or failure, reaches the callback as a Base.Result
	/// posted through clientcx.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.RetainPage(int pagen,Base.ResultCallback cb_result)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(pagen, memory);
				// memory.ToArray returns a copy of the written bytes, so the stream being disposed
				// when the using block ends does not affect the buffer passed to CallMethod.
				_cx.CallMethod(_oid, 1153, memory.ToArray(), result => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Same shape as RetainPage, with method id 1154.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.ReleasePage(int pagen,Base.ResultCallback cb_result)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(pagen, memory);
				_cx.CallMethod(_oid, 1154, memory.ToArray(), result => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Sends an empty argument buffer under id 1155. On success it skips a leading integer, reads
	/// the count k and decodes k objects into the returned list. On failure the failed result is
	/// passed to the Result constructor instead. The list is decoded even when cb_result is null.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.GetSelected(Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistoryPlayBase>> cb_result)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				_cx.CallMethod(_oid, 1155, memory.ToArray(), result => {
					if (result.IsSuccess) {
						int pos = 0;
						var r = result.Value;
						Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						int k = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						System.Collections.Generic.IList<Zalsabex.Broker.Api.HistoryPlayBase> ret = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistoryPlayBase>(k);
						for (int i = 0; i < k; ++i) {
							var elem = (Zalsabex.Broker.Api.HistoryPlayBase)_cx.GetObject(r, ref pos);
							ret.Add(elem);
						}
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistoryPlayBase>>(ret)));
					} else {
						if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistoryPlayBase>>(result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Sends no arguments, under id 1156. cb_result only observes the outcome.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.SelectAll(Base.ResultCallback cb_result)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				_cx.CallMethod(_oid, 1156, memory.ToArray(), result => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Sends no arguments, under id 1157. cb_result only observes the outcome.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.SelectNone(Base.ResultCallback cb_result)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				_cx.CallMethod(_oid, 1157, memory.ToArray(), result => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Writes a length-prefixed block: BeginLengthPrefix returns a marker that EndLengthPrefix
	/// takes to close the block, and between them go the element count and each element encoded by
	/// PutObject. The call uses id 1159 for Deselect and 1158 here. elements is enumerated twice,
	/// once by Count and once by foreach, so it must yield the same sequence both times. It is
	/// enumerated only when the posted work runs.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.Select(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>> elements,Base.ResultCallback cb_result)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				int len1 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory);
				// Enumerable.Count throws ArgumentNullException when elements is null.
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(elements), memory);
				foreach (var v in elements) {
					_cx.PutObject(v, memory, false);
				}
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory, len1);
				_cx.CallMethod(_oid, 1158, memory.ToArray(), result => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Encodes elements exactly as Select does but calls id 1159, and it has the same rule that the
	/// sequence must enumerate identically twice.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.Deselect(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>> elements,Base.ResultCallback cb_result)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				int len1 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(elements), memory);
				foreach (var v in elements) {
					_cx.PutObject(v, memory, false);
				}
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory, len1);
				_cx.CallMethod(_oid, 1159, memory.ToArray(), result => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Sends value under id 1160. On success the single integer in the reply is passed as the
	/// callback's value; on failure the failed result is passed on.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.NumericIndexOf(int value,Base.ResultCallback<int> index)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(value, memory);
				_cx.CallMethod(_oid, 1160, memory.ToArray(), result => {
					if (result.IsSuccess) {
						int pos = 0;
						var r = result.Value;
						int ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						if (index != null) clientcx.Post(() => index(new Base.Result<int>(ret)));
					} else {
						if (index != null) clientcx.Post(() => index(new Base.Result<int>(result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Writes the string and then the mode as its underlying int, in that order, and calls id 1161.
	/// The reply holds one integer, as in NumericIndexOf.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.AlphaIndexOf(string value,Zalsabex.Broker.Api.AlphaIndexOfMode mode,Base.ResultCallback<int> index)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteString(value, memory);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)mode, memory);
				_cx.CallMethod(_oid, 1161, memory.ToArray(), result => {
					if (result.IsSuccess) {
						int pos = 0;
						var r = result.Value;
						int ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						if (index != null) clientcx.Post(() => index(new Base.Result<int>(ret)));
					} else {
						if (index != null) clientcx.Post(() => index(new Base.Result<int>(result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// prefix is a list of char lists, encoded as an outer length-prefixed block with the outer
	/// count, followed by one inner length-prefixed block per list holding its char count and
	/// chars. Example: [['a','b'],['c']] gives outer count 2, then an inner block with 2, 'a', 'b',
	/// then an inner block with 1, 'c'. The reply is decoded like GetSelected's, as
	/// HistogramItem&lt;char&gt; objects.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.AlphaNavNextChars(System.Collections.Generic.IList<System.Collections.Generic.IList<char>> prefix,Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<char>>> chars)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				int len1 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(prefix.Count, memory);
				foreach (var v in prefix) {
					int len4 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory);
					Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(v.Count, memory);
					foreach (var k in v) {
						Zalsabex.Broker.Remoting.RemotingUtils.WriteChar(k, memory);
					}
					Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory, len4);
				}
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory, len1);
				_cx.CallMethod(_oid, 1162, memory.ToArray(), result => {
					if (result.IsSuccess) {
						int pos = 0;
						var r = result.Value;
						Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						int k = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<char>> ret = new System.Collections.Generic.List<Zalsabex.Broker.Api.HistogramItem<char>>(k);
						for (int i = 0; i < k; ++i) {
							var elem = (Zalsabex.Broker.Api.HistogramItem<char>)_cx.GetObject(r, ref pos);
							ret.Add(elem);
						}
						if (chars != null) clientcx.Post(() => chars(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<char>>>(ret)));
					} else {
						if (chars != null) clientcx.Post(() => chars(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<char>>>(result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Encodes prefix exactly as AlphaNavNextChars does but calls id 1163. The reply is a single
	/// integer.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.AlphaNavIndexOf(System.Collections.Generic.IList<System.Collections.Generic.IList<char>> prefix,Base.ResultCallback<int> index)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				int len1 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(prefix.Count, memory);
				foreach (var v in prefix) {
					int len4 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory);
					Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(v.Count, memory);
					foreach (var k in v) {
						Zalsabex.Broker.Remoting.RemotingUtils.WriteChar(k, memory);
					}
					Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory, len4);
				}
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory, len1);
				_cx.CallMethod(_oid, 1163, memory.ToArray(), result => {
					if (result.IsSuccess) {
						int pos = 0;
						var r = result.Value;
						int ret = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						if (index != null) clientcx.Post(() => index(new Base.Result<int>(ret)));
					} else {
						if (index != null) clientcx.Post(() => index(new Base.Result<int>(result)));
					}
				});
			}
		});
	}

	/// <summary>
	/// Writes the element and then the flag, in that order, and calls id 1164. The reply only
	/// reaches cb_result.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.SelectToggle(Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay> api_e,bool isrange,Base.ResultCallback cb_result)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				_cx.PutObject(api_e, memory, false);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(isrange, memory);
				_cx.CallMethod(_oid, 1164, memory.ToArray(), result => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Writes api_e1, api_e2 and then val, in that order, and calls id 1165.
	/// </summary>
	void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.SelectRange(Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay> api_e1,Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay> api_e2,bool val,Base.ResultCallback cb_result)
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				_cx.PutObject(api_e1, memory, false);
				_cx.PutObject(api_e2, memory, false);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val, memory);
				_cx.CallMethod(_oid, 1165, memory.ToArray(), result => {
					if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Posts a call to id 1166 with no arguments and no reply callback, so its outcome is not
	/// observed here. No local field or event table is cleared.
	/// </summary>
	void System.IDisposable.Dispose()
	{
		Post(clientcx => {
			using (System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
				_cx.CallMethod(_oid, 1166, memory.ToArray());
			}
		});
	}

	int Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.Count {
		// Returns the mirrored value through Read without any remote call. It reflects the last
		// Populate or Reset.
		get { return Read(h => h._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___count); }
	}

	int Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.SelectedCount {
		get { return Read(h => h._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___selectedcount); }
	}

	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection> Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>.Sections {
		// Returns the mirrored list through Read. It is null before a populate that carries
		// LocalId 3, and after Reset.
		get { return Read(h => h._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___sections); }
	}
}
