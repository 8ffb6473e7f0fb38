/*
 * Bridges a VirtualHistoryPlayQuery to a remoting context: it builds proxies for remote object
 * ids, writes the query's state as tagged fields, forwards its Page and DataChanged events as
 * encoded notifications, and decodes incoming method calls into calls on the query. Bind and
 * Unbind attach and detach the event handlers, and both handlers hand their work to
 * _cx.DispatchEvent. Call reads arguments from r starting at pos. It then passes a callback to the
 * query that converts the query's Result into a Result<byte[]> for cb_result.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex;
using Eldelin.Broker.Api;

public class Zalsabex_Broker_Api_VirtualHistoryPlayQuery_Adapter : ITypeAdapter
{
	/// <summary>
	/// Shared by every method here for object encoding, decoding, event dispatch and proxy
	/// creation.
	/// </summary>
	readonly IRemotingContext _cx;

	public Zalsabex_Broker_Api_VirtualHistoryPlayQuery_Adapter (IRemotingContext cx)
	{
		_cx = cx;
	}		

	/// <summary>
	/// Clamps an element count read from r to the bytes left after pos and to at least zero, so a
	/// bogus count cannot pre-size a list far past the buffer. For example, count 1000 with
	/// r.Length 50 and pos 10 gives 40, and count -3 gives 0. The list can still grow past this
	/// capacity if more elements are actually decoded.
	/// </summary>
	static int InitialCapacity (int count, byte[] r, int pos)
	{
		return Math.Max (0, Math.Min (count, r.Length - pos));
	}

	public object Create (Int64 oid)
	{
		return new Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy (_cx, oid);
	}		

	/// <summary>
	/// The cast assumes obj came from Create; any other type throws InvalidCastException.
	/// </summary>
	public void Populate (PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var helper = (Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy)obj;
		helper.Populate (props, initial, r, ref pos);
	}		

	/// <summary>
	/// Each field is written as a tag from 1 to 17, in ascending order, followed by its value, and
	/// the record ends with tag 0. A field still at its default (false, 0 or null) writes neither
	/// tag nor value, so an all-default query produces only the terminating 0.
	/// </summary>
	public void Serialize (object obj, Stream stream)
	{
		var helper = (VirtualHistoryPlayQuery)obj;
		if (helper.SelectionContainsLibraryItems) {
			RemotingUtils.WriteFlexInt (1, stream);
			RemotingUtils.WriteBoolean (helper.SelectionContainsLibraryItems, stream);
		}
		if (helper.SelectionContainsLocalItems) {
			RemotingUtils.WriteFlexInt (2, stream);
			RemotingUtils.WriteBoolean (helper.SelectionContainsLocalItems, stream);
		}
		if (helper.SelectionSupportsExport) {
			RemotingUtils.WriteFlexInt (3, stream);
			RemotingUtils.WriteBoolean (helper.SelectionSupportsExport, stream);
		}
		if (helper.SelectionSupportsAddToLibrary) {
			RemotingUtils.WriteFlexInt (4, stream);
			RemotingUtils.WriteBoolean (helper.SelectionSupportsAddToLibrary, stream);
		}
		if (helper.SelectionEditableCount != 0) {
			RemotingUtils.WriteFlexInt (5, stream);
			RemotingUtils.WriteInteger (helper.SelectionEditableCount, stream);
		}
		if (helper.SelectionExportableCount != 0) {
			RemotingUtils.WriteFlexInt (6, stream);
			RemotingUtils.WriteInteger (helper.SelectionExportableCount, stream);
		}
		if (helper.SelectionIsFavoriteCount != 0) {
			RemotingUtils.WriteFlexInt (7, stream);
			RemotingUtils.WriteInteger (helper.SelectionIsFavoriteCount, stream);
		}
		if (helper.SelectionIsBannedCount != 0) {
			RemotingUtils.WriteFlexInt (8, stream);
			RemotingUtils.WriteInteger (helper.SelectionIsBannedCount, stream);
		}
		if (helper.SelectionIsHiddenCount != 0) {
			RemotingUtils.WriteFlexInt (9, stream);
			RemotingUtils.WriteInteger (helper.SelectionIsHiddenCount, stream);
		}
		if (helper.SelectionNotIsHiddenCount != 0) {
			RemotingUtils.WriteFlexInt (10, stream);
			RemotingUtils.WriteInteger (helper.SelectionNotIsHiddenCount, stream);
		}
		if (helper.SelectionIsAllTidal) {
			RemotingUtils.WriteFlexInt (11, stream);
			RemotingUtils.WriteBoolean (helper.SelectionIsAllTidal, stream);
		}
		if (helper.SelectionIsAllQobuz) {
			RemotingUtils.WriteFlexInt (12, stream);
			RemotingUtils.WriteBoolean (helper.SelectionIsAllQobuz, stream);
		}
		if (helper.SelectionIsAllKKBox) {
			RemotingUtils.WriteFlexInt (13, stream);
			RemotingUtils.WriteBoolean (helper.SelectionIsAllKKBox, stream);
		}
		// Reference-typed fields go through _cx.PutObject rather than a primitive writer.
		if (helper.SelectionTags != null) {
			RemotingUtils.WriteFlexInt (14, stream);
			_cx.PutObject (helper.SelectionTags, stream, false);
		}
		if (helper.Count != 0) {
			RemotingUtils.WriteFlexInt (15, stream);
			RemotingUtils.WriteInteger (helper.Count, stream);
		}
		if (helper.SelectedCount != 0) {
			RemotingUtils.WriteFlexInt (16, stream);
			RemotingUtils.WriteInteger (helper.SelectedCount, stream);
		}
		if (helper.Sections != null) {
			RemotingUtils.WriteFlexInt (17, stream);
			_cx.PutObject (helper.Sections, stream, false);
		}
		RemotingUtils.WriteFlexInt (0, stream);
	}		

	/// <summary>
	/// C# events keep duplicate subscriptions, so binding the same object twice makes each event
	/// notify twice; each Bind needs a matching Unbind.
	/// </summary>
	public void Bind (object obj)
	{
		var helper = (VirtualHistoryPlayQuery)obj;
		helper.Page += ev_Page;
		helper.DataChanged += ev_DataChanged;
	}		

	public void Unbind (object obj)
	{
		var helper = (VirtualHistoryPlayQuery)obj;
		helper.Page -= ev_Page;
		helper.DataChanged -= ev_DataChanged;
	}					

	/// <summary>
	/// The encoding runs inside the closure passed to DispatchEvent, so arg3 is enumerated whenever
	/// the dispatcher runs it, not necessarily at the moment the event fires.
	/// </summary>
	public void ev_Page (VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase> arg1, int arg2, IList<VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>> arg3)
	{
		_cx.DispatchEvent ( () => {
			using (var stream = new MemoryStream ()) {
				// The page index is written before the length-prefixed block, and the block holds
				// the element count followed by each element.
				RemotingUtils.WriteInteger (arg2, stream);
				var pos = RemotingUtils.BeginLengthPrefix (stream);
				RemotingUtils.WriteInteger (arg3.Count, stream);
				foreach (var x in arg3) {
					_cx.PutObject (x, stream, false);
				}
				// The position returned by BeginLengthPrefix must be passed back here, and only
				// after every element is written.
				RemotingUtils.EndLengthPrefix (stream, pos);
				_cx.NotifyEvent (arg1, 162, stream.ToArray ());
			}
		});
	}		

	public void ev_DataChanged (VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase> obj)
	{
		_cx.DispatchEvent ( () => {
			// This notification carries no payload beyond the event id.
			_cx.NotifyEvent (obj, 164, RemotingUtils.EmptyBytes);
		});
	}		

	/// <summary>
	/// Every case that calls the query answers asynchronously through cb_result from the query's
	/// own callback. Success yields either EmptyBytes or the encoded return value, and failure
	/// wraps the failed Result unchanged.
	/// </summary>
	public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
	{
		var h = ((VirtualHistoryPlayQuery)obj);
		
		// Only the low 16 bits pick the method: 0x10377 masks to 0x377, which is 887, the same as
		// plain 887.
		switch (methodid & 0xffff) {
			case 887:
			{
				var p_index = RemotingUtils.ReadInteger (r, ref pos);
				h.RetainPage (p_index, (Result result) => {
					if (result.IsSuccess) {
						cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 888:
			{
				var p_index = RemotingUtils.ReadInteger (r, ref pos);
				h.ReleasePage (p_index, (Result result) => {
					if (result.IsSuccess) {
						cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 889:
			{
				// The selected items are encoded the same way as a page: a length-prefixed block
				// holding the count and then each object.
				h.GetSelected ( (Result<IList<HistoryPlayBase>> result) => {
					if (result.IsSuccess) {
						using (var stream1 = new MemoryStream ()) {
							var pos1 = RemotingUtils.BeginLengthPrefix (stream1);
							RemotingUtils.WriteInteger (result.Value.Count, stream1);
							foreach (var x in result.Value) {
								_cx.PutObject (x, stream1, false);
							}
							RemotingUtils.EndLengthPrefix (stream1, pos1);
							cb_result (new Result<byte[]> (stream1.ToArray ()));
						}
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 890:
			{
				h.SelectAll ( (Result result) => {
					if (result.IsSuccess) {
						cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 891:
			{
				h.SelectNone ( (Result result) => {
					if (result.IsSuccess) {
						cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 892:
			{
				// Two integers precede the elements, and the second one is the element count that
				// drives the loop.
				var pos1 = RemotingUtils.ReadInteger (r, ref pos);
				var p_items = RemotingUtils.ReadInteger (r, ref pos);
				var p_items1 = new List<VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>> (InitialCapacity (p_items, r, pos));
				for (var i1 = 0; i1 < p_items; i1++) { 
					var x = (VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>) _cx.GetObject(r, ref pos);
					// Null elements are dropped, so p_items1 can end up shorter than p_items.
					if (x != null) p_items1.Add ((VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>)x);
				}
				h.Select (p_items1, (Result result) => {
					if (result.IsSuccess) {
						cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 893:
			{
				// The layout matches case 892: two integers, the count second, then the objects,
				// with nulls skipped.
				var pos1 = RemotingUtils.ReadInteger (r, ref pos);
				var p_items = RemotingUtils.ReadInteger (r, ref pos);
				var p_items1 = new List<VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>> (InitialCapacity (p_items, r, pos));
				for (var i1 = 0; i1 < p_items; i1++) { 
					var x = (VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>) _cx.GetObject(r, ref pos);
					if (x != null) p_items1.Add ((VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>)x);
				}
				h.Deselect (p_items1, (Result result) => {
					if (result.IsSuccess) {
						cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 894:
			{
				// The integer result is written bare, with no length prefix, unlike the list
				// results.
				var p_value = RemotingUtils.ReadInteger (r, ref pos);
				h.NumericIndexOf (p_value, (Result<int> result) => {
					if (result.IsSuccess) {
						using (var stream1 = new MemoryStream ()) {
							RemotingUtils.WriteInteger (result.Value, stream1);
							cb_result (new Result<byte[]> (stream1.ToArray ()));
						}
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 895:
			{
				var p_term = RemotingUtils.ReadString (r, ref pos);
				// The integer is cast to AlphaIndexOfMode without a range check, so an undefined
				// value reaches AlphaIndexOf as is.
				var p_mode = (AlphaIndexOfMode)RemotingUtils.ReadInteger (r, ref pos);
				h.AlphaIndexOf (p_term, p_mode, (Result<int> result) => {
					if (result.IsSuccess) {
						using (var stream1 = new MemoryStream ()) {
							RemotingUtils.WriteInteger (result.Value, stream1);
							cb_result (new Result<byte[]> (stream1.ToArray ()));
						}
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 896:
			{
				// The outer list and each inner char list are each preceded by two integers, the
				// second being that list's length. For example, the lists [a,b] and [c] read as
				// two integers ending in 2, then two ending in 2 followed by a and b, then two
				// ending in 1 followed by c.
				var pos1 = RemotingUtils.ReadInteger (r, ref pos);
				var p_index = RemotingUtils.ReadInteger (r, ref pos);
				IList<IList<char>> p_index1;
				{
					p_index1 = new List<IList<char>> (InitialCapacity (p_index, r, pos));
					for (var i1 = 0; i1 < p_index; i1++) { 
						var pos2 = RemotingUtils.ReadInteger (r, ref pos);
						var p_index2 = RemotingUtils.ReadInteger (r, ref pos);
						IList<char> p_index3;
						{
							p_index3 = new List<char> (InitialCapacity (p_index2, r, pos));
							for (var i2 = 0; i2 < p_index2; i2++) { 
								var x = RemotingUtils.ReadChar (r,  ref pos);
								p_index3.Add (x);
							}
						}
						p_index1.Add (p_index3);
					}

				}
				// The histogram items come back in a length-prefixed block: the count, then each
				// item through PutObject.
				h.AlphaNavNextChars (p_index1, (Result<IList<HistogramItem<char>>> result) => {
					if (result.IsSuccess) {
						using (var stream1 = new MemoryStream ()) {
							var pos2 = RemotingUtils.BeginLengthPrefix (stream1);
							RemotingUtils.WriteInteger (result.Value.Count, stream1);
							foreach (var x1 in result.Value) {
								_cx.PutObject (x1, stream1, false);
							}
							RemotingUtils.EndLengthPrefix (stream1, pos2);
							cb_result (new Result<byte[]> (stream1.ToArray ()));
						}
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 897:
			{
				// The argument is decoded exactly as in case 896, because AlphaNavIndexOf takes
				// the same nested char lists.
				var pos1 = RemotingUtils.ReadInteger (r, ref pos);
				var p_index = RemotingUtils.ReadInteger (r, ref pos);
				IList<IList<char>> p_index1;
				{
					p_index1 = new List<IList<char>> (InitialCapacity (p_index, r, pos));
					for (var i1 = 0; i1 < p_index; i1++) { 
						var pos2 = RemotingUtils.ReadInteger (r, ref pos);
						var p_index2 = RemotingUtils.ReadInteger (r, ref pos);
						IList<char> p_index3;
						{
							p_index3 = new List<char> (InitialCapacity (p_index2, r, pos));
							for (var i2 = 0; i2 < p_index2; i2++) { 
								var x = RemotingUtils.ReadChar (r,  ref pos);
								p_index3.Add (x);
							}
						}
						p_index1.Add (p_index3);
					}

				}
				h.AlphaNavIndexOf (p_index1, (Result<int> result) => {
					if (result.IsSuccess) {
						using (var stream1 = new MemoryStream ()) {
							RemotingUtils.WriteInteger (result.Value, stream1);
							cb_result (new Result<byte[]> (stream1.ToArray ()));
						}
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 898:
			{
				// The item object is read before the boolean, so the argument order on the wire is
				// fixed.
				var p_item = (VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>) _cx.GetObject(r, ref pos);
				var p_extendSelection = RemotingUtils.ReadBoolean (r, ref pos);
				h.SelectToggle (p_item, p_extendSelection, (Result result) => {
					if (result.IsSuccess) {
						cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 899:
			{
				// Both range ends are decoded as objects before the boolean that says whether the
				// range is added to the current selection.
				var p_rangeStart = (VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>) _cx.GetObject(r, ref pos);
				var p_rangeEnd = (VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>) _cx.GetObject(r, ref pos);
				var p_addToSelection = RemotingUtils.ReadBoolean (r, ref pos);
				h.SelectRange (p_rangeStart, p_rangeEnd, p_addToSelection, (Result result) => {
					if (result.IsSuccess) {
						cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
					} else {
						cb_result (new Result<byte[]> (result));
					}
				});
				break;
			}
			case 900:
			{
				// Unlike the other cases, this one never calls cb_result.
				h.Dispose ();
				break;
			}
			default:
				// The message reports the full unmasked methodid, and nothing has been read from r
				// at this point.
				throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
		}
	}		
}
