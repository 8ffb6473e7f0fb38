/*
 * Connects a VirtualTrackLiteQuery to a remoting context. It creates proxies for remote object ids
 * and writes the query's state as numbered, optional fields. Once Bind has run, it forwards the
 * query's Page and DataChanged events as encoded notifications. It also turns numbered method
 * calls into calls on the query and encodes each asynchronous result as bytes. Arguments are read
 * from the byte array r starting at pos, and pos is moved past each value read. Replies go through
 * cb_result, so a caller must expect the answer to arrive later, from inside the query's callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;
using Eldelin.Broker;

// ReSharper disable once InconsistentNaming
public class Eldelin_Broker_Api_VirtualTrackLiteQuery_Adapter : ITypeAdapter
{
	/// <summary>
	/// Shared by every operation: it builds proxies, writes nested objects, reads object arguments
	/// and sends event notifications.
	/// </summary>
	private readonly IRemotingContext _cx;
	
	public Eldelin_Broker_Api_VirtualTrackLiteQuery_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	
	/// <summary>
	/// Caps the capacity reserved for a list whose count came off the wire at the number of bytes
	/// left after pos. For example, a count of 1000 with 40 bytes left reserves 40, a count of 0 or
	/// below reserves 0, and a pos at or past the end also gives 0 through Math.Max.
	/// </summary>
	private static int InitialCapacity(int count, byte[] r, int pos)
	{
		if(count <= 0) {
			return 0;
		}
		return Math.Max(0, Math.Min(count, r.Length - pos));
	}
	
	/// <summary>
	/// Wraps a remote object id in a proxy that shares this adapter's context.
	/// </summary>
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_VirtualTrackLiteQuery_Proxy(_cx, oid);
	}
	
	/// <summary>
	/// The cast throws InvalidCastException if obj is not this adapter's proxy type. The proxy
	/// reads the property data itself and moves pos forward.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var proxy = (Eldelin_Broker_Api_VirtualTrackLiteQuery_Proxy)obj;
		proxy.Populate(props, initial, r, ref pos);
	}
	
	public void Serialize(object obj, Stream stream)
	{
		// A property is written only when it differs from its default (false, 0 or null), as a
		// flex-int field number followed by the value, so a reader treats any absent field as its
		// default. For example, with only Count set to 5 the stream holds 19, then 5, then the 0
		// end marker. Numbers 1 to 21 must stay in step with the reading side, and 0 cannot be
		// used as a field number because it marks the end.
		var target = (VirtualTrackLiteQuery)obj;
		
		if(target.SelectionContainsLibraryItems)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteBoolean(target.SelectionContainsLibraryItems, stream);
		}
		
		if(target.SelectionContainsLocalItems)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(target.SelectionContainsLocalItems, stream);
		}
		
		if(target.SelectionSupportsExport)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(target.SelectionSupportsExport, stream);
		}
		
		if(target.SelectionSupportsAddToLibrary)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(target.SelectionSupportsAddToLibrary, stream);
		}
		
		if(target.SelectionAddableListenLaterItemsCount != 0)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteInteger(target.SelectionAddableListenLaterItemsCount, stream);
		}
		
		if(target.SelectionRemovableListenLaterItemsCount != 0)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteInteger(target.SelectionRemovableListenLaterItemsCount, stream);
		}
		
		if(target.SelectionEditableCount != 0)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteInteger(target.SelectionEditableCount, stream);
		}
		
		if(target.SelectionExportableCount != 0)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteInteger(target.SelectionExportableCount, stream);
		}
		
		if(target.SelectionIsFavoriteCount != 0)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteInteger(target.SelectionIsFavoriteCount, stream);
		}
		
		if(target.SelectionIsBannedCount != 0)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteInteger(target.SelectionIsBannedCount, stream);
		}
		
		if(target.SelectionIsHiddenCount != 0)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteInteger(target.SelectionIsHiddenCount, stream);
		}
		
		if(target.SelectionNotIsHiddenCount != 0)
		{
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteInteger(target.SelectionNotIsHiddenCount, stream);
		}
		
		if(target.SelectionIsPlayableCount != 0)
		{
			RemotingUtils.WriteFlexInt(13, stream);
			RemotingUtils.WriteInteger(target.SelectionIsPlayableCount, stream);
		}
		
		if(target.SelectionIsAllTidal)
		{
			RemotingUtils.WriteFlexInt(14, stream);
			RemotingUtils.WriteBoolean(target.SelectionIsAllTidal, stream);
		}
		
		if(target.SelectionIsAllQobuz)
		{
			RemotingUtils.WriteFlexInt(15, stream);
			RemotingUtils.WriteBoolean(target.SelectionIsAllQobuz, stream);
		}
		
		if(target.SelectionIsAllKKBox)
		{
			RemotingUtils.WriteFlexInt(16, stream);
			RemotingUtils.WriteBoolean(target.SelectionIsAllKKBox, stream);
		}
		
		if(target.SelectionIsIdentifiedCount != 0)
		{
			RemotingUtils.WriteFlexInt(17, stream);
			RemotingUtils.WriteInteger(target.SelectionIsIdentifiedCount, stream);
		}
		
		// SelectionTags and Sections are whole objects, so they are written through the context
		// instead of as primitive values.
		if(target.SelectionTags != null)
		{
			RemotingUtils.WriteFlexInt(18, stream);
			_cx.PutObject(target.SelectionTags, stream, false);
		}
		
		if(target.Count != 0)
		{
			RemotingUtils.WriteFlexInt(19, stream);
			RemotingUtils.WriteInteger(target.Count, stream);
		}
		
		if(target.SelectedCount != 0)
		{
			RemotingUtils.WriteFlexInt(20, stream);
			RemotingUtils.WriteInteger(target.SelectedCount, stream);
		}
		
		if(target.Sections != null)
		{
			RemotingUtils.WriteFlexInt(21, stream);
			_cx.PutObject(target.Sections, stream, false);
		}
		
		// end of property data
		RemotingUtils.WriteFlexInt(0, stream);	
	}
	
	public void Bind(object obj)
	{
		// Binding the same query twice adds each handler twice, which sends every notification
		// twice. Unbind removes the handlers only when it is called on this same adapter instance,
		// because the delegates are bound to this object's methods.
		var target = (VirtualTrackLiteQuery)obj;
		
		target.Page += ev_Page;
		target.DataChanged += ev_DataChanged;
	}
	
	public void Unbind(object obj)
	{
		var target = (VirtualTrackLiteQuery)obj;
		
		target.Page -= ev_Page;
		target.DataChanged -= ev_DataChanged;
	}

	/// <summary>
	/// The payload is the integer argument, then a length-prefixed block holding the element count
	/// and each element as an object. It is sent as event 165 against the query that raised the
	/// event.
	/// </summary>
	public void ev_Page(VirtualQuery<TrackLite, TrackBase> arg1, int arg2, IList<VirtualQueryElement<TrackLite>> arg3)
	{
		using(var _stream = new MemoryStream())
		{
			RemotingUtils.WriteInteger(arg2, _stream);
			
			// The block between BeginLengthPrefix and EndLengthPrefix has the same shape that Call
			// skips and reads for its array arguments: a length integer, then a count, then the
			// items.
			var _length_prefix = RemotingUtils.BeginLengthPrefix(_stream);
			RemotingUtils.WriteInteger(arg3.Count, _stream);

			foreach(var item in arg3) {
				_cx.PutObject(item, _stream, false);
			}
			
			RemotingUtils.EndLengthPrefix(_stream, _length_prefix);
			
			_cx.NotifyEvent(arg1, 165, _stream.ToArray());
		}
	}

	/// <summary>
	/// Carries no payload, so event 167 tells the receiver only that the query's data changed.
	/// </summary>
	public void ev_DataChanged(VirtualQuery<TrackLite, TrackBase> obj)
	{
		_cx.NotifyEvent(obj, 167, RemotingUtils.EmptyBytes);
	}
	
	
	/// <summary>
	/// Selects the operation by method id. Each case must read exactly its own arguments, in order,
	/// so that pos ends up correct. A success with no value replies with EmptyBytes and a success
	/// with a value replies with the encoded value. A failure is passed on by wrapping the failed
	/// result. Ids outside 871 to 884 throw.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
	{
		var target = (VirtualTrackLiteQuery)obj;
		
		switch(methodid)
		{
			case 871:
				// Cases 871 and 872 each read one integer and pass it to RetainPage or
				// ReleasePage.
				var _method871_arg0 = RemotingUtils.ReadInteger(r, ref pos);

				target.RetainPage(_method871_arg0, result =>
				{
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 872:
				var _method872_arg0 = RemotingUtils.ReadInteger(r, ref pos);

				target.ReleasePage(_method872_arg0, result =>
				{
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 873:
				// The selected elements are encoded the same way as the Page event's list: a
				// length prefix, the count, then each element as an object.
				target.GetSelected(result =>
				{
					if(result.IsSuccess) {
						using (var _stream = new MemoryStream()) {
							var _length_prefix = RemotingUtils.BeginLengthPrefix(_stream);
							RemotingUtils.WriteInteger(result.Value.Count, _stream);

							foreach(var item in result.Value) {
								_cx.PutObject(item, _stream, false);
							}

							RemotingUtils.EndLengthPrefix(_stream, _length_prefix);
							cb_result(new Result<byte[]>(_stream.ToArray()));
						}
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 874:
				target.SelectAll(result =>
				{
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 875:
				target.SelectNone(result =>
				{
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			// Case 876 reads an array argument. The leading length integer is read and discarded,
			// then a count, then that many objects. A count of 0 or below gives an empty list,
			// because the loop never runs and the capacity is 0.
			case 876:
				// skip length prefix
				RemotingUtils.ReadInteger(r, ref pos);
				IEnumerable<VirtualQueryElement<TrackLite>> _method876_arg0;
				// start of array arg0
				var _method876_arg0_cnt0 = RemotingUtils.ReadInteger(r, ref pos);
				var _method876_arg0_list0 = new List<VirtualQueryElement<TrackLite>>(InitialCapacity(_method876_arg0_cnt0, r, pos));
				for(var _method876_arg0_idx0 = 0; _method876_arg0_idx0 < _method876_arg0_cnt0; _method876_arg0_idx0++) {
					var _method876_arg0_item0 = (VirtualQueryElement<TrackLite>)_cx.GetObject(r, ref pos);
					_method876_arg0_list0.Add(_method876_arg0_item0);
				}
				_method876_arg0 = _method876_arg0_list0;

				target.Select(_method876_arg0, result =>
				{
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 877:
				// skip length prefix
				RemotingUtils.ReadInteger(r, ref pos);
				IEnumerable<VirtualQueryElement<TrackLite>> _method877_arg0;
				// start of array arg0
				var _method877_arg0_cnt1 = RemotingUtils.ReadInteger(r, ref pos);
				var _method877_arg0_list1 = new List<VirtualQueryElement<TrackLite>>(InitialCapacity(_method877_arg0_cnt1, r, pos));
				for(var _method877_arg0_idx1 = 0; _method877_arg0_idx1 < _method877_arg0_cnt1; _method877_arg0_idx1++) {
					var _method877_arg0_item1 = (VirtualQueryElement<TrackLite>)_cx.GetObject(r, ref pos);
					_method877_arg0_list1.Add(_method877_arg0_item1);
				}
				_method877_arg0 = _method877_arg0_list1;

				// Deselect takes the same list encoding as Select in case 876.
				target.Deselect(_method877_arg0, result =>
				{
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 878:
				var _method878_arg0 = RemotingUtils.ReadInteger(r, ref pos);

				target.NumericIndexOf(_method878_arg0, result =>
				{
					if(result.IsSuccess) {
						using (var _stream = new MemoryStream()) {
							RemotingUtils.WriteInteger(result.Value, _stream);
							cb_result(new Result<byte[]>(_stream.ToArray()));
						}
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 879:
				var _method879_arg0 = RemotingUtils.ReadString(r, ref pos);
				// Casting an integer to an enum does no checking, so a value outside
				// AlphaIndexOfMode's defined members reaches AlphaIndexOf unchanged.
				var _method879_arg1 = (AlphaIndexOfMode)RemotingUtils.ReadInteger(r, ref pos);

				target.AlphaIndexOf(_method879_arg0, _method879_arg1, result =>
				{
					if(result.IsSuccess) {
						using (var _stream = new MemoryStream()) {
							RemotingUtils.WriteInteger(result.Value, _stream);
							cb_result(new Result<byte[]>(_stream.ToArray()));
						}
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 880:
				// skip length prefix
				RemotingUtils.ReadInteger(r, ref pos);
				// Case 880 reads a nested array: an outer length integer and count, then for each
				// inner list its own length integer, count and chars. For example, the lists "ab"
				// and "c" arrive as prefix, 2, prefix, 2, 'a', 'b', prefix, 1, 'c'.
				IList<IList<char>> _method880_arg0;
				// start of array arg0
				var _method880_arg0_cnt2 = RemotingUtils.ReadInteger(r, ref pos);
				_method880_arg0 = new List<IList<char>>(InitialCapacity(_method880_arg0_cnt2, r, pos));
				for(var _method880_arg0_idx2 = 0; _method880_arg0_idx2 < _method880_arg0_cnt2; _method880_arg0_idx2++) {
					// skip length prefix
					RemotingUtils.ReadInteger(r, ref pos);
					IList<char> _method880_arg0_item2;
					// start of array _method880_arg0_item2
					var _method880_arg0_item2_cnt3 = RemotingUtils.ReadInteger(r, ref pos);
					_method880_arg0_item2 = new List<char>(InitialCapacity(_method880_arg0_item2_cnt3, r, pos));
					for(var _method880_arg0_item2_idx3 = 0; _method880_arg0_item2_idx3 < _method880_arg0_item2_cnt3; _method880_arg0_item2_idx3++) {
						var _method880_arg0_item2_item3 = RemotingUtils.ReadChar(r, ref pos);
						_method880_arg0_item2.Add(_method880_arg0_item2_item3);
					}
					_method880_arg0.Add(_method880_arg0_item2);
				}

				// Each item of the returned list is written as an object after the count, inside
				// one length prefix.
				target.AlphaNavNextChars(_method880_arg0, result =>
				{
					if(result.IsSuccess) {
						using (var _stream = new MemoryStream()) {
							var _length_prefix = RemotingUtils.BeginLengthPrefix(_stream);
							RemotingUtils.WriteInteger(result.Value.Count, _stream);

							foreach(var item in result.Value) {
								_cx.PutObject(item, _stream, false);
							}

							RemotingUtils.EndLengthPrefix(_stream, _length_prefix);
							cb_result(new Result<byte[]>(_stream.ToArray()));
						}
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 881:
				// skip length prefix
				RemotingUtils.ReadInteger(r, ref pos);
				// Case 881 decodes its argument exactly as case 880 does, but the reply is a
				// single integer instead of a list.
				IList<IList<char>> _method881_arg0;
				// start of array arg0
				var _method881_arg0_cnt4 = RemotingUtils.ReadInteger(r, ref pos);
				_method881_arg0 = new List<IList<char>>(InitialCapacity(_method881_arg0_cnt4, r, pos));
				for(var _method881_arg0_idx4 = 0; _method881_arg0_idx4 < _method881_arg0_cnt4; _method881_arg0_idx4++) {
					// skip length prefix
					RemotingUtils.ReadInteger(r, ref pos);
					IList<char> _method881_arg0_item4;
					// start of array _method881_arg0_item4
					var _method881_arg0_item4_cnt5 = RemotingUtils.ReadInteger(r, ref pos);
					_method881_arg0_item4 = new List<char>(InitialCapacity(_method881_arg0_item4_cnt5, r, pos));
					for(var _method881_arg0_item4_idx5 = 0; _method881_arg0_item4_idx5 < _method881_arg0_item4_cnt5; _method881_arg0_item4_idx5++) {
						var _method881_arg0_item4_item5 = RemotingUtils.ReadChar(r, ref pos);
						_method881_arg0_item4.Add(_method881_arg0_item4_item5);
					}
					_method881_arg0.Add(_method881_arg0_item4);
				}

				target.AlphaNavIndexOf(_method881_arg0, result =>
				{
					if(result.IsSuccess) {
						using (var _stream = new MemoryStream()) {
							RemotingUtils.WriteInteger(result.Value, _stream);
							cb_result(new Result<byte[]>(_stream.ToArray()));
						}
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 882:
				// Case 882 reads the element object before the boolean, and that order must match
				// the sender's.
				var _method882_arg0 = (VirtualQueryElement<TrackLite>)_cx.GetObject(r, ref pos);
				var _method882_arg1 = RemotingUtils.ReadBoolean(r, ref pos);

				target.SelectToggle(_method882_arg0, _method882_arg1, result =>
				{
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 883:
				var _method883_arg0 = (VirtualQueryElement<TrackLite>)_cx.GetObject(r, ref pos);
				// Case 883 reads two element objects, then the boolean, in that order, before
				// passing them to SelectRange.
				var _method883_arg1 = (VirtualQueryElement<TrackLite>)_cx.GetObject(r, ref pos);
				var _method883_arg2 = RemotingUtils.ReadBoolean(r, ref pos);

				target.SelectRange(_method883_arg0, _method883_arg1, _method883_arg2, result =>
				{
					if(result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});

			break;

			case 884:
				((IDisposable)target).Dispose();
			break;
			
			default:
				// An id that no case matches throws before anything is read, so pos stays where it
				// was.
				throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
