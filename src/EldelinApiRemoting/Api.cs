/*
 * Connects a virtual query over FolderItem values, and its elements, to an IRemotingContext. Each
 * adapter builds proxies from object ids and fills them from property bytes. It writes a live
 * object as tagged fields ended by tag 0, forwards object events as byte payloads after Bind, and
 * runs numbered method calls. Call reads arguments from the request bytes, calls the asynchronous
 * method, and turns its result into bytes for the callback. Unbind detaches the handlers that Bind
 * attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___Adapter : ITypeAdapter
{
	/// <summary>
	/// Shared context that every member uses to write and read nested objects and to send event
	/// notifications.
	/// </summary>
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___Adapter (IRemotingContext cx)
	{
		_cx = cx;
	}

	/// <summary>
	/// Wraps the given object id in a new proxy tied to the same context, without looking up any
	/// existing instance.
	/// </summary>
	public object Create (long oid)
	{
		return new Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___Proxy(_cx, oid);
	}

	/// <summary>
	/// The cast throws InvalidCastException if obj is not this adapter's proxy type; decoding of
	/// props from r, advancing pos, is left to the proxy.
	/// </summary>
	public void Populate (PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var h = (Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___Proxy) obj;
		h.Populate (props, initial, r, ref pos);
	}

	/// <summary>
	/// Each field is written as a flex-int tag followed by its value, and fields at their default
	/// are skipped. For example, Count 5, SelectedCount 0 and Sections null write tag 1, integer 5,
	/// then the closing tag 0.
	/// </summary>
	public void Serialize (object obj, Stream stream)
	{
		var v = (VirtualQuery<FolderItem, FolderItem>) obj;
		if (v.Count != 0) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteInteger(v.Count, stream);
		}
		if (v.SelectedCount != 0) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteInteger(v.SelectedCount, stream);
		}
		// Casting to object makes this a reference null check, so any == operator defined on the
		// Sections type is not used.
		if ((object) v.Sections != null) {
			RemotingUtils.WriteFlexInt(3, stream);
			_cx.PutObject(v.Sections, stream, false);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	/// <summary>
	/// C# event subscription is additive: calling Bind twice on the same object attaches each
	/// handler twice, so each event would be sent twice until Unbind runs twice.
	/// </summary>
	public void Bind (object obj)
	{
		var v = (VirtualQuery<FolderItem, FolderItem>) obj;
		v.Page += ev_Page;
		v.DataChanged += ev_DataChanged;
	}

	public void Unbind (object obj)
	{
		var v = (VirtualQuery<FolderItem, FolderItem>) obj;
		v.Page -= ev_Page;
		v.DataChanged -= ev_DataChanged;
	}

	/// <summary>
	/// The payload is the page number, then a length-prefixed block of the element count and each
	/// element. For example, page 3 with two elements gives integer 3, the prefix, integer 2, then
	/// both elements.
	/// </summary>
	public void ev_Page (VirtualQuery<FolderItem, FolderItem> arg1, int arg2, IList<VirtualQueryElement<FolderItem>> arg3)
	{
		using(var str = new MemoryStream ()) {
			RemotingUtils.WriteInteger(arg2, str);
			// The returned position is where EndLengthPrefix writes the block length, so
			// EndLengthPrefix must run after the elements are written and before ToArray copies
			// the stream.
			var lengthPos = RemotingUtils.BeginLengthPrefix(str);
			RemotingUtils.WriteInteger(arg3.Count, str);
			foreach (var element in arg3)
				_cx.PutObject (element, str, false);
			RemotingUtils.EndLengthPrefix (str, lengthPos);
			_cx.NotifyEvent(arg1, 230, str.ToArray ());
		}
	}

	/// <summary>
	/// This event carries no data beyond its event id and source object.
	/// </summary>
	public void ev_DataChanged (VirtualQuery<FolderItem, FolderItem> obj)
	{
		_cx.NotifyEvent(obj, 232, RemotingUtils.EmptyBytes);
	}

	/// <summary>
	/// Arguments are read from r in a fixed order, each read moving pos forward. On success, a
	/// method with no return value answers with EmptyBytes and other methods encode their value. On
	/// failure, the failed result is wrapped and passed on.
	/// </summary>
	public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
	{
		var h = (VirtualQuery<FolderItem, FolderItem>) obj;
		switch (methodid) {
		case 1195:
			{
				var page = RemotingUtils.ReadInteger(r, ref pos);
				h.RetainPage(page, result => {
					if (result.IsSuccess) {
						cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1196:
			{
				var page = RemotingUtils.ReadInteger(r, ref pos);
				h.ReleasePage(page, result => {
					if (result.IsSuccess) {
						cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1197:
			{
				// The selected elements are encoded in the same length-prefixed count-then-objects
				// form as the Page event.
				h.GetSelected(result => {
					if (result.IsSuccess) {
						using (var str = new MemoryStream ()) {
							var lengthPos = RemotingUtils.BeginLengthPrefix(str);
							RemotingUtils.WriteInteger(result.Value.Count, str);
							foreach (var id in result.Value)
								_cx.PutObject (id, str, false);
							RemotingUtils.EndLengthPrefix (str, lengthPos);
							cb_result.Invoke(new Result<byte[]>(str.ToArray ()));
						}
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1198:
			{
				h.SelectAll(result => {
					if (result.IsSuccess) {
						cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1199:
			{
				h.SelectNone(result => {
					if (result.IsSuccess) {
						cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1200:
			{
				// The leading integer is read first so that pos lands on the element count. Count
				// elements are then decoded in order with GetObject, and a count of zero gives an
				// empty list.
				var prefix = RemotingUtils.ReadInteger(r, ref pos);
				IEnumerable<VirtualQueryElement<FolderItem>> elements;
				{
					var count = RemotingUtils.ReadInteger(r, ref pos);
					var list = new List<VirtualQueryElement<FolderItem>>();
					for (var i = 0; i < count; i++) {
						VirtualQueryElement<FolderItem> element;
						element = (VirtualQueryElement<FolderItem>) _cx.GetObject(r, ref pos);
						list.Add(element);
					}
					elements = list;
				}
				h.Select(elements, result => {
					if (result.IsSuccess) {
						cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1201:
			{
				var prefix = RemotingUtils.ReadInteger(r, ref pos);
				IEnumerable<VirtualQueryElement<FolderItem>> elements;
				{
					var count = RemotingUtils.ReadInteger(r, ref pos);
					var list = new List<VirtualQueryElement<FolderItem>>();
					for (var i = 0; i < count; i++) {
						VirtualQueryElement<FolderItem> element;
						element = (VirtualQueryElement<FolderItem>) _cx.GetObject(r, ref pos);
						list.Add(element);
					}
					elements = list;
				}
				h.Deselect(elements, result => {
					if (result.IsSuccess) {
						cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1202:
			{
				var index = RemotingUtils.ReadInteger(r, ref pos);
				h.NumericIndexOf(index, result => {
					if (result.IsSuccess) {
						using (var output = new MemoryStream ()) {
							RemotingUtils.WriteInteger (result.Value, output);
							cb_result.Invoke(new Result<byte[]>(output.ToArray ()));
						}
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1203:
			{
				var text = RemotingUtils.ReadString(r, ref pos);
				// The integer is cast straight to AlphaIndexOfMode, so the wire value must match
				// the enum's numeric values; the string comes before it.
				var mode = (AlphaIndexOfMode) RemotingUtils.ReadInteger(r, ref pos);
				h.AlphaIndexOf(text, mode, result => {
					if (result.IsSuccess) {
						using (var output = new MemoryStream ()) {
							RemotingUtils.WriteInteger (result.Value, output);
							cb_result.Invoke(new Result<byte[]>(output.ToArray ()));
						}
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1204:
			{
				// Nested decoding: an outer count, then for each sequence an integer, a char count
				// and the chars. For example, "ab" and "c" are read as count 2, then integer, 2,
				// 'a', 'b', then integer, 1, 'c'.
				var prefix = RemotingUtils.ReadInteger(r, ref pos);
				IList<IList<char>> sequences;
				{
					var count = RemotingUtils.ReadInteger(r, ref pos);
					sequences = new List<IList<char>>();
					for (var i = 0; i < count; i++) {
						RemotingUtils.ReadInteger(r, ref pos);
						IList<char> chars;
						{
							var charCount = RemotingUtils.ReadInteger(r, ref pos);
							chars = new List<char>();
							for (var j = 0; j < charCount; j++) {
								var c = RemotingUtils.ReadChar(r, ref pos);
								chars.Add(c);
							}
						}
						sequences.Add(chars);
					}
				}
				h.AlphaNavNextChars(sequences, result => {
					if (result.IsSuccess) {
						using (var output = new MemoryStream ()) {
							var lengthPos = RemotingUtils.BeginLengthPrefix(output);
							RemotingUtils.WriteInteger(result.Value.Count, output);
							foreach (var item in result.Value)
								_cx.PutObject (item, output, false);
							// The length is patched in only after every item is written, so the
							// prefix covers the count and all items.
							RemotingUtils.EndLengthPrefix (output, lengthPos);
							cb_result.Invoke(new Result<byte[]>(output.ToArray ()));
						}
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1205:
			{
				var prefix = RemotingUtils.ReadInteger(r, ref pos);
				IList<IList<char>> sequences;
				{
					var count = RemotingUtils.ReadInteger(r, ref pos);
					sequences = new List<IList<char>>();
					for (var i = 0; i < count; i++) {
						RemotingUtils.ReadInteger(r, ref pos);
						IList<char> chars;
						{
							var charCount = RemotingUtils.ReadInteger(r, ref pos);
							chars = new List<char>();
							for (var j = 0; j < charCount; j++) {
								var c = RemotingUtils.ReadChar(r, ref pos);
								chars.Add(c);
							}
						}
						sequences.Add(chars);
					}
				}
				h.AlphaNavIndexOf(sequences, result => {
					if (result.IsSuccess) {
						using (var output = new MemoryStream ()) {
							RemotingUtils.WriteInteger (result.Value, output);
							cb_result.Invoke(new Result<byte[]>(output.ToArray ()));
						}
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1206:
			{
				// The element object must come before the boolean in the request, because the
				// reads follow that order.
				var element = (VirtualQueryElement<FolderItem>) _cx.GetObject(r, ref pos);
				var selected = RemotingUtils.ReadBoolean(r, ref pos);
				h.SelectToggle(element, selected, result => {
					if (result.IsSuccess) {
						cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1207:
			{
				// The wire order is from, to, then the selected flag.
				var from = (VirtualQueryElement<FolderItem>) _cx.GetObject(r, ref pos);
				var to = (VirtualQueryElement<FolderItem>) _cx.GetObject(r, ref pos);
				var selected = RemotingUtils.ReadBoolean(r, ref pos);
				h.SelectRange(from, to, selected, result => {
					if (result.IsSuccess) {
						cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
					} else {
						cb_result.Invoke(new Result<byte[]>(result));
					}
				});
			}
			break;
		case 1208:
			{
				((IDisposable) h).Dispose();
			}
			break;
		default:
			// Any id not handled above ends here, so the request fails with this exception.
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
/// <summary>
/// Adapter for single query elements. It forwards no events and exposes no remote methods, so it
/// only creates proxies and writes element state.
/// </summary>
public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Adapter (IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create (long oid)
	{
		return new Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Proxy(_cx, oid);
	}

	public void Populate (PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var h = (Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_FolderItem___Proxy) obj;
		h.Populate (props, initial, r, ref pos);
	}

	public void Serialize (object obj, Stream stream)
	{
		var v = (VirtualQueryElement<FolderItem>) obj;
		// IsSelected is written only when true, under tag 1, so a false value is sent by leaving
		// the field out.
		if (v.IsSelected) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteBoolean(v.IsSelected, stream);
		}
		// Data goes under tag 2 only when non-null. For example, an unselected element with data
		// writes tag 2, the data object, then tag 0.
		if ((object) v.Data != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			_cx.PutObject(v.Data, stream, false);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	/// <summary>
	/// Nothing to attach, because element events are not forwarded.
	/// </summary>
	public void Bind (object obj)
	{
	}

	public void Unbind (object obj)
	{
	}

	public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
	{
		// The cast runs before the switch, so an object of the wrong type throws
		// InvalidCastException before any method id is checked.
		var h = (VirtualQueryElement<FolderItem>) obj;
		switch (methodid) {
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
