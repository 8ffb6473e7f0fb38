/*
 * Keeps a client-side proxy for one remote virtual query object, identified by an object id within
 * a remoting context. Populate fills cached count, selected count and sections from a buffer of
 * key/value pairs, and the property getters return those cached values. NotifyEvent turns server
 * event ids into Page and DataChanged events. Each interface method posts work that serializes its
 * arguments, calls a numbered remote method, and posts the decoded result back through the context
 * that Post supplies.
 */
#pragma warning disable 219, 414, 649
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using System.Linq;
using Base;

using Zalsabex.Broker;
/// <summary>
/// SharedObject supplies Post, Read, WriteBarrier, FireEvent, AddHandler and RemoveHandler, which
/// every member below uses, and Copy is the override that base class requires.
/// </summary>
public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___Proxy : SharedObject<Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___Proxy, RemotingThread>, IReferenceTypeProxy, VirtualQuery<AlbumLite, AlbumBase>, System.IDisposable
{
	/// <summary>
	/// Every CallMethod, GetObject and PutObject goes through this context.
	/// </summary>
	private readonly IRemotingContext _cx;
	/// <summary>
	/// Passed to every CallMethod so the call reaches this proxy's remote object.
	/// </summary>
	private readonly long _oid;

	/// <summary>
	/// Cached values written only by Populate and Reset, and returned by the Count, SelectedCount
	/// and Sections getters through Read.
	/// </summary>
	private int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___count;
	private int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___selectedcount;
	private DataList<VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___sections;


	internal Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___Proxy(IRemotingContext cx, long oid)
	{
		this._cx = cx;
		this._oid = oid;
	}

	/// <summary>
	/// MemberwiseClone is shallow, so the copy shares _cx, _oid and the same sections list
	/// instance.
	/// </summary>
	protected override Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___Proxy Copy()
	{
		var copy = ((Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___Proxy)MemberwiseClone());
		return copy;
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
	/// Clears the cache so a property missing from an update reads as 0 or null instead of keeping
	/// its old value.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___count = default(int); //0
		_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___selectedcount = default(int); //0
		_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___sections = default(DataList<VirtualQuerySection>);
	}

	/// <summary>
	/// Reads property keys until a key of 0 and maps each key through props to a LocalId that picks
	/// the field. For example, if props[4].LocalId is 2, key 4 is followed by an integer that
	/// becomes the selected count. A key outside the bounds of props throws
	/// IndexOutOfRangeException. The initial fill skips the write barrier, Reset and the Changed
	/// event.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial)
		{
			// Runs before Reset, so it comes before any field changes.
			WriteBarrier(false);

			Reset();
		}

		int k;
		// Each key is followed by its value, and pos moves past both. The value must be consumed
		// even when it is not stored, or the next key is read from the middle of a value.
		while ((k = r.ReadFlexInt(ref pos)) != 0)
		{
			var p = props[k];
			switch (p.LocalId)
			{
				case 0x1:
					_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___count = r.ReadInteger(ref pos);

					break;

				case 0x2:
					_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___selectedcount = r.ReadInteger(ref pos);

					break;

				case 0x3:
					_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___sections = ((DataList<VirtualQuerySection>)_cx.GetObject(r, ref pos));

					break;

				default:
					// Keeps pos aligned past values for properties this proxy does not store.
					p.Skip(r, ref pos);
					break;
			}
		}

		if (!initial)
		{
			// Fires only after the whole buffer has been read, so handlers see every updated field
			// together.
			FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___ChangedEvent, h => h(this));
		}
	}

	/// <summary>
	/// Decodes the event's arguments from r at pos and then raises the matching event with this
	/// proxy as sender.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch (eid)
		{
			case 0xea:
			{
				// Event 0xea carries a page integer, one integer that is read and dropped, then a
				// count followed by that many elements. The encoding methods below likewise begin
				// a length prefix before the count.
				var arg_arg2 = r.ReadInteger(ref pos);
				r.ReadInteger(ref pos);
				var _cnt3 = r.ReadInteger(ref pos);
				var arg_arg3 = new List<VirtualQueryElement<AlbumLite>>(_cnt3);
				for (var _i3 = 0; _i3 < _cnt3; ++_i3)
				{
					var _t3 = ((VirtualQueryElement<AlbumLite>)_cx.GetObject(r, ref pos));
					arg_arg3.Add(_t3);
				}

				FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___PageEvent, h => h(this, arg_arg2, arg_arg3));
			}
				break;

			case 0xec:
				FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___DataChangedEvent, h => h(this));
				break;

			default:
				// An unknown id raises no event, and the exception leaves pos partway through the
				// buffer.
				throw new MissingEventException("unknown event id: " + eid);
		}
	}

	/// <summary>
	/// The Event objects are static, one per event for the whole class. Subscription goes through
	/// this instance's AddHandler and RemoveHandler, and FireEvent passes this as the first handler
	/// argument.
	/// </summary>
	private static Event<Action<VirtualQuery<AlbumLite, AlbumBase>, int, IList<VirtualQueryElement<AlbumLite>> >> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___PageEvent = new Event<Action<VirtualQuery<AlbumLite, AlbumBase>, int, IList<VirtualQueryElement<AlbumLite>> >>();
	event Action<VirtualQuery<AlbumLite, AlbumBase>, int, IList<VirtualQueryElement<AlbumLite>> > VirtualQuery<AlbumLite, AlbumBase>.Page
	{
		add
		{
			this.AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___PageEvent, value);
		}
		remove
		{
			this.RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___PageEvent, value);
		}
	}

	private static Event<Action<VirtualQuery<AlbumLite, AlbumBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___ChangedEvent = new Event<Action<VirtualQuery<AlbumLite, AlbumBase>>>();
	event Action<VirtualQuery<AlbumLite, AlbumBase>> VirtualQuery<AlbumLite, AlbumBase>.Changed
	{
		add
		{
			this.AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___ChangedEvent, value);
		}
		remove
		{
			this.RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___ChangedEvent, value);
		}
	}

	private static Event<Action<VirtualQuery<AlbumLite, AlbumBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___DataChangedEvent = new Event<Action<VirtualQuery<AlbumLite, AlbumBase>>>();
	event Action<VirtualQuery<AlbumLite, AlbumBase>> VirtualQuery<AlbumLite, AlbumBase>.DataChanged
	{
		add
		{
			this.AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___DataChangedEvent, value);
		}
		remove
		{
			this.RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___DataChangedEvent, value);
		}
	}

	#region Zalsabex.Broker.Api.IVirtualQuery<Zalsabex.Broker.Api.AlbumLite,Zalsabex.Broker.Api.AlbumBase>
	/// <summary>
	/// Sends the page number to remote method 1209. The encoding runs inside the posted work, and
	/// the reply is wrapped in a Result and posted to clientcx, the context Post hands in, rather
	/// than run on the thread that delivers the reply.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.RetainPage(int pagen, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			RemotingUtils.WriteInteger(pagen, w);
			_cx.CallMethod(_oid, 1209, w.ToArray(), result =>
			{
				// A null callback still makes the remote call, and the reply is then dropped.
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});

		}
		});
	}

	/// <summary>
	/// Same shape as RetainPage, calling remote method 1210.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.ReleasePage(int pagen, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			RemotingUtils.WriteInteger(pagen, w);
			_cx.CallMethod(_oid, 1210, w.ToArray(), result =>
			{
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});

		}
		});
	}

	/// <summary>
	/// Sends an empty payload to method 1211. A successful reply holds one leading integer that is
	/// skipped, then a count and that many objects decoded by GetObject.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.GetSelected(ResultCallback<System.Collections.Generic.IList<AlbumBase>> cb_result)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			_cx.CallMethod(_oid, 1211, w.ToArray(), result =>
			{
			if (result.IsSuccess)
			{
				var r = 0;
				var results = result.Value;
				results.ReadInteger(ref r);
				var _cnt0 = results.ReadInteger(ref r);
				var ret = new List<AlbumBase>(_cnt0);
				for (var _i0 = 0; _i0 < _cnt0; ++_i0)
				{
					var _t0 = ((AlbumBase)_cx.GetObject(results, ref r));
					ret.Add(_t0);
				}

				if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<AlbumBase>>(ret)));
			}
			else
			{
				// On failure the reply body is not read, and the failed result is forwarded as the
				// list result.
				if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<AlbumBase>>(result)));
			}

			});

		}
		});
	}

	/// <summary>
	/// Sends an empty payload to method 1212 and reports only success or failure.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.SelectAll(ResultCallback cb_result)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			_cx.CallMethod(_oid, 1212, w.ToArray(), result =>
			{
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});

		}
		});
	}

	/// <summary>
	/// Sends an empty payload to method 1213 and reports only success or failure.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.SelectNone(ResultCallback cb_result)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			_cx.CallMethod(_oid, 1213, w.ToArray(), result =>
			{
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});

		}
		});
	}

	/// <summary>
	/// Wraps the count and the elements in a length prefix. elements is enumerated twice, once by
	/// Count() and once by foreach, so it must give the same items both times. With two elements
	/// the payload is the prefix, the integer 2, then both objects.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.Select(System.Collections.Generic.IEnumerable<VirtualQueryElement<AlbumLite>> elements, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			var pos_length = w.BeginLengthPrefix();
			RemotingUtils.WriteInteger(elements.Count(), w);
			foreach (var _l3 in elements)
			{
				_cx.PutObject(_l3, w, false);
			}

			w.EndLengthPrefix(pos_length);
			_cx.CallMethod(_oid, 1214, w.ToArray(), result =>
			{
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});

		}
		});
	}

	/// <summary>
	/// Uses the same encoding as Select but calls method 1215.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.Deselect(System.Collections.Generic.IEnumerable<VirtualQueryElement<AlbumLite>> elements, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			var pos_length = w.BeginLengthPrefix();
			RemotingUtils.WriteInteger(elements.Count(), w);
			foreach (var _l3 in elements)
			{
				_cx.PutObject(_l3, w, false);
			}

			w.EndLengthPrefix(pos_length);
			_cx.CallMethod(_oid, 1215, w.ToArray(), result =>
			{
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});

		}
		});
	}

	/// <summary>
	/// The reply is a single integer read from offset 0, with no leading integer skipped as in the
	/// list replies.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.NumericIndexOf(int value, ResultCallback<int> index)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			RemotingUtils.WriteInteger(value, w);
			_cx.CallMethod(_oid, 1216, w.ToArray(), result =>
			{
			if (result.IsSuccess)
			{
				var r = 0;
				var results = result.Value;
				var ret = results.ReadInteger(ref r);
				if (index != null) clientcx.Post(() => index(new Result<int>(ret)));
			}
			else
			{
				if (index != null) clientcx.Post(() => index(new Result<int>(result)));
			}

			});

		}
		});
	}

	/// <summary>
	/// The string comes first and then the mode as an int, and this order is the order the method
	/// 1217 payload carries.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.AlphaIndexOf(string value, AlphaIndexOfMode mode, ResultCallback<int> index)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			RemotingUtils.WriteString(value, w);
			RemotingUtils.WriteInteger((int)(mode), w);
			_cx.CallMethod(_oid, 1217, w.ToArray(), result =>
			{
			if (result.IsSuccess)
			{
				var r = 0;
				var results = result.Value;
				var ret = results.ReadInteger(ref r);
				if (index != null) clientcx.Post(() => index(new Result<int>(ret)));
			}
			else
			{
				if (index != null) clientcx.Post(() => index(new Result<int>(result)));
			}

			});

		}
		});
	}

	/// <summary>
	/// Writes nested length-prefixed lists. For example, [[a,b],[c]] becomes an outer prefix and 2,
	/// then an inner prefix, 2, a, b, then an inner prefix, 1, c, and the outer prefix is closed
	/// last. The reply is decoded like GetSelected's.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.AlphaNavNextChars(System.Collections.Generic.IList<System.Collections.Generic.IList<char>> prefix, ResultCallback<IList<HistogramItem<char>>> chars)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			var pos_length = w.BeginLengthPrefix();
			RemotingUtils.WriteInteger(prefix.Count, w);
			foreach (var _l3 in prefix)
			{
				var pos_length1 = w.BeginLengthPrefix();
				RemotingUtils.WriteInteger(_l3.Count, w);
				foreach (var _l4 in _l3)
				{
					RemotingUtils.WriteChar(_l4, w);
				}

				w.EndLengthPrefix(pos_length1);
			}

			w.EndLengthPrefix(pos_length);
			_cx.CallMethod(_oid, 1218, w.ToArray(), result =>
			{
			if (result.IsSuccess)
			{
				var r = 0;
				var results = result.Value;
				results.ReadInteger(ref r);
				var _cnt5 = results.ReadInteger(ref r);
				var ret = new List<HistogramItem<char>>(_cnt5);
				for (var _i5 = 0; _i5 < _cnt5; ++_i5)
				{
					var _t5 = ((HistogramItem<char>)_cx.GetObject(results, ref r));
					ret.Add(_t5);
				}

				if (chars != null) clientcx.Post(() => chars(new Result<IList<HistogramItem<char>>>(ret)));
			}
			else
			{
				if (chars != null) clientcx.Post(() => chars(new Result<IList<HistogramItem<char>>>(result)));
			}

			});

		}
		});
	}

	/// <summary>
	/// Encodes prefix the same way as AlphaNavNextChars but sends it to method 1219, whose reply is
	/// one integer.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.AlphaNavIndexOf(System.Collections.Generic.IList<System.Collections.Generic.IList<char>> prefix, ResultCallback<int> index)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			var pos_length = w.BeginLengthPrefix();
			RemotingUtils.WriteInteger(prefix.Count, w);
			foreach (var _l3 in prefix)
			{
				var pos_length1 = w.BeginLengthPrefix();
				RemotingUtils.WriteInteger(_l3.Count, w);
				foreach (var _l4 in _l3)
				{
					RemotingUtils.WriteChar(_l4, w);
				}

				w.EndLengthPrefix(pos_length1);
			}

			w.EndLengthPrefix(pos_length);
			_cx.CallMethod(_oid, 1219, w.ToArray(), result =>
			{
			if (result.IsSuccess)
			{
				var r = 0;
				var results = result.Value;
				var ret = results.ReadInteger(ref r);
				if (index != null) clientcx.Post(() => index(new Result<int>(ret)));
			}
			else
			{
				if (index != null) clientcx.Post(() => index(new Result<int>(result)));
			}

			});

		}
		});
	}

	/// <summary>
	/// Writes the element and then the flag, the order method 1220 reads them in.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.SelectToggle(VirtualQueryElement<AlbumLite> api_e, bool isrange, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			_cx.PutObject(api_e, w, false);
			RemotingUtils.WriteBoolean(isrange, w);
			_cx.CallMethod(_oid, 1220, w.ToArray(), result =>
			{
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});

		}
		});
	}

	/// <summary>
	/// Writes api_e1 before api_e2 and then val. Swapping the elements changes which one the remote
	/// side receives first.
	/// </summary>
	void VirtualQuery<AlbumLite, AlbumBase>.SelectRange(VirtualQueryElement<AlbumLite> api_e1, VirtualQueryElement<AlbumLite> api_e2, bool val, ResultCallback cb_result)
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			_cx.PutObject(api_e1, w, false);
			_cx.PutObject(api_e2, w, false);
			RemotingUtils.WriteBoolean(val, w);
			_cx.CallMethod(_oid, 1221, w.ToArray(), result =>
			{
				if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
			});

		}
		});
	}
	/// <summary>
	/// Calls method 1222 with no reply callback, so its outcome is never seen. The cached fields
	/// and event handlers are left as they are.
	/// </summary>
	void System.IDisposable.Dispose()
	{
		Post(clientcx =>
		{
		using (var w = new System.IO.MemoryStream())
		{
			_cx.CallMethod(_oid, 1222, w.ToArray());

		}
		});
	}

	/// <summary>
	/// Returns the value cached by the last Populate through the base Read. It is 0 before any key
	/// with LocalId 1 arrives, and again after an update that omits it.
	/// </summary>
	int VirtualQuery<AlbumLite, AlbumBase>.Count
	{
		get
		{
			return Read(self =>
			{
				return self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___count;
			});

		}
	}

	/// <summary>
	/// Holds 0 until a key with LocalId 2 arrives, and returns to 0 after an update that omits it.
	/// </summary>
	int VirtualQuery<AlbumLite, AlbumBase>.SelectedCount
	{
		get
		{
			return Read(self =>
			{
				return self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___selectedcount;
			});

		}
	}

	/// <summary>
	/// Null until a key with LocalId 3 has been decoded, and null again after an update that omits
	/// it.
	/// </summary>
	DataList<VirtualQuerySection> VirtualQuery<AlbumLite, AlbumBase>.Sections
	{
		get
		{
			return Read(self =>
			{
				return self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___sections;
			});

		}
	}

	#endregion
}
