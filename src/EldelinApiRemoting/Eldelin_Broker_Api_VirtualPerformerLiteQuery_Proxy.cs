/*
 * Client-side proxy for one remote query object, named by an object id inside a remoting context.
 * It keeps a local cache of the remote object's properties: Populate decodes them from a byte
 * buffer, and the explicit getters return them through Read. Notifications that arrive through
 * NotifyEvent are decoded and raised on Event objects, which are static and so shared by every
 * instance of this class. Each interface method posts a closure that builds an argument buffer
 * with RemotingUtils and calls _cx.CallMethod with a numeric method id. The reply is decoded, and
 * the caller's callback is then posted to the ClientContext that Post supplied.
 */
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy : SharedObject<Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy, RemotingThread>, IReferenceTypeProxy, VirtualPerformerLiteQuery, VirtualQuery<PerformerLite, PerformerBase>, IDisposable
{
	/// <summary>
	/// Remoting context that carries every call, encodes and decodes object references, and is
	/// exposed through IReferenceTypeProxy.Context.
	/// </summary>
	private readonly IRemotingContext _cx;
	/// <summary>
	/// Id of the remote object; it is the first argument of every _cx.CallMethod call in this
	/// class.
	/// </summary>
	private readonly long _oid;
	/// <summary>
	/// Static, so every proxy instance of this class adds handlers to and fires this same Event
	/// object; the Changed and DataChanged events below are static in the same way.
	/// </summary>
	private static Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>, int, System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___PageEvent = new Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>, int, System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>>>>();
	private static Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___ChangedEvent = new Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>>>();
	private static Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___DataChangedEvent = new Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>>>();
	/// <summary>
	/// Cached property values: Populate writes them, Reset restores their defaults, and the getters
	/// at the end of the class return them through Read.
	/// </summary>
	private bool _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncontainslibraryitems;
	private bool _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionsupportsexport;
	private bool _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionsupportscomposerexport;
	private int _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionaddablelistenlateritemscount;
	private int _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionremovablelistenlateritemscount;
	private int _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioneditablecount;
	private int _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionexportablecount;
	private int _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncomposerexportablecount;
	private int _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisfavoritecount;
	private int _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisbannedcount;
	private int _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisidentifiedcount;
	private DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionperformertags;
	private DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncomposertags;
	private int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___count;
	private int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___selectedcount;
	private DataList<VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___sections;
	/// <summary>
	/// Only builds the proxy with its context and id; the cached properties keep their type
	/// defaults until Populate is called.
	/// </summary>
	internal Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	protected override Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy Copy()
	{
		// MemberwiseClone is shallow, so the copy and the original share the same DataList
		// references and the same context, while the bool and int caches are copied by value.
		Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy obj = (Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy)MemberwiseClone();
		return obj;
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
	/// Called by Populate before an update so that any property missing from the update buffer
	/// reads as false, 0 or null instead of keeping its previous value.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncontainslibraryitems = false;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionsupportsexport = false;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionsupportscomposerexport = false;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionaddablelistenlateritemscount = 0;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionremovablelistenlateritemscount = 0;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioneditablecount = 0;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionexportablecount = 0;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncomposerexportablecount = 0;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisfavoritecount = 0;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisbannedcount = 0;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisidentifiedcount = 0;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionperformertags = null;
		_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncomposertags = null;
		_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___count = 0;
		_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___selectedcount = 0;
		_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___sections = null;
	}
	/// <summary>
	/// Decodes a property set from r, starting at pos and moving it forward. Each entry is a
	/// flex-int index into props followed by a value, and an index of 0 ends the list. For example,
	/// if props[2].LocalId is 14, the bytes for flex 2, integer 40 and flex 0 set the cached Count
	/// to 40 and stop. An initial call only fills the fields; any later call clears everything
	/// first and raises Changed at the end.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial)
		{
			// On updates only: the barrier call is made first and Reset runs after it, so the
			// fields are cleared before the new values are read.
			WriteBarrier(false);
			Reset();
		}
		int num;
		// Stops at index 0, so 0 can never be a real property index in props.
		while ((num = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			// props maps the index read from the wire to a mapping; LocalId, not the wire index,
			// picks the field.
			PropertyMapping propertyMapping = props[num];
			switch (propertyMapping.LocalId)
			{
			// Cases 1 to 13 fill the VirtualPerformerLiteQuery properties and cases 14 to 16 fill
			// the VirtualQuery properties, in the same order as the fields are declared.
			case 1:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncontainslibraryitems = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 2:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionsupportsexport = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 3:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionsupportscomposerexport = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 4:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionaddablelistenlateritemscount = RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 5:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionremovablelistenlateritemscount = RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 6:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioneditablecount = RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 7:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionexportablecount = RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 8:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncomposerexportablecount = RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 9:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisfavoritecount = RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 10:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisbannedcount = RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 11:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisidentifiedcount = RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 12:
				// Object-valued properties are decoded by the context and then cast, so a value of
				// another type would throw InvalidCastException here.
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionperformertags = (DataList<HistogramItem<TagLite>>)_cx.GetObject(r, ref pos);
				break;
			case 13:
				_backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncomposertags = (DataList<HistogramItem<TagLite>>)_cx.GetObject(r, ref pos);
				break;
			case 14:
				_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___count = RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 15:
				_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___selectedcount = RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 16:
				_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___sections = (DataList<VirtualQuerySection>)_cx.GetObject(r, ref pos);
				break;
			default:
				// A LocalId this proxy has no field for is stepped over by its mapping, so pos
				// stays lined up with the next entry.
				propertyMapping.Skip(r, ref pos);
				break;
			}
		}
		if (!initial)
		{
			// Raised only after every entry has been read, so handlers see the complete updated
			// set rather than a half-applied one.
			FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___ChangedEvent, delegate(Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>> h)
			{
				h(this);
			});
		}
	}
	/// <summary>
	/// Decodes one pushed notification from r at pos and raises the matching event; eid chooses how
	/// the rest of the buffer is read.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch (eid)
		{
		// Page notification: the first integer becomes the event's int argument, the second is
		// read and thrown away, and the third is how many elements follow.
		case 180:
		{
			int arg_arg = RemotingUtils.ReadInteger(r, ref pos);
			RemotingUtils.ReadInteger(r, ref pos);
			int num = RemotingUtils.ReadInteger(r, ref pos);
			// The list is sized from the decoded count; each element is decoded by the context and
			// cast to VirtualQueryElement<PerformerLite>.
			List<VirtualQueryElement<PerformerLite>> arg_arg2 = new List<VirtualQueryElement<PerformerLite>>(num);
			for (int i = 0; i < num; i++)
			{
				VirtualQueryElement<PerformerLite> virtualQueryElement = (VirtualQueryElement<PerformerLite>)_cx.GetObject(r, ref pos);

				arg_arg2.Add(virtualQueryElement);
			}

			// The handler receives this proxy, the int read first and the decoded list, in that
			// order.
			FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___PageEvent, delegate(Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>, int, IList<VirtualQueryElement<PerformerLite>>> h)
			{
				h(this, arg_arg, arg_arg2);
			});
			break;
		}
		// DataChanged carries no payload, so nothing further is read from r.
		case 182:
			FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___DataChangedEvent, delegate(Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>> h)
			{
				h(this);
			});
			break;
		default:
			// Any other id throws, and pos is left just where it was when the call began.
			throw new MissingEventException("unknown event id: " + eid);
		}
	}
	/// <summary>
	/// The add and remove accessors for Page, Changed and DataChanged forward to the matching
	/// static Event through AddHandler and RemoveHandler; the events are raised only from Populate
	/// and NotifyEvent.
	/// </summary>
	event Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>, int, System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>>> VirtualQuery<PerformerLite, PerformerBase>.Page
	{
		add
		{
			AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___PageEvent, value);
		}
		remove
		{
			RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___PageEvent, value);
		}
	}
	event Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>> VirtualQuery<PerformerLite, PerformerBase>.Changed
	{
		add
		{
			AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___ChangedEvent, value);
		}
		remove
		{
			RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___ChangedEvent, value);
		}
	}
	event Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>> VirtualQuery<PerformerLite, PerformerBase>.DataChanged
	{
		add
		{
			AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___DataChangedEvent, value);
		}
		remove
		{
			RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___DataChangedEvent, value);
		}
	}
	/// <summary>
	/// Sends the integer pagen as the only argument under method id 943. The reply is only turned
	/// into a plain Result, success or failure; its bytes are not read.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.RetainPage(int pagen, ResultCallback cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				RemotingUtils.WriteInteger(pagen, memoryStream);
				// The reply callback does not run cb_result directly; it posts it to clientcx, and
				// a null cb_result means nothing is posted.
				_cx.CallMethod(_oid, 943, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (cb_result != null)
					{
						clientcx.Post(delegate
						{
							cb_result(new Result((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// Same layout as RetainPage, but sent under method id 944.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.ReleasePage(int pagen, ResultCallback cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				RemotingUtils.WriteInteger(pagen, memoryStream);
				_cx.CallMethod(_oid, 944, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (cb_result != null)
					{
						clientcx.Post(delegate
						{
							cb_result(new Result((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// The call has no arguments. On success the reply starts with an integer that is skipped, then
	/// an element count, then that many objects, each decoded by the context and cast to
	/// PerformerBase.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.GetSelected(ResultCallback<IList<PerformerBase>> cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				_cx.CallMethod(_oid, 945, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					// The reply is decoded whenever the call succeeds, even when cb_result is
					// null, so any decoding or cast error is raised inside the reply callback.
					if (result.IsSuccess)
					{
						int r = 0;
						byte[] value = result.Value;
						RemotingUtils.ReadInteger(value, ref r);
						int num = RemotingUtils.ReadInteger(value, ref r);
						IList<PerformerBase> ret = new List<PerformerBase>(num);
						for (int i = 0; i < num; i++)
						{
							PerformerBase performerBase = (PerformerBase)_cx.GetObject(value, ref r);

							ret.Add(performerBase);
						}

						if (cb_result != null)
						{
							clientcx.Post(delegate
							{
								cb_result(new Result<IList<PerformerBase>>(ret));
							});
						}
					}
					else if (cb_result != null)
					{
						// On failure, the untyped Result is wrapped in a typed Result so the
						// callback still gets the failure.
						clientcx.Post(delegate
						{
							cb_result(new Result<IList<PerformerBase>>((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// Sent with an empty argument buffer under method id 946, and the reply becomes a plain
	/// Result.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.SelectAll(ResultCallback cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				_cx.CallMethod(_oid, 946, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (cb_result != null)
					{
						clientcx.Post(delegate
						{
							cb_result(new Result((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// Same as SelectAll, but sent under method id 947.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.SelectNone(ResultCallback cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				_cx.CallMethod(_oid, 947, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (cb_result != null)
					{
						clientcx.Post(delegate
						{
							cb_result(new Result((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// The buffer holds a length prefix around an element count and the elements. elements is
	/// walked twice, once by Count() and once by foreach, so it must give the same sequence both
	/// times or the count will not match the elements written.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.Select(IEnumerable<VirtualQueryElement<PerformerLite>> elements, ResultCallback cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				// BeginLengthPrefix returns a position that EndLengthPrefix needs later to close
				// the same prefix, so the two calls must stay paired around the list.
				int outer_pos = RemotingUtils.BeginLengthPrefix(memoryStream);
				RemotingUtils.WriteInteger(elements.Count(), memoryStream);
				foreach (VirtualQueryElement<PerformerLite> item in elements)
				{
					// Not inline: each element goes by its type's strategy (a value in full, a reference by
					// its object id).
					_cx.PutObject(item, memoryStream, false);
				}

				RemotingUtils.EndLengthPrefix(memoryStream, outer_pos);
				_cx.CallMethod(_oid, 948, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (cb_result != null)
					{
						clientcx.Post(delegate
						{
							cb_result(new Result((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// Same encoding as Select, but sent under method id 949.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.Deselect(IEnumerable<VirtualQueryElement<PerformerLite>> elements, ResultCallback cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				int outer_pos = RemotingUtils.BeginLengthPrefix(memoryStream);
				RemotingUtils.WriteInteger(elements.Count(), memoryStream);
				foreach (VirtualQueryElement<PerformerLite> item in elements)
				{
					_cx.PutObject(item, memoryStream, false);
				}

				RemotingUtils.EndLengthPrefix(memoryStream, outer_pos);
				_cx.CallMethod(_oid, 949, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (cb_result != null)
					{
						clientcx.Post(delegate
						{
							cb_result(new Result((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// Sends one integer under method id 950; on success the reply is a single integer, which is
	/// handed to the index callback.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.NumericIndexOf(int value, ResultCallback<int> index)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				RemotingUtils.WriteInteger(value, memoryStream);
				_cx.CallMethod(_oid, 950, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int r = 0;
						byte[] value2 = result.Value;
						int num = RemotingUtils.ReadInteger(value2, ref r);
						if (index != null)
						{
							clientcx.Post(delegate
							{
								index(new Result<int>(num));
							});
						}
					}
					else if (index != null)
					{
						clientcx.Post(delegate
						{
							index(new Result<int>((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// Arguments are written in a fixed order: the string first, then the enum mode as its int
	/// value. The reply is one integer.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.AlphaIndexOf(string value, AlphaIndexOfMode mode, ResultCallback<int> index)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				RemotingUtils.WriteString(value, memoryStream);
				RemotingUtils.WriteInteger((int)mode, memoryStream);
				_cx.CallMethod(_oid, 951, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int r = 0;
						byte[] value2 = result.Value;
						int num = RemotingUtils.ReadInteger(value2, ref r);
						if (index != null)
						{
							clientcx.Post(delegate
							{
								index(new Result<int>(num));
							});
						}
					}
					else if (index != null)
					{
						clientcx.Post(delegate
						{
							index(new Result<int>((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// Encodes prefix as a list of lists, each inside its own length prefix. For example,
	/// [[a,b],[c]] is written as outer prefix, count 2, inner prefix, count 2, 'a', 'b', inner end,
	/// inner prefix, count 1, 'c', inner end, outer end.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.AlphaNavNextChars(IList<IList<char>> prefix, ResultCallback<IList<HistogramItem<char>>> chars)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				int outer_pos = RemotingUtils.BeginLengthPrefix(memoryStream);
				RemotingUtils.WriteInteger(prefix.Count, memoryStream);
				foreach (IList<char> item in prefix)
				{
					// The inner prefix must be closed before the next inner list begins, so the
					// prefixes nest properly inside the outer one.
					int outer_pos2 = RemotingUtils.BeginLengthPrefix(memoryStream);
					RemotingUtils.WriteInteger(item.Count, memoryStream);
					foreach (char item2 in item)
					{
						RemotingUtils.WriteChar(item2, memoryStream);
					}

					RemotingUtils.EndLengthPrefix(memoryStream, outer_pos2);
				}

				RemotingUtils.EndLengthPrefix(memoryStream, outer_pos);
				_cx.CallMethod(_oid, 952, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					// The reply is decoded like the one in GetSelected: an integer that is
					// skipped, a count, then HistogramItem<char> objects decoded by the context.
					if (result.IsSuccess)
					{
						int r = 0;
						byte[] value = result.Value;
						RemotingUtils.ReadInteger(value, ref r);
						int num = RemotingUtils.ReadInteger(value, ref r);
						IList<HistogramItem<char>> ret = new List<HistogramItem<char>>(num);
						for (int i = 0; i < num; i++)
						{
							HistogramItem<char> histogramItem = (HistogramItem<char>)_cx.GetObject(value, ref r);

							ret.Add(histogramItem);
						}

						if (chars != null)
						{
							clientcx.Post(delegate
							{
								chars(new Result<IList<HistogramItem<char>>>(ret));
							});
						}
					}
					else if (chars != null)
					{
						clientcx.Post(delegate
						{
							chars(new Result<IList<HistogramItem<char>>>((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// Encodes prefix exactly as AlphaNavNextChars does, but under method id 953, and the reply is
	/// one integer instead of a list.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.AlphaNavIndexOf(IList<IList<char>> prefix, ResultCallback<int> index)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				int outer_pos = RemotingUtils.BeginLengthPrefix(memoryStream);
				RemotingUtils.WriteInteger(prefix.Count, memoryStream);
				foreach (IList<char> item in prefix)
				{
					int outer_pos2 = RemotingUtils.BeginLengthPrefix(memoryStream);
					RemotingUtils.WriteInteger(item.Count, memoryStream);
					foreach (char item2 in item)
					{
						RemotingUtils.WriteChar(item2, memoryStream);
					}

					RemotingUtils.EndLengthPrefix(memoryStream, outer_pos2);
				}

				RemotingUtils.EndLengthPrefix(memoryStream, outer_pos);
				_cx.CallMethod(_oid, 953, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (result.IsSuccess)
					{
						int r = 0;
						byte[] value = result.Value;
						int num = RemotingUtils.ReadInteger(value, ref r);
						if (index != null)
						{
							clientcx.Post(delegate
							{
								index(new Result<int>(num));
							});
						}
					}
					else if (index != null)
					{
						clientcx.Post(delegate
						{
							index(new Result<int>((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// Writes the element through the context, then the isrange flag, and sends them under method
	/// id 954.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.SelectToggle(VirtualQueryElement<PerformerLite> api_e, bool isrange, ResultCallback cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				_cx.PutObject(api_e, memoryStream, false);
				RemotingUtils.WriteBoolean(isrange, memoryStream);
				_cx.CallMethod(_oid, 954, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (cb_result != null)
					{
						clientcx.Post(delegate
						{
							cb_result(new Result((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// The two elements are written in argument order, then the bool, so swapping api_e1 and api_e2
	/// changes what is sent. The method id is 955.
	/// </summary>
	void VirtualQuery<PerformerLite, PerformerBase>.SelectRange(VirtualQueryElement<PerformerLite> api_e1, VirtualQueryElement<PerformerLite> api_e2, bool val, ResultCallback cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				_cx.PutObject(api_e1, memoryStream, false);
				_cx.PutObject(api_e2, memoryStream, false);
				RemotingUtils.WriteBoolean(val, memoryStream);
				_cx.CallMethod(_oid, 955, memoryStream.ToArray(), delegate(Result<byte[]> result)
				{
					if (cb_result != null)
					{
						clientcx.Post(delegate
						{
							cb_result(new Result((Result)result));
						});
					}
				});
			}
		});
	}
	/// <summary>
	/// Posts a call under method id 956 with an empty buffer and no reply callback. It does not
	/// wait, and it does not clear the local cache or any event handlers.
	/// </summary>
	void IDisposable.Dispose()
	{
		Post(delegate(ClientContext clientcx)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				_cx.CallMethod(_oid, 956, memoryStream.ToArray());
			}
		});
	}
	/// <summary>
	/// Each getter below returns the value stored by the last Populate, or the type default before
	/// the first one. Read supplies the instance, so the lambda reads from its self parameter and
	/// never from this.
	/// </summary>
	bool VirtualPerformerLiteQuery.SelectionContainsLibraryItems
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncontainslibraryitems);
		}
	}
	bool VirtualPerformerLiteQuery.SelectionSupportsExport
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionsupportsexport);
		}
	}
	bool VirtualPerformerLiteQuery.SelectionSupportsComposerExport
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionsupportscomposerexport);
		}
	}
	int VirtualPerformerLiteQuery.SelectionAddableListenLaterItemsCount
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionaddablelistenlateritemscount);
		}
	}
	int VirtualPerformerLiteQuery.SelectionRemovableListenLaterItemsCount
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionremovablelistenlateritemscount);
		}
	}
	int VirtualPerformerLiteQuery.SelectionEditableCount
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioneditablecount);
		}
	}
	int VirtualPerformerLiteQuery.SelectionExportableCount
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionexportablecount);
		}
	}
	int VirtualPerformerLiteQuery.SelectionComposerExportableCount
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncomposerexportablecount);
		}
	}
	int VirtualPerformerLiteQuery.SelectionIsFavoriteCount
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisfavoritecount);
		}
	}
	int VirtualPerformerLiteQuery.SelectionIsBannedCount
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisbannedcount);
		}
	}
	int VirtualPerformerLiteQuery.SelectionIsIdentifiedCount
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionisidentifiedcount);
		}
	}
	/// <summary>
	/// May return null: Reset sets this list to null, and Populate sets it again only when the
	/// update includes this property.
	/// </summary>
	DataList<HistogramItem<TagLite>> VirtualPerformerLiteQuery.SelectionPerformerTags
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectionperformertags);
		}
	}
	DataList<HistogramItem<TagLite>> VirtualPerformerLiteQuery.SelectionComposerTags
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualPerformerLiteQuery_selectioncomposertags);
		}
	}
	/// <summary>
	/// A cached value; it changes only when Populate runs, not when the select or navigation calls
	/// finish.
	/// </summary>
	int VirtualQuery<PerformerLite, PerformerBase>.Count
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___count);
		}
	}
	int VirtualQuery<PerformerLite, PerformerBase>.SelectedCount
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___selectedcount);
		}
	}
	/// <summary>
	/// Null until a Populate call carries the property with LocalId 16, and null again after any
	/// update that leaves it out.
	/// </summary>
	DataList<VirtualQuerySection> VirtualQuery<PerformerLite, PerformerBase>.Sections
	{
		get
		{
			return Read((Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___sections);
		}
	}
}
